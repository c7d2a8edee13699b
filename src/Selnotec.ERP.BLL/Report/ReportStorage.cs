/*
 * Fronts the stock report data layer: callers set DateNo, ProductCode and HouseCode, then call one
 * of the query methods. PagingByDateNo uses PageInfo for paging and writes the totals back into
 * it. It also stores the stock amount and quantity sums in SumType and SumStorage and keeps a
 * summary table in DtSum. GetStockByProductCode overwrites SumType as well, so the value read
 * afterwards belongs to whichever query ran last. No method here reads the per-row movement count
 * properties.
 */
using System;
using System.Data;
using Selnotec.ERP.Common;
using CommD = Selnotec.ERP.Common.Data;
using Selnotec.ERP.DAL.Report;

namespace Selnotec.ERP.BLL.Report
{
    /// <summary>
    /// 数据层
    /// </summary>
    public class ReportStorage
    {
        #region 类初始化
        /// <summary>
        /// 商品进销存报表数据层
        /// </summary>
        private Selnotec.ERP.DAL.Report.Report mData = new Selnotec.ERP.DAL.Report.Report();
        #endregion        
        
        #region 分页变量
        /// <summary>
        /// 分页对象
        /// </summary>
        protected CommD.PagingInfo mPage = new CommD.PagingInfo();
        /// <summary>
        /// 分页
        /// </summary>
        public CommD.PagingInfo PageInfo
        {
            get { return mPage; }
            set { mPage = value; }
        }
        #endregion

        #region 变量        
        /// <summary>
        /// Query inputs. Only DateNo, ProductCode and HouseCode are passed to the data layer.
        /// </summary>
        private DateTime mDateNo;
        private string mProductCode;
        private string mHouseCode;
        private string mProductName;
        private string mSize;
        /// <summary>
        /// Movement counts exposed as properties. Nothing in this class sets or reads them apart
        /// from their own accessors.
        /// </summary>
        private int mPurchase;
        private int mOrders;
        private int mSent;
        private int mReject;
        private int mBorrow;
        private int mReturnBack;
        private int mRedeployOut;
        private int mRedeployIn;
        private int mBacktrack;
        private int mLastStorage;
        private int mStorage;
        /// <summary>
        /// Filled through out parameters by PagingByDateNo; SumType is also filled by
        /// GetStockByProductCode.
        /// </summary>
        private decimal mSumType;
        private decimal mSumStorage;
        /// <summary>
        /// Second table of the last PagingByDateNo result, or null when that result had no tables.
        /// </summary>
        private DataTable dtSum;
        
        /// <summary>
        /// 日期
        /// </summary>
        public DateTime DateNo
        {
            get { return mDateNo; }
            set { mDateNo = value; }
        }
        /// <summary>
        /// 条码
        /// </summary>
        public string ProductCode
        {
            get { return mProductCode; }
            set { mProductCode = value; }
        }
        /// <summary>
        /// 仓库代码
        /// </summary>
        public string HouseCode
        {
            get { return mHouseCode; }
            set { mHouseCode = value; }
        }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string ProductName
        {
            get { return mProductName; }
            set { mProductName = value; }
        }

        /// <summary>
        /// 尺码
        /// </summary>
        public string Size
        {
            get { return mSize; }
            set { mSize = value; }
        }

        /// <summary>
        /// 采购量
        /// </summary>
        public int Purchase
        {
            get { return mPurchase; }
            set { mPurchase = value; }
        }
        /// <summary>
        /// 订单量
        /// </summary>
        public int Orders
        {
            get { return mOrders; }
            set { mOrders = value; }
        }
        /// <summary>
        /// 配送
        /// </summary>
        public int Sent
        {
            get { return mSent; }
            set { mSent = value; }
        }
        /// <summary>
        /// 退货
        /// </summary>
        public int Reject
        {
            get { return mReject; }
            set { mReject = value; }
        }
        /// <summary>
        /// 借货
        /// </summary>
        public int Borrow
        {
            get { return mBorrow; }
            set { mBorrow = value; }
        }
        /// <summary>
        /// 借货归还
        /// </summary>
        public int ReturnBack
        {
            get { return mReturnBack; }
            set { mReturnBack = value; }
        }
        /// <summary>
        /// 调拨出
        /// </summary>
        public int RedeployOut
        {
            get { return mRedeployOut; }
            set { mRedeployOut = value; }
        }
        /// <summary>
        /// 调拨入
        /// </summary>
        public int RedeployIn
        {
            get { return mRedeployIn; }
            set { mRedeployIn = value; }
        }
        /// <summary>
        /// 调账
        /// </summary>
        public int Backtrack
        {
            get { return mBacktrack; }
            set { mBacktrack = value; }
        }
        /// <summary>
        /// 昨日库存
        /// </summary>
        public int LastStorage
        {
            get { return mLastStorage; }
            set { mLastStorage = value; }
        }
        /// <summary>
        /// 今日库存
        /// </summary>
        public int Storage
        {
            get { return mStorage; }
            set { mStorage = value; }
        }
        /// <summary>
        /// 库存金额
        /// </summary>
        public decimal SumType
        {
            get { return mSumType; }
            set { mSumType = value; }
        }
        /// <summary>
        /// 库存总量
        /// </summary>
        public decimal SumStorage
        {
            get { return mSumStorage; }
            set { mSumStorage = value; }
        }
        public DataTable DtSum
        {
            get { return dtSum; }
            set { dtSum = value; }
        }

        #endregion
        
        /// <summary>
        /// 库存商品列表采用分业
        /// </summary>
        public DataTable PagingByDateNo()
        {
            int totalRows;
            int totalPages;
            // The out arguments write the sums straight into the backing fields, so SumType and
            // SumStorage change on every call even if the caller never reads them.
            DataSet ds = mData.PagingByDateNo(mDateNo,ProductCode, HouseCode, mPage.PageSize, mPage.PageNo, out totalRows, out totalPages, out mSumType, out mSumStorage);
            mPage.Records = totalRows;
            mPage.Pages = totalPages;
            // When the data set has tables, the first holds the page rows and the second the
            // summary. When it has none, both DtSum and the return value are null.
            dtSum = ds.Tables.Count > 0 ? ds.Tables[1] : null;
            return ds.Tables.Count > 0 ? ds.Tables[0] : null;
        }
       
        /// <summary>
        /// 输入商品代码查询出的历史库存
        /// </summary>
        /// <returns></returns>
        public DataTable GetStockByProductCode()
        {
            // Passes the date, product and house, returns the first table, and replaces mSumType
            // with the total this query returns.
            return mData.GetStockByProductCode(mDateNo, mProductCode,mHouseCode,out mSumType).Tables[0];
        }
        /// <summary>
        /// 导出Excel数据
        /// </summary>
        /// <returns></returns>
        public DataTable GetStocksExcel()
        {
            // The export uses only the date and house; ProductCode and paging do not apply.
            return mData.GetStocksExcel(mDateNo, mHouseCode).Tables[0];
        }
    }
}
