/*
 * Reads marketing campaigns with their department name and a computed balance, and records an
 * order's use of a campaign in OrderCampaign. The overloads with out parameters run the same query
 * and take Amount and Balance from the first row, or 0 for both when no campaign is found.
 */
using System;
using System.Data;
using Selnotec.Services.Marketing.DTO;

namespace Selnotec.ERP.DAL.Marketing
{
    /// <summary>
    /// 活动: 金额为预算, 余额为预算减去参加订单的金额
    /// </summary>
    public class Campaign
    {
        /// <summary>
        /// Example: Amount 1000 with orders of 300 and 200 gives a Balance of 500. The coalesce
        /// keeps a campaign with no orders at its full amount. The left join keeps campaigns whose
        /// DeptNo has no CSDept row.
        /// </summary>
        private const string Select = "select c.*, d.DeptName, c.Amount - coalesce((select sum(o.Amount) from OrderCampaign o where o.CampaignId = c.CampaignId), 0) as Balance " +
            "from Campaign c left join CSDept d on d.DeptNo = c.DeptNo ";

        public DataSet GetById(int campaignId)
        {
            return SqlHelper.ExecuteDataSet(Select + "where c.CampaignId = @CampaignId", SqlHelper.Param("@CampaignId", campaignId));
        }

        public DataSet GetById(int campaignId, out decimal campaignAmount, out decimal campaignBalance)
        {
            // Reuses the plain GetById query and only adds the two amounts.
            return Amounts(GetById(campaignId), out campaignAmount, out campaignBalance);
        }

        public DataSet GetByOrderId(long orderId, out decimal campaignAmount, out decimal campaignBalance)
        {
            // Finds the campaign through the order's OrderCampaign row. An order without one
            // yields an empty table, so both amounts come back as 0.
            return Amounts(SqlHelper.ExecuteDataSet(Select + "where c.CampaignId = (select CampaignId from OrderCampaign where OrderId = @OrderId)", SqlHelper.Param("@OrderId", orderId)),
                out campaignAmount, out campaignBalance);
        }

        public DataSet GetAll()
        {
            return SqlHelper.ExecuteDataSet(Select + "order by c.CampaignId");
        }

        public void CreateOrderCampaign(OrderCampaignDTO orderCampaignDTO)
        {
            // CampaignId is cast to integer in SQL. The OrderCampaign amounts written here reduce
            // the campaign's Balance in later reads.
            SqlHelper.ExecuteNonQuery("insert into OrderCampaign(OrderId, CampaignId, Amount, CreateBy) values(@OrderId, cast(@CampaignId as integer), @Amount, @CreateBy)",
                SqlHelper.Param("@OrderId", orderCampaignDTO.OrderId), SqlHelper.Param("@CampaignId", orderCampaignDTO.CampaignId),
                SqlHelper.Param("@Amount", orderCampaignDTO.Amount), SqlHelper.Param("@CreateBy", orderCampaignDTO.CreateBy));
        }

        private static DataSet Amounts(DataSet ds, out decimal campaignAmount, out decimal campaignBalance)
        {
            // Only the first row is read. With no row, both outs are 0 and the empty DataSet is
            // still returned.
            bool found = ds.Tables[0].Rows.Count > 0;
            campaignAmount = found ? (decimal)ds.Tables[0].Rows[0]["Amount"] : 0;
            campaignBalance = found ? (decimal)ds.Tables[0].Rows[0]["Balance"] : 0;
            return ds;
        }
    }
}
