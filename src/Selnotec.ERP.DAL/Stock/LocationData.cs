/*
 * Reads and changes storage locations and the per-location stock kept in LocationStorage. Every
 * call goes through SqlHelper, so it joins an open unit of work when there is one. Moves call the
 * database function Location_Move and return its integer result unchanged, while
 * SaveLocationMoveLog writes a separate LocationMoveLog row. Methods that take a condition append
 * it as written after a where clause, so it must be empty or start with and.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL.Stock
{
    /// <summary>
    /// 货位
    /// </summary>
    public class LocationData
    {
        /// <summary>
        /// A missing row or a null Amount comes back as an empty string, because Convert.ToString
        /// turns both null and DBNull into one.
        /// </summary>
        public string GetAmountByLocationAndProduct(string locationNo, string productId)
        {
            return Convert.ToString(SqlHelper.ExecuteScalar("select Amount from LocationStorage where LocationNo = @LocationNo and ProductCode = @ProductCode",
                SqlHelper.Param("@LocationNo", locationNo), SqlHelper.Param("@ProductCode", productId)));
        }

        /// <summary>
        /// Lists only locations that hold a positive amount of the product and whose DistrictCode
        /// equals locationCity.
        /// </summary>
        public DataSet GetLocationDetailByProductAndCity(string productId, string locationCity)
        {
            return SqlHelper.ExecuteDataSet("select l.LocationNo, l.HouseCode, l.DistrictCode, l.BelongTo, l.LocationType, s.ProductCode, s.Amount from LocationStorage s " +
                "join Location l on l.LocationNo = s.LocationNo where s.ProductCode = @ProductCode and l.DistrictCode = @City and s.Amount > 0 order by l.LocationNo",
                SqlHelper.Param("@ProductCode", productId), SqlHelper.Param("@City", locationCity));
        }

        public DataSet GetLocationMoveLogByConditions(string condition)
        {
            return SqlHelper.ExecuteDataSet("select ID, ProductCode, LocationOut, LocationOutAmount, LocationOutBelongTo, LocationIn, LocationInAmount, LocationInBelongTo, MoveAmount, MoveMan, DistrictCode, MoveTime " +
                "from LocationMoveLog where 1 = 1 " + condition + " order by ID");
        }

        /// <summary>
        /// 空货位: index 0 全部, 1 整货位, 2 零货位
        /// </summary>
        public SqlDataReader LocationEmptyQuery(int index, string condition)
        {
            // index maps to LocationType as index - 1, so 1 selects type 0 and 2 selects type 1,
            // while 0 drops the type test. Locked locations are left out, and so is any location
            // holding a positive amount of any product. The caller must close the reader.
            return SqlHelper.ExecuteReader("select l.LocationNo, l.HouseCode, l.DistrictCode, l.BelongTo, l.LocationType from Location l " +
                "where not l.Locked and (@Index = 0 or l.LocationType = @Index - 1) and not exists (select 1 from LocationStorage s where s.LocationNo = l.LocationNo and s.Amount > 0) " +
                condition + " order by l.LocationNo", SqlHelper.Param("@Index", index));
        }

        public int LocationMove(bool realMove, string productId, string locationIn, string locationOut, int moveAmount, string moveMan)
        {
            // realMove and every other argument pass straight to Location_Move, and the scalar it
            // returns is converted to int.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select Location_Move(@Real, @ProductCode, @In, @Out, @Amount, @MoveMan)",
                SqlHelper.Param("@Real", realMove), SqlHelper.Param("@ProductCode", productId), SqlHelper.Param("@In", locationIn), SqlHelper.Param("@Out", locationOut),
                SqlHelper.Param("@Amount", moveAmount), SqlHelper.Param("@MoveMan", moveMan)));
        }

        /// <summary>
        /// 移出货位上该商品全部移入
        /// </summary>
        public int SmallLocationMove(bool realMove, string productId, string locationIn, string locationOut, string moveMan)
        {
            // Makes the same call as LocationMove, but passes null in the amount position and
            // takes no amount argument.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select Location_Move(@Real, @ProductCode, @In, @Out, null, @MoveMan)",
                SqlHelper.Param("@Real", realMove), SqlHelper.Param("@ProductCode", productId), SqlHelper.Param("@In", locationIn), SqlHelper.Param("@Out", locationOut),
                SqlHelper.Param("@MoveMan", moveMan)));
        }

        /// <summary>
        /// index 0 货位列表(带总数量), 1 货位商品明细
        /// </summary>
        public DataSet LocationPagingByCondition(int index, string condition, int pageSize, int pageNo, out int records, out int pages)
        {
            // Index 0 gives one row per location with its summed amount, or 0 when it has no
            // storage rows. Any other index joins LocationStorage, so empty locations drop out and
            // a location appears once per product.
            if (index == 0)
            {
                return SqlHelper.Paging("l.LocationNo, l.HouseCode, l.DistrictCode, l.BelongTo, l.LocationType, l.Locked, coalesce((select sum(Amount) from LocationStorage s where s.LocationNo = l.LocationNo), 0) Amount",
                    "Location l", "1 = 1 " + condition, "order by l.LocationNo", pageSize, pageNo, out records, out pages);
            }
            return SqlHelper.Paging("l.LocationNo, l.HouseCode, l.DistrictCode, l.BelongTo, l.LocationType, s.ProductCode, s.Amount",
                "Location l join LocationStorage s on s.LocationNo = l.LocationNo", "1 = 1 " + condition, "order by l.LocationNo, s.ProductCode", pageSize, pageNo, out records, out pages);
        }

        public void SaveLocationMoveLog(string productId, string locationOut, int locationOutAmount, string locationOutBelongTo, string locationIn, int locationInAmount, string locationInBelongTo, int moveAmount, string moveMan, string districtCode)
        {
            // The two BelongTo values and districtCode pass through coalesce, so those columns get
            // an empty string instead of a database null. The amounts are stored as given.
            SqlHelper.ExecuteNonQuery("insert into LocationMoveLog(ProductCode, LocationOut, LocationOutAmount, LocationOutBelongTo, LocationIn, LocationInAmount, LocationInBelongTo, MoveAmount, MoveMan, DistrictCode) " +
                "values(@ProductCode, @Out, @OutAmount, coalesce(@OutBelongTo, ''), @In, @InAmount, coalesce(@InBelongTo, ''), @MoveAmount, @MoveMan, coalesce(@DistrictCode, ''))",
                SqlHelper.Param("@ProductCode", productId), SqlHelper.Param("@Out", locationOut), SqlHelper.Param("@OutAmount", locationOutAmount), SqlHelper.Param("@OutBelongTo", locationOutBelongTo),
                SqlHelper.Param("@In", locationIn), SqlHelper.Param("@InAmount", locationInAmount), SqlHelper.Param("@InBelongTo", locationInBelongTo),
                SqlHelper.Param("@MoveAmount", moveAmount), SqlHelper.Param("@MoveMan", moveMan), SqlHelper.Param("@DistrictCode", districtCode));
        }
    }
}
