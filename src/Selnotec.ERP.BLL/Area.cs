/*
 * Wraps the area data-access object for provinces, cities, districts and their delivery settings,
 * and builds SQL WHERE fragments that filter orders or records by region. Most instance methods
 * forward to one DAL object held by the instance. Several take no arguments and instead read the
 * ProvinceID, CityID, AreaID or ExpressCompanyID properties, so those must be set before the call.
 * Province lists are cached in static DataSets shared by every instance. The static GetSqlForArea
 * and GetSqlForSpecialArea overloads return fragments that begin with " AND ", so callers append
 * them to a WHERE clause that already holds a condition.
 */
using System;
using System.Data;


namespace Selnotec.ERP.BLL
{
    public class Area
    {
        /// <summary>
        /// Per-instance DAL object. Static members cannot reach it, which is why GetAreaID creates
        /// its own.
        /// </summary>
        DAL.Area mArea = new Selnotec.ERP.DAL.Area();

        /// <summary>
        /// Read by the parameterless calls: mProvinceID by GetCitiesByProvince,
        /// GetMaxAreaIDByProvince, GetAllCitiesByProvinceID, AddCity and GetCitiesByProvinceNew;
        /// mCityID by GetAllAreasByCity and SetCityShow.
        /// </summary>
        private string mProvinceID;
        private string mProvince;
        private string mCityID;
        private string mCity;
        private string mFather;
        private string mRemark;
        private string mAreaID;
        private string mAreaName;
        /// <summary>
        /// Read by UpdateAreaExpressCompanyID together with mAreaID. The three flags after it reach
        /// the DAL only through AreaBusinessSetting, when this object is passed in as its area
        /// argument.
        /// </summary>
        private int mExpressCompanyID;
        private int mIsReplacement;
        private int mIsPhoneCmbChina;
        private int mIsPos;

        /// <summary>
        /// Static caches, one per province query, shared by all Area instances. Nothing in this
        /// class clears them.
        /// </summary>
        private static DataSet dtProvince;
        private static DataSet dtProvinceNew;

        public Area()
        { }

        public string ProvinceID
        {
            get { return mProvinceID; }
            set { mProvinceID = value; }
        }
        public string Province
        {
            get { return mProvince; }
            set { mProvince = value; }
        }
        public string CityID
        {
            get { return mCityID; }
            set { mCityID = value; }
        }
        public string City
        {
            get { return mCity; }
            set { mCity = value; }
        }
        public string Father
        {
            get { return mFather; }
            set { mFather = value; }
        }
        public string Remark
        {
            get { return mRemark; }
            set { mRemark = value; }
        }
        public string AreaID
        {
            get { return mAreaID; }
            set { mAreaID = value; }
        }
        public string AreaName
        {
            get { return mAreaName; }
            set { mAreaName = value; }
        }
        public int ExpressCompanyID
        {
            get { return mExpressCompanyID; }
            set { mExpressCompanyID = value; }
        }
        public int IsReplacement
        {
            get { return mIsReplacement; }
            set { mIsReplacement = value; }
        }
        public int IsPhoneCmbChina
        {
            get { return mIsPhoneCmbChina; }
            set { mIsPhoneCmbChina = value; }
        }
        public int IsPOS
        {
            get { return mIsPos; }
            set { mIsPos = value; }
        }

        /// <summary>
        /// 取得省份
        /// </summary>
        /// <returns></returns>
        public DataSet GetProvinces()
        {
            // The first call loads from the DAL and every later call returns that same DataSet
            // object. Changes a caller makes to it are seen by all later callers, and rows added
            // to the database afterwards do not appear.
            if (dtProvince == null)
            {
                dtProvince = mArea.GetProvinces();
            }
            return dtProvince;
        }


        /// <summary>
        /// ProvinceID must be set first. A null ID is passed straight to the DAL.
        /// </summary>
        public DataSet GetCitiesByProvince()
        {
            return mArea.GetCitiesByProvince(mProvinceID);
        }

        public DataSet GetAreasByCity(string pCityId)
        {
            return mArea.GetAreasByCity(pCityId);
        }

        public DataSet GetAllAreasByCity()
        {
            return mArea.GetAllAreasByCity(mCityID);
        }

        public string GetProvinceID(string pCityName)
        {
            return mArea.GetProvinceID(pCityName);
        }

        /// <summary>
        /// 获得所有的省市信息
        /// </summary>
        /// <returns></returns>
        public DataSet GetAllProvinceAndCity()
        {
            return mArea.GetAllProvinceAndCity();
        }

