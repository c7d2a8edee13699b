/*
 * Holds one stock adjustment voucher in memory and passes its data to the data layer. Add creates
 * the voucher header and stores the returned id, which AddDetail and GetDetail then use, so Add or
 * setting StockErrorID must come first. Search, SearchDetail and SumDetail share one filter set.
 * The remaining methods are existence checks and counts that pass straight through.
 */
using System;
using Selnotec.ERP.Model.Stock.Voucher;
using Selnotec.ERP.Common;
using Selnotec.ERP.DAL.Stock.Voucher;
using System.Data;

namespace Selnotec.ERP.BLL.Stock.Voucher
{
    /// <summary>
    /// 库存调整单
    /// </summary>
    public class StockError
    {
        #region 变量

        /// <summary>
        /// Each StockError instance owns its own data-access object.
        /// </summary>
        private Selnotec.ERP.DAL.Stock.Voucher.StockError mData = new Selnotec.ERP.DAL.Stock.Voucher.StockError();

        #endregion

        #region 属性

        /// <summary>
        /// Set by Add from the data layer's return value; AddDetail and GetDetail read it.
        /// </summary>
        private string mStockErrorID;

        public string StockErrorID
        {
            get { return mStockErrorID; }
            set { mStockErrorID = value; }
        }

        private int mTypeNo;

        public int TypeNo
        {
            get { return mTypeNo; }
            set { mTypeNo = value; }
        }

        private string mHouseCode;

        public string HouseCode
        {
            get { return mHouseCode; }
            set { mHouseCode = value; }
        }

        private string mMaker;

        public string Maker
        {
            get { return mMaker; }
            set { mMaker = value; }
        }

        private string mMakerName;

        public string MakerName
        {
            get { return mMakerName; }
            set { mMakerName = value; }
        }

        private DateTime mCreateTime;

        public DateTime CreateTime
        {
            get { return mCreateTime; }
            set { mCreateTime = value; }
        }

        private string mByPeople;

        public string ByPeople
        {
            get { return mByPeople; }
            set { mByPeople = value; }
        }

        private string mByPeopleName;

        public string ByPeopleName
        {
            get { return mByPeopleName; }
            set { mByPeopleName = value; }
        }

        private int mStatus;

        public int Status
        {
            get { return mStatus; }
            set { mStatus = value; }
        }

        private string mRemark;

        public string Remark
        {
            get { return mRemark; }
            set { mRemark = value; }
        }

        private string mReason;

        public string Reason
        {
            get { return mReason; }
            set { mReason = value; }
        }

        private string mRedStockErrorID;

        public string RedStockErrorID
        {
            get { return mRedStockErrorID; }
            set { mRedStockErrorID = value; }
        }

        #endregion

        #region 方法

        /// <summary>
        /// Only HouseCode, Maker, ByPeople and Remark are sent; TypeNo, Status, Reason,
        /// RedStockErrorID and the name and time fields do not reach the data layer here. The new
        /// voucher id replaces StockErrorID.
        /// </summary>
        public void Add()
        {
            mStockErrorID = mData.Add(mHouseCode,  mMaker,
                                      mByPeople, mRemark);
        }

        /// <summary>
        /// Adds a line to the voucher held in StockErrorID; type, reason and red voucher number
        /// come from the arguments, not from the matching properties. An empty string is always
        /// passed in the slot between productName and size, and the data layer's result is
        /// returned.
        /// </summary>
        public bool AddDetail(string productCode, string productName, string size, int amount,
                              string remark, int typeNo, string reason, string redStockErrorNo)
        {
            return mData.AddDetail(mStockErrorID, productCode, productName, string.Empty, size,
                                   amount, remark, typeNo, reason, redStockErrorNo);
        }

        /// <summary>
        /// Returns the detail rows of the voucher currently in StockErrorID.
        /// </summary>
        public DataTable GetDetail()
        {
            return mData.GetDetailTable(mStockErrorID);
        }

        /// <summary>
        /// Search, SearchDetail and SumDetail take the same six filters and pass them through
        /// unchanged.
        /// </summary>
        public DataTable Search(string voucherCode, DateTime beginTime, DateTime endTime, string houseCode, int formType, string productCode)
        {
            return mData.Search(voucherCode, beginTime, endTime, houseCode, formType,productCode);
        }

        public DataTable SearchDetail(string voucherCode, DateTime beginTime, DateTime endTime,string houseCode, int formType, string productCode)
        {
            return mData.SearchDetail(voucherCode, beginTime, endTime, houseCode, formType,productCode);
        }

        public DataTable SumDetail(string voucherCode, DateTime beginTime, DateTime endTime, string houseCode, int formType, string productCode)
        {
            return mData.SumDetail(voucherCode, beginTime, endTime, houseCode, formType, productCode);
        }

        public bool CheckStockErrorIdExist(string StockErrorId)
        {
            return mData.CheckStockErrorIdExist(StockErrorId);        
        }

        public bool CheckProductExist(string houseCode, string productCode)
        {
            return mData.CheckProductExist(houseCode, productCode);        
        }

        /// <summary>
        /// Takes several voucher ids as a single string, passed as is to the data layer.
        /// </summary>
        public int GetCheckProfitCount(string stockErrorIdList)
        {
            return mData.GetCheckProfitCount(stockErrorIdList);        
        }

        public int GetCheckLossCount(string stockErrorIdList)
        {
            return mData.GetCheckLossCount(stockErrorIdList);        
        }
        

        #endregion
    }
}
