/*
 * Reads and maintains the province, city and district tree in Area and each district's shipping
 * setup of warehouse, courier and transfer rows. Most setting methods come in pairs whose public
 * forms pass isNew to one private body, which picks the AreaSetting/AreaWarehouse tables or their
 * New copies through Setting and Warehouse. Name lookups go through vw_AreaFull, which carries
 * each district with its city and province. AreaSetting and AreaBusinessSetting write an
 * AreaSettingLog row in the same batch as their change.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL
{
    /// <summary>
    /// 省、市、区县及地区的发货设置
    /// </summary>
    public class Area
    {
        /// <summary>
        /// {0} is the vw_AreaFull id column for the level being listed, so each row counts
        /// AreaSettingNew rows for every district beneath it. With v.ProvinceID, a province with
        /// two districts of three settings each shows 6.
        /// </summary>
        private const string SettingCount = ", (select count(*) from AreaSettingNew s join vw_AreaFull v on v.AreaID = s.AreaID where {0} = a.AreaID) as SettingCount";

        /// <summary>
        /// true picks AreaSettingNew and false picks AreaSetting. Each paired method passes its
        /// flag through here.
        /// </summary>
        private static string Setting(bool isNew)
        {
            return isNew ? "AreaSettingNew" : "AreaSetting";
        }

        private static string Warehouse(bool isNew)
        {
            return isNew ? "AreaWarehouseNew" : "AreaWarehouse";
        }

        public DataSet GetProvinces()
        {
            // Level 1 rows are the provinces, and no IsShow filter applies at this level.
            return SqlHelper.ExecuteDataSet("select AreaID as ProvinceID, AreaName as Province from Area a where AreaLevel = 1 order by AreaID");
        }

        public DataSet GetProvincesNew()
        {
            // Same rows as GetProvinces, plus a SettingCount drawn only from AreaSettingNew.
            return SqlHelper.ExecuteDataSet("select AreaID as ProvinceID, AreaName as Province" + string.Format(SettingCount, "v.ProvinceID") + " from Area a where AreaLevel = 1 order by AreaID");
        }

        public DataSet GetCitiesByProvince(string provinceID)
        {
            // Lists only cities with IsShow set. GetAllCitiesByProvince also returns hidden ones
            // with their flag.
            return SqlHelper.ExecuteDataSet("select AreaID as CityID, AreaName as City from Area a where Father = @ProvinceID and IsShow order by AreaID", SqlHelper.Param("@ProvinceID", provinceID));
        }

        public DataSet GetCitiesByProvinceNew(string provinceID)
        {
            return SqlHelper.ExecuteDataSet("select AreaID as CityID, AreaName as City" + string.Format(SettingCount, "v.CityID") + " from Area a where Father = @ProvinceID and IsShow order by AreaID",
                SqlHelper.Param("@ProvinceID", provinceID));
        }

        public DataSet GetAllCitiesByProvince(string provinceID)
        {
            return SqlHelper.ExecuteDataSet("select AreaID as CityID, AreaName as City, IsShow from Area where Father = @ProvinceID order by AreaID", SqlHelper.Param("@ProvinceID", provinceID));
        }

        public DataSet GetAreasByCity(string cityID)
        {
            // Same visibility rule as cities, so hidden districts appear only in
            // GetAllAreasByCity.
            return SqlHelper.ExecuteDataSet("select AreaID, AreaName from Area a where Father = @CityID and IsShow order by AreaID", SqlHelper.Param("@CityID", cityID));
        }

        public DataSet GetAreasByCityNew(string cityID)
        {
            return SqlHelper.ExecuteDataSet("select AreaID, AreaName" + string.Format(SettingCount, "v.AreaID") + " from Area a where Father = @CityID and IsShow order by AreaID",
                SqlHelper.Param("@CityID", cityID));
        }

        public DataSet GetAllAreasByCity(string cityID)
        {
            return SqlHelper.ExecuteDataSet("select AreaID, AreaName, Father, IsShow from Area where Father = @CityID order by AreaID", SqlHelper.Param("@CityID", cityID));
        }

        public string GetProvinceID(string cityName)
        {
            // When city names repeat, this takes the row with the lowest AreaID. No match comes
            // back as an empty string through Convert.ToString.
            return Convert.ToString(SqlHelper.ExecuteScalar("select Father from Area where AreaLevel = 2 and AreaName = @City order by AreaID limit 1", SqlHelper.Param("@City", cityName)));
        }

        public DataSet GetAllProvinceAndCity()
        {
            // Returns one row per direct child of a province, ordered by the child's id. Districts
            // are not included.
            return SqlHelper.ExecuteDataSet("select p.AreaID as ProvinceID, p.AreaName as Province, c.AreaID as CityID, c.AreaName as City "
                + "from Area p join Area c on c.Father = p.AreaID where p.AreaLevel = 1 order by c.AreaID");
        }

        /// <summary>
        /// 按行(AreaID, AreaName, Father, IsShow)新增或修改地区
        /// </summary>
        public void UpdateAreaDataTable(DataTable dt)
        {
            // Each row adds its own statement with parameters numbered by row index, so row 2 uses
            // @AreaID2 and @Father2, and all statements run as one batch.
            string sql = "";
            List<SqlParameter> parms = new List<SqlParameter>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow row = dt.Rows[i];
                // The level is the parent's level plus one, for example 3 under a level 2 city, or
                // 1 when the parent is not found. An existing id takes only the new name and
                // IsShow, so its parent and level stay.
                sql += string.Format("insert into Area(AreaID, AreaName, Father, AreaLevel, IsShow) select @AreaID{0}, @AreaName{0}, @Father{0}, coalesce((select AreaLevel + 1 from Area where AreaID = @Father{0}), 1), @IsShow{0} "
                    + "on conflict (AreaID) do update set AreaName = excluded.AreaName, IsShow = excluded.IsShow;", i);
                parms.Add(SqlHelper.Param("@AreaID" + i, row["AreaID"]));
                parms.Add(SqlHelper.Param("@AreaName" + i, row["AreaName"]));
                parms.Add(SqlHelper.Param("@Father" + i, row["Father"]));
                parms.Add(SqlHelper.Param("@IsShow" + i, Convert.ToBoolean(row["IsShow"])));
            }
            // An empty table sends no statement.
            if (sql.Length > 0)
            {
                SqlHelper.ExecuteNonQuery(sql, parms.ToArray());
            }
        }

        /// <summary>
        /// 省份下最大的区县编码
        /// </summary>
        public int GetMaxAreaIDByProvince(string provinceID)
        {
            // AreaIDs are stored as text and compared as integers here. A province with no
            // districts gives 0.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select coalesce(max(AreaID::integer), 0) from vw_AreaFull where ProvinceID = @ProvinceID", SqlHelper.Param("@ProvinceID", provinceID)));
        }

        /// <summary>
        /// 新增城市, 编码为省内最大城市编码加 100; 同名城市已存在时返回 false
        /// </summary>
        public bool CreateCity(string city, string provinceID, out string cityID)
        {
            // With no siblings the fallback is the province id plus 100, so province 110000 gives
            // 110100, then 110200. With no group by, the aggregate yields one row even without
            // siblings. The having clause removes that row when the name exists, so nothing is
            // inserted and cityID comes back empty.
            cityID = Convert.ToString(SqlHelper.ExecuteScalar("insert into Area(AreaID, AreaName, Father, AreaLevel) "
                + "select (coalesce(max(AreaID::integer), @ProvinceID::integer) + 100)::varchar, @City, @ProvinceID, 2 from Area where Father = @ProvinceID "
                + "having not exists(select 1 from Area where Father = @ProvinceID and AreaName = @City) returning AreaID",
                SqlHelper.Param("@City", city), SqlHelper.Param("@ProvinceID", provinceID)));
            return cityID.Length > 0;
        }

        public void SetCityShow(string cityID, bool show)
        {
            SqlHelper.ExecuteNonQuery("update Area set IsShow = @IsShow where AreaID = @CityID", SqlHelper.Param("@CityID", cityID), SqlHelper.Param("@IsShow", show));
        }

        public string GetAreaID(string province, string city, string area)
        {
            // All three names must match exactly. No match gives an empty string.
            return Convert.ToString(SqlHelper.ExecuteScalar("select AreaID from vw_AreaFull where Province = @Province and City = @City and Area = @Area", NameParams(province, city, area)));
        }

        /// <summary>
        /// 地址中出现的区县及其市、省
        /// </summary>
        public DataSet FindAddr(string addr)
        {
            // Matches every district whose name appears anywhere in the text, so one address can
            // return several rows.
            return SqlHelper.ExecuteDataSet("select AreaID, Area, CityID, City, ProvinceID, Province from vw_AreaFull where position(Area in @Addr) > 0 order by AreaID",
                SqlHelper.Param("@Addr", addr));
        }

        public void UpdateAreaExpressCompanyID(string areaID, int expressCompanyID)
        {
            SqlHelper.ExecuteNonQuery("update Area set ExpressCompanyID = @ExpressCompanyID where AreaID = @AreaID",
                SqlHelper.Param("@AreaID", areaID), SqlHelper.Param("@ExpressCompanyID", expressCompanyID));
        }

        /// <summary>
        /// 按省市区名称取地区的默认配送商
        /// </summary>
        public string GetDefaultExpress(string area, string city, string province)
        {
            // Reads the district's own ExpressCompanyID, not its shipping settings. Arguments
            // arrive in district, city, province order and are handed to NameParams in its order.
            return Convert.ToString(SqlHelper.ExecuteScalar("select ExpressCompanyID from vw_AreaFull where Province = @Province and City = @City and Area = @Area",
                NameParams(province, city, area)));
        }

        /// <summary>
        /// 按发货设置取权重最高的配送商
        /// </summary>
        public string GetDefaultExpress(string areaID)
        {
            // Ties on Weight go to the lowest Seq. Only the AreaSetting table is read, never the
            // New copy.
            return Convert.ToString(SqlHelper.ExecuteScalar("select ExpressCompanyID from AreaSetting where AreaID = @AreaID order by Weight desc, Seq limit 1", SqlHelper.Param("@AreaID", areaID)));
        }

        public DataSet ListByCondition(string condition, string houseCode, int expressID)
        {
            return ListByCondition(false, condition, houseCode, expressID);
        }

        public DataSet ListByConditionNew(string condition, string houseCode, int expressID)
        {
            return ListByCondition(true, condition, houseCode, expressID);
        }

        /// <summary>
        /// 区县及其发货设置; condition 以 and 开头, 仓库为空、配送商不大于 0 时不限
        /// </summary>
        private DataSet ListByCondition(bool isNew, string condition, string houseCode, int expressID)
        {
            // condition may use the aliases v and s. The left join keeps districts with no
            // settings, but once a house or courier filter is active their null setting columns
            // fail it and they drop out.
            return SqlHelper.ExecuteDataSet("select v.ProvinceID, v.Province, v.CityID, v.City, v.AreaID, v.Area, v.ExpressCompanyID as AreaExpressCompanyID, v.IsReplacement, v.IsPOS, v.ExpressPrice, v.ExpressPercent, s.HouseCode, s.ExpressCompanyID, "
                + "s.TransferID, s.LimitTime, s.Weight, s.Seq, s.BeginTime, s.EndTime, s.Remark from vw_AreaFull v left join " + Setting(isNew) + " s on s.AreaID = v.AreaID "
                + "where 1 = 1 " + condition + " and (coalesce(@HouseCode, '') = '' or s.HouseCode = @HouseCode) and (@ExpressID <= 0 or s.ExpressCompanyID = @ExpressID) order by v.AreaID, s.Seq",
                SqlHelper.Param("@HouseCode", houseCode), SqlHelper.Param("@ExpressID", expressID));
        }

        public DataSet ExportAreaSetting()
        {
            return ExportAreaSetting(false);
        }

        public DataSet ExportAreaSettingNew()
        {
            return ExportAreaSetting(true);
        }

        private DataSet ExportAreaSetting(bool isNew)
        {
            // Columns are renamed to display headings. Only districts with settings appear, one
            // row per setting in Seq order, and a missing Transfer row leaves the method empty.
            return SqlHelper.ExecuteDataSet("select v.Province as 省份, v.City as 城市, v.Area as 地区, s.HouseCode as 仓库, s.ExpressCompanyID as 配送商, t.TransferWay as 发货方式, "
                + "s.LimitTime as 时限, s.Weight as 权重, s.Seq as 优先级, s.BeginTime as 开始时间, s.EndTime as 结束时间, s.Remark as 备注 from " + Setting(isNew) + " s "
                + "join vw_AreaFull v on v.AreaID = s.AreaID left join Transfer t on t.TransferID = s.TransferID order by v.AreaID, s.Seq");
        }

        public void AreaSetting(string areaID, string houseCode, string expressCompanyId, string limitTime, string transferID, string weight, string beginTime, string endTime, string remark, string oper, string ip, int isDelete)
        {
            AreaSetting(false, areaID, houseCode, expressCompanyId, limitTime, transferID, weight, beginTime, endTime, remark, oper, ip, isDelete);
        }

        public void AreaSettingNew(string areaID, string houseCode, string expressCompanyId, string limitTime, string transferID, string weight, string beginTime, string endTime, string remark, string oper, string ip, int isDelete)
        {
            AreaSetting(true, areaID, houseCode, expressCompanyId, limitTime, transferID, weight, beginTime, endTime, remark, oper, ip, isDelete);
        }

        /// <summary>
        /// isDelete 为 1 时删除该设置, 否则新增或修改(新增的排在最后); 并记日志
        /// </summary>
        private void AreaSetting(bool isNew, string areaID, string houseCode, string expressCompanyId, string limitTime, string transferID, string weight, string beginTime, string endTime, string remark, string oper, string ip, int isDelete)
        {
            string table = Setting(isNew);
            // A new row's Seq is the largest Seq for the same district, house and transfer plus 1,
            // or 1 when there is none, because the aggregate still yields one row. On conflict,
            // the existing row keeps its Seq and takes the other fields. Empty LimitTime stores
            // null, and empty Weight stores 0.
            string sql = isDelete == 1
                ? "delete from " + table + " where AreaID = @AreaID and HouseCode = @HouseCode and ExpressCompanyID = @ExpressCompanyID::integer and TransferID = @TransferID;"
                : "insert into " + table + "(AreaID, HouseCode, ExpressCompanyID, TransferID, LimitTime, Weight, Seq, BeginTime, EndTime, Remark, Oper, IP) "
                    + "select @AreaID, @HouseCode, @ExpressCompanyID::integer, @TransferID, nullif(@LimitTime, '')::integer, coalesce(nullif(@Weight, '')::integer, 0), coalesce(max(Seq), 0) + 1, "
                    + "@BeginTime, @EndTime, @Remark, @Oper, @IP from " + table + " where AreaID = @AreaID and HouseCode = @HouseCode and TransferID = @TransferID "
                    + "on conflict (AreaID, HouseCode, ExpressCompanyID, TransferID) do update set LimitTime = excluded.LimitTime, Weight = excluded.Weight, BeginTime = excluded.BeginTime, "
                    + "EndTime = excluded.EndTime, Remark = excluded.Remark, Oper = excluded.Oper, IP = excluded.IP, UpdateTime = localtimestamp;";
            // The log insert runs in the same batch whether or not a row was deleted or changed.
            // Content records the action, the table and the key values joined by '/'.
            SqlHelper.ExecuteNonQuery(sql + "insert into AreaSettingLog(AreaID, Content, Oper, IP) values(@AreaID, @Content, @Oper, @IP)",
                SqlHelper.Param("@AreaID", areaID), SqlHelper.Param("@HouseCode", houseCode), SqlHelper.Param("@ExpressCompanyID", expressCompanyId), SqlHelper.Param("@LimitTime", limitTime),
                SqlHelper.Param("@TransferID", transferID), SqlHelper.Param("@Weight", weight), SqlHelper.Param("@BeginTime", beginTime), SqlHelper.Param("@EndTime", endTime),
                SqlHelper.Param("@Remark", remark), SqlHelper.Param("@Oper", oper), SqlHelper.Param("@IP", ip),
                SqlHelper.Param("@Content", (isDelete == 1 ? "删除" : "设置") + table + ": " + houseCode + "/" + expressCompanyId + "/" + transferID + "/" + weight));
        }

        public string GetRemark(string areaID)
        {
            return GetRemark(false, areaID);
        }

        public string GetRemarkNew(string areaID)
        {
            return GetRemark(true, areaID);
        }

        private string GetRemark(bool isNew, string areaID)
        {
            // Joins non-empty remarks with ';' in Seq order. With no remarks the result is an
            // empty string.
            return Convert.ToString(SqlHelper.ExecuteScalar("select string_agg(Remark, ';' order by Seq) from " + Setting(isNew) + " where AreaID = @AreaID and Remark <> ''",
                SqlHelper.Param("@AreaID", areaID)));
        }

        public DataSet GetAreaExpress(string areaID)
        {
            return GetAreaExpress(false, areaID);
        }

        public DataSet GetAreaExpressNew(string areaID)
        {
            return GetAreaExpress(true, areaID);
        }

        private DataSet GetAreaExpress(bool isNew, string areaID)
        {
            // The left join keeps settings whose TransferID has no Transfer row, with TransferWay
            // null.
            return SqlHelper.ExecuteDataSet("select s.AreaID, s.HouseCode, s.ExpressCompanyID, s.TransferID, t.TransferWay, s.LimitTime, s.Weight, s.Seq, s.BeginTime, s.EndTime, s.Remark "
                + "from " + Setting(isNew) + " s left join Transfer t on t.TransferID = s.TransferID where s.AreaID = @AreaID order by s.Seq", SqlHelper.Param("@AreaID", areaID));
        }

        public bool QueryIsReplacement(string areaID)
        {
            // A missing district reads as false, the same as one with the flag off.
            return Convert.ToBoolean(SqlHelper.ExecuteScalar("select exists(select 1 from Area where AreaID = @AreaID and IsReplacement = 1)", SqlHelper.Param("@AreaID", areaID)));
        }

        public bool IsPos(string areaID)
        {
            return Convert.ToBoolean(SqlHelper.ExecuteScalar("select exists(select 1 from Area where AreaID = @AreaID and IsPOS = 1)", SqlHelper.Param("@AreaID", areaID)));
        }

        /// <summary>
        /// 设置地区的一项业务: index 0 货到付款, 1 招行手机支付, 2 POS 机; 并记日志
        /// </summary>
        public bool AreaBusinessSetting(int index, string areaID, int isReplacement, int isPhoneCmbChina, int isPOS, string oper, string ip)
        {
            // index picks the column and the value from parallel arrays, so index 2 sets IsPOS to
            // isPOS and ignores the other two values. An index outside 0 to 2 throws
            // IndexOutOfRangeException before any SQL runs.
            string column = new string[] { "IsReplacement", "IsPhoneCmbChina", "IsPOS" }[index];
            int value = new int[] { isReplacement, isPhoneCmbChina, isPOS }[index];
            // Only level 3 rows change, and the log row is added only when such a district exists.
            return SqlHelper.ExecuteNonQuery("update Area set " + column + " = @Value where AreaID = @AreaID and AreaLevel = 3; "
                + "insert into AreaSettingLog(AreaID, Content, Oper, IP) select @AreaID, @Content, @Oper, @IP where exists(select 1 from Area where AreaID = @AreaID and AreaLevel = 3)",
                SqlHelper.Param("@AreaID", areaID), SqlHelper.Param("@Value", value), SqlHelper.Param("@Content", column + "=" + value), SqlHelper.Param("@Oper", oper), SqlHelper.Param("@IP", ip)) > 0;
        }

        public bool QuerySeqIsExist(string areaID, string houseCode, string transferID, int seq)
        {
            // Reads AreaSetting only. Returns true when a row in the same district, house and
            // transfer already uses this Seq.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from AreaSetting where AreaID = @AreaID and HouseCode = @HouseCode and TransferID = @TransferID and Seq = @Seq",
                SqlHelper.Param("@AreaID", areaID), SqlHelper.Param("@HouseCode", houseCode), SqlHelper.Param("@TransferID", transferID), SqlHelper.Param("@Seq", seq))) > 0;
        }

        /// <summary>
        /// 同一地区、仓库、发货方式下已设的权重合计
        /// </summary>
        public int GetWeight(string areaID, string houseCode, string transferID)
        {
            // Weights of 30 and 50 give 80, and no rows give 0. The courier is not part of the
            // key, so every courier's weight counts.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select coalesce(sum(Weight), 0) from AreaSetting where AreaID = @AreaID and HouseCode = @HouseCode and TransferID = @TransferID",
                SqlHelper.Param("@AreaID", areaID), SqlHelper.Param("@HouseCode", houseCode), SqlHelper.Param("@TransferID", transferID)));
        }

        public void DeleteAreaExpress(string areaID, string houseCode, int expressCompanyID, string transferID)
        {
            // Acts on AreaSetting only and writes no log row, unlike AreaSetting with isDelete 1.
            SqlHelper.ExecuteNonQuery("delete from AreaSetting where AreaID = @AreaID and HouseCode = @HouseCode and ExpressCompanyID = @ExpressCompanyID and TransferID = @TransferID",
                SqlHelper.Param("@AreaID", areaID), SqlHelper.Param("@HouseCode", houseCode), SqlHelper.Param("@ExpressCompanyID", expressCompanyID), SqlHelper.Param("@TransferID", transferID));
        }

        public void UpdateAreaExpress(string areaID, string houseCode, int expressCompanyID, string transferID, int weight, int seq)
        {
            // Sets Weight and Seq as given, does not consult QuerySeqIsExist and writes no log
            // row.
            SqlHelper.ExecuteNonQuery("update AreaSetting set Weight = @Weight, Seq = @Seq, UpdateTime = localtimestamp "
                + "where AreaID = @AreaID and HouseCode = @HouseCode and ExpressCompanyID = @ExpressCompanyID and TransferID = @TransferID",
                SqlHelper.Param("@AreaID", areaID), SqlHelper.Param("@HouseCode", houseCode), SqlHelper.Param("@ExpressCompanyID", expressCompanyID), SqlHelper.Param("@TransferID", transferID),
                SqlHelper.Param("@Weight", weight), SqlHelper.Param("@Seq", seq));
        }

        /// <summary>
        /// 如风达(配置 RuFengDaExpressID)配送的区县
        /// </summary>
        public DataTable GetAreaByRuFengDa()
        {
            // The courier id comes from the RuFengDaExpressID config value cast to integer.
            return SqlHelper.ExecuteDataTable("select * from vw_AreaFull where ExpressCompanyID = (select ConfigValue::integer from Config where ConfigID = 'RuFengDaExpressID') order by AreaID");
        }

        public DataTable GetDistrict()
        {
            // Provinces without a DistrictID drop out of the inner join.
            return SqlHelper.ExecuteDataTable("select d.DistrictID, d.DistrictName, p.AreaID as ProvinceID, p.AreaName as Province from District d "
                + "join Area p on p.DistrictID = d.DistrictID order by d.DistrictID, p.AreaID");
        }

        public bool UpdateAreaExpressPrice(string areaID, decimal price)
        {
            // Returns true when a row was updated. The overload below also sets ExpressPercent.
            return SqlHelper.ExecuteNonQuery("update Area set ExpressPrice = @Price where AreaID = @AreaID", SqlHelper.Param("@AreaID", areaID), SqlHelper.Param("@Price", price)) > 0;
        }

        public bool UpdateAreaExpressPrice(string areaID, decimal price, decimal percent)
        {
            return SqlHelper.ExecuteNonQuery("update Area set ExpressPrice = @Price, ExpressPercent = @Percent where AreaID = @AreaID",
                SqlHelper.Param("@AreaID", areaID), SqlHelper.Param("@Price", price), SqlHelper.Param("@Percent", percent)) > 0;
        }

        public void AddAreaWarehouse(string areaID, string houseCode, int orderBy, string oper)
        {
            AddAreaWarehouse(false, areaID, houseCode, orderBy, oper);
        }

        public void AddAreaWarehouseNew(string areaID, string houseCode, int orderBy, string oper)
        {
            AddAreaWarehouse(true, areaID, houseCode, orderBy, oper);
        }

        private void AddAreaWarehouse(bool isNew, string areaID, string houseCode, int orderBy, string oper)
        {
            // An existing district-house pair keeps its row and takes the new OrderBy and Oper.
            SqlHelper.ExecuteNonQuery("insert into " + Warehouse(isNew) + "(AreaID, HouseCode, OrderBy, Oper) values(@AreaID, @HouseCode, @OrderBy, @Oper) "
                + "on conflict (AreaID, HouseCode) do update set OrderBy = excluded.OrderBy, Oper = excluded.Oper",
                SqlHelper.Param("@AreaID", areaID), SqlHelper.Param("@HouseCode", houseCode), SqlHelper.Param("@OrderBy", orderBy), SqlHelper.Param("@Oper", oper));
        }

        public void DeleteAreaWareHouse(string areaID, string houseList)
        {
            DeleteAreaWareHouse(false, areaID, houseList);
        }

        public void DeleteAreaWareHouseNew(string areaID, string houseList)
        {
            DeleteAreaWareHouse(true, areaID, houseList);
        }

        /// <summary>
        /// houseList: 以逗号分隔的仓库编码
        /// </summary>
        private void DeleteAreaWareHouse(bool isNew, string areaID, string houseList)
        {
            // houseList is split on commas with no trimming, so "A01,B02" removes both codes but
            // "A01, B02" looks for " B02".
            SqlHelper.ExecuteNonQuery("delete from " + Warehouse(isNew) + " where AreaID = @AreaID and HouseCode = any(string_to_array(@HouseList, ','))",
                SqlHelper.Param("@AreaID", areaID), SqlHelper.Param("@HouseList", houseList));
        }

        public string GetAreaWarehouseList(string areaID)
        {
            return GetAreaWarehouseList(false, areaID);
        }

        public string GetAreaWarehouseListNew(string areaID)
        {
            return GetAreaWarehouseList(true, areaID);
        }

        private string GetAreaWarehouseList(bool isNew, string areaID)
        {
            // Produces the same comma form that DeleteAreaWareHouse accepts, ordered by OrderBy
            // then code. No rows gives an empty string.
            return Convert.ToString(SqlHelper.ExecuteScalar("select string_agg(HouseCode, ',' order by OrderBy, HouseCode) from " + Warehouse(isNew) + " where AreaID = @AreaID",
                SqlHelper.Param("@AreaID", areaID)));
        }

        public DataTable GetAreaWarehouse(string areaID)
        {
            return GetAreaWarehouse(false, areaID);
        }

        public DataTable GetAreaWarehouseNew(string areaID)
        {
            return GetAreaWarehouse(true, areaID);
        }

        private DataTable GetAreaWarehouse(bool isNew, string areaID)
        {
            // Returns the full rows behind GetAreaWarehouseList, in the same order.
            return SqlHelper.ExecuteDataTable("select AreaID, HouseCode, OrderBy, Oper, AddTime from " + Warehouse(isNew) + " where AreaID = @AreaID order by OrderBy, HouseCode",
                SqlHelper.Param("@AreaID", areaID));
        }

        /// <summary>
        /// The parameters are named, so their order in the array does not matter.
        /// </summary>
        private static SqlParameter[] NameParams(string province, string city, string area)
        {
            return new SqlParameter[] { SqlHelper.Param("@Province", province), SqlHelper.Param("@City", city), SqlHelper.Param("@Area", area) };
        }
    }
}