        /// <summary>
        /// 更新地区信息
        /// </summary>
        public void UpdateAreaDataTable(DataTable dt)
        {
            mArea.UpdateAreaDataTable(dt);
        }

        /// <summary>
        /// 获取该省份对应的最大地区编码
        /// </summary>
        /// <returns></returns>
        public int GetMaxAreaIDByProvince()
        {
            return mArea.GetMaxAreaIDByProvince(mProvinceID);
        }

        public DataSet GetAllCitiesByProvinceID()
        {
            return mArea.GetAllCitiesByProvince(mProvinceID);
        }

        public bool AddCity()
        {
            // The out argument overwrites CityID with the new city's ID, so a following
            // SetCityShow call acts on the city just created.
            return mArea.CreateCity(mCity, mProvinceID, out mCityID);
        }

        public void SetCityShow(bool show)
        {
            // Uses CityID as set by the caller or as written by AddCity.
            mArea.SetCityShow(mCityID, show);
        }

        public static string GetAreaID(string province, string city, string area)
        {
            // Static, so it builds a fresh DAL object on every call instead of using an instance
            // field.
            Selnotec.ERP.DAL.Area mArea = new Selnotec.ERP.DAL.Area();
            return mArea.GetAreaID(province, city, area);
        }

        /// <summary>
        /// 根据AreaName查询对应的省市地区
        /// </summary>
        /// <param name="addr"></param>
        public DataSet FindAddr(string addr)
        {
            return mArea.FindAddr(addr);

        }

        public void UpdateAreaExpressCompanyID()
        {
            // Sends the AreaID and ExpressCompanyID properties, so both must be set beforehand.
            mArea.UpdateAreaExpressCompanyID(this.mAreaID, this.mExpressCompanyID);
        }

        /// <summary>
        /// 获取地址里的省份
        /// </summary>
        /// <param name="address">地址</param>
        /// <returns></returns>
        public static string GetProvinceFormAddress(string address)
        {
            // Returns the address text up to and including the first province marker found. The
            // markers are tried in order: "省" (province), "自治区" (autonomous region), then "市"
            // (city). For example, "广东省深圳市南山区" gives "广东省". Null or empty input, or no marker
            // found, gives "".
            if (string.IsNullOrEmpty(address)) return "";
            int index = address.IndexOf("省");
            // Index must be greater than 0, so a marker at the very start of the address is
            // ignored and the next marker is tried.
            if (index > 0) return address.Substring(0, index + 1);
            index = address.IndexOf("自治区");
            // Adds 3 because this marker is three characters long and must be kept in the result.
            if (index > 0) return address.Substring(0, index + 3);
            index = address.IndexOf("市");
            // "市" is checked last, so "湖北省武汉市" still yields "湖北省". Municipality addresses such as
            // "上海市浦东新区" yield "上海市".
            if (index > 0) return address.Substring(0, index + 1);

            return "";

        }

        private static string EscapeSqlValue(string value)
        {
            // Doubles every single quote so the value stays inside the surrounding '...' literal.
            // For example, O'Neil becomes O''Neil. Null is returned as null, which string
            // concatenation turns into empty text.
            return value == null ? value : value.Replace("'", "''");
        }

        public static string GetSqlForArea(string area, string city, string province)
        {
            string strSQL = "";
            // Only the most specific non-trivial level is used: area, else city, else province.
            // Values of length 0 or 1 count as absent. For example, area "", city "深圳市", province
            // "广东省" gives " AND City='深圳市'". If all three are short, the result is "". Null
            // arguments throw, because Length is read first.
            if (area.Length > 1)
            {
                strSQL += " AND Area='" + EscapeSqlValue(area) + "'";
            }
            else if (city.Length > 1)
            {
                strSQL += " AND City='" + EscapeSqlValue(city) + "'";
            }
            else if (province.Length > 1)
            {
                strSQL += " AND Province='" + EscapeSqlValue(province) + "'";
            }
            return strSQL;
        }

        public static string GetSqlForArea(string area, string city, string province, string table)
        {
            string strSQL = "";
            if (area.Length > 1)
            {
                // Same choice as the three-argument overload, with each column qualified by table.
                // The table text is inserted as is, without escaping.
                strSQL += " AND " + table + ".Area='" + EscapeSqlValue(area) + "'";
            }
            else if (city.Length > 1)
            {
                strSQL += " AND " + table + ".City='" + EscapeSqlValue(city) + "'";
            }
            else if (province.Length > 1)
            {
                strSQL += " AND " + table + ".Province='" + EscapeSqlValue(province) + "'";
            }
            return strSQL;
        }

