/*
 * Holds one purchase-order detail line in settable fields. The line is written through the DAL
 * with Add, Edit, UpdateQuality and UpdateQualityAndUnrepaired. Every write uses PurchaseCode and
 * ProductCode, so set them before calling any write method. TaxRate normalises percentages when
 * assigned, so the DAL receives a fraction whenever the value set was above 1. The list queries
 * return null instead of an empty result.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Selnotec.ERP.DAL;
using Selnotec.ERP.Common;
using Selnotec.ERP.Common.Data;

namespace Selnotec.ERP.BLL.Stock.Voucher
{
	/// <summary>
	/// 采购单详细
	/// </summary>
	public class PurchaseDetail
	{
		/// <summary>
		/// Data object owned by this instance and used by every method.
		/// </summary>
		Selnotec.ERP.DAL.PurchaseDetail mPurchaseDetailData = new Selnotec.ERP.DAL.PurchaseDetail();
		/// <summary>
		/// 采购单详细
		/// </summary>
		private string mPurchaseCode;
		private string mProductCode;
		private string mProductName;
		private string size;
		private string mUnit;
		private int mAmount;
		private int mQuality;
		private decimal mUnitPrice;
		private decimal mTaxRate;
        private int mUnrepaired;

		/// <summary>
		/// 采购单号
		/// </summary>
		public string PurchaseCode
		{
			set{ mPurchaseCode = value; }
			get{ return mPurchaseCode; }
		}
		/// <summary>
		/// 产品代码
		/// </summary>
		public string ProductCode
		{
			set{ mProductCode = value; }
			get{ return mProductCode; }
		}
		/// <summary>
		/// 产品名称
		/// </summary>
		public string ProductName
		{
			set{ mProductName = value; }
			get{ return mProductName; }
		}
		/// <summary>
		/// 产品的尺码
		/// </summary>
		public string Size
		{
			set{ size = value;}
			get{ return size; }
		}

		/// <summary>
		/// 计量单位
		/// </summary>
		public string Unit
		{
			set{ mUnit = value; }
			get{ return mUnit; }
		}
		/// <summary>
		/// 数量
		/// </summary>
		public int Amount
		{
			set{ mAmount = value; }
			get{ return mAmount; }
		}
		/// <summary>
		/// 已入数量
		/// </summary>
		public int Quality
		{
			set{ mQuality = value; }
			get{ return mQuality; }
		}

		/// <summary>
		/// 单价
		/// </summary>
		public decimal UnitPrice
		{
			set{ mUnitPrice = value; }
			get{ return mUnitPrice; }
		}
		/// <summary>
		/// 税率 从table中取出的值如果大于1，则认为 它是不完全小数。
		/// 如10表示0.1, 15表示0.15
		/// </summary>
		public decimal TaxRate
		{
			set
            {
                mTaxRate = value;
                // Values above 1 are treated as percentages and rounded to two places. 15 becomes
                // 0.15, and 12.345 becomes 0.12. Exactly 1 or less is kept as given, so 1 stays 1.
                if (mTaxRate > 1)
                    mTaxRate = Math.Round(mTaxRate / 100, 2, MidpointRounding.AwayFromZero);
            }
			get{ return mTaxRate; }
		}

        /// <summary>
        /// 暂存未修数量
        /// </summary>
        public int Unrepaired
        {
            get { return mUnrepaired; }
            set { mUnrepaired = value; }
        }
        /// <summary>
        /// 添加
        /// </summary>
        public void Add()
        {
            mPurchaseDetailData.Add(mPurchaseCode, mProductCode, mProductName, mUnit, size, mAmount, mUnitPrice, mTaxRate);
        }
        /// <summary>
        /// 修改已入数量
        /// </summary>
        public void UpdateQuality()
        {
            // Zero is rejected with an Exception, so this update never writes a zero received
            // quantity.
            if (mQuality == 0)
                throw new Exception("Quality number can't be zero");
            // Unlike UpdateQuality, there is no zero check before this DAL call.
            mPurchaseDetailData.UpdateQuality(mPurchaseCode, mProductCode, mQuality);
        }

        /// <summary>
        /// 修改已入数量(暂存未修数)
        /// </summary>
        public void UpdateQualityAndUnrepaired()
        {
            // Sends both the received quantity and the unrepaired count in a single DAL call.
            mPurchaseDetailData.UpdateQualityAndUnrepaired(mPurchaseCode, mProductCode, mQuality, mUnrepaired);
        }

		/// <summary>
		/// 修改采购单的明细信息
		/// </summary>
		public void Edit()
		{
			// Only the amount, unit price and tax rate are sent, so name, unit and size are not
			// changed by Edit.
			mPurchaseDetailData.Edit(mPurchaseCode,mProductCode,mAmount,mUnitPrice,mTaxRate);
		}

        /// <summary>
        /// 返回符合条件的采购单信息
        /// </summary>
        /// <param name="productCode">产品代码</param>
        /// <param name="checkTime">是否选中执行期间的选项</param>
        /// <param name="beginTime">起始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <param name="houseCode">仓库代码</param>
        /// <returns>查询结果集</returns>
        public DataTable ListByCondition(string productCode, bool checkTime, DateTime beginTime, DateTime endTime, string houseCode)
        {
            DataSet ds = mPurchaseDetailData.ListByCondition(productCode, checkTime, beginTime, endTime, houseCode);
            // An empty DataSet becomes null, so callers must check for null rather than for zero
            // rows.
            if (Common.Data.Common.DataSetIsEmpty(ds))
                return null;
            return ds.Tables[0];
        }


        /// <summary>
        /// 返回符合条件的采购单信息
        /// </summary>
        /// <param name="productCode">产品代码</param>
        /// <param name="productSerialCode">产品序列号代码</param>
        /// <param name="productName">产品名称</param>
        /// <param name="checkTime">是否选中执行期间的选项</param>
        /// <param name="beginTime">起始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <param name="houseCode">仓库代码</param>
        /// <returns>查询结果集</returns>
        public DataTable ListByCondition(string productCode, int productSerialCode, string productName, bool checkTime, DateTime beginTime, DateTime endTime, string houseCode)
        {
            DataSet ds = mPurchaseDetailData.ListByCondition(productCode, productSerialCode, productName, checkTime, beginTime, endTime, houseCode);
            if (Common.Data.Common.DataSetIsEmpty(ds))
                return null;
            return ds.Tables[0];
        }

        /// <summary>
        /// Returns the whole DataSet rather than its first table, and null when it is empty.
        /// </summary>
        public DataSet SendPurchaseDetail(DateTime beginTime, DateTime endTime)
        {
            DataSet ds = mPurchaseDetailData.SendPurchaseDetail(beginTime, endTime);
            if (Common.Data.Common.DataSetIsEmpty(ds))
                return null;
            return ds;
        }

        /// <summary>
        /// 返回符合条件的采购单信息
        /// </summary>
        /// <param name="productBarCode">商品条形码</param>
        /// <param name="houseParentCode">仓库类型</param>
        /// <returns>查询结果集</returns>
        public DataTable GetPurchasesByProductBarCode(string productBarCode, string houseParentCode)
        {
            DataSet ds = mPurchaseDetailData.GetPurchasesByProductBarCode(productBarCode, houseParentCode);
            if (Common.Data.Common.DataSetIsEmpty(ds))
                return null;
            return ds.Tables[0];
        }
        /// <summary>
        /// 返回符合条件的采购单信息
        /// </summary>
        /// <param name="productCode">商品代码</param>
        /// <param name="houseParentCode">仓库类型</param>
        /// <returns>查询结果集</returns>
        public DataTable GetPurchasesByProductCode(string productCode, string houseParentCode)
        {
            DataSet ds = mPurchaseDetailData.GetPurchasesByProductCode(productCode, houseParentCode);
            if (Common.Data.Common.DataSetIsEmpty(ds))
                return null;
            return ds.Tables[0];
        }

	}
}
