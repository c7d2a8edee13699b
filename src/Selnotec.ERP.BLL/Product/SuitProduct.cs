using System.Data;
using System.Data.SqlClient;
using Selnotec.ERP.DAL.Product;
using Selnotec.ERP.Common;
using Selnotec.ERP.Common.Data;

namespace Selnotec.ERP.BLL.Product
{
	/// <summary>
	/// 展示产品小类 
	/// </summary>
	public class SuitProduct
	{
		/// <summary>
		/// Methods read the instance fields at call time, so SuitCode and any other needed
		/// properties must be set before calling them.
		/// </summary>
		Selnotec.ERP.DAL.Product.SuitProduct mSuitProductData = new Selnotec.ERP.DAL.Product.SuitProduct();
		/// <summary>
		/// 展示产品小类 
		/// </summary>
		private string mSuitCode;
		private string mProductCode;
		private string mProductName;
		private string mUnit;
		private int mAmount;
		private decimal mOrgPrice;
		private decimal mNewPrice;
		//分页类
		protected PagingInfo mPage = new PagingInfo();
		/// <summary>
		/// 分页
		/// </summary>
		public PagingInfo PageInfo
		{
			get{ return mPage; }
			set{ mPage = value; }
		}
		/// <summary>
		/// 展示产品代号
		/// </summary>
		public string SuitCode
		{
			set{ mSuitCode = value; }
			get{ return mSuitCode; }
		}
		/// <summary>
		/// 小类产品代码
		/// </summary>
		public string ProductCode
		{
			set{ mProductCode = value; }
			get{ return mProductCode; }
		}
		/// <summary>
		/// 小类产品名称
		/// </summary>
		public string ProductName
		{
			set{ mProductName = value; }
			get{ return mProductName; }
		}
		/// <summary>
		/// 单位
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
		/// 原价
		/// </summary>
		public decimal OrgPrice
		{
			set{ mOrgPrice = value; }
			get{ return mOrgPrice; }
		}
		/// <summary>
		/// 套装价
		/// </summary>
		public decimal NewPrice
		{
			set{ mNewPrice = value; }
			get{ return mNewPrice; }
		}
		/// <summary>
		/// 添加活动套装下的产品
		/// </summary>
		public void Add()
		{
			// Every field is sent as currently set; unset strings go as null and unset numbers as
			// 0.
			mSuitProductData.Add(mSuitCode,mProductCode,mProductName,mUnit,mAmount,mOrgPrice,mNewPrice);
		}
        /// <summary>
        /// 删除活动套装下的产品
        /// </summary>
        public void Delete()
        {
            // Removes one product, matched on suit code plus product code.
            mSuitProductData.Delete(mSuitCode, mProductCode);
        }
		/// <summary>
		/// 获取活动套装下面包含的所有产品
		/// </summary>
		/// <returns></returns>
		public DataSet ListBySuitCode()
		{
			return mSuitProductData.ListBySuitCode(mSuitCode);
		}
        /// <summary>
        /// 清空展示包
        /// </summary>
        public void Clear()
        {
            // Calls the one-argument Delete, keyed on the suit code alone, to remove every product
            // under this suit.
            mSuitProductData.Delete(mSuitCode);
        }
        /// <summary>
        /// 修改产品数量
        /// </summary>
        public void EditAmount()
        {
            // Only the amount changes; names and prices are not sent.
            mSuitProductData.EditAmount(mSuitCode, mProductCode, mAmount);
        }
		
	}
}
