/*
 * Report statistics for the business layer; every method reads through one data-layer Stat held by
 * this instance. Most return its DataTable, or the first table of its DataSet. A few add work on
 * top: date ranges are widened to whole days and suit ids are matched to promotion names.
 * After-sales counts and amounts are totalled from the returned rows, total rows are appended to
 * delivery statistics, and category codes are turned into a lookup table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Selnotec.Services.Promotions.DTO;

namespace Selnotec.ERP.BLL.Report
{
	public class Stat
	{
        /// <summary>
        /// Each BLL Stat creates its own data-layer Stat. The fully qualified name is needed
        /// because both classes are called Stat.
        /// </summary>
        private Selnotec.ERP.DAL.Report.Stat mData = new Selnotec.ERP.DAL.Report.Stat();
        #region 统计相关的业务
		/// <summary>
		/// 发货金额统计
		/// </summary>
		/// <param name="beginTime"></param>
		/// <param name="endTime"></param>
		/// <returns></returns>
        public decimal GetSentOrderCost(DateTime beginTime, DateTime endTime, out int orders, out decimal sum)
        {
            // Widens the range to whole days. A begin time of 14:30 becomes 00:00:00 of that day,
            // and the end time becomes 23:59:59 of its day, so the data layer sees both full days.
            beginTime = DateTime.Parse(beginTime.ToString("yyyy-MM-dd 0:0:0"));
            endTime = DateTime.Parse(endTime.ToString("yyyy-MM-dd 23:59:59"));
            return mData.GetSentOrderCost(beginTime, endTime, out orders, out sum);
        }

        /// <summary>
        /// Returns null when the data layer returns null. Otherwise column 1 of each row is
        /// overwritten with the suit name found for the id in column 0, and rows left with an empty
        /// 套装名称 value are removed. With a null suits list every looked-up name is empty.
        /// </summary>
        public DataTable StatSuitSalesData(DateTime beginTime, DateTime endTime, IList<CustomSuitPromotionDTO> suits, bool validOrderOnly)
        {
            DataTable dt = mData.StatSuitSalesData(beginTime, endTime, validOrderOnly);
            if (dt != null)
            {
                foreach (DataRow row in dt.Rows)
                {
                    row[1] = getSuitName(row[0].ToString(), suits);
                }
                //删除没有找到套装的记录
                DataRow[] rows = dt.Select("套装名称=''");
                foreach (DataRow row in rows)
                    dt.Rows.Remove(row);
            }
            return dt;
        }

        /// <summary>
        /// Linear search through the promotions, where the first one whose Id equals suitId
        /// supplies the name. Id and Name are read through IPromotionDTO. A null list or no match
        /// yields an empty string, which StatSuitSalesData treats as not found.
        /// </summary>
        private string getSuitName(string suitId, IList<CustomSuitPromotionDTO> suits)
        {
            if (suits == null)
                return string.Empty;
            foreach (CustomSuitPromotionDTO suit in suits)
            {
                if (((IPromotionDTO)suit).Id == suitId)
                    return ((IPromotionDTO)suit).Name;
            }
            return string.Empty;
        }
        #endregion
        public List<string[]> GetSummary2(DateTime beginTime, DateTime endTime)
        {
            return mData.GetSummary(beginTime, endTime);
        }
        public DataTable AreaStat(DateTime beginTime, DateTime endTime)
        {
            // Like most wrappers below, this hands back only the first table of the data layer's
            // DataSet.
            return mData.GetAreaOrderStat(beginTime, endTime).Tables[0];
        }
        public DataTable CityStat(DateTime beginTime, DateTime endTime)
        {
            return mData.GetCityOrderStat(beginTime, endTime).Tables[0];
        }
        public DataTable MediaStat(DateTime beginTime, DateTime endTime)
        {
            return mData.GetOrderByMedia(beginTime, endTime).Tables[0];
        }
        public DataTable CategoryStat(DateTime beginTime, DateTime endTime)
        {
            return mData.GetProductCategoryStat(beginTime, endTime).Tables[0];
        }
        public DataTable ShirtStat(DateTime beginTime, DateTime endTime)
        {
            return mData.GetShirtStat(beginTime, endTime).Tables[0];
        }
        public DataTable PantsStat(DateTime beginTime, DateTime endTime)
        {
            return mData.GetPantsStat(beginTime, endTime).Tables[0];
        }
        public DataTable PantsStatAllOrders(DateTime beginTime, DateTime endTime)
        {
            return mData.GetPantsStatAllOrders(beginTime, endTime).Tables[0];
        }
        public DataTable GetSuitStat(DateTime beginTime, DateTime endTime)
        {
            // GetSuitStat and GetSuitStatAllOrders return the data layer's DataTable directly
            // rather than the first table of a DataSet.
            return mData.GetSuitStat(beginTime, endTime);
        }
        public DataTable StatAllOrderByBrand(DateTime beginTime, DateTime endTime)
        {
            return mData.StatAllOrderByBrand(beginTime, endTime).Tables[0];
        }

        public DataTable StatValidOrderByBrand(DateTime beginTime, DateTime endTime)
        {
            return mData.StatValidOrderByBrand(beginTime, endTime).Tables[0];
        }
        public DataTable GetAreaAllOrderStat(DateTime beginTime, DateTime endTime)
        {
            return mData.GetAreaAllOrderStat(beginTime, endTime).Tables[0];
        }

        public DataTable GetCityAllOrderStat(DateTime beginTime, DateTime endTime)
        {
            return mData.GetCityAllOrderStat(beginTime, endTime).Tables[0];
        }
        public DataTable GetProductCategoryAllStat(DateTime beginTime, DateTime endTime)
        {
            return mData.GetProductCategoryAllStat(beginTime, endTime).Tables[0];
        }
        public DataTable GetAllOrderByMedia(DateTime beginTime, DateTime endTime)
        {
            return mData.GetAllOrderByMedia(beginTime, endTime).Tables[0];
        }
        public DataTable GetShirtStatAllOrders(DateTime beginTime, DateTime endTime)
        {
            return mData.GetShirtStatAllOrders(beginTime, endTime).Tables[0];
        }
        public DataTable GetSuitStatAllOrders(DateTime beginTime, DateTime endTime)
        {
            return mData.GetSuitStatAllOrders(beginTime, endTime);
        }
        public DataTable GetHotSales(DateTime beginTime,DateTime endTime,int rows)
        {
            return mData.GetHotSales(beginTime,endTime,rows);
        }
        public DataTable GetValidHotSales(DateTime beginTime, DateTime endTime, int rows)
        {
            return mData.GetValidHotSales(beginTime, endTime, rows);
        }
        public DataTable GetCSReport(DateTime beginTime, DateTime endTime)
        {
            DataSet ds= mData.CSReport(beginTime, endTime);
            // A missing DataSet, or one with no tables, gives null rather than an exception, so
            // callers must check for null.
            if (ds == null || ds.Tables == null || ds.Tables.Count <= 0)
            {
                return null;
            }
            else
            {
                return ds.Tables[0];
            }
        }
        /// <summary>
        /// Same null handling as the two-date overload; condition, groupBy and dept go straight to
        /// the data layer.
        /// </summary>
        public DataTable GetCSReport(DateTime startDate, DateTime endDate, string condition, string groupBy,string dept)
        {
            DataSet ds = mData.CSReport(startDate, endDate, condition, groupBy, dept);
            if (ds == null || ds.Tables == null || ds.Tables.Count <= 0)
            {
                return null;
            }
            else
            {
                return ds.Tables[0];
            }
        }
        /// <summary>
        /// The data layer fills orders, ordersSum and changeOut; the rest are derived here from the
        /// returned DataSet, which must hold at least three tables. Rows of table 0 are split by
        /// ReturnsType. Type 0 counts as returns, summed on ReturnMoney; types 2 and 1 count as
        /// rejects and changes, both summed on CanReturnMoney. Table 2 gives changeOutSum as the
        /// sum of Amount times SellPrice, so a row with Amount 3 and SellPrice 50 adds 150. The
        /// DataSet is returned as is.
        /// </summary>
        public DataSet AfterSalesView(DateTime beginTime, DateTime endTime, out int orders, out int ordersSum, out int returns, out decimal returnsSum, out int rejects, out decimal rejectsSum, out int changes, out decimal changesSum, out int changeOut, out decimal changeOutSum)
        {
            DataSet ds = mData.AfterSalesView(beginTime, endTime, out orders, out ordersSum, out changeOut);
            DataRow[] rets = ds.Tables[0].Select("ReturnsType=0");
            returns = rets.Length;
            returnsSum = 0;
            foreach (DataRow row in rets)
            {
                // Convert.ToDecimal throws on DBNull, so every selected row needs a value in the
                // summed column.
                returnsSum += Convert.ToDecimal(row["ReturnMoney"]);
            }
            DataRow[] rejs = ds.Tables[0].Select("ReturnsType=2");
            rejects = rejs.Length;
            rejectsSum = 0;
            foreach (DataRow row in rejs)
            {
                rejectsSum += Convert.ToDecimal(row["CanReturnMoney"]);
            }
            DataRow[] chgs = ds.Tables[0].Select("ReturnsType=1");
            changes = chgs.Length;
            changesSum = 0;
            foreach (DataRow row in chgs)
            {
                changesSum += Convert.ToDecimal(row["CanReturnMoney"]);
            }
            changeOutSum = 0;
            // changeOut is a count supplied by the data layer, while changeOutSum is computed here
            // from the rows of table 2.
            foreach (DataRow row in ds.Tables[2].Rows)
            {
                changeOutSum += Convert.ToDecimal(row["Amount"]) * Convert.ToDecimal(row["SellPrice"]);
            }
            return ds;
        }
        public DataSet RepetitiousChangeView(DateTime beginTime, DateTime endTime)
        {
            return mData.RepetitiousChangeView(beginTime, endTime);
        }
        /// <summary>
        /// Sums columns 1 to 6 over every row and appends a row labelled 合计 with those totals; rows
        /// with 10 and 5 in column 1 give 15 there. The unboxing casts require each of those
        /// columns to hold decimal values, or an InvalidCastException is thrown.
        /// </summary>
        public DataTable GetDAPStat(DateTime beginTime, DateTime endTime)
        {
            DataTable dt = mData.GetDAPStat(beginTime, endTime).Tables[0];
            decimal sumOrder = 0;
            decimal sumunSupport = 0;
            decimal sumFail = 0;
            decimal sumSign = 0;
            decimal sumConfirm = 0;
            decimal sumReturn = 0;
            foreach (DataRow row in dt.Rows)
            {
                sumOrder += (decimal)row[1];
                sumunSupport += (decimal)row[2];
                sumFail += (decimal)row[3];
                sumSign += (decimal)row[4];
                sumConfirm += (decimal)row[5];
                sumReturn += (decimal)row[6];
            }
            // The totals row is added after the loop, so it is not counted in its own sums.
            dt.Rows.Add(new object[] { "合计", sumOrder, sumunSupport, sumFail, sumSign, sumConfirm, sumReturn });
            return dt;
        }
        /// <summary>
        /// Builds the same totals row as GetDAPStat, with one adjustment first.
        /// </summary>
        public DataTable GetCODStat(DateTime beginTime, DateTime endTime)
        {
            DataTable dt = mData.GetCODStat(beginTime, endTime).Tables[0];
            decimal sumOrder = 0;
            decimal sumunSupport = 0;
            decimal sumFail = 0;
            decimal sumSign = 0;
            decimal sumConfirm = 0;
            decimal sumReturn = 0;
            foreach (DataRow row in dt.Rows)
            {
                // A negative value in column 2 zeroes both columns 2 and 3 of that row before
                // summing. A row holding -3 and 7 shows 0 and 0 and adds nothing to either total,
                // and the zeroed values stay in the returned row.
                if ((decimal)row[2] < 0)
                {
                    row[2] = 0;
                    row[3] = 0;
                }
                sumOrder += (decimal)row[1];
                sumunSupport += (decimal)row[2];
                sumFail += (decimal)row[3];
                sumSign += (decimal)row[4];
                sumConfirm += (decimal)row[5];
                sumReturn += (decimal)row[6];
            }
            dt.Rows.Add(new object[] { "合计", sumOrder, sumunSupport, sumFail, sumSign, sumConfirm, sumReturn });
            return dt;
        }
        public string GetProductForecast(string productCode, int purchaseAmount, string purchaseTime, DateTime t1, DateTime t2)
        {
            return mData.GetProductForecast(productCode, purchaseAmount, purchaseTime, t1, t2);
        }
        public DataSet GetCategoryStocksStat(DateTime time)
        {
            return mData.GetCategoryStocksStat(time);
        }
        public DataTable GetRedeploySuggestion(DateTime date)
        {
            return mData.GetRedeploySuggestion(date);
        }
        public DataTable GetGiftCardUsage(string batchId)
        {
            return mData.GetGiftCardUsage(batchId);
        }
        /// <summary>
        /// 退换货的业务量及支持量统计
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <param name="isContainsSerialName"></param>
        /// <returns></returns>
        public DataTable GetReturnReplaceProductsStat(DateTime begin, DateTime end, string queryString, bool isContainsSerialName, bool isByMonth,bool isOld)
        {
            // isOld chooses the older data-layer query; false uses
            // GetReturnReplaceProductsStatForNew with the same arguments.
            if (isOld)
            {
                return mData.GetReturnReplaceProductsStat(begin, end, queryString, isContainsSerialName, isByMonth);
            }
            else
            {
                return mData.GetReturnReplaceProductsStatForNew(begin, end, queryString, isContainsSerialName, isByMonth);
            }
        }
        /// <summary>
        /// “退换货的业务量及支持量”发货的统计
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public DataTable GetSendProductAmount(DateTime begin, DateTime end, string buildOrderForm, string queryString, bool isContainsSerialName, bool isByMonth,bool isNew)
        {
            // The flag here runs the other way from GetReturnReplaceProductsStat: true selects the
            // ForNew query.
            if (isNew)
            {
                return mData.GetSendProductAmountForNew(begin, end, buildOrderForm, queryString, isContainsSerialName, isByMonth);
            }
            else
            {
                return mData.GetSendProductAmount(begin, end, buildOrderForm, queryString, isContainsSerialName, isByMonth);
            }
        }
        /// <summary>
        /// Lookup lists for store houses, brands and return reasons are returned just as the data
        /// layer gives them.
        /// </summary>
        public DataTable GetAllStoreHouse()
        {
            return mData.GetAllStoreHouse();
        }
        public DataTable GetAllBrand()
        {
            return mData.GetAllBrand();
        }
        public DataTable GetReturnReason()
        {
            return mData.GetReturnReason();
        }
        public DataTable GetReturnReasonForAddReason()
        {
            return mData.GetReturnReasonForAddReason();
        }
        public List<string[]> GetReturnReplaceBaseStat(DateTime beginTime,DateTime endTime)
        {
            return mData.GetReturnReplaceBaseStat(beginTime, endTime);
        }
        #region 退换货大类名称维护
        //获取大类代码和名称的对应
        public Hashtable GetCategoryCodeAndName()
        {
            // Builds a code-to-name lookup from the Categorycode and CategoryName columns.
            // Hashtable.Add throws ArgumentException on a repeated code, so each code must appear
            // once. DBNull values become empty strings through ToString.
            System.Data.DataTable dt = mData.GetCategoryCodeAndName();
            Hashtable ht = new Hashtable();
            foreach (DataRow dr in dt.Rows)
            {
                ht.Add(dr["Categorycode"].ToString(), dr["CategoryName"].ToString());
            }
            return ht;
        }
        #endregion
        /// <summary>
        /// 退换货业务量统计
        /// </summary>
        /// <param name="end"></param>
        /// <param name="byDayOrByWeek">0天1按周</param>
        /// <param name="employeeNo">员工编号</param>
        /// <returns></returns>
        public DataTable GetReturnReplaceStatForPerson(DateTime end, int byDayOrByWeek, string employeeNo)
        {
            // A null or empty employeeNo passes mode 0 and any other value passes mode 1;
            // employeeNo itself is passed through in both cases.
            return (employeeNo == null || employeeNo == "") ? mData.GetReturnReplaceStatForPerson(end, byDayOrByWeek, 0, employeeNo) : mData.GetReturnReplaceStatForPerson(end, byDayOrByWeek, 1, employeeNo);
        }
        /// <summary>
        /// 退换货业务量统计
        /// </summary>
        /// <param name="end"></param>
        /// <param name="byDayOrByWeek"></param>
        /// <returns></returns>
        public DataTable GetReturnReplaceStatForTotal(DateTime end, int byDayOrByWeek)
        {
            return mData.GetReturnReplaceStatForTotal(end, byDayOrByWeek);
        }
        /// <summary>
        /// 按品牌的小时销售统计
        /// </summary>
        /// <param name="date">不需要时间</param>
        /// <returns></returns>
        public DataTable GetBrandHourlySalesData(DateTime date)
        {
            // Passes the date through unchanged; unlike GetSentOrderCost, nothing here trims it to
            // the day.
            return mData.GetBrandHourlySalesData(date);
        }

    }
}
