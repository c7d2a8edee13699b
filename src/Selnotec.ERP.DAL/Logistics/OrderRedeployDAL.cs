/*
 * Creates and closes stock-transfer records in OrderRedeploy for orders whose warehouse lacks
 * available stock. AuotoRedeploy inserts the records. RedeployComplete and RedeployCancelForOrder
 * move records off Status 0. An order is considered for a new transfer only while none of its
 * records is at Status 0.
 */
using System;

namespace Selnotec.ERP.DAL.Logistics
{
    /// <summary>
    /// 订单自动调拨: 已确认 (1) 或缺货 (-4) 的订单, 发货仓可用库存不足的商品从可用库存最多的仓调入
    /// </summary>
    public class OrderRedeployDAL
    {
        /// <summary>
        /// 为缺货的订单商品生成待调拨记录, 同一调出仓、调入仓一次一个移库单号; 有新调拨时返回 true
        /// </summary>
        public bool AuotoRedeploy()
        {
            // need sums OrderAmount per order and product for orders at status 1 or -4, keeping
            // lines that exceed the warehouse's available stock; the full amount is requested, not
            // the shortfall. src picks another house with one Storage row able to supply all of
            // it, largest first. Lines with no such house are not inserted and are retried on the
            // next run. codes gives each (from, to) pair one code made of 'YK', FromHouse, YYMMDD
            // and a six-digit sequence number.
            return SqlHelper.ExecuteNonQuery("with need as (select o.FormCode as FormCode, o.HouseCode, d.ProductCode, sum(d.OrderAmount)::integer as Amount"
                + " from OrderForm o inner join OrderDetail d on d.FormCode = o.FormCode where o.Status in (1, -4)"
                + " and not exists (select 1 from OrderRedeploy r where r.FormCode = o.FormCode and r.Status = 0) group by o.FormCode, o.HouseCode, d.ProductCode"
                + " having sum(d.OrderAmount) > coalesce((select sum(s.Quality - s.ForOrder) from Storage s where s.HouseCode = o.HouseCode and s.ProductCode = d.ProductCode), 0)),"
                + " src as (select n.*, (select s.HouseCode from Storage s where s.ProductCode = n.ProductCode and s.HouseCode <> n.HouseCode and s.Quality - s.ForOrder >= n.Amount"
                + " order by s.Quality - s.ForOrder desc, s.HouseCode limit 1) as FromHouse from need n),"
                + " codes as (select FromHouse, HouseCode, 'YK' || FromHouse || to_char(localtimestamp, 'YYMMDD') || lpad(nextval('OrderRedeploySeq')::text, 6, '0') as RedeployCode"
                + " from (select distinct FromHouse, HouseCode from src where FromHouse is not null) t)"
                + " insert into OrderRedeploy(RedeployCode, FormCode, ProductCode, Amount, FromHouse, ToHouse)"
                + " select c.RedeployCode, s.FormCode, s.ProductCode, s.Amount, s.FromHouse, s.HouseCode from src s inner join codes c on c.FromHouse = s.FromHouse and c.HouseCode = s.HouseCode") > 0;
        }

        /// <summary>
        /// 调入仓已有足够可用库存的待调拨记录记为完成
        /// </summary>
        public void RedeployComplete()
        {
            // Completion checks only that the destination's available stock now covers Amount.
            SqlHelper.ExecuteNonQuery("update OrderRedeploy r set Status = 1, FinishTime = localtimestamp where r.Status = 0"
                + " and coalesce((select sum(s.Quality - s.ForOrder) from Storage s where s.HouseCode = r.ToHouse and s.ProductCode = r.ProductCode), 0) >= r.Amount");
        }

        /// <summary>
        /// 订单已取消 (-1) 的待调拨记录取消
        /// </summary>
        public void RedeployCancelForOrder()
        {
            SqlHelper.ExecuteNonQuery("update OrderRedeploy r set Status = -1, FinishTime = localtimestamp where r.Status = 0"
                + " and exists (select 1 from OrderForm o where o.FormCode = r.FormCode and o.Status = -1)");
        }

        /// <summary>
        /// 时间段内生成的移库单号, 逗号分隔
        /// </summary>
        public string GetRedeployCode(string beginTime, string endTime)
        {
            // The string bounds are cast to timestamp and form a half-open range. When no records
            // match, the result is an empty string.
            return Convert.ToString(SqlHelper.ExecuteScalar("select coalesce(string_agg(distinct RedeployCode, ','), '') from OrderRedeploy where CreateTime >= @Begin::timestamp and CreateTime < @End::timestamp",
                SqlHelper.Param("@Begin", beginTime), SqlHelper.Param("@End", endTime)));
        }
    }
}