        public static string GetSqlForArea(string area, string city, string province, string specialArea, string[] specialAreaList)
        {
            string strSQL = "";
            // An empty specialArea gives exactly the same fragment as the three-argument overload.
            // A non-empty one overrides area, city and province entirely.
            if (specialArea.Length == 0)
            {
                if (area.Length > 1)
                {
                    strSQL += " AND Area='" + EscapeSqlValue(area) + "'";
                }
                else if (city.Length > 1)
                {
                    strSQL += " AND City='" + EscapeSqlValue(city) + "'";
                }
                else if (province.Length > 1)
                {
                    strSQL += " AND Province='" + EscapeSqlValue(province) + "'";
                }
            }
            else
            {
                // "其他地区" (other regions) means everything outside the listed special areas, so
                // each list entry is turned into an exclusion.
                if (specialArea == "其他地区")
                {
                    strSQL += GetSqlForSpecialArea(specialAreaList);
                }
                else
                {
                    // A name containing "市" is treated as a city, except the four municipalities
                    // Beijing, Tianjin, Shanghai and Chongqing, which are matched as provinces.
                    // For example, "苏州市" gives City='苏州市', "上海市" gives Province='上海市', and "浙江省"
                    // gives Province='浙江省'.
                    if (specialArea.Contains("市") && specialArea != "北京市" && specialArea != "天津市" && specialArea != "上海市" && specialArea != "重庆市")
                    {
                        strSQL += " AND City='" + EscapeSqlValue(specialArea) + "'";
                    }
                    else
                    {
                        strSQL += " AND Province='" + EscapeSqlValue(specialArea) + "'";
                    }
                }
            }
            return strSQL;
        }

        public static string GetSqlForArea(string area, string city, string province, string specialArea, string[] specialAreaList, string table)
        {
            string strSQL = "";
            // Same branching as the previous overload, with columns qualified by table and the
            // table name passed on to GetSqlForSpecialArea.
            if (specialArea.Length == 0)
            {
                if (area.Length > 1)
                {
                    strSQL += " AND " + table + ".Area='" + EscapeSqlValue(area) + "'";
                }
                else if (city.Length > 1)
                {
                    strSQL += " AND " + table + ".City='" + EscapeSqlValue(city) + "'";
                }
                else if (province.Length > 1)
                {
                    strSQL += " AND " + table + ".Province='" + EscapeSqlValue(province) + "'";
                }
            }
            else
            {
                if (specialArea == "其他地区")
                {
                    strSQL += GetSqlForSpecialArea(specialAreaList, table);
                }
                else
                {
                    if (specialArea.Contains("市") && specialArea != "北京市" && specialArea != "天津市" && specialArea != "上海市" && specialArea != "重庆市")
                    {
                        strSQL += " AND " + table + ".City='" + EscapeSqlValue(specialArea) + "'";
                    }
                    else
                    {
                        strSQL += " AND " + table + ". Province='" + EscapeSqlValue(specialArea) + "'";
                    }
                }
            }
            return strSQL;
        }

        public static string GetSqlForSpecialArea(string[] specialAreaList)
        {
            string strSQL = "";
            // Appends one not-equal condition per item, using the same city-or-province rule as
            // GetSqlForArea. An empty list returns "". For example, {"苏州市", "浙江省"} gives " AND
            // City<>'苏州市' and Province<>'浙江省'". A null list throws.
            foreach (string item in specialAreaList)
            {
                if (item.Contains("市") && item != "北京市" && item != "天津市" && item != "上海市" && item != "重庆市")
                {
                    strSQL += " AND City<>'" + EscapeSqlValue(item) + "'";
                }
                else
                {
                    strSQL += " and Province<>'" + EscapeSqlValue(item) + "'";
                }
            }
            return strSQL;
        }

        public static string GetSqlForSpecialArea(string[] specialAreaList, string table)
        {
            string strSQL = "";
            foreach (string item in specialAreaList)
            {
                // Same rule as the overload above, with each column qualified by table.
                if (item.Contains("市") && item != "北京市" && item != "天津市" && item != "上海市" && item != "重庆市")
                {
                    strSQL += " AND " + table + ".City<>'" + EscapeSqlValue(item) + "'";
                }
                else
                {
                    strSQL += " and  " + table + ".Province<>'" + EscapeSqlValue(item) + "'";
                }
            }
            return strSQL;
        }

        /// <summary>
        /// 获取默认配送商
        /// </summary>
        /// <param name="area"></param>
        /// <param name="city"></param>
        /// <param name="province"></param>
        /// <returns></returns>
        public string GetDefaultExpress(string area, string city, string province)
        {
            return mArea.GetDefaultExpress(area, city, province);
        }

