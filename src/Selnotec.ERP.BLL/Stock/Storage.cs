/*
 * Wraps the stock data layer for one warehouse and product pair. Callers set HouseCode and
 * ProductCode, then call a lookup such as View, GetQuality or GetForOrderAndBroken, which copies
 * its results into the instance fields for the properties to expose. Paged queries read the page
 * size and number from PageInfo and write the record and page counts back into it. Static helpers
 * build fresh objects to test order amounts against the for-order count and list the product codes
 * that fall short. Most other methods forward to the data layer and return its first table, its
 * data set or an open reader.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Selnotec.ERP.DAL.Stock;
using Selnotec.ERP.DAL.Order;
using Selnotec.ERP.Common.Data;

namespace Selnotec.ERP.BLL.Stock
{
    public class Storage
    {
        /// <summary>
        /// Created once per instance and shared by every instance method; the static methods build
        /// their own data-layer or Storage objects, so they use no state from the caller's
        /// instance.
        /// </summary>
        private Selnotec.ERP.DAL.Stock.Storage mStorageData = new Selnotec.ERP.DAL.Stock.Storage();
        /// <summary>
        /// Holds the paging input (PageSize and PageNo) and receives the Records and Pages totals
        /// from PagingByHouseCode, QualityLimitPagingByCondition and the three PagingByCondition
        /// overloads. Replacing it through PageInfo swaps the object those methods read and write.
        /// </summary>
        protected PagingInfo mPage = new PagingInfo();

        private string mHouseCode;
        private string mProductCode;
        private string mProductName;
        private string mUnit;
        private int mQuality;
        private string mQualityPos;
        private int mBroken;
        private string mBrokenPos;
        private int mForOrder;
        private int mOnWay;
        private int mBrokenOnWay;
        private int mUnrepaired;
        private int mLowerLimit;
        private int mBoxCapability;
        private int mIsRedeploy;

        public PagingInfo PageInfo
        {
            get { return mPage; }
            set { mPage = value; }
        }

        public string HouseCode
        {
            get { return mHouseCode; }
            set { mHouseCode = value; }
        }
        public string ProductCode
        {
            get { return mProductCode; }
            set { mProductCode = value; }
        }
        public string ProductName
        {
            get { return mProductName; }
            set { mProductName = value; }
        }

        public string Unit
        {
            get { return mUnit; }
            set { mUnit = value; }
        }

        public int Quality
        {
            get { return mQuality; }
            set { mQuality = value; }
        }

        public string QualityPos
        {
            get { return mQualityPos; }
            set { mQualityPos = value; }
        }

        public int Broken
        {
            get { return mBroken; }
            set { mBroken = value; }
        }

        public string BrokenPos
        {
            get { return mBrokenPos; }
            set { mBrokenPos = value; }
        }

        public int ForOrder
        {
            get { return mForOrder; }
            set { mForOrder = value; }
        }

        public int OnWay
        {
            get { return mOnWay; }
            set { mOnWay = value; }
        }

        public int BrokenOnWay
        {
            get { return mBrokenOnWay; }
            set { mBrokenOnWay = value; }
        }

        public int Unrepaired
        {
            get { return mUnrepaired; }
            set { mUnrepaired = value; }
        }
        /// <summary>
        /// 库存下限
        /// </summary>
        public int LowerLimit
        {
            get { return mLowerLimit; }
            set { mLowerLimit = value; }
        }
        /// <summary>
        /// 箱子装货量
        /// </summary>
        public int BoxCapability
        {
            get { return mBoxCapability; }
            set { mBoxCapability = value; }
        }
        /// <summary>
        /// 货品是否已分配： 1 - 已分配, 0 - 未分配
        /// </summary>
        public int IsRedeploy
        {
            get { return mIsRedeploy; }
            set { mIsRedeploy = value; }
        }

        /// <summary>
        /// Creates a quality position from the current product, house and QualityPos values and
        /// returns the data layer's integer result unchanged.
        /// </summary>
        public int AddPos()
        {
            return mStorageData.CreateQualityPos(mProductCode, mHouseCode, mQualityPos);
        }

        /// <summary>
        /// Only the QualityPos value reaches the data layer here; the house and product codes are
        /// not passed.
        /// </summary>
        public void ClearPos()
        {
            mStorageData.ClearQualityPos(mQualityPos);
        }

        /// <summary>
        /// Sends the current house, product and position, and returns the data layer's success
        /// flag.
        /// </summary>
        public bool UpdateQualityPos()
        {
            return mStorageData.UpdateQualityPos(mHouseCode, mProductCode, mQualityPos);
        }

        /// <summary>
        /// Writes LowerLimit and BoxCapability in one call, so set both first; a field that was
        /// never set goes through as 0.
        /// </summary>
        public bool UpdateQualityLimit()
        {
            return mStorageData.UpdateQualityLimit(mHouseCode, mProductCode, mLowerLimit, mBoxCapability);
        }

        public void UpdateBrokenPos()
        {
            // Skips the data-layer call when BrokenPos is null or empty, so no update is sent for
            // a position that was never set.
            if (!string.IsNullOrEmpty(mBrokenPos))
            {
                mStorageData.UpdateBrokenPos(mHouseCode, mProductCode, mBrokenPos);
            }
        }

        /// <summary>
        /// Each Get method here fetches by the current house and product codes and also stores the
        /// result in its backing field, so the matching property shows the last value fetched.
        /// </summary>
        public string GetQualityPos()
        {
            mQualityPos = mStorageData.GetQualityPos(mHouseCode, mProductCode);
            return mQualityPos;
        }

        public string GetBrokenPos()
        {
            mBrokenPos = mStorageData.GetBrokenPos(mHouseCode, mProductCode);
            return mBrokenPos;
        }

        public int GetForOrder()
        {
            mForOrder = mStorageData.GetForOrder(mHouseCode, mProductCode);
            return mForOrder;
        }

        public int GetQuality()
        {
            mQuality = mStorageData.GetQuality(mHouseCode, mProductCode);
            return mQuality;
        }

        /// <summary>
        /// Fills ForOrder and Broken through out parameters in a single data-layer call; nothing is
        /// returned, so read the two properties afterwards.
        /// </summary>
        public void GetForOrderAndBroken()
        {
            int forOrder, broken;
            mStorageData.GetForOrderAndBroken(mHouseCode, mProductCode, out forOrder, out broken);
            mForOrder = forOrder;
            mBroken = broken;
        }

        public void GetQualityAndBroken()
        {
            int quality, broken;
            mStorageData.GetQualityAndBroken(mHouseCode, mProductCode, out quality, out broken);
            mQuality = quality;
            mBroken = broken;
        }

        /// <summary>
        /// Reads PageSize and PageNo from PageInfo, writes the total record and page counts back
        /// into it, and returns only the first table of the page.
        /// </summary>
        public DataTable PagingByHouseCode()
        {
            int records, pages;
            DataSet ds = mStorageData.PagingByHouseCode(mHouseCode, mPage.PageSize, mPage.PageNo, out records, out pages);
            mPage.Records = records;
            mPage.Pages = pages;
            return ds.Tables[0];
        }

        /// <summary>
        /// Passes productStatus along with the current house, position and product codes. It
        /// returns null rather than an empty table when the data set is judged empty, so callers
        /// must check for null before using Rows.
        /// </summary>
        public DataTable SelectQualityPos(string productStatus)
        {
            DataSet ds = mStorageData.SelectQualityPos(mHouseCode, mQualityPos, mProductCode, productStatus);

            if (Common.Data.Common.DataSetIsEmpty(ds))
            {
                return null;
            }
            else
            {
                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Forwards iIndex and strBoxCapability together with the current house, position and
        /// product codes, and returns null on an empty result in the same way as SelectQualityPos.
        /// </summary>
        public DataTable SelectQualityLimit(int iIndex,string strBoxCapability)
        {
            DataSet ds = mStorageData.SelectQualityLimit(iIndex,mHouseCode, mQualityPos, mProductCode, strBoxCapability);

            if (Common.Data.Common.DataSetIsEmpty(ds))
            {
                return null;
            }
            else
            {
                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Reports the totals twice, through the out parameters and through PageInfo; here pageSize
        /// and pageNo come from the arguments, not from PageInfo.
        /// </summary>
        public DataSet QualityLimitPagingByCondition(string condition, int pageSize, int pageNo, out int records, out int pages)
        {
            DataSet ds = mStorageData.QualityLimitPagingByCondition(condition, pageSize, pageNo, out records, out pages);
            mPage.Records = records;
            mPage.Pages = pages;
            return ds;
        }

        /// <summary>
        /// Combines the stored house code with the productCode argument; the ProductCode property
        /// is not used.
        /// </summary>
        public DataSet ListForParticular(string productCode)
        {
            return mStorageData.ListForParticular(mHouseCode, productCode);
        }

        /// <summary>
        /// The PagingByCondition overloads take the house and product codes as arguments and ignore
        /// the stored ones, yet they still read paging from PageInfo and write the totals back to
        /// it.
        /// </summary>
        public DataSet PagingByCondition(string houseCode, string productCode, string stockPos, IList<string> productCategories, int filterIndex)
        {
            int records, pages;
            DataSet ds = mStorageData.PagingByCondition(houseCode, productCode, stockPos, productCategories, filterIndex, mPage.PageSize, mPage.PageNo, out records, out pages);
            mPage.Records = records;
            mPage.Pages = pages;
            return ds;
        }

        public DataSet PagingByCondition(string houseCode, string productCode, string stockPos, IList<string> productCategories, int filterIndex, int productCatetory)
        {
            int records, pages;
            DataSet ds = mStorageData.PagingByCondition(houseCode, productCode, stockPos, productCategories, filterIndex, mPage.PageSize, mPage.PageNo, out records, out pages, productCatetory);
            mPage.Records = records;
            mPage.Pages = pages;
            return ds;
        }

        public DataSet PagingByCondition(string houseCode, string productCode, string stockPos, int filterIndex)
        {
            int records, pages;
            DataSet ds = mStorageData.PagingByCondition(houseCode, productCode, stockPos, filterIndex, mPage.PageSize, mPage.PageNo, out records, out pages);
            mPage.Records = records;
            mPage.Pages = pages;
            return ds;
        }

        public DataSet QueryByCondition(string houseCode, string productCode, string stockPos, int filterIndex, IList<string> productCategories)
        {
            return mStorageData.QueryByCondition(houseCode, productCode, stockPos, filterIndex, productCategories);
        }

        public DataSet QueryByCondition(string houseCode, string productCode, string stockPos, int filterIndex)
        {
            return mStorageData.QueryByCondition(houseCode, productCode, stockPos, filterIndex);
        }

        /// <summary>
        /// Both codes must be set first; if either is empty, an exception is thrown before any data
        /// access.
        /// </summary>
        public DataSet ListForFiliale()
        {
            if (string.IsNullOrEmpty(mHouseCode) || string.IsNullOrEmpty(mProductCode))
            {
                throw new Exception("产品编号和库房编号不能为空");
            }
            return mStorageData.ListForFiliale(mHouseCode, mProductCode);
        }

        /// <summary>
        /// Static, so it builds its own data-layer object and depends on no instance state.
        /// </summary>
        public static string ForOrderStr(string productCode)
        {
            Selnotec.ERP.DAL.Stock.Storage storage = new Selnotec.ERP.DAL.Stock.Storage();
            return storage.ForOrderStr(productCode);
        }
        /// <summary>
        /// 获得一条信息,并获得各个相应的属性
        /// </summary>
        /// <returns>成功标志</returns>
        public bool CheckAndView()
        {
            // Reads at most one row for the current house and product. On a match, every listed
            // column is copied into the fields, which overwrites HouseCode and ProductCode with
            // the stored values. A null count column makes Convert.ToInt32 throw, because DBNull
            // cannot be converted.
            SqlDataReader dr = mStorageData.View(mHouseCode, mProductCode);            
            if (dr.Read())
            {
                HouseCode = dr["HouseCode"].ToString();
                ProductCode = dr["ProductCode"].ToString();
                ProductName = dr["ProductName"].ToString();
                Unit = dr["Unit"].ToString();
                Quality = Convert.ToInt32(dr["Quality"]);
                QualityPos = dr["QualityPos"].ToString();
                Broken = Convert.ToInt32(dr["Broken"]);
                BrokenPos = dr["BrokenPos"].ToString();
                ForOrder = Convert.ToInt32(dr["ForOrder"]);
                OnWay = Convert.ToInt32(dr["OnWay"]);
                BrokenOnWay = Convert.ToInt32(dr["BrokenOnWay"]);
                mUnrepaired = Convert.ToInt32(dr["Unrepaired"]);
            }
            else
            {
                // The reader is closed on both paths before returning; when no row matches, the
                // fields keep their earlier values and false is returned.
                dr.Close();
                dr.Dispose();
                return false;
            }

            dr.Close();
            dr.Dispose();
            return true;
        }
        /// <summary>
        /// 获得相应属性
        /// </summary>
        public void View()
        {
            // Performs the same read as CheckAndView, but a missing row resets the codes to empty
            // and the counts to 0 instead of reporting failure. ProductName, Unit and the two
            // positions keep whatever they held before.
            SqlDataReader dr = mStorageData.View(mHouseCode, mProductCode);
            if (dr.Read())
            {
                HouseCode = dr["HouseCode"].ToString();
                ProductCode = dr["ProductCode"].ToString();
                ProductName = dr["ProductName"].ToString();
                Unit = dr["Unit"].ToString();
                Quality = Convert.ToInt32(dr["Quality"]);
                QualityPos = dr["QualityPos"].ToString();
                Broken = Convert.ToInt32(dr["Broken"]);
                BrokenPos = dr["BrokenPos"].ToString();
                ForOrder = Convert.ToInt32(dr["ForOrder"]);
                OnWay = Convert.ToInt32(dr["OnWay"]);
                BrokenOnWay = Convert.ToInt32(dr["BrokenOnWay"]);
                mUnrepaired = Convert.ToInt32(dr["Unrepaired"]);
            }
            else
            {
                // For a product with no stock row, ForOrder becomes 0, which the GetOOSList
                // methods treat as short for any positive order amount.
                HouseCode = string.Empty;
                ProductCode = string.Empty;
                Quality = Broken = ForOrder = OnWay = BrokenOnWay = mUnrepaired = 0;
            }

            dr.Close();
            dr.Dispose();
        }

        #region 本地校验库存

        /// <summary>
        /// 售前订单提交时，在订单服务器本地判断库存
        /// </summary>
        /// <param name="clothesCode">货品全编码</param>
        /// <param name="houseCode"></param>
        /// <param name="needNum"></param>
        /// <returns></returns>
        public static bool IsLocalOOS(string clothesCode, string houseCode, int needNum, out int forOrder)
        {
            // Builds a fresh data-layer object for each call; forOrder comes back through the out
            // parameter alongside the result.
            return new DAL.Stock.Storage().IsOOS(clothesCode, houseCode, needNum, out forOrder);
        }

        #endregion

        #region API校验库存
        /// <summary>
        /// 按照API检测库存是否缺货
        /// </summary>
        /// <param name="index">索引：可销售量，配送总和，配送五级市级子个数</param>
        /// <param name="clothesCode"></param>
        /// <param name="houseCode"></param>
        /// <param name="needNum"></param>
        /// <param name="OOSStatus">缺货SKU的数量</param>
        /// <param name="forOrder"></param>
        /// <returns></returns>
        public static bool APIIsOOS(Int32 index, string clothesCode, string houseCode, int needNum, out Int32 OOSStatus, out int forOrder)
        {
            // Passes index through unchanged to choose the check; OOSStatus and forOrder are
            // filled by the data layer.
            return new DAL.Stock.Storage().APIIsOOS(index,clothesCode, houseCode, needNum, out OOSStatus, out forOrder);
        }
        #endregion

        public DataTable ListBroken()
        {
            // Checked here so that an empty house code throws before the query; the first table of
            // the result is returned directly.
            if (string.IsNullOrEmpty(mHouseCode))
            {
                throw new Exception("HouseCode cannot be null");
            }

            return mStorageData.ListBroken(mHouseCode).Tables[0];
        }

        /// <summary>
        /// 查找所有可用库存
        /// </summary>
        /// <param name="houseCode"></param>
        /// <param name="productCode"></param>
        /// <returns></returns>
        public SqlDataReader GetAllStorage(string houseCode, string productCode, string privList)
        {
            // Only the house code is required, while productCode and privList go through
            // unchecked. The caller must read and close the returned reader, as View and
            // CheckAndView do with theirs.
            if (string.IsNullOrEmpty(houseCode))
            {
                throw new ArgumentNullException("houseCode");
            }

            return mStorageData.GetAllStorage(houseCode, productCode, privList);
        }

        /// <summary>
        /// Returns the open reader straight from the data layer; as with GetAllStorage, the caller
        /// closes it.
        /// </summary>
        public SqlDataReader GetAllStorageBig(string districtCode)
        {
            return mStorageData.GetAllStorageBig(districtCode);
        }

        public SqlDataReader GetAllStorageSmall(string districtCode)
        {
            return mStorageData.GetAllStorageSmall(districtCode);
        }

        /// <summary>
        /// This and the two methods below return Tables[0] of the data layer's result with no
        /// emptiness check, unlike SelectQualityPos.
        /// </summary>
        public DataTable GroupByHouseCode(string productCode)
        {
            return mStorageData.GroupByHouseCode(productCode).Tables[0];
        }

        public DataTable Get3CityStock(string productCode)
        {
            return mStorageData.Get3CityStock(productCode).Tables[0];
        }

        public DataTable Get3CityStock4WMS(string productCode)//中转仓
        {
            return mStorageData.Get3CityStock4WMS(productCode).Tables[0];
        }            

        #region 检查字符串库存
        public static bool IsOOS(string strhousecode, DataTable dtProductCode)
        {
            // GetOOSList returns null for an empty house code or an empty table, and reading
            // Length on null throws, which the catch turns into true. Any other exception also
            // yields true, so only a successful check with no short products gives false.
            try
            {
                return (GetOOSList(strhousecode, dtProductCode).Length > 0);
            }
            catch { return true; }

        }
        #endregion

        #region 获取缺货商品列表
        /// <summary>
        /// 获取缺货商品列表
        /// </summary>
        /// <param name="strhousecode"></param>
        /// <param name="dtProductCode"></param>
        /// <returns></returns>
        public static string[] GetOOSList(string strhousecode, DataTable dtProductCode)
        {

            // Requires a non-empty house code and at least one row; otherwise the result is null,
            // not an empty array. A null table throws here.
            if (!string.IsNullOrEmpty(strhousecode) && dtProductCode.Rows.Count > 0)
            {

                // One Storage instance is reused for every row, and its codes are set again before
                // each View.
                Storage bllStorage = new Storage();
                bllStorage.HouseCode = strhousecode;
                List<string> list = new List<string>();

                for (int i = 0; i < dtProductCode.Rows.Count; i++)
                {

                    DataRow dr = dtProductCode.Rows[i];
                    // Rows must carry Productcode and OrderAmount columns; a null or non-numeric
                    // amount makes Convert.ToInt32 throw.
                    string productcode = dr["Productcode"].ToString();
                    int ordernum = Convert.ToInt32(dr["OrderAmount"]);
                    // View overwrites HouseCode with the stored value, or with an empty string
                    // when no row matches, so it is set again before every lookup.
                    bllStorage.HouseCode = strhousecode;
                    bllStorage.ProductCode = productcode;
                    bllStorage.View();

                    // A row is short when the for-order count is below the ordered amount:
                    // ForOrder 3 with OrderAmount 5 lists the code, while ForOrder 5 with 5 does
                    // not. A product repeated in several rows is tested, and possibly listed, once
                    // per row.
                    if (bllStorage.ForOrder < ordernum)
                    {
                        list.Add(productcode);
                    }
                }

                return list.ToArray();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 牛仔下载订单时按流水号查库存
        /// </summary>
        /// <param name="housecode"></param>
        /// <param name="orderItems"></param>
        /// <returns></returns>
        public static string[] GetOOSList(string housecode, Dictionary<string, int> orderItems)
        {
            // Unlike the DataTable overload, an empty dictionary gives an empty array rather than
            // null. Each key is a product code and gets its own Storage, and its value is the
            // needed amount, compared against ForOrder in the same way.
            List<string> list = new List<string>();

            foreach (KeyValuePair<string, int> one in orderItems)
            {
                Storage strg = new Storage() { ProductCode = one.Key, HouseCode = housecode };
                strg.View();

                if (strg.ForOrder < one.Value)
                {
                    list.Add(one.Key);
                }
            }

            return list.ToArray();
        }
        /// <summary>
        /// 按照订单号查库存
        /// </summary>
        /// <param name="strhousecode"></param>
        /// <param name="orderInfo"></param>
        /// <returns></returns>
        public static string[] GetOOSList(string strhousecode, Selnotec.ERP.Model.Order.OrderInfo orderInfo)
        {

            // The per-line test runs in the data layer with the line id included; a product that
            // is short on two detail lines appears twice in the result.
            List<string> list = new List<string>();

            Selnotec.ERP.DAL.Stock.Storage strg = new Selnotec.ERP.DAL.Stock.Storage();
            foreach (Selnotec.ERP.Model.Order.OrderDetailInfo orderDetail in orderInfo.Details)
            {
                if (strg.IsOOSByOrder(strhousecode, orderDetail.LineId, orderDetail.ProductCode, orderDetail.OrderAmount))
                    list.Add(orderDetail.ProductCode);
            }

            return list.ToArray();
        }
        #endregion

        public static DataTable GetStatus(string strStatusType)
        {
            // Static, using a new data-layer object, and it returns the first table without an
            // emptiness check.
            Selnotec.ERP.DAL.Stock.Storage storage = new Selnotec.ERP.DAL.Stock.Storage();
            return storage.GetStatus(strStatusType).Tables[0];
        }

        /// <summary>
        /// 库存流转查询
        /// </summary>
        /// <param name="index"></param>
        /// <param name="productCode"></param>
        /// <param name="houseCode"></param>
        /// <returns></returns>
        public DataTable LocationStorageQuery(int index, string productCode, string houseCode)
        {
            // Returns the first table without an emptiness check; index goes through to the data
            // layer unchanged.
            return mStorageData.LocationStorageQuery(index, productCode, houseCode).Tables[0];
            
        }

        /// <summary>
        /// 库存流转查询
        /// </summary>
        /// <param name="index"></param>
        /// <param name="locationNo"></param>
        /// <returns></returns>
        public DataTable LocationStorageQueryByLocation(int index, string locationNo)
        {
            return mStorageData.LocationStorageQueryByLocation(index, locationNo).Tables[0];

        }

        /// <summary>
        /// 被订单占用的库存明细查询
        /// </summary>
        /// <param name="houseCode"></param>
        /// <param name="productCode"></param>
        /// <returns></returns>
        public DataTable StorageForOrderOccupyQuery(string houseCode, string productCode)
        {
            // Like SelectQualityPos, this returns null instead of an empty table.
            DataSet ds = mStorageData.StorageForOrderOccupyQuery(houseCode, productCode);
            if (Selnotec.ERP.Common.Data.Common.DataSetIsEmpty(ds))
            {
                return null;
            }
            else
            {
                return ds.Tables[0];
            }
        }

        /// <summary>
        /// 订单出库包装箱用量统计
        /// </summary>
        /// <param name="houseCode"></param>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <param name="boxType"></param>
        /// <param name="boxTypeList"></param>
        /// <returns></returns>
        public DataSet OrderBoxConsumeStat(string houseCode, string beginTime, string endTime, string boxType, string boxTypeList)
        {
            // The time bounds are strings and reach the data layer unparsed.
            return mStorageData.OrderBoxConsumeStat(houseCode, beginTime, endTime, boxType, boxTypeList);
        }

        /// <summary>
        /// 获取指定仓库指定类型的订单出库包装箱数量
        /// </summary>
        /// <param name="houseCode"></param>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <param name="boxType"></param>
        /// <returns></returns>
        public int GetOrderBoxCount(string houseCode, string beginTime, string endTime, string boxType)
        {
            return mStorageData.GetOrderBoxCount(houseCode, beginTime, endTime, boxType);
        }

        /// <summary>
        /// 根据包装箱名称获取包装箱ID
        /// </summary>
        /// <param name="boxName"></param>
        /// <returns></returns>
        public string getBoxCode(string boxName)
        {
            return mStorageData.getBoxCode(boxName);

        }
        /// <summary>
        /// 库存管理查询
        /// </summary>
        /// <param name="houseCode"></param>
        /// <param name="houseTypeName"></param>
        /// <param name="districtCode"></param>
        /// <param name="districtName"></param>
        /// <param name="belongTo"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageNo"></param>
        /// <param name="recordsCount"></param>
        /// <param name="pagesCount"></param>
        /// <returns></returns>
        public DataSet PagingLocationStorageByCondition(string houseCode, string houseTypeName, string districtCode, string districtName, string belongTo, int pageSize, int pageNo, out int recordsCount, out int pagesCount)
        {
            // Unlike the other paged methods, this one leaves PageInfo untouched and reports the
            // totals only through its out parameters.
            return mStorageData.PagingLocationStorageByCondition(houseCode, houseTypeName, districtCode, districtName, belongTo,pageSize, pageNo, out recordsCount, out pagesCount);
        }

        /// <summary>
        /// 订单直发　(只提供最年轻的直发城市)
        /// </summary>
        /// <param name="skuIds">英文分号分隔</param>
        /// <returns></returns>
        public static bool DirectSendAPI(string areaId, string skuIds, out string newWarehouseId)
        {
            // Static and stateless; the new warehouse id comes back through the out parameter.
            return new Selnotec.ERP.DAL.Stock.Storage().DirectSendAPI(areaId, skuIds, out newWarehouseId);
        }
        /// <summary>
        /// 判断库房编码是代是否存在
        /// </summary>
        /// <param name="houseCode"></param>
        /// <returns></returns>
        public bool ValidateHouseCode(string houseCode)
        {
            // Returns true only when the first table has exactly one row; no table, no rows, or
            // two or more rows all give false.
            DataSet ds = mStorageData.ValidateHouseCode(houseCode);
            if (ds.Tables.Count>0)
            {
                if (ds.Tables[0].Rows.Count == 1)
                {
                    return true;
                }
                else
                    return false;
            }
            else
                return false;
        }
    }
}
