/*
 * Holds one suit's fields and forwards them to the suit data layer to add, edit, toggle
 * visibility, list and page suits. View reads a single suit by the current SuitCode and overwrites
 * the properties from the returned row. SuitCode must therefore be set before calling View, Edit,
 * UpdateShow or ClearProducts. PagingAll takes page size and number from PageInfo and writes the
 * record and page totals back into it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Selnotec.ERP.Common;
using CommD = Selnotec.ERP.Common.Data;

namespace Selnotec.ERP.BLL.Product
{
    /// <summary>
    /// 套装
    /// </summary>
    public class Suit
    {
        private Selnotec.ERP.DAL.Product.Suit mSuitData = new Selnotec.ERP.DAL.Product.Suit();
        #region 属性
        protected CommD.PagingInfo mPage = new CommD.PagingInfo();
        /// <summary>
        /// 分页
        /// </summary>
        public CommD.PagingInfo PageInfo
        {
            get { return mPage; }
            set { mPage = value; }
        }
        private string mSuitCode;
        private string mSuitName;
        private string mMoneyType;
        private decimal mVPrice;
        private decimal mPrice;
        private int mBrandID;
        private string mImage;
        private string mIntro;
        private DateTime mAddTime;
        private bool mIsShow;
        /// <summary>
        /// 套装代码
        /// </summary>
        public string SuitCode
        {
            get { return mSuitCode; }
            // Every assignment is upper-cased and then passed through StringHelper.ToDBC, so the
            // stored code can differ from the value given. A null value throws
            // NullReferenceException at ToUpper.
            set { mSuitCode = StringHelper.ToDBC(value.ToUpper()); }
        }
        /// <summary>
        /// 名称
        /// </summary>
        public string SuitName
        {
            get { return mSuitName; }
            set { mSuitName = value; }
        }

        /// <summary>
        /// 币种
        /// </summary>
        public string MoneyType
        {
            get { return mMoneyType; }
            set { mMoneyType = value; }
        }

        /// <summary>
        /// 吊牌价
        /// </summary>
        public decimal VPrice
        {
            get { return mVPrice; }
            set { mVPrice = value; }
        }
        /// <summary>
        /// 价格
        /// </summary>
        public decimal Price
        {
            get { return mPrice; }
            set { mPrice = value; }
        }
        /// <summary>
        /// 品牌ID
        /// </summary>
        public int BrandID
        {
            get { return mBrandID; }
            set { mBrandID = value; }
        }
        /// <summary>
        /// 图片名
        /// </summary>
        public string Image
        {
            get { return mImage; }
            set { mImage = value; }
        }
        /// <summary>
        /// 组合介绍
        /// </summary>
        public string Intro
        {
            get { return mIntro; }
            set { mIntro = value; }
        }
        /// <summary>
        /// 添加时间
        /// </summary>
        public DateTime AddTime
        {
            get { return mAddTime; }
            set { mAddTime = value; }
        }
        /// <summary>
        /// 是否可用
        /// </summary>
        public bool IsShow
        {
            get { return mIsShow; }
            set { mIsShow = value; }
        }
        /// <summary>
        /// 添加套装
        /// </summary>
        /// <returns></returns>
        public bool Add()
        {
            // Only the code, name, VPrice, Price and BrandID reach the data layer. Add and Edit do
            // not send MoneyType, Image, Intro, AddTime or IsShow; UpdateShow is the separate path
            // for IsShow.
            return mSuitData.Add(mSuitCode, mSuitName, mVPrice, mPrice, mBrandID);
        }
        /// <summary>
        /// 修改套装
        /// </summary>
        public void Edit()
        {
            mSuitData.Edit(mSuitCode, mSuitName, mVPrice, mPrice, mBrandID);
        }
        /// <summary>
        /// 更新上下架
        /// </summary>
        public void UpdateShow()
        {
            mSuitData.UpdateShow(mSuitCode, mIsShow);
        }
        /// <summary>
        /// 字表方式分页取所有套装
        /// </summary>
        /// <returns></returns>
        public DataSet PagingAll()
        {
            int totalRows, totalPages;
            // PageInfo supplies the page size and number, and afterwards receives the totals the
            // data layer returns through out parameters.
            DataSet ds = mSuitData.PagingAll(mPage.PageSize, mPage.PageNo, out totalRows, out totalPages);
            mPage.Records = totalRows;
            mPage.Pages = totalPages;
            return ds;
        }
        /// <summary>
        /// 取所有套装
        /// </summary>
        /// <returns></returns>
        public DataSet ListAll()
        {
            return mSuitData.ListAll();

        }
        /// <summary>
        /// 清除套装商品
        /// </summary>
        public void ClearProducts()
        {
            // A SuitProduct instance keyed by this suit's current code does the clearing.
            Selnotec.ERP.BLL.Product.SuitProduct oProduct = new SuitProduct();
            oProduct.SuitCode = mSuitCode;
            oProduct.Clear();
        }
        public void View()
        {

            // If the reader has no row, the properties keep their previous values. Prices are
            // rounded to two decimals: 12.345 becomes 12.34 because Math.Round defaults to
            // banker's rounding. SuitCode is normalised again through its setter.
            SqlDataReader sdrReader = mSuitData.View(mSuitCode);
            if (sdrReader.Read())
            {
                SuitCode = sdrReader["SuitCode"].ToString();
                SuitName = sdrReader["SuitName"].ToString();
                MoneyType = sdrReader["MoneyType"].ToString();
                VPrice =Math.Round(Convert.ToDecimal( sdrReader["VPrice"]),2);
                Price = Math.Round(Convert.ToDecimal(sdrReader["Price"]),2);
                // BrandID goes through ToString and Int32.Parse, so a null or non-numeric value
                // throws FormatException.
                BrandID = Int32.Parse(sdrReader["BrandID"].ToString());
                Image = sdrReader["Image"].ToString();
                Intro = sdrReader["Intro"].ToString();
                AddTime = Convert.ToDateTime(sdrReader["AddTime"]);
                IsShow = Convert.ToBoolean(sdrReader["IsShow"]);
            }
            // The reader is closed in both the found and not-found cases before the method
            // returns.
            sdrReader.Close();
            sdrReader.Dispose();
        }

        #endregion        

        #region 判断套装是否缺货
        /// <summary>
        /// 判断套装是否缺货
        /// </summary>
        /// <param name="houseCode">仓库编码</param>
        /// <param name="suitCode">套装编码</param>
        /// <param name="num">购买数量</param>
        /// <param name="str">缺货套组成员code</param>
        /// <returns>false 没有缺货</returns>
        public bool SuitIsOOS(string houseCode, string suitCode, int num,out string str)
        {
            str = "";
            return false;
        }
        #endregion
    }
}
