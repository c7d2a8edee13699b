/*
 * Loads one row of order and user totals for a date range into this object's properties.
 * Product-sales queries and hourly data are passed straight through to the reporting data layer.
 * All instances share one static data-layer object. Only GetSummary writes the properties, so they
 * read 0 until it has run on a row. GetHourlySales is static and needs no instance; the
 * product-sales queries are instance methods that read no instance state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Selnotec.ERP.DAL.Report;
using Selnotec.ERP.Common.Data;

namespace Selnotec.ERP.BLL.Report
{
    public class Report
    {
        /// <summary>
        /// Static and shared by every Report instance and by GetHourlySales; readonly keeps the
        /// reference from being reassigned after type initialisation.
        /// </summary>
        private static readonly Selnotec.ERP.DAL.Report.Report mData = new Selnotec.ERP.DAL.Report.Report();
        /// <summary>
        /// 获取汇总指标(根据指定日期)
        /// </summary>
        public void GetSummary(DateTime beginTime, DateTime endTime)
        {
            // The date range goes to the data layer unchanged, and the using block disposes the
            // reader when the properties are filled or a conversion throws.
            using (IDataReader dr = mData.GetSummary(beginTime,endTime))
            {
                // Only the first row is read; any further rows are ignored. If the query returns
                // no row, every property keeps the value it had before the call, so on a reused
                // instance the previous range's figures remain.
                if (dr.Read())
                {
                    // Each property reads the column of the same name; a null or DBNull column
                    // becomes 0, so a missing figure and a real zero look the same afterwards.
                    Users = GetIntValueFromDataReader(dr, "Users");
                    PUsers = GetIntValueFromDataReader(dr, "PUsers");
                    CUsers = GetIntValueFromDataReader(dr, "CUsers");
                    NetUsers = GetIntValueFromDataReader(dr, "NetUsers");
                    CallUsers = GetIntValueFromDataReader(dr, "CallUsers");

                    // The New-suffixed columns mirror the five user counts above and fill their
                    // own properties the same way.
                    UsersNew = GetIntValueFromDataReader(dr, "UsersNew");
                    PUsersNew = GetIntValueFromDataReader(dr, "PUsersNew");
                    CUsersNew = GetIntValueFromDataReader(dr, "CUsersNew");
                    NetUsersNew = GetIntValueFromDataReader(dr, "NetUsersNew");
                    CallUsersNew = GetIntValueFromDataReader(dr, "CallUsersNew");

                    // Counts go through the int helper and amounts through the decimal helper;
                    // reading a money column with the int helper would round it, for example 12.5
                    // to 12 through Convert.ToInt32.
                    Orders = GetIntValueFromDataReader(dr, "Orders");
                    OrdersSum = GetDecimalValueFromDataReader(dr, "OrdersSum");
                    OrdersCost = GetDecimalValueFromDataReader(dr, "OrdersCost");
                    OrdersSell = GetDecimalValueFromDataReader(dr, "OrdersSell");

                    SentOrders = GetIntValueFromDataReader(dr, "SentOrders");
                    SentOrdersSum = GetDecimalValueFromDataReader(dr, "SentOrdersSum");
                    SentOrdersCost = GetDecimalValueFromDataReader(dr, "SentOrdersCost");
                    SentOrdersSell = GetDecimalValueFromDataReader(dr, "SentOrdersSell");

                    // POrders and COrders each come as a count column plus a Sum column; only the
                    // total and Sent groups also carry Cost and Sell.
                    POrders = GetIntValueFromDataReader(dr, "POrders");
                    POrdersSum = GetDecimalValueFromDataReader(dr, "POrdersSum");
                    
                    COrders = GetIntValueFromDataReader(dr, "COrders");
                    COrdersSum = GetDecimalValueFromDataReader(dr, "COrdersSum");

                    // The FromNet and FromCall groups each read a base pair, then P-suffixed and
                    // C-suffixed pairs, in that order.
                    FromNet = GetIntValueFromDataReader(dr, "FromNet");
                    FromNetSum = GetDecimalValueFromDataReader(dr, "FromNetSum");

                    FromNetP = GetIntValueFromDataReader(dr, "FromNetP");
                    FromNetPSum = GetDecimalValueFromDataReader(dr, "FromNetPSum");

                    FromNetC = GetIntValueFromDataReader(dr, "FromNetC");
                    FromNetCSum = GetDecimalValueFromDataReader(dr, "FromNetCSum");

                    FromCall = GetIntValueFromDataReader(dr, "FromCall");
                    FromCallSum = GetDecimalValueFromDataReader(dr, "FromCallSum");

                    FromCallP = GetIntValueFromDataReader(dr, "FromCallP");
                    FromCallPSum = GetDecimalValueFromDataReader(dr, "FromCallPSum");

                    FromCallC = GetIntValueFromDataReader(dr, "FromCallC");
                    FromCallCSum = GetDecimalValueFromDataReader(dr, "FromCallCSum");

                    // The return, change, change-in and reject figures follow the same
                    // count-and-sum pattern, each from its own columns.
                    ReturnOrders = GetIntValueFromDataReader(dr, "ReturnOrders");
                    ReturnSum = GetDecimalValueFromDataReader(dr, "ReturnSum");

                    ChangeOrders = GetIntValueFromDataReader(dr, "ChangeOrders");
                    ChangeSum = GetDecimalValueFromDataReader(dr, "ChangeSum");

                    ChangeIn = GetIntValueFromDataReader(dr, "ChangeIn");
                    ChangeInSum = GetDecimalValueFromDataReader(dr, "ChangeInSum");

                    RejectOrders = GetIntValueFromDataReader(dr, "RejectOrders");
                    RejectSum = GetDecimalValueFromDataReader(dr, "RejectSum");

                    // These two column names start with a lower-case n, unlike the property names;
                    // whether the lookup ignores case depends on the reader implementation.
                    NotypeReturn = GetIntValueFromDataReader(dr, "notypeReturn");
                    NotypeReturnSum = GetDecimalValueFromDataReader(dr, "notypeReturnSum");


                }
            }
        }
        /// <summary>
        /// Returns 0 for null or DBNull. Otherwise Convert.ToInt32 converts the value, rounding a
        /// fractional decimal to the nearest even integer (2.5 gives 2, 3.5 gives 4) and throwing
        /// OverflowException above Int32.MaxValue.
        /// </summary>
        private static int GetIntValueFromDataReader(IDataReader dr, string column)
        {
            // The column is looked up by name up to three times; null covers a reader that yields
            // null and DBNull covers a SQL NULL.
            return dr[column] != null && (dr[column] != DBNull.Value) ? Convert.ToInt32(dr[column]) : 0;
        }

        /// <summary>
        /// Uses the same null and DBNull rule as the int helper and returns 0.0M; other values go
        /// through Convert.ToDecimal, so a double 1.1 becomes 1.1M.
        /// </summary>
        private static decimal GetDecimalValueFromDataReader(IDataReader dr, string column)
        {
            return (dr[column] != null && (dr[column] != DBNull.Value))
                ? Convert.ToDecimal(dr[column]) : 0.0M;
        }
        /// <summary>
        /// 获取当天每小时的销售数据
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static DataTable GetHourlySales(DateTime date)
        {
            // Static, so callers need no instance; only the first table of the returned DataSet is
            // used, and Tables[0] throws if the set has no tables.
            return mData.GetHourlyOrders(date).Tables[0];
        }
        #region 按渠道统计
        /// <summary>
        /// 分资金渠道统计
        /// </summary>
        /// <param name="pager"></param>
        /// <param name="productId"></param>
        /// <param name="categoryId"></param>
        /// <param name="properties"></param>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <param name="categoryIds"></param>
        /// <param name="brandIds"></param>
        /// <returns></returns>
        public DataTable QueryProductSalesByPager(PagingInfo pager
            , string productId
            , int categoryId
            , Dictionary<int, int> properties
            , DateTime beginTime
            , DateTime endTime
            , IList<string> categoryIds
            , IList<string> brandIds)
        {
            // Forwards every argument unchanged, including the pager, the property filter
            // dictionary and both id lists; no instance state is read or written.
            return mData.QueryProductSalesByPager(pager,productId, categoryId, properties, beginTime, endTime, categoryIds, brandIds);
        }
        /// <summary>
        /// 查询渠道统计结果
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="categoryId"></param>
        /// <param name="properties"></param>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <param name="categoryIds"></param>
        /// <param name="brandIds"></param>
        /// <returns></returns>
        public DataTable QueryProductSales(string productId
            , int categoryId
            , Dictionary<int, int> properties
            , DateTime beginTime
            , DateTime endTime,
            IList<string> categoryIds
            , IList<string> brandIds)
        {
            // Takes the same filters as the paged query but no pager, and returns the data layer's
            // table as is.
            return mData.QueryProductSales(productId, categoryId, properties, beginTime, endTime, categoryIds, brandIds);
        }
        #endregion
        #region 日统计指标
        #region properties
        /// <summary>
        /// GetSummary never sets DateNo, so it holds only what a caller assigns.
        /// </summary>
        private string mDateNo;
        /// <summary>
        /// 日期
        /// </summary>
        public string DateNo
        {
            get { return mDateNo; }
            set { mDateNo = value; }
        }

        /// <summary>
        /// Like every count below, GetSummary fills it from the column of the same name, and it
        /// stays 0 until then.
        /// </summary>
        private int mUsers;
        /// <summary>
        /// 订购用户数
        /// </summary>
        public int Users
        {
            get { return mUsers; }
            set { mUsers = value; }
        }

        private int mPUsers;
        /// <summary>
        /// 电话订购用户
        /// </summary>
        public int PUsers
        {
            get { return mPUsers; }
            set { mPUsers = value; }
        }

        private int mCUsers;
        /// <summary>
        /// 呼叫中心订购用户
        /// </summary>
        public int CUsers
        {
            get { return mCUsers; }
            set { mCUsers = value; }
        }

        private int mNetUsers;
        /// <summary>
        /// 网上订购用户
        /// </summary>
        public int NetUsers
        {
            get { return mNetUsers; }
            set { mNetUsers = value; }
        }

        private int mCallUsers;
        /// <summary>
        /// 上门订购用户
        /// </summary>
        public int CallUsers
        {
            get { return mCallUsers; }
            set { mCallUsers = value; }
        }

        /// <summary>
        /// The five New counts are read right after the five user counts, from columns with a New
        /// suffix.
        /// </summary>
        private int mUsersNew;
        /// <summary>
        /// 新增订购用户数
        /// </summary>
        public int UsersNew
        {
            get { return mUsersNew; }
            set { mUsersNew = value; }
        }

        private int mPUsersNew;
        /// <summary>
        /// 新增电话订购用户
        /// </summary>
        public int PUsersNew
        {
            get { return mPUsersNew; }
            set { mPUsersNew = value; }
        }

        private int mCUsersNew;
        /// <summary>
        /// 新增呼叫中心订购用户
        /// </summary>
        public int CUsersNew
        {
            get { return mCUsersNew; }
            set { mCUsersNew = value; }
        }

        private int mNetUsersNew;
        /// <summary>
        /// 新增网上订购用户
        /// </summary>
        public int NetUsersNew
        {
            get { return mNetUsersNew; }
            set { mNetUsersNew = value; }
        }

        private int mCallUsersNew;
        /// <summary>
        /// 新增上门订购用户
        /// </summary>
        public int CallUsersNew
        {
            get { return mCallUsersNew; }
            set { mCallUsersNew = value; }
        }

        /// <summary>
        /// Orders and the decimal totals that follow are set together from one row, so they
        /// describe the same date range.
        /// </summary>
        private int mOrders;
        /// <summary>
        /// 订单数
        /// </summary>
        public int Orders
        {
            get { return mOrders; }
            set { mOrders = value; }
        }

        private decimal mOrdersSum;
        /// <summary>
        /// 订单总额
        /// </summary>
        public decimal OrdersSum
        {
            get { return mOrdersSum; }
            set { mOrdersSum = value; }
        }

        /// <summary>
        /// This class computes nothing from OrdersCost and OrdersSell; any figure derived from them
        /// is worked out by the caller.
        /// </summary>
        private decimal mOrdersCost;
        /// <summary>
        /// 总成本
        /// </summary>
        public decimal OrdersCost
        {
            get { return mOrdersCost; }
            set { mOrdersCost = value; }
        }

        private decimal mOrdersSell;
        /// <summary>
        /// 总售价
        /// </summary>
        public decimal OrdersSell
        {
            get { return mOrdersSell; }
            set { mOrdersSell = value; }
        }

        /// <summary>
        /// The Sent properties mirror Orders, OrdersSum, OrdersCost and OrdersSell, each read from
        /// its own Sent-prefixed column.
        /// </summary>
        private int mSentOrders;
        /// <summary>
        /// 已发送订单总数
        /// </summary>
        public int SentOrders
        {
            get { return mSentOrders; }
            set { mSentOrders = value; }
        }

        private decimal mSentOrdersSum;
        /// <summary>
        /// 已发送订单总额
        /// </summary>
        public decimal SentOrdersSum
        {
            get { return mSentOrdersSum; }
            set { mSentOrdersSum = value; }
        }

        private decimal mSentOrdersCost;
        /// <summary>
        /// 已发送订单总成本
        /// </summary>
        public decimal SentOrdersCost
        {
            get { return mSentOrdersCost; }
            set { mSentOrdersCost = value; }
        }

        private decimal mSentOrdersSell;
        /// <summary>
        /// 已发送订单总售价
        /// </summary>
        public decimal SentOrdersSell
        {
            get { return mSentOrdersSell; }
            set { mSentOrdersSell = value; }
        }

        /// <summary>
        /// The POrders and COrders pairs have only a count and a sum, with no cost or sell figures.
        /// </summary>
        private int mPOrders;
        /// <summary>
        /// 电话订单数
        /// </summary>
        public int POrders
        {
            get { return mPOrders; }
            set { mPOrders = value; }
        }

        private decimal mPOrdersSum;
        /// <summary>
        /// 电话订单总额
        /// </summary>
        public decimal POrdersSum
        {
            get { return mPOrdersSum; }
            set { mPOrdersSum = value; }
        }

        private int mCOrders;
        /// <summary>
        /// 呼叫中心订单数
        /// </summary>
        public int COrders
        {
            get { return mCOrders; }
            set { mCOrders = value; }
        }

        private decimal mCOrdersSum;
        /// <summary>
        /// 呼叫中心订单总额
        /// </summary>
        public decimal COrdersSum
        {
            get { return mCOrdersSum; }
            set { mCOrdersSum = value; }
        }

        /// <summary>
        /// The FromNet and FromCall families each hold a base pair plus P and C variants; this
        /// class does not check that the variants add up to the base.
        /// </summary>
        private int mFromNet;
        /// <summary>
        /// 网上订单数
        /// </summary>
        public int FromNet
        {
            get { return mFromNet; }
            set { mFromNet = value; }
        }

        private decimal mFromNetSum;
        /// <summary>
        /// 网上订单总额
        /// </summary>
        public decimal FromNetSum
        {
            get { return mFromNetSum; }
            set { mFromNetSum = value; }
        }

        private int mFromNetP;
        /// <summary>
        /// 网上电话订单数
        /// </summary>
        public int FromNetP
        {
            get { return mFromNetP; }
            set { mFromNetP = value; }
        }

        private decimal mFromNetPSum;
        /// <summary>
        /// 网上电话订单总额
        /// </summary>
        public decimal FromNetPSum
        {
            get { return mFromNetPSum; }
            set { mFromNetPSum = value; }
        }

        private int mFromNetC;
        /// <summary>
        /// 网上呼叫中心订单数
        /// </summary>
        public int FromNetC
        {
            get { return mFromNetC; }
            set { mFromNetC = value; }
        }

        private decimal mFromNetCSum;
        /// <summary>
        /// 网上呼叫中心订单总额
        /// </summary>
        public decimal FromNetCSum
        {
            get { return mFromNetCSum; }
            set { mFromNetCSum = value; }
        }

        private int mFromCall;
        /// <summary>
        /// 上门订单数
        /// </summary>
        public int FromCall
        {
            get { return mFromCall; }
            set { mFromCall = value; }
        }

        private decimal mFromCallSum;
        /// <summary>
        /// 上门订单总额
        /// </summary>
        public decimal FromCallSum
        {
            get { return mFromCallSum; }
            set { mFromCallSum = value; }
        }

        private int mFromCallP;
        /// <summary>
        /// 上门电话订单数
        /// </summary>
        public int FromCallP
        {
            get { return mFromCallP; }
            set { mFromCallP = value; }
        }

        private decimal mFromCallPSum;
        /// <summary>
        /// 上门电话订单总额
        /// </summary>
        public decimal FromCallPSum
        {
            get { return mFromCallPSum; }
            set { mFromCallPSum = value; }
        }

        private int mFromCallC;
        /// <summary>
        /// 上门呼叫中心订单数
        /// </summary>
        public int FromCallC
        {
            get { return mFromCallC; }
            set { mFromCallC = value; }
        }

        private decimal mFromCallCSum;
        /// <summary>
        /// 上门呼叫中心订单总额
        /// </summary>
        public decimal FromCallCSum
        {
            get { return mFromCallCSum; }
            set { mFromCallCSum = value; }
        }

        /// <summary>
        /// The return, change, change-in, reject and NotypeReturn pairs are filled last in
        /// GetSummary, after all the order figures.
        /// </summary>
        private int mReturnOrders;
        /// <summary>
        /// 退货订单数
        /// </summary>
        public int ReturnOrders
        {
            get { return mReturnOrders; }
            set { mReturnOrders = value; }
        }

        private decimal mReturnSum;
        /// <summary>
        /// 退货订单总额
        /// </summary>
        public decimal ReturnSum
        {
            get { return mReturnSum; }
            set { mReturnSum = value; }
        }

        private int mChangeOrders;
        /// <summary>
        /// 换货订单数
        /// </summary>
        public int ChangeOrders
        {
            get { return mChangeOrders; }
            set { mChangeOrders = value; }
        }

        private decimal mChangeSum;
        /// <summary>
        /// 换货订单总额
        /// </summary>
        public decimal ChangeSum
        {
            get { return mChangeSum; }
            set { mChangeSum = value; }
        }

        private int mChangeIn;
        /// <summary>
        /// 换入订单数
        /// </summary>
        public int ChangeIn
        {
            get { return mChangeIn; }
            set { mChangeIn = value; }
        }

        private decimal mChangeInSum;
        /// <summary>
        /// 换入订单总额
        /// </summary>
        public decimal ChangeInSum
        {
            get { return mChangeInSum; }
            set { mChangeInSum = value; }
        }

        private int mRejectOrders;
        /// <summary>
        /// 拒收订单数
        /// </summary>
        public int RejectOrders
        {
            get { return mRejectOrders; }
            set { mRejectOrders = value; }
        }

        private decimal mRejectSum;
        /// <summary>
        /// 拒收订单总额
        /// </summary>
        public decimal RejectSum
        {
            get { return mRejectSum; }
            set { mRejectSum = value; }
        }

        /// <summary>
        /// Filled from the notypeReturn column, whose first letter is lower case, unlike this
        /// property's name.
        /// </summary>
        private int mNotypeReturn;
        /// <summary>
        /// 未按时退货的订单数
        /// </summary>
        public int NotypeReturn
        {
            get { return mNotypeReturn; }
            set { mNotypeReturn = value; }
        }

        private decimal mNotypeReturnSum;
        /// <summary>
        /// 未按时退货的订单总额
        /// </summary>
        public decimal NotypeReturnSum
        {
            get { return mNotypeReturnSum; }
            set { mNotypeReturnSum = value; }
        }
        #endregion
        #endregion
    }
}
