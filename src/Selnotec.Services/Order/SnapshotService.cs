/*
 * Stores order snapshots as rows of OrderSnapshot: Save serializes the whole SnapshotDTO to XML
 * and inserts a new row, and Confirm stamps ConfirmTime on the order's newest row, the one with
 * the highest SnapshotID.
 */
using System.IO;
using System.Xml.Serialization;
using Selnotec.ERP.DAL;
using Selnotec.Services.Order.DTO;

namespace Selnotec.Services.Order
{
    /// <summary>
    /// 订单快照以 XML 存入 OrderSnapshot 表
    /// </summary>
    public class SnapshotService : ISnapshotService
    {
        public void Save(SnapshotDTO snapshot)
        {
            XmlSerializer ser = new XmlSerializer(typeof(SnapshotDTO));
            using (StringWriter writer = new StringWriter())
            {
                // The whole DTO, OrderId, TimePoint and Status included, goes into Content besides
                // their own columns.
                ser.Serialize(writer, snapshot);
                // OrderId must parse as a long, or long.Parse throws before anything is inserted.
                SqlHelper.ExecuteNonQuery("insert into OrderSnapshot(FormCode, TimePoint, Status, Content) values(@FormCode, @TimePoint, @Status, @Content)",
                    SqlHelper.Param("@FormCode", long.Parse(snapshot.OrderId)), SqlHelper.Param("@TimePoint", snapshot.TimePoint),
                    SqlHelper.Param("@Status", snapshot.Status), SqlHelper.Param("@Content", writer.ToString()));
            }
        }

        /// <summary>
        /// 订单没有快照时抛出异常
        /// </summary>
        public void Confirm(string orderId)
        {
            // A second Confirm stamps the same newest row again; a Save after it adds a newer row
            // that the next Confirm picks.
            if (SqlHelper.ExecuteNonQuery("update OrderSnapshot set ConfirmTime = localtimestamp where SnapshotID = (select max(SnapshotID) from OrderSnapshot where FormCode = @FormCode)",
                SqlHelper.Param("@FormCode", long.Parse(orderId))) == 0)
            {
                throw new System.InvalidOperationException("订单" + orderId + "没有快照");
            }
        }
    }
}
