/*
 * Counts orders posted within a time range per status, with total price and freight, as one table
 * in a DataSet.
 */
using System;
using System.Data;

namespace Selnotec.ERP.DAL.Finance
{
    /// <summary>
    /// 财务统计
    /// </summary>
    public class FinanceStatistic
    {
        /// <summary>
        /// 期间内订单按状态统计
        /// </summary>
        public DataSet GetOrderStatistic(DateTime begin, DateTime end)
        {
            // between includes both end times; coalesce turns sums over no non-null values into 0.
            return SqlHelper.ExecuteDataSet("select Status as 状态, count(*) as 订单数, coalesce(sum(Price), 0) as 订单金额, coalesce(sum(TransferPrice), 0) as 运费"
                + " from OrderForm where PostTime between @Begin and @End group by Status order by Status",
                SqlHelper.Param("@Begin", begin), SqlHelper.Param("@End", end));
        }
    }
}
