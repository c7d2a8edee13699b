/*
 * Keeps one storehouse code per area. Edit upserts on AreaID, so a second call for the same area
 * replaces its HouseCode. GetStorehouse reads it back, and a null scalar becomes an empty string
 * through Convert.ToString.
 */
using System;

namespace Selnotec.ERP.DAL
{
    public class AreaStorehouse
    {
        public void Edit(string areaID, string houseCode)
        {
            SqlHelper.ExecuteNonQuery("insert into AreaStorehouse(AreaID, HouseCode) values(@AreaID, @HouseCode) on conflict (AreaID) do update set HouseCode = excluded.HouseCode",
                SqlHelper.Param("@AreaID", areaID), SqlHelper.Param("@HouseCode", houseCode));
        }

        public string GetStorehouse(string areaID)
        {
            return Convert.ToString(SqlHelper.ExecuteScalar("select HouseCode from AreaStorehouse where AreaID = @AreaID", SqlHelper.Param("@AreaID", areaID)));
        }
    }
}
