/*
 * Records which transfer (shipping) methods an area allows as AreaID/TransferID pairs in
 * AreaTransfer. There are single and bulk deletes by either key, and two read views: ListByAreaID
 * returns only the allowed methods, and ListByAreaIDNew returns every method with a flag.
 */
using System.Data;

namespace Selnotec.ERP.DAL
{
    /// <summary>
    /// 地区允许的发货方式
    /// </summary>
    public class AreaTransferData
    {
        public bool Add(string areaID, string transferID)
        {
            // When the insert hits a unique constraint, "on conflict do nothing" skips it and zero
            // rows are reported, so Add returns false for a pair that already exists.
            return SqlHelper.ExecuteNonQuery("insert into AreaTransfer(AreaID, TransferID) values(@AreaID, @TransferID) on conflict do nothing",
                SqlHelper.Param("@AreaID", areaID), SqlHelper.Param("@TransferID", transferID)) > 0;
        }

        public void Delete(string areaID, string transferID)
        {
            SqlHelper.ExecuteNonQuery("delete from AreaTransfer where AreaID = @AreaID and TransferID = @TransferID",
                SqlHelper.Param("@AreaID", areaID), SqlHelper.Param("@TransferID", transferID));
        }

        public void DelByAreaID(string areaID)
        {
            SqlHelper.ExecuteNonQuery("delete from AreaTransfer where AreaID = @AreaID", SqlHelper.Param("@AreaID", areaID));
        }

        public void DelByTransferID(string transferID)
        {
            SqlHelper.ExecuteNonQuery("delete from AreaTransfer where TransferID = @TransferID", SqlHelper.Param("@TransferID", transferID));
        }

        public DataSet ListByAreaID(string areaID)
        {
            // Inner joins drop any pair whose Transfer or Area row is absent, so the result can be
            // shorter than the raw AreaTransfer rows.
            return SqlHelper.ExecuteDataSet("select at.AreaID, a.AreaName, t.TransferID, t.TransferWay, t.TransferPrice from AreaTransfer at "
                + "join Transfer t on t.TransferID = at.TransferID join Area a on a.AreaID = at.AreaID where at.AreaID = @AreaID order by t.TransferID",
                SqlHelper.Param("@AreaID", areaID));
        }

        /// <summary>
        /// 所有发货方式, 并标出该地区是否允许
        /// </summary>
        public DataSet ListByAreaIDNew(string areaID)
        {
            // The area test sits in the join condition rather than a where clause, so every
            // Transfer row survives; IsSelected is false where the left join found no match.
            return SqlHelper.ExecuteDataSet("select t.TransferID, t.TransferWay, t.TransferPrice, at.AreaID is not null as IsSelected from Transfer t "
                + "left join AreaTransfer at on at.TransferID = t.TransferID and at.AreaID = @AreaID order by t.TransferID",
                SqlHelper.Param("@AreaID", areaID));
        }
    }
}
