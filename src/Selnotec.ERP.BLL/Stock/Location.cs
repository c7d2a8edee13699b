/*
 * Wraps LocationData for stock-location queries and moves, and converts some raw DAL results into
 * typed values. An amount lookup becomes an int, with -1 for anything unparsable, and move results
 * are mapped onto LocationMoveEnum through their string form.
 */
namespace Selnotec.ERP.BLL.Stock
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using Selnotec.ERP.DAL.Stock;

    public class Location
    {
        private LocationData mLocationData = new LocationData();

        public int GetAmountByLocationAndProduct(string locationNo, string productId)
        {
            int num = -1;
            string amount = this.mLocationData.GetAmountByLocationAndProduct(locationNo, productId);
            // int.TryParse sets num to 0 when parsing fails. The explicit reset is what makes a
            // null, empty or non-numeric DAL result come back as -1 instead of 0.
            if (!int.TryParse(amount, out num))
            {
                num = -1;
            }
            return num;
        }

        public DataTable GetLocationDetailByProductAndCity(string productId, string locationCity)
        {
            return this.mLocationData.GetLocationDetailByProductAndCity(productId, locationCity).Tables[0];
        }

        public DataTable GetLocationMoveLogByConditions(string condition)
        {
            return this.mLocationData.GetLocationMoveLogByConditions(condition).Tables[0];
        }

        public SqlDataReader LocationEmptyQuery(int index, string condition)
        {
            return this.mLocationData.LocationEmptyQuery(index, condition);
        }

        public LocationMoveEnum LocationMove(bool realMove, string productId, string locationIn, string locationOut, int moveAmount, string moveMan)
        {
            // Enum.Parse accepts the result's string as a name or a number. A DAL result of -4
            // gives "-4" and maps to OutAmountLessThanMove, a number with no matching member
            // yields an undefined enum value, and an unknown name throws ArgumentException.
            return (LocationMoveEnum) Enum.Parse(typeof(LocationMoveEnum), this.mLocationData.LocationMove(realMove, productId, locationIn, locationOut, moveAmount, moveMan).ToString());
        }

        public DataSet LocationPagingByCondition(int index, string condtion, int pageSize, int pageNo, out int records, out int pages)
        {
            return this.mLocationData.LocationPagingByCondition(index, condtion, pageSize, pageNo, out records, out pages);
        }

        public void SaveLocationMoveLog(string productId, string locationOut, int locationOutAmount, string locationOutBelongTo, string locationIn, int locationInAmount, string locationInBelongTo, int moveAmount, string moveMan, string districtCode)
        {
            this.mLocationData.SaveLocationMoveLog(productId, locationOut, locationOutAmount, locationOutBelongTo, locationIn, locationInAmount, locationInBelongTo, moveAmount, moveMan, districtCode);
        }

        public LocationMoveEnum SmallLocationMove(bool realMove, string productId, string locationIn, string locationOut, string moveMan)
        {
            // Maps its DAL result onto the enum the same way LocationMove does.
            return (LocationMoveEnum) Enum.Parse(typeof(LocationMoveEnum), this.mLocationData.SmallLocationMove(realMove, productId, locationIn, locationOut, moveMan).ToString());
        }

        /// <summary>
        /// Done (1) is the only positive code and NotExcuted is 0. Every other member is negative.
        /// </summary>
        public enum LocationMoveEnum
        {
            Failed = -9,
            CantMove = -7,
            DiffCity = -6,
            Done = 1,
            InNotExist = -1,
            NotExcuted = 0,
            OutAmountLessThanMove = -4,
            OutNotExist = -2,
            OutNoProduct = -3
        }
    }
}
