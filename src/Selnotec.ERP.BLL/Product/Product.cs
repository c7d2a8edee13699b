/*
 * In-memory model of one product that carries its fields to and from a data-access product object.
 * The caller sets ProductCode and any other fields it needs, then calls an instance method, which
 * reads those private fields and forwards them to mProductData. View runs the other way: it fills
 * the fields from the first row the data layer returns. Methods that take a code as a parameter
 * ignore the fields, and IsOrdered is static. UpdateDataTable builds one fresh Product for each
 * edited grid row and saves it through UpdateSetting.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Selnotec.ERP.Common.Data;

namespace Selnotec.ERP.BLL.Product
{
    /// <summary>
    /// 商品类的摘要说明
    /// </summary>
    public class Product
    {
        /// <summary>
        /// Each Product creates its own data-access instance, and every business method below
        /// forwards to it.
        /// </summary>
        private Selnotec.ERP.DAL.Product.Product mProductData = new DAL.Product.Product();

        /// <summary>
        /// Exposed through PageInfo only; no method in this class reads it.
        /// </summary>
        protected PagingInfo mPage = new PagingInfo();

        /// <summary>
        /// Default of 1 stays until View overwrites it from the BrandID column.
        /// </summary>
        private int mBrandID = 1;

        /// <summary>
        /// A new object reports "CNY" until View loads the stored MoneyType.
        /// </summary>
        private string mMoneyType = "CNY";

        /// <summary>
        /// Starts as true, so UpdateSetting on an object whose IsOff was never set or loaded sends
        /// true.
        /// </summary>
        private bool mIsOff = true;

        /// <summary>
        /// Starts at 6, so calling UpdateStatus on a new object without setting StatusID writes
        /// status 6.
        /// </summary>
        private int mStatusID = 6;

        #region 对象属性

        /// <summary>
        /// 分页操作
        /// </summary>
        public PagingInfo PageInfo
        {
            get
            {
                return mPage;
            }
            set
            {
                mPage = value;
            }
        }
        /// <summary>
        /// 商品编码
        /// </summary>
        public string ProductCode
        {
            get
            {
                return mProductCode;
            }
            set
            {
                mProductCode = value;
            }
        }

        /// <summary>
        /// 商品类别代码
        /// </summary>
        public string RootCode
        {
            get
            {
                return mRootCode;
            }
            set
            {
                mRootCode = value;
            }
        }

        /// <summary>
        /// 商品子类码
        /// </summary>
        public string SubCode
        {
            get
            {
                return mSubCode;
            }
            set
            {
                mSubCode = value;
            }
        }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string ProductName
        {
            get
            {
                return mProductName;
            }
            set
            {
                mProductName = value;
            }
        }

        /// <summary>
        /// 商品图片路径
        /// </summary>
        public string Image
        {
            get
            {
                return mImage;
            }
            set
            {
                mImage = value;
            }
        }

        /// <summary>
        /// 商品介绍
        /// </summary>
        public string Intro
        {
            get
            {
                return mIntro;
            }
            set
            {
                mIntro = value;
            }
        }

        /// <summary>
        /// 商品单位
        /// </summary>
        public string Unit
        {
            get
            {
                return mUnit;
            }
            set
            {
                mUnit = value;
            }
        }

        /// <summary>
        /// 商品供应商
        /// </summary>
        public int BrandID
        {
            get
            {
                return mBrandID;
            }
            set
            {
                mBrandID = value;
            }
        }

        /// <summary>
        /// 商品库存可用数量
        /// </summary>
        public int ForOrder
        {
            get
            {
                return mForOrder;
            }
            set
            {
                mForOrder = value;
            }
        }

        /// <summary>
        /// 商品库存数量
        /// </summary>
        public int Storage
        {
            get
            {
                return mStorage;
            }
            set
            {
                mStorage = value;
            }
        }

        /// <summary>
        /// 商品货币
        /// </summary>
        public string MoneyType
        {
            get
            {
                return mMoneyType;
            }
            set
            {
                mMoneyType = value;
            }
        }

        /// <summary>
        /// 商品vip价
        /// </summary>
        public decimal VPrice
        {
            get
            {
                return mVPrice;
            }
            set
            {
                mVPrice = value;
            }
        }

        /// <summary>
        /// 商品市场价
        /// </summary>
        public decimal Price
        {
            get
            {
                return mPrice;
            }
            set
            {
                mPrice = value;
            }
        }

        /// <summary>
        /// 商品成交后可获得的积分
        /// </summary>
        public int Points
        {
            get
            {
                return mPoints;
            }
            set
            {
                mPoints = value;
            }
        }

        /// <summary>
        /// 商品特价
        /// </summary>
        public decimal ProductSPrice
        {
            get
            {
                return mProductSPrice;
            }
            set
            {
                mProductSPrice = value;
            }
        }

        /// <summary>
        /// 商品添加时间
        /// </summary>
        public DateTime AddTime
        {
            get
            {
                return mAddTime;
            }
            set
            {
                mAddTime = value;
            }
        }

        /// <summary>
        /// 商品的点击次数
        /// </summary>
        public int Hits
        {
            get
            {
                return mHits;
            }
            set
            {
                mHits = value;
            }
        }

        /// <summary>
        /// 商品销售量
        /// </summary>
        public int SalesNum
        {
            get
            {
                return mSalesNum;
            }
            set
            {
                mSalesNum = value;
            }
        }

        /// <summary>
        /// 商品的状态
        /// 1-有效
        /// 0-作废
        /// 默认1
        /// </summary>
        public bool IsOff
        {
            get
            {
                return mIsOff;
            }
            set
            {
                mIsOff = value;
            }
        }

        /// <summary>
        /// 前台是否显示
        /// </summary>
        public bool IsShow
        {
            get
            {
                return mIsShow;
            }
            set
            {
                mIsShow = value;
            }
        }

        /// <summary>
        /// 警告数量
        /// </summary>
        public int AlarmNum
        {
            get
            {
                return mAlarmNum;
            }
            set
            {
                mAlarmNum = value;
            }
        }

        /// <summary>
        /// 商品状态
        /// 已审专员待设置1,已设未审专员待审核2,已审专员已设未审主管待审核3,
        /// 设置主管已审待审核4,审核完成5,
        /// 专员取消设置种类部门未取消6,设置种类部门已取消7
        /// </summary>
        public int StatusID
        {
            get
            {
                return mStatusID;
            }
            set
            {
                mStatusID = value;
            }
        }

        /// <summary>
        /// 是否为新断码
        /// </summary>
        public bool IsDuanMa
        {
            get
            {
                return mIsDuanMa;
            }
            set
            {
                mIsDuanMa = value;
            }
        }

        /// <summary>
        /// 是否特价
        /// </summary>
        public bool IsSpe
        {
            get
            {
                return mIsSpe;
            }
            set
            {
                mIsSpe = value;
            }
        }

        private string mProductCode;

        private string mRootCode;

        private string mSubCode;

        private string mProductName;

        private string mImage;

        private string mIntro;

        private string mUnit;

        private int mForOrder;

        private int mStorage;

        private decimal mVPrice;

        private decimal mPrice;

        private int mPoints;

        private decimal mProductSPrice;

        private DateTime mAddTime;

        private int mHits;

        private int mSalesNum;

        private bool mIsShow;

        private int mAlarmNum;

        private bool mIsDuanMa;

        private bool mIsSpe;
        #endregion

        #region 构造方法与终结方法
        /// <summary>
        /// 构造方法
        /// </summary>
        public Product()
        {
        }
        #endregion

        #region 类业务方法
        /// <summary>
        /// 判断商品是否存在
        /// </summary>
        /// <returns></returns>
        public bool CheckExists()
        {
            // Checks whatever is currently in ProductCode, so set it before calling; there is no
            // empty-code guard here.
            return mProductData.IsExists(mProductCode);
        }

        /// <summary>
        /// 更新商品的有效性
        /// </summary>
        /// <returns></returns>
        public bool UpdateIsOff()
        {
            // Unlike OnSale, SellOut, Show and Hidden, which return quietly on an empty code, this
            // method throws.
            if (string.IsNullOrEmpty(mProductCode))
            {
                throw new ArgumentNullException("ProductCode");
            }
            // The one-argument overload leaves the value to write up to the data layer, unlike
            // OnSale and SellOut, which pass it explicitly.
            return mProductData.UpdateIsOff(mProductCode);
        }

        /// <summary>
        /// 获得新商品
        /// </summary>
        public void OnSale()
        {
            // An empty ProductCode makes this a no-op with no error, so callers cannot tell that
            // nothing was written.
            if (string.IsNullOrEmpty(mProductCode))
            {
                return;
            }
            // Writes false to IsOff in storage; SellOut writes true through the same overload.
            mProductData.UpdateIsOff(mProductCode, false);
        }
        /// <summary>
        /// 商品作废
        /// </summary>
        public void SellOut()
        {
            if (string.IsNullOrEmpty(mProductCode))
            {
                return;
            }
            mProductData.UpdateIsOff(mProductCode, true);
        }

        /// <summary>
        /// 推荐商品
        /// </summary>
        public void Show()
        {
            if (string.IsNullOrEmpty(mProductCode))
            {
                return;
            }
            mProductData.UpdateIsShow(mProductCode, true);
        }

        /// <summary>
        /// 隐藏商品
        /// </summary>
        public void Hidden()
        {
            if (string.IsNullOrEmpty(mProductCode))
            {
                return;
            }
            mProductData.UpdateIsShow(mProductCode, false);
        }

        /// <summary>
        /// 更新商品的警告数量
        /// </summary>
        public void UpdateAlarmNum()
        {
            if (string.IsNullOrEmpty(mProductCode))
            {
                return;
            }
            // Sends the AlarmNum field, so assign AlarmNum before calling or the value 0 from a
            // new object is stored.
            mProductData.UpdateAlarmNum(mProductCode, mAlarmNum);
        }

        /// <summary>
        /// 显示单件商品信息
        /// </summary>
        public void View()
        {
            if (string.IsNullOrEmpty(mProductCode))
            {
                return;
            }
            // The reader is closed and disposed at the end of this method, after the first row has
            // been read.
            SqlDataReader _Reader = mProductData.View(mProductCode);
            // Only the first row is used; further rows for the same code are ignored.
            if (_Reader.Read())
            {
                mProductCode = _Reader["ProductCode"].ToString();
                mRootCode = _Reader["RootCode"].ToString();
                // SubCode is filled from the DirCode column, and ListByDirCode later sends it back
                // as the second argument.
                mSubCode = _Reader["DirCode"].ToString();
                mProductName = _Reader["ProductName"].ToString();
                mImage = _Reader["Image"].ToString();
                mIntro = _Reader["Intro"].ToString();
                // BrandID goes through its string form and int.Parse, whereas the other numeric
                // columns use Convert.ToInt32 directly.
                mBrandID = int.Parse(_Reader["BrandID"].ToString());
                mStorage = Convert.ToInt32(_Reader["Storage"]);
                mForOrder = Convert.ToInt32(_Reader["ForOrder"]);
                mUnit = _Reader["Unit"].ToString();
                mMoneyType = _Reader["MoneyType"].ToString();
                // Prices are rounded to two places with Math.Round's default midpoint-to-even
                // rule, so 12.345 becomes 12.34 and 12.355 becomes 12.36.
                mVPrice = Math.Round(Convert.ToDecimal(_Reader["VPrice"]), 2);
                mPrice = Math.Round(Convert.ToDecimal(_Reader["Price"]), 2);
                mIsOff = Convert.ToBoolean(_Reader["IsOff"]);
                mIsShow = Convert.ToBoolean(_Reader["IsShow"]);
                mAlarmNum = Convert.ToInt32(_Reader["AlarmNum"]);
                // Only AddTime and IsSpe map a database null, to DateTime.MinValue and false. The
                // other converted columns are read without a null check.
                mAddTime = _Reader["AddTime"] != DBNull.Value ? Convert.ToDateTime(_Reader["AddTime"]) : DateTime.MinValue;
                mIsSpe = _Reader["IsSpe"] != DBNull.Value ? Convert.ToBoolean(_Reader["IsSpe"]) : false;
            }
            else
            {
                // When no row is found, ProductCode is cleared to "" so callers can test it. Every
                // other field keeps whatever value it had before.
                mProductCode = "";
            }
            _Reader.Close();
            _Reader.Dispose();
        }
        /// <summary>
        /// 取得类别下的产品列表
        /// </summary>
        /// <returns></returns>
        public DataTable ListByDirCode()
        {
            // Uses the RootCode and SubCode fields, which View fills or the caller sets.
            return mProductData.ListByDirCode(mRootCode, mSubCode);
        }

        /// <summary>
        /// 产品搜索
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public DataTable Search(string name)
        {
            return mProductData.Search(name);
        }

        /// <summary>
        /// The condition string goes to the data layer unchanged.
        /// </summary>
        public DataTable GetByCondition(string condition)
        {
            return mProductData.GetByCondition(condition);
        }
        /// <summary>
        ///获取产品价格
        /// </summary>
        /// <param name="productCode">产品ID</param>
        /// <returns></returns>
        public decimal GetCostPrice(string productCode)
        {
            return mProductData.GetCostPrice(productCode);
        }

        /// <summary>
        /// 产品状态列表
        /// </summary>
        public DataTable ListStatus()
        {
            // Returns only the first table of the DataSet the data layer produces.
            return mProductData.ListStatus().Tables[0];
        }

        public void UpdateStatus()
        {
            // Sends ProductCode and StatusID as they are, with no check for an empty code.
            mProductData.UpdateStatus(mProductCode, mStatusID);
        }

        /// <summary>
        /// 产品是否已被下单
        /// </summary>
        /// <param name="productCode"></param>
        /// <returns></returns>
        public static bool IsOrdered(string productCode)
        {
            // Static, so it can be called without a Product. It queries order detail data instead
            // of mProductData.
            DAL.Order.OrderDetail _Order = new DAL.Order.OrderDetail();
            return _Order.ExistsProduct(productCode);
        }

        /// <summary>
        /// 删除产品及其下面的相关的属性和颜色
        /// </summary>
        /// <param name="productCode">产品编号</param>
        /// <returns></returns>
        public int Delete(string productCode)
        {
            // Acts on the parameter, not on ProductCode, and returns the data layer's integer
            // result unchanged.
            return mProductData.Delete(productCode);
        }

        /// <summary>
        /// 更新产品VIP价及是否上下架
        /// </summary>
        public void UpdateSetting(string oper)
        {
            // Sends the code, both prices, the three flags, ProductSPrice and the operator. View
            // never fills ProductSPrice or IsDuanMa, so set them before saving a loaded product.
            mProductData.UpdateSetting(mProductCode, mVPrice, mPrice, mIsOff, mIsDuanMa, mIsSpe, mProductSPrice, oper);
        }

        /// <summary>
        /// 批量更新是否上下架
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="operName"></param>
        /// <returns></returns>
        public string UpdateDataTable(DataTable dt, string operName)
        {
            // Rows are processed in table order, and each modified row is saved before the next
            // row is checked.
            Product _Product;
            foreach(DataRow dr in dt.Rows)
            {
                // Only rows in the Modified state are saved; unchanged, added and deleted rows are
                // skipped.
                if (dr.RowState == DataRowState.Modified)
                {
                    _Product = new Product();
                    _Product.ProductCode = dr["ProductCode"].ToString();
                    // Direct casts require non-null columns of exactly decimal and bool type; a
                    // DBNull value throws InvalidCastException.
                    _Product.Price = (decimal)dr["Price"];
                    _Product.ProductSPrice = (decimal)dr["SPrice"];
                    // The special price must satisfy 0 < SPrice <= Price. With Price 100, an
                    // SPrice of 100 passes, while 0 or 120 stops the loop.
                    if (_Product.ProductSPrice <= 0 || _Product.ProductSPrice > _Product.Price)
                    {
                        // Returns at the first invalid row. Modified rows that came before it are
                        // already saved, and rows after it are not processed.
                        return string.Format("产品 {0} {1} 的特惠价不能小于等于0或大于售价", _Product.ProductCode, dr["ProductName"]);
                    }
                    _Product.VPrice = (decimal)dr["VPrice"];
                    _Product.IsOff = (bool)dr["IsOff"];
                    _Product.IsDuanMa = (bool)dr["IsDuanma"];
                    _Product.IsSpe = (bool)dr["IsSpe"];
                    _Product.UpdateSetting(operName);
                }
            }
            // An empty string means every modified row passed the check and was saved.
            return string.Empty;
        }

        /// <summary>
        /// 分页查询产品评价
        /// </summary>
        /// <returns></returns>
        public DataTable PagingForProductAppraise(string condition, int pageSize, int pageNo, out int records, out int pages)
        {
            // The records and pages out values are filled by the data layer from the same query.
            return mProductData.PagingForProductAppraise(condition, pageSize, pageNo, out records, out pages);
        }

        /// <summary>
        /// 查询产品评价
        /// </summary>
        /// <returns></returns>
        public DataTable QueryForProductAppraise(string condition)
        {
            return mProductData.QueryForProductAppraise(condition);
        }

        /// <summary>
        /// 处理产品评论
        /// </summary>
        public void ProductAppraiseDeal(int assessID, string operName)
        {
             // Passes the review id and operator name through; any rule about which reviews may be
             // handled sits in the data layer.
             mProductData.ProductAppraiseDeal(assessID, operName);
        }

        /// <summary>
        ///新增产品评价
        /// </summary>
        /// <returns></returns>
        public int PrdouctAppraiseAdd(string productCode, string clothesCode, string aTitle, string aText,
            int aOverall, int aAppearance, int aSnug, int aSize, DateTime aPostTime, int aIsGood, string email)
        {
            // Every argument is forwarded in the same order; this class adds no validation.
            return mProductData.PrdouctAppraiseAdd(productCode, clothesCode, aTitle, aText,
            aOverall, aAppearance, aSnug, aSize, aPostTime, aIsGood, email);
        }

        /// <summary>
        /// 获取产品图片
        /// </summary>
        /// <param name="productId">产品ID</param>
        /// <returns></returns>
        public string getProductPhotoPath(string productId)
        {
            // Looks up by the given id rather than by the Image field that View loads.
            return mProductData.getProductPhotoPath(productId);
        }

        /// <summary>
        /// 获取推荐搭配的产品
        /// </summary>
        /// <param name="prdouctCode"></param>
        /// <returns></returns>
        public string GetProductAcc(string prdouctCode)
        {
            // Returns the data layer's string as is, for the code passed in rather than the
            // ProductCode field.
            return mProductData.GetProductAcc(prdouctCode);
        }
        #endregion
    }
}