        /// <summary>
        /// 根据条件查询地区属性
        /// </summary>
        public DataSet ListByCondition(string condition, string houseCode, int expressID)
        {
            return this.mArea.ListByCondition(condition, houseCode, expressID);
        }


        /// <summary>
        ///  导出区域设置数据
        /// </summary>
        public DataTable  ExportAreaSetting()
        {
            // Returns only the first table of the DAL result, so that DataSet must contain at
            // least one table.
            return this.mArea.ExportAreaSetting().Tables[0];
        }

        /// <summary>
        ///  导出区域设置数据
        /// </summary>
        public DataTable ExportAreaSettingNew()
        {
            return this.mArea.ExportAreaSettingNew().Tables[0];
        }

        /// <summary>
        /// 发货区域设置
        /// </summary>
        public void AreaSetting(string areaID, string houseCode, string expressCompanyId, string limitTime, string transferID, string weight, string beginTime, string endTime, string remark, string oper, string ip, int isDelete)
        {
            this.mArea.AreaSetting(areaID, houseCode,expressCompanyId, limitTime, transferID, weight,beginTime,endTime, remark, oper, ip, isDelete);
        }

        /// <summary>
        /// 检索配送商
        /// </summary>
        /// <param name="areaID"></param>
        /// <returns></returns>
        public string GetDefaultExpress(string areaID)
        {
            return this.mArea.GetDefaultExpress(areaID);
        }

        /// <summary>
        /// 获取区域备注信息
        /// </summary>
        /// <param name="areaID"></param>
        /// <returns></returns>
        public string GetRemark(string areaID)
        {
            return this.mArea.GetRemark(areaID);
        }

        /// <summary>
        /// 获取区域配送商
        /// </summary>
        /// <param name="areaID"></param>
        /// <returns></returns>
        public DataSet GetAreaExpress(string areaID)
        {
            return this.mArea.GetAreaExpress(areaID);
        }

       /// <summary>
       /// 查询区域是否支持货到付款
       /// </summary>
       /// <param name="areaID"></param>
       /// <returns></returns>
       public bool QueryIsReplacement(string areaID)
       {
           return this.mArea.QueryIsReplacement(areaID);
       }

       public bool IsPos(string areaID)
       {
           // Null or empty IDs return false without querying the DAL.
           if (string.IsNullOrEmpty(areaID)) return false;
           return this.mArea.IsPos(areaID);
       }

       /// <summary>
       /// 发货区域设置
       /// </summary>
       public bool AreaBusinessSetting(int index, Area area, string oper, string ip)
       {
           // Settings come from the area argument, not from this instance. This instance only
           // supplies the DAL object. The index is forwarded unchanged.
           return this.mArea.AreaBusinessSetting(index, area.AreaID, area.IsReplacement, area.IsPhoneCmbChina, area.IsPOS, oper, ip);
       }

       /// <summary>
       /// 检查发货方式优先级是否重复
       /// </summary>
       /// <param name="areaId"></param>
       /// <param name="houseCode"></param>
       /// <param name="transferId"></param>
       /// <param name="seq"></param>
       /// <returns></returns>
       public bool QuerySeqIsExist(string areaId, string houseCode, string transferId, int seq)
       {
           return mArea.QuerySeqIsExist(areaId, houseCode, transferId, seq);
       }

       /// <summary>
       /// 查询发货方式权重是否重复
       /// </summary>
       /// <param name="areaId"></param>
       /// <param name="houseCode"></param>
       /// <param name="transferId"></param>
       /// <returns></returns>
       public int GetWeight(string areaId, string houseCode, string transferId)
       {
           return mArea.GetWeight(areaId, houseCode, transferId);
       }

       /// <summary>
       /// 删除
       /// </summary>
       /// <param name="areaId"></param>
       /// <param name="houseCode"></param>
       /// <param name="expressCompanyId"></param>
       /// <param name="transferId"></param>
       public void DeleteAreaExpress(string areaId, string houseCode, int expressCompanyId, string transferId)
       {
           mArea.DeleteAreaExpress(areaId, houseCode, expressCompanyId, transferId);
       }

       /// <summary>
       /// 更新地区配送商
       /// </summary>
       public void UpdateAreaExpress(string areaId, string houseCode, int expressCompanyId, string transferId, int weight, int seq)
       {
           mArea.UpdateAreaExpress(areaId, houseCode, expressCompanyId, transferId, weight, seq);
       }

       /// <summary>
       /// 获取如风达区域信息
       /// </summary>
       /// <returns></returns>
       public DataTable GetAreaByRuFengDa()
       {
           return this.mArea.GetAreaByRuFengDa();
       }

