/*
 * Manages order batches: a head in OrderBatchHead and one line per order in OrderBatchDetail.
 * Changes are mirrored onto OrderForm (batch number and status) and OrderLog. Most writes are
 * single PostgreSQL statements that chain data-modifying CTEs, and PostgreSQL runs each of those
 * CTEs even when the final select does not read it, so line, order and log changes land together.
 * A batch is found or created active (0), submitted for warehouse confirmation (1), then shipped
 * (3) or voided (2). BatchSent and BatchPartReceive first require status 1 through CheckStatus.
 * The Orders, SendOrders, Price, UpdateDetail and DetailParams fragments are shared between
 * methods.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Selnotec.ERP.Model.Order;

namespace Selnotec.ERP.DAL.Order
{
    /// <summary>
    /// 订单批次: 头 Status 0 活动, 1 待仓库确认, 2 作废, 3 已发货; 行 Status 0 待处理, 1 已领用, 2 已发货
    /// </summary>
    public class OrderBatch
    {
        /// <summary>
        /// The left join keeps lines whose order row is missing, with null order columns.
        /// BatchStatus and OrderStatus are renamed to set them apart from the line's own Status.
        /// </summary>
        private const string Orders = "select h.BatchNo, h.HouseCode, h.Status as BatchStatus, h.IsRedeploy, d.FormCode, d.Status, d.SendTime, o.Addressee, o.Price, o.Status as OrderStatus, o.HouseCode as OrderHouseCode"
            + " from OrderBatchHead h inner join OrderBatchDetail d on d.BatchNo = h.BatchNo left join OrderForm o on o.FormCode = d.FormCode";

        /// <summary>
        /// iIndex 1: 活动批次提交仓库确认; 2: 未发货的批次作废
        /// </summary>
        public bool EditHead(int iIndex, OrderBatchHead head)
        {
            // iIndex 1 moves only status 0 to 1; any other value moves 0 or 1 to 2. The method
            // returns true only if a row changed, so an unknown batch or a batch already at status
            // 3 gives false. A null Remark keeps the stored remark.
            return SqlHelper.ExecuteNonQuery("update OrderBatchHead set Status = @Status, UpdateBy = @Oper, UpdateTime = localtimestamp, Remark = coalesce(@Remark, Remark)"
                + " where BatchNo = @BatchNo and Status " + (iIndex == 1 ? "= 0" : "in (0, 1)"),
                SqlHelper.Param("@BatchNo", head.BatchNo), SqlHelper.Param("@Status", iIndex == 1 ? 1 : 2), SqlHelper.Param("@Oper", head.Oper), SqlHelper.Param("@Remark", head.Remark)) > 0;
        }

        /// <summary>
        /// 修改批次行及其订单状态: iIndex 1 发货时间清空, 订单回到已确认 (1); 2 记发货时间, 订单已发货 (6)
        /// </summary>
        public bool EditDetail(int iIndex, OrderBatchDetail detail)
        {
            // The order update touches only the forms whose lines were updated. iIndex 1 sets
            // order status 1 and any other value sets 6. The result is true when at least one line
            // changed.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("with d as (" + UpdateDetail(iIndex) + " returning FormCode),"
                + " o as (update OrderForm set Status = @OrderStatus where FormCode in (select FormCode from d)) select count(*) from d",
                DetailParams(detail, SqlHelper.Param("@OrderStatus", iIndex == 1 ? 1 : 6)))) > 0;
        }

        /// <summary>
        /// 只修改批次行: iIndex 1 发货时间清空, 2 记发货时间
        /// </summary>
        public bool EditDetail2(int iIndex, OrderBatchDetail detail)
        {
            // Changes only the line; OrderForm is left as it is.
            return SqlHelper.ExecuteNonQuery(UpdateDetail(iIndex), DetailParams(detail)) > 0;
        }

        /// <summary>
        /// iIndex 1: 批次头; 2: 批次中的订单. 批次号为空时按状态查找
        /// </summary>
        public DataSet QueryBatch(int iIndex, string batchNo, int status)
        {
            // A null or empty batchNo filters by status; otherwise the batch number is used and
            // the status is ignored. Both parameters are always bound, with null turned into "".
            string where = string.IsNullOrEmpty(batchNo) ? " where h.Status = @Status" : " where h.BatchNo = @BatchNo";
            return SqlHelper.ExecuteDataSet((iIndex == 1 ? "select h.* from OrderBatchHead h" : Orders) + where + " order by h.BatchNo" + (iIndex == 1 ? "" : ", d.FormCode"),
                SqlHelper.Param("@BatchNo", batchNo ?? ""), SqlHelper.Param("@Status", status));
        }

        /// <summary>
        /// iIndex 1: 批次中的订单; 2: 按批次汇总订单数和金额. condition 为 where 之后的条件 (可为空)
        /// </summary>
        public DataSet QueryBatchInfoByCondition(int iIndex, string condition)
        {
            // Because condition is applied to the wrapped result t, it must use the output column
            // names such as BatchStatus or OrderStatus, not the h, d or o prefixes.
            string sql = "select * from (" + Orders + ") t" + (string.IsNullOrEmpty(condition) ? "" : " where " + condition);
            // iIndex 2 counts lines per batch and sums order Price, which skips lines with a null
            // Price. For example, two orders of 10 and 15 in one batch give Orders 2 and Price 25.
            return SqlHelper.ExecuteDataSet(iIndex == 1 ? sql + " order by BatchNo, FormCode"
                : "select BatchNo, HouseCode, BatchStatus, count(*) as Orders, sum(Price) as Price from (" + sql + ") s group by BatchNo, HouseCode, BatchStatus order by BatchNo");
        }

        /// <summary>
        /// 找仓库 (及转仓与否) 的活动批次, 没有则新建; 给出订单时放入批次并写入订单的批次号. 返回批次号
        /// </summary>
        public string FindOrCreateActiveBatch(OrderBatchHead head)
        {
            // f picks the oldest active batch for the house and transfer flag. n creates a batch
            // only when f is empty, and b holds exactly one of the two. d adds a line only when
            // FormCode > 0, and does nothing on a FormCode conflict. o writes BatchNo onto the
            // order only for a line d inserted. With FormCode 0 the call just finds or creates the
            // batch.
            return Convert.ToString(SqlHelper.ExecuteScalar("with f as (select BatchNo from OrderBatchHead where HouseCode = @HouseCode and IsRedeploy = @IsRedeploy and Status = 0 order by CreateTime limit 1),"
                + " n as (insert into OrderBatchHead(BatchNo, HouseCode, IsRedeploy, Creator, Remark) select VoucherSerialNumber_Get('PC', @HouseCode, 4),"
                + " @HouseCode, @IsRedeploy, @Oper, @Remark where not exists (select 1 from f) returning BatchNo),"
                + " b as (select BatchNo from f union all select BatchNo from n),"
                + " d as (insert into OrderBatchDetail(BatchNo, FormCode, Oper) select b.BatchNo, @FormCode, @Oper from b where @FormCode > 0 on conflict (FormCode) do nothing returning FormCode, BatchNo),"
                + " o as (update OrderForm set BatchNo = d.BatchNo from d where OrderForm.FormCode = d.FormCode) select BatchNo from b",
                SqlHelper.Param("@HouseCode", head.HouseCode), SqlHelper.Param("@IsRedeploy", head.IsRedeploy), SqlHelper.Param("@FormCode", head.FormCode),
                SqlHelper.Param("@Oper", head.Oper), SqlHelper.Param("@Remark", head.Remark)));
        }

        /// <summary>
        /// index 1: 订单所在的批次; 2: 订单可转入的批次 (同状态同转仓的其他未发货批次, oper 非空时只取其建立的)
        /// </summary>
        public DataSet QueryEditBatchByOrder(int index, long formCode, string oper)
        {
            // Selects the head of the batch that holds the order.
            string own = "select h.* from OrderBatchHead h inner join OrderBatchDetail d on d.BatchNo = h.BatchNo where d.FormCode = @FormCode";
            // index 2 lists other batches with the same Status and transfer flag, with status 0 or
            // 1. An empty oper allows any creator. An order that is in no batch makes c empty, so
            // no rows come back.
            return SqlHelper.ExecuteDataSet(index == 1 ? own : "select h.* from OrderBatchHead h, (" + own + ") c where h.BatchNo <> c.BatchNo and h.Status = c.Status"
                + " and h.IsRedeploy = c.IsRedeploy and h.Status in (0, 1) and (@Oper = '' or h.Creator = @Oper) order by h.BatchNo",
                SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@Oper", oper ?? ""));
        }

        /// <summary>
        /// batchNo: 逗号分隔的批次号
        /// </summary>
        public DataTable QueryBatchOrderByBatchNo(string batchNo)
        {
            // Spaces are removed before splitting on commas; for example "PC1, PC2" matches
            // batches PC1 and PC2.
            return SqlHelper.ExecuteDataTable(Orders + " where h.BatchNo = any(string_to_array(replace(@BatchNo, ' ', ''), ',')) order by h.BatchNo, d.FormCode", SqlHelper.Param("@BatchNo", batchNo));
        }

        /// <summary>
        /// 转仓: -1 订单不在批次中, -2 已在目标批次, -3 目标批次不存在, -4 批次状态不同, -5 转仓状态不同, 1 可转 (realMove 时转入并记订单日志)
        /// </summary>
        public int MoveOrderToBatch(string toBatchNo, long formCode, string oper, string ip, bool realMove)
        {
            // The checks run in the listed order and the first failure decides the code. m, and
            // after it o and l, act only when @Real is true and the result is 1. So realMove false
            // is a dry run that returns the same code and changes nothing.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("with c as (select h.BatchNo, h.Status, h.IsRedeploy from OrderBatchDetail d inner join OrderBatchHead h on h.BatchNo = d.BatchNo where d.FormCode = @FormCode),"
                + " t as (select Status, IsRedeploy from OrderBatchHead where BatchNo = @To),"
                + " r as (select case when not exists (select 1 from c) then -1 when (select BatchNo from c) = @To then -2 when not exists (select 1 from t) then -3"
                + " when (select Status from c) <> (select Status from t) then -4 when (select IsRedeploy from c) <> (select IsRedeploy from t) then -5 else 1 end as Result),"
                + " m as (update OrderBatchDetail set BatchNo = @To, Oper = @Oper, UpdateTime = localtimestamp where FormCode = @FormCode and @Real and (select Result from r) = 1 returning FormCode),"
                + " o as (update OrderForm set BatchNo = @To where FormCode in (select FormCode from m)),"
                + " l as (insert into OrderLog(FormCode, Operater, IP, LogTxt) select FormCode, @Oper, @IP, '订单转入批次' || @To from m) select Result from r",
                SqlHelper.Param("@To", toBatchNo), SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@Oper", oper), SqlHelper.Param("@IP", ip), SqlHelper.Param("@Real", realMove)));
        }

        /// <summary>
        /// iIndex 1: 批次头; 2: 带订单数和金额. condition 为 where 之后的条件 (可为空)
        /// </summary>
        public DataTable QueryBatchHeadByCondition(int iIndex, string condition)
        {
            // iIndex 2 adds, for each head, the line count and the order total from Price, both as
            // correlated subqueries.
            string from = iIndex == 1 ? "select h.* from OrderBatchHead h"
                : "select h.*, (select count(*) from OrderBatchDetail d where d.BatchNo = h.BatchNo) as Orders, " + Price("h.BatchNo") + " as Price from OrderBatchHead h";
            // Like QueryBatchInfoByCondition, condition refers to the output column names of t.
            return SqlHelper.ExecuteDataTable("select * from (" + from + ") t" + (string.IsNullOrEmpty(condition) ? "" : " where " + condition) + " order by BatchNo");
        }

        /// <summary>
        /// 待仓库确认的批次发货: 未发货的订单记发货并改为已发货 (6), 返回这些订单号
        /// </summary>
        public bool BatchSent(string batchNo, string oper, string ip, out string err, out List<string> ids)
        {
            // ids is set before validation, so the out list is never null even on failure.
            ids = new List<string>();
            err = CheckStatus(batchNo);
            if (err != null)
            {
                return false;
            }
            // h again requires status 1, so the batch ships only if it is still awaiting
            // confirmation. d takes only lines with no SendTime, so lines already shipped by
            // BatchPartReceive are not logged again. SendOrders then sets those orders to 6 and
            // logs @Log.
            DataTable sent = SqlHelper.ExecuteDataTable("with h as (update OrderBatchHead set Status = 3, SendTime = localtimestamp, UpdateBy = @Oper, UpdateTime = localtimestamp where BatchNo = @BatchNo and Status = 1 returning BatchNo),"
                + " d as (update OrderBatchDetail set Status = 2, SendTime = localtimestamp, Oper = @Oper, UpdateTime = localtimestamp where BatchNo in (select BatchNo from h) and SendTime is null returning FormCode),"
                + SendOrders + " select FormCode from d order by FormCode",
                SqlHelper.Param("@BatchNo", batchNo), SqlHelper.Param("@Oper", oper), SqlHelper.Param("@IP", ip), SqlHelper.Param("@Log", "批次" + batchNo + "发货"));
            // Returns true even when no line was pending and ids is empty.
            foreach (DataRow row in sent.Rows)
            {
                ids.Add(row["FormCode"].ToString());
            }
            return true;
        }

        /// <summary>
        /// 待仓库确认批次中某仓库的订单: type 1 领用 (待处理的改为已领用), 2 发货 (未发货的记发货, 订单已发货); 没有可处理的订单时返回 false
        /// </summary>
        public bool BatchPartReceive(int type, string batchNo, string houseCode, string oper, string ip, out string err, out List<string> ids)
        {
            ids = new List<string>();
            err = CheckStatus(batchNo);
            if (err != null)
            {
                return false;
            }
            // Limits the work to this batch's lines whose order has the given HouseCode.
            string mine = "BatchNo = @BatchNo and FormCode in (select FormCode from OrderForm where HouseCode = @HouseCode)";
            // Type 1 only moves lines from status 0 to 1 and touches neither orders nor logs; any
            // other type ships the lines. The head status stays at 1 either way.
            DataTable done = SqlHelper.ExecuteDataTable(type == 1
                ? "update OrderBatchDetail set Status = 1, Oper = @Oper, UpdateTime = localtimestamp where " + mine + " and Status = 0 returning FormCode"
                : "with d as (update OrderBatchDetail set Status = 2, SendTime = localtimestamp, Oper = @Oper, UpdateTime = localtimestamp where " + mine + " and SendTime is null returning FormCode),"
                    + SendOrders + " select FormCode from d",
                SqlHelper.Param("@BatchNo", batchNo), SqlHelper.Param("@HouseCode", houseCode), SqlHelper.Param("@Oper", oper), SqlHelper.Param("@IP", ip),
                SqlHelper.Param("@Log", "批次" + batchNo + "部分发货"));
            foreach (DataRow row in done.Rows)
            {
                ids.Add(row["FormCode"].ToString());
            }
            // No matching line means false, with an error message.
            if (ids.Count == 0)
            {
                err = "批次中没有该仓库可处理的订单";
            }
            return ids.Count > 0;
        }

        /// <summary>
        /// 批次中订单的金额合计
        /// </summary>
        public decimal GetOrderBatchPrice(string batchNo)
        {
            // Passing a parameter name lets the same Price fragment serve one batch here and each
            // row (h.BatchNo) in QueryBatchHeadByCondition.
            return Convert.ToDecimal(SqlHelper.ExecuteScalar("select " + Price("@BatchNo"), SqlHelper.Param("@BatchNo", batchNo)));
        }

        /// <summary>
        /// batchNoList: 逗号分隔的批次号
        /// </summary>
        public void UpdateOrderBatchSendMailCount(string batchNoList)
        {
            // Each listed batch is incremented once, and unknown numbers are ignored.
            SqlHelper.ExecuteNonQuery("update OrderBatchHead set SendMailCount = SendMailCount + 1 where BatchNo = any(string_to_array(replace(@List, ' ', ''), ','))", SqlHelper.Param("@List", batchNoList));
        }

        private const string SendOrders = " o as (update OrderForm set Status = 6 where FormCode in (select FormCode from d)),"
            + " l as (insert into OrderLog(FormCode, Operater, IP, LogTxt) select FormCode, @Oper, @IP, @Log from d)";

        /// <summary>
        /// batchNo is SQL text, a column or parameter name rather than a value. coalesce gives 0
        /// for a batch with no priced orders.
        /// </summary>
        private static string Price(string batchNo)
        {
            return "coalesce((select sum(o.Price) from OrderBatchDetail d inner join OrderForm o on o.FormCode = d.FormCode where d.BatchNo = " + batchNo + "), 0)";
        }

        /// <summary>
        /// 批次须存在且待仓库确认; 否则返回错误
        /// </summary>
        private static string CheckStatus(string batchNo)
        {
            // A null result means no head row exists; otherwise only status 1 passes.
            object status = SqlHelper.ExecuteScalar("select Status from OrderBatchHead where BatchNo = @BatchNo", SqlHelper.Param("@BatchNo", batchNo));
            if (status == null)
            {
                return "批次" + batchNo + "不存在";
            }
            return Convert.ToInt32(status) == 1 ? null : "批次" + batchNo + "不是待仓库确认状态";
        }

        private static string UpdateDetail(int iIndex)
        {
            // iIndex 1 clears SendTime and any other value stamps it. Only the line that matches
            // both the batch and the form is changed.
            return "update OrderBatchDetail set Status = @Status, SendTime = " + (iIndex == 1 ? "null" : "localtimestamp") + ", Oper = @Oper, UpdateTime = localtimestamp where BatchNo = @BatchNo and FormCode = @FormCode";
        }

        private static System.Data.SqlClient.SqlParameter[] DetailParams(OrderBatchDetail detail, params System.Data.SqlClient.SqlParameter[] more)
        {
            List<System.Data.SqlClient.SqlParameter> parms = new List<System.Data.SqlClient.SqlParameter> { SqlHelper.Param("@BatchNo", detail.BatchNo),
                SqlHelper.Param("@FormCode", detail.FormCode), SqlHelper.Param("@Status", detail.Status), SqlHelper.Param("@Oper", detail.Oper) };
            parms.AddRange(more);
            return parms.ToArray();
        }
    }
}
