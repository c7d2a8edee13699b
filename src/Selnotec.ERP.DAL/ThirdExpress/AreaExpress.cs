/*
 * Stores and looks up the delivery time limit for a pair of area and express company, with one
 * insert per pair and one reader query that returns LimitTime.
 */
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL.ThirdExpress
{
    /// <summary>
    /// 地区与快递公司的配送时限
    /// </summary>
    public class AreaExpress
    {
        public void Add(string areaID, int expressCompanyID, int limitTime)
        {
            SqlHelper.ExecuteNonQuery("insert into AreaExpress(AreaID, ExpressCompanyID, LimitTime) values(@AreaID, @ExpressCompanyID, @LimitTime)",
                SqlHelper.Param("@AreaID", areaID), SqlHelper.Param("@ExpressCompanyID", expressCompanyID), SqlHelper.Param("@LimitTime", limitTime));
        }

        public SqlDataReader View(string areaID, int expressCompanyID)
        {
            // Returns an open reader over the LimitTime values for the pair; the caller must read
            // it and close it.
            return SqlHelper.ExecuteReader("select LimitTime from AreaExpress where AreaID = @AreaID and ExpressCompanyID = @ExpressCompanyID",
                SqlHelper.Param("@AreaID", areaID), SqlHelper.Param("@ExpressCompanyID", expressCompanyID));
        }
    }
}