       /// <summary>
       /// 获取大区信息
       /// </summary>
       /// <returns></returns>
       public DataTable GetDistrict()
       {
           return this.mArea.GetDistrict();
       }

       public bool UpdateAreaExpressPrice(string areaID, decimal price)
       {
           return this.mArea.UpdateAreaExpressPrice(areaID, price);
       }
       public bool UpdateAreaExpressPrice(string areaID, decimal price, decimal percent)
       {
           return this.mArea.UpdateAreaExpressPrice(areaID, price, percent);
       }

        #region 地区配送商新增

       /// <summary>
       /// 取得省份
       /// </summary>
       /// <returns></returns>
       public System.Data.DataSet GetProvincesNew()
       {
            // Separate static cache for the new province query, filled and shared the same way as
            // dtProvince.
            if (dtProvinceNew == null)
            {
                dtProvinceNew = mArea.GetProvincesNew();
            }
            return dtProvinceNew;
       }

        public DataSet GetCitiesByProvinceNew()
        {
            // Like GetCitiesByProvince, this reads the ProvinceID property.
            return mArea.GetCitiesByProvinceNew(mProvinceID);
        }

        public DataSet GetAreasByCityNew(string pCityId)
        {
            return mArea.GetAreasByCityNew(pCityId);
        }


        /// <summary>
        /// 根据条件查询地区属性
        /// </summary>
        public DataSet ListByConditionNew(string condition, string houseCode, int expressID)
        {
            return this.mArea.ListByConditionNew(condition, houseCode, expressID);
        }

        /// <summary>
        /// 发货区域设置
        /// </summary>
        public void AreaSettingNew(string areaID, string houseCode, string expressCompanyId, string limitTime, string transferID, string weight, string beginTime, string endTime, string remark, string oper, string ip, int isDelete)
        {
            this.mArea.AreaSettingNew(areaID, houseCode, expressCompanyId, limitTime, transferID, weight, beginTime, endTime, remark, oper, ip, isDelete);
        }

        /// <summary>
        /// 新增区域揽件仓
        /// </summary>
        /// <param name="areaId"></param>
        /// <param name="houseCode"></param>
        /// <param name="orderby"></param>
        /// <param name="oper"></param>
        public void AddAreaWarehouse(string areaId, string houseCode, int orderby, string oper)
        {
            this.mArea.AddAreaWarehouse(areaId, houseCode, orderby, oper);
        }

        public void AddAreaWarehouseNew(string areaId, string houseCode, int orderby, string oper)
        {
            this.mArea.AddAreaWarehouseNew(areaId, houseCode, orderby, oper);
        }


        /// <summary>
        /// 删除区域揽件
        /// </summary>
        /// <param name="areaId"></param>
        /// <param name="houseList"></param>
        public void DeleteAreaWareHouse(string areaId, string houseList)
        {
            this.mArea.DeleteAreaWareHouse(areaId, houseList);
        }

        public void DeleteAreaWareHouseNew(string areaId, string houseList)
        {
            this.mArea.DeleteAreaWareHouseNew(areaId, houseList);
        }

        /// <summary>
        /// 获取区域揽件仓
        /// </summary>
        /// <param name="areaId"></param>
        /// <returns></returns>
        public string GetAreaWarehouseList(string areaId)
        {
            return this.mArea.GetAreaWarehouseList(areaId);
        }

        /// <summary>
        /// 获取区域揽件仓
        /// </summary>
        /// <param name="areaId"></param>
        /// <returns></returns>
        public string GetAreaWarehouseListNew(string areaId)
        {
            return this.mArea.GetAreaWarehouseListNew(areaId);
        }

        /// <summary>
        /// 获取揽件仓
        /// </summary>
        /// <param name="areaId"></param>
        /// <returns></returns>
        public DataTable GetAreaWarehouse(string areaId)
        {
            return this.mArea.GetAreaWarehouse(areaId);
        }

        public DataTable GetAreaWarehouseNew(string areaId)
        {
            return this.mArea.GetAreaWarehouseNew(areaId);
        }
        /// <summary>
        /// 获取区域备注信息
        /// </summary>
        /// <param name="areaID"></param>
        /// <returns></returns>
        public string GetRemarkNew(string areaID)
        {
            return this.mArea.GetRemarkNew(areaID);
        }

        /// <summary>
        /// 获取区域配送商
        /// </summary>
        /// <param name="areaID"></param>
        /// <returns></returns>
        public DataSet GetAreaExpressNew(string areaID)
        {
            return this.mArea.GetAreaExpressNew(areaID);
        }
        #endregion
    }
}
