/*
 * Loads campaign rule rows from CampaignRole, either for one campaign or, through the
 * OrderCampaign link table, for every campaign attached to an order. IDs arrive as strings and are
 * cast in SQL, so a non-numeric value fails on the server.
 */
using System.Data;

namespace Selnotec.ERP.DAL
{
    /// <summary>
    /// 活动规则
    /// </summary>
    public class CampaignRole
    {
        public DataSet GetByCampaignId(string campaignId)
        {
            return SqlHelper.ExecuteDataSet("select * from CampaignRole where CampaignId = cast(@CampaignId as integer)", SqlHelper.Param("@CampaignId", campaignId));
        }

        public DataSet GetByOrderId(string orderId)
        {
            return SqlHelper.ExecuteDataSet("select r.* from CampaignRole r join OrderCampaign o on o.CampaignId = r.CampaignId where o.OrderId = cast(@OrderId as bigint)",
                SqlHelper.Param("@OrderId", orderId));
        }
    }
}
