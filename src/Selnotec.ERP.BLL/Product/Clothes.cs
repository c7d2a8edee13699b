/*
 * Business entity for a single garment item built on Product, adding its own code, attributes,
 * stock counts, prices, status and bar code. All instances share one static DAL object. The caller
 * sets ClothesCode, a bar code or ProductCode, then calls a View method to load fields, or sets
 * fields and calls Add or an update method to persist them. Lookups that find no row clear
 * mClothesCode to empty, and most single-item methods then return early or return 0 on an empty
 * code. Paging methods read page size and number from the inherited mPage and write the totals
 * back. Status updates that flip the off-sale flag also record the on/off time and create an
 * OperationLog entry.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using Selnotec.ERP.Common.Data;

namespace Selnotec.ERP.BLL.Product
{
    /// <summary>
    /// 单件业务实体
    /// </summary>
    public class Clothes : Product
    {
        //单件编码
        private string mClothesCode;
        //面料
        private string mMaterail;
        //颜色
        private string mColor;
        //尺寸
        private string mSize;
        //性别 
        private string mSex = "男";
        //工艺
        private string mTech;
        //款式
        private string mStyle;
        //货号
        private string mSpec;
        //现有库存可订
        private int mForOrder;
        //总库存
        private int mStorage;
        //照片价 成本价
        private decimal mXPrice;
        //销价
        private decimal mClothesSPrice;
        //是否停售 
        private bool isOff = true;	//新产品为下柜
        //状态名称
        private string mStatusName;
        //采购数量
        private int mPurchaseNum;
        //采购到货时间
        private DateTime mPurchaseTime = DateTime.MinValue;

        /// <summary>
        /// Loaded from the SalesFlag column in View(bool) with no DBNull check.
        /// </summary>
        private int salesFlag;

        /// <summary>
        /// One static read-only DAL instance is shared by every Clothes object.
        /// </summary>
        static private readonly Selnotec.ERP.DAL.Product.Clothes dal = new Selnotec.ERP.DAL.Product.Clothes();

        /// <summary>
        /// Set only by ViewByBarCode when a row is found, to the code that actually matched, which
        /// may be the zero-padded 13-character form.
        /// </summary>
        private string barCode; //条形码

        //检查是否存在
        public bool CheckExists()
        {
            // Existence is checked by mClothesCode alone.
            return dal.IsExists(mClothesCode);
        }

        //新增
        public bool Add()
        {

            // ProductCode and StatusID come from the Product base; isOff starts as true, so a new
            // item is stored as off-sale unless IsOff was set to false first.
            dal.Add(mClothesCode, ProductCode, mMaterail, mColor, mSize, mSex, mTech, mStyle, mSpec, mXPrice, StatusID, isOff);
            // Returns true whenever the DAL call returns without throwing.
            return true;
        }


        //读取
        public void View()
        {
            // Same as View(bool) with isInc false.
            View(false);
        }
        public void SimpleView()
        {
            // An empty code means nothing to load, so fields are left untouched.
            if (string.IsNullOrEmpty(mClothesCode))
                return;
            using (SqlDataReader reader = dal.SimpleView(mClothesCode))
            {
                if (reader.Read())
                {
                    // Columns are read by position 0, 1 and 2, so the DAL query must return name,
                    // unit and size in that order.
                    ProductName = reader[0].ToString();
                    Unit = reader[1].ToString();
                    Size = reader[2].ToString();
                }
                else
                {
                    // No matching row clears the code, which callers use as the not-found signal.
                    mClothesCode = string.Empty;
                }
            }
        }
        /// <summary>
        /// Full load by mClothesCode; isInc is passed straight through to the DAL query.
        /// </summary>
        public void View(bool isInc)
        {
            if (string.IsNullOrEmpty(mClothesCode))
                return;
            using SqlDataReader reader = dal.View(mClothesCode, isInc);
            // A found row fills both the Product base fields and this item's own fields by column
            // name.
            if (reader.Read())
            {
                mClothesCode = reader["ClothesCode"].ToString();
                ProductCode = reader["ProductCode"].ToString();
                SubCode = reader["DirCode"].ToString();
                ProductName = reader["ProductName"].ToString();
                Image = reader["Image"].ToString();
                Intro = reader["Intro"].ToString();
                BrandID = int.Parse(reader["BrandID"].ToString());
                 ForOrder =Convert.ToInt32(reader["ForOrder"]);
                Storage = Convert.ToInt32(reader["Storage"]);
                Unit = reader["Unit"].ToString();
                MoneyType = reader["MoneyType"].ToString();
                // Prices are rounded to 2 decimals with the default midpoint-to-even rule, e.g.
                // 12.345 becomes 12.34 and 12.355 becomes 12.36.
                VPrice = Math.Round(Convert.ToDecimal(reader["VPrice"]), 2);
                Price = Math.Round(Convert.ToDecimal(reader["Price"]), 2);
                Points = int.Parse(reader["Points"].ToString());
                IsOff = Convert.ToBoolean(reader["IsOff"]);
                IsShow = Convert.ToBoolean(reader["IsShow"]);
                AlarmNum = Convert.ToInt32(reader["AlarmNum"]);
                // A null AddTime becomes DateTime.MinValue instead of throwing.
                AddTime = reader["AddTime"] != DBNull.Value ? Convert.ToDateTime(reader["AddTime"]) : DateTime.MinValue;
                //单件属性
                Materail = reader["Materail"].ToString();
                Color = reader["Color"].ToString();
                Size = reader["Size"].ToString();
                Sex = reader["Sex"].ToString();
                Tech = reader["Tech"].ToString();
                Style = reader["Style"].ToString();
                Spec = reader["Spec"].ToString();

                ForOrder = Convert.ToInt32(reader["ForOrder"]);
                Storage = Convert.ToInt32(reader["Storage"]);

                XPrice = Math.Round(Convert.ToDecimal(reader["XPrice"]), 2);
                ProductSPrice = Math.Round(Convert.ToDecimal(reader["ProductSprice"]), 2);
                ClothesSPrice = Math.Round(Convert.ToDecimal(reader["ClothesSprice"]), 2);

                // TryParse leaves StatusID at 0 when the column is null or not a number.
                int tempStatusID = 0;
                int.TryParse(reader["StatusID"].ToString(), out tempStatusID);
                StatusID = tempStatusID;
                mStatusName = reader["StatusName"].ToString();

                // A PurchaseNum that fails to parse ends as 0.
                mPurchaseNum = 0;
                int.TryParse(reader["PurchaseNum"].ToString(), out mPurchaseNum);

                // A failed parse, including a null column, sets mPurchaseTime to
                // DateTime.MinValue, which is the same as the field's default.
                DateTime.TryParse(reader["PurchaseTime"].ToString(), out mPurchaseTime);

                // A null IsSpe is treated as false.
                IsSpe = reader["IsSpe"] != DBNull.Value ? Convert.ToBoolean(reader["IsSpe"]) : false;
                salesFlag = Convert.ToInt32(reader["SalesFlag"]);
            }
            else
            {
                // No matching row clears the code.
                mClothesCode = string.Empty;
            }
            reader.Close();
            reader.Dispose();
        }


        /// <summary>
        /// Looks the item up by bar code. A miss with a 12-character code is retried with a leading
        /// "0", e.g. "123456789012" becomes "0123456789012". A miss with any other length, or a
        /// second miss, clears mClothesCode.
        /// </summary>
        public void View(string barCode)
        {
            if (string.IsNullOrEmpty(barCode))
                return;

            if (!ViewByBarCode(barCode))
            {
                //12位条码补足前导0后再查
                if (barCode.Length == 12)
                {
                    barCode = "0" + barCode;
                    if (!ViewByBarCode(barCode))
                    {
                        mClothesCode = string.Empty;
                    }
                }
                else
                {
                    mClothesCode = string.Empty;
                }
            }
        }

        /// <summary>
        /// 根据条码查询商品信息
        /// </summary>
        /// <param name="barCode"></param>
        /// <returns></returns>
        private bool ViewByBarCode(string barCode)
        {
            // Returns whether a row matched. On a miss it changes no fields, so clearing the code
            // is left to the caller.
            bool isSuccess = false;
            SqlDataReader reader = dal.ViewByBarCode(barCode);
            if (reader.Read())
            {
                ClothesCode = reader["ClothesCode"].ToString();
                ProductCode = reader["ProductCode"].ToString();
                ProductName = reader["ProductName"].ToString();
                Size = reader["Size"].ToString();
                // The field stores the code that matched, not necessarily the one the caller first
                // passed.
                this.barCode = barCode;
                isSuccess = true;
            }
            else
            {
                isSuccess = false;
            }
            reader.Close();
            reader.Dispose();

            return isSuccess;
        }

        //查看同一类下所有单件
        public DataSet PagingAllByDirCode()
        {
            int recordCount;
            int pagesCount;
            // SubCode is filled from the DirCode column in View, so it must be loaded or set
            // before listing items of the same category.
            DataSet ds = dal.PagingAllByDirCode(SubCode, mPage.PageSize, mPage.PageNo, out recordCount, out pagesCount);
            mPage.Records = recordCount;
            mPage.Pages = pagesCount;
            return ds;
        }

        //根据条件查产品分页
        public DataSet PagingByCondition(string condition)
        {
            int recordCount;
            int pagesCount;
            // The totals come back through out parameters and are copied into mPage.
            DataSet ds = dal.PagingByCondition(condition, mPage.PageSize, mPage.PageNo, out recordCount, out pagesCount);
            mPage.Records = recordCount;
            mPage.Pages = pagesCount;
            return ds;
        }


        /// <summary>
        /// 取得一个单件最新的市场价格，不考虑单件的停价状态
        /// </summary>
        /// <param name="clothesCode"></param>
        /// <returns></returns> 
        public decimal GetXPrice(string clothesCode)
        {
            // An empty code returns 0 without querying the DAL.
            if (string.IsNullOrEmpty(clothesCode))
                return 0;
            return dal.GetXPrice(clothesCode);
        }





        /// <summary>
        /// 获得某个产品编码下的全部单件结果
        /// </summary>
        /// <returns></returns>
        public DataTable GetAllSize()
        {
            if (string.IsNullOrEmpty(ProductCode))
            {
                // ProductCode must be set or loaded first.
                throw new Exception("Product Code cannot be null");
            }
            return dal.GetAllSize(ProductCode).Tables[0];
        }

        public DataTable GetAllSizeWithStock(string productCode)
        {
            // Unlike GetAllSize, this takes the product code as an argument and does not check it.
            return dal.GetAllSizeWithStock(productCode).Tables[0];
        }

        /// <summary>
        /// 获得可预售的产品,并根据产品货号分组
        /// </summary>
        /// <returns></returns>
        public DataSet ListAlarm()
        {
            return dal.ListAlarm();
        }

        //更新样衣状态

        public void UpdateStatus()
        {
            // Persists only StatusID for mClothesCode and does not guard against an empty code.
            dal.UpdateStatus(mClothesCode, StatusID);
        }

        public void UpdatePurchasePlan()
        {
            // Saves the current purchase quantity and arrival time; if PurchaseTime was never set,
            // it is still DateTime.MinValue.
            dal.UpdatePurchasePlan(mClothesCode, mPurchaseNum, mPurchaseTime);
        }

        public void UpdatePurchasePlanDataTable(DataTable dt)
        {
            dal.UpdatePurchasePlanDataTable(dt);
        }

        /// <summary>
        /// 上架
        /// </summary>
        public void OnSale()
        {
            // Writes the flag to the store only; the isOff field on this object is not updated.
            if (string.IsNullOrEmpty(mClothesCode))
                return;
            dal.UpdateIsOff(mClothesCode, false);
        }
        //停售
        public void SellOut()
        {
            if (string.IsNullOrEmpty(mClothesCode))
                return;
            // Writes true (off-sale) to the store only, leaving this object's IsOff unchanged.
            dal.UpdateIsOff(mClothesCode, true);
        }

        //显示
        public void Show()
        {
            if (string.IsNullOrEmpty(mClothesCode))
                return;
            // This and Hidden are no-ops when the code is empty.
            dal.UpdateIsShow(mClothesCode, true);
        }
        //隐藏
        public void Hidden()
        {
            if (string.IsNullOrEmpty(mClothesCode))
                return;
            dal.UpdateIsShow(mClothesCode, false);
        }

        /// <summary>
        /// 根据产品分类查询单件
        /// </summary>
        /// <param name="includeSku"></param>
        /// <param name="onlineOnly"></param>
        /// <param name="productCategories"></param>
        /// <returns></returns>
        public DataTable GetExportingData(bool includeSku, bool onlineOnly, IList<string> productCategories)
        {
            return dal.GetExportingData(includeSku, onlineOnly, productCategories);
        }

        /// <summary>
        /// 根据选中的productId或说产品分类查询
        /// </summary>
        /// <param name="productIds"></param>
        /// <param name="productCategories"></param>
        /// <param name="canViewAllCategories"></param>
        /// <returns></returns>
        public DataTable GetExportData(IList<string> productIds, IList<string> productCategories, bool canViewAllCategories)
        {
            return dal.GetExportData(productIds, productCategories, canViewAllCategories);
        }

        /// <summary>
        /// 是否存在指定的单品属性，如果不存在返回true
        /// </summary>
        /// <param name="codes"></param>
        /// <returns></returns>
        public bool HadSpec(string codes)
        {
            // An empty code string returns false without calling the DAL.
            if (string.IsNullOrEmpty(codes))
                return false;
            return dal.HadSpec(codes);
        }

        /// <summary>
        /// 取得单件最后一个价格
        /// </summary>
        /// <returns></returns>
        public decimal GetFinalPrice()
        {
            if (string.IsNullOrEmpty(mClothesCode))
                return 0;
            // An empty code returns 0 without calling the DAL.
            return dal.GetFinalPrice(mClothesCode);
        }

        //面料
        public DataTable GetMaterial()
        {
            return dal.GetMaterial();
        }


        /// <summary>
        /// Requires a non-empty clothesCode, then always writes isOff and statusId. Only when
        /// curOff, the caller's previous flag, differs from isOff does it also update the latest
        /// on/off time and create an OperationLog of type off or on. For example, curOff true with
        /// isOff false updates the time and logs "on"; true with true logs nothing.
        /// </summary>
        public void UpdateStatus(
            string productCode,
            string clothesCode,
            bool curOff,
            bool isOff, 
            int statusId, 
            string oper, string remark)
        {
            if (string.IsNullOrEmpty(clothesCode))
            {
                throw new ArgumentNullException("clothesCode");
            }
            dal.UpdateStatus(clothesCode, isOff, statusId);
            if (curOff != isOff)
            {
                dal.UpdateLatestIsOnOffTime(clothesCode, isOff);
                OperationLog olog = new OperationLog(productCode, clothesCode, isOff ? OperationLog.OperationType.off : OperationLog.OperationType.on, oper, remark); ;
                olog.Create();
            }
        }

        /// <summary>
        /// Same behaviour as the overload above, but it uses this object's mClothesCode and
        /// ProductCode.
        /// </summary>
        public void UpdateStatus(
            bool curOff,
            bool isOff,
             int statusId,
            string oper, string remark)
        {
            if (string.IsNullOrEmpty(mClothesCode))
            {
                throw new ArgumentNullException("clothesCode");
            }
            dal.UpdateStatus(mClothesCode, isOff, statusId);
            if (curOff != isOff)
            {
                dal.UpdateLatestIsOnOffTime(mClothesCode, isOff);
                OperationLog olog = new OperationLog(ProductCode, mClothesCode, isOff ? OperationLog.OperationType.off : OperationLog.OperationType.on, oper, remark); ;
                olog.Create();
            }
        }

        /// <summary>
        /// 得到单件可下订的尺寸在售多尺寸单品查询产品信息时使用
        /// </summary>
        /// <param name="clothesCode"></param>
        /// <returns></returns>
        public DataTable GetOrderAllowedSize(string clothesCode)
        {
            return dal.GetOrderAllowedSize(clothesCode);
        }

        //根据条件查自选套装分页
        public DataSet PagingSelfSuitByCondition(string condition)
        {
            int recordCount;
            int pagesCount;
            // Same paging pattern, with totals written back into mPage.
            DataSet ds = dal.PagingSelfSuitByCondition(condition, mPage.PageSize, mPage.PageNo, out recordCount, out pagesCount);
            mPage.Records = recordCount;
            mPage.Pages = pagesCount;
            return ds;
        }

        //根据网站条件查自选套装分页
        public DataSet PagingSelfSuitByWebCondition(string condition)
        {
            int recordCount;
            int pagesCount;
            // Same pattern again, for the web condition query.
            DataSet ds = dal.PagingSelfSuitByWebCondition(condition, mPage.PageSize, mPage.PageNo, out recordCount, out pagesCount);
            mPage.Records = recordCount;
            mPage.Pages = pagesCount;
            return ds;
        }

        public string ClothesCode
        {
            get { return mClothesCode; }
            set { mClothesCode = value; }
        }
        public string Materail
        {
            get { return mMaterail; }
            set { mMaterail = value; }
        }
        public string Color
        {
            get { return mColor; }
            set { mColor = value; }
        }
        public string Size
        {
            get { return mSize; }
            set { mSize = value; }
        }
        public string Sex
        {
            get { return mSex; }
            set { mSex = value; }
        }
        //工艺
        public string Tech
        {
            get { return mTech; }
            set { mTech = value; }
        }
        //款式
        public string Style
        {
            get { return mStyle; }
            set { mStyle = value; }
        }
        //货号
        public string Spec
        {
            get { return mSpec; }
            set { mSpec = value; }
        }
        /// <summary>
        /// 可订货库存
        /// </summary>
        public int ForOrder
        {
            get { return mForOrder; }
            set { mForOrder = value; }
        }
        /// <summary>
        /// 实际库存
        /// </summary>
        public int Storage
        {
            get { return mStorage; }
            set { mStorage = value; }
        }

        /// <summary>
        /// 图制价
        /// </summary>
        public decimal XPrice
        {
            get { return mXPrice; }
            set { mXPrice = value; }
        }
        /// <summary>
        /// 单件销价
        /// </summary>
        public decimal ClothesSPrice
        {
            get { return mClothesSPrice; }
            set { mClothesSPrice = value; }
        }
        /// <summary>
        /// 最终价[与产品的不一样]
        /// </summary>
        public decimal FinalPrice
        {
            get {
                // Returns the lower of the item's selling price and XPrice, e.g. 199 and 259 gives
                // 199; when they are equal, XPrice is returned.
                return mClothesSPrice < mXPrice ? mClothesSPrice : mXPrice;
            }
        }
        /// <summary>
        /// 上架标识，用于UI显示
        /// </summary>
        public bool IsOff
        {
            // true means off-sale; a new object starts as true.
            get { return isOff; }
            set { isOff = value; }
        }
        /// <summary>
        /// 状态名称
        /// </summary>
        public string StatusName
        {
            // Read-only; only View(bool) sets it.
            get { return mStatusName; }
        }
        /// <summary>
        /// 采购数量
        /// </summary>
        public int PurchaseNum
        {
            get { return mPurchaseNum; }
            set { mPurchaseNum = value; }
        }
        /// <summary>
        /// 采购到货时间
        /// </summary>
        public DateTime PurchaseTime
        {
            get { return mPurchaseTime; }
            set { mPurchaseTime = value; }
        }

        /// <summary>
        /// 销售标识
        /// </summary>
        public int SalesFlag
        {
            get
            {
                return salesFlag;
            }
            set
            {
                salesFlag = value;
            }
        }

        /// <summary>
        /// 条形码
        /// </summary>
        public string BarCode
        {
            get { return barCode; }
            set { barCode = value; }
        }

        /// <summary>
        /// 去除颜色
        /// </summary>
        /// <param name="productName"></param>
        /// <returns></returns>
        public static string GetProductNameWithoutColor(string productName)
        {
            // Drops the last space-separated token and rejoins the rest with single spaces, e.g.
            // "Linen Shirt Blue" gives "Linen Shirt". A name with no space is returned whole. A
            // trailing space leaves an empty last token, so "Shirt " gives "Shirt". A null name
            // throws NullReferenceException.
            string[] splited = productName.Split(new char[] { ' ' });
            string result = string.Empty;
            if (splited.Length == 1)
                result = splited[0];
            else
            {
                for (int i = 0; i < splited.Length - 1; i++)
                {
                    // No separator is added before the first token, and later tokens each get one
                    // space.
                    result = result + (i == 0 ? "" : " ") + splited[i];
                }
            }
            return result;
        }

        /// <summary>
        /// 考虑以后的扩充性，获得单个属性，注意属性的值不能包含空格字符，否则会出错
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public string GetPropertyValue(string propertyName)
        {
            // The lookup is by mClothesCode, so the code must be set first.
            return dal.GetPropertyValue(mClothesCode, propertyName);
        }

        /// <summary>
        /// 更加sku集合，获得该sku下的产品或单件集合
        /// </summary>
        /// <param name="skus"></param>
        /// <returns></returns>
        public DataSet GetClothesBySkus(IList<string> skus)
        {
            // Passes the SKU list straight to the DAL.
            return dal.GetClothesBySkus(skus);
        }
    }
}
