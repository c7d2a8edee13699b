/*
 * Reads and updates per-house stock in Storage, keyed by HouseCode and ProductCode, and also
 * queries location stock, order occupancy, box consumption and direct-send houses. Key builds the
 * two key parameters plus any extras, and most single-product lookups use it. Where and Params are
 * a matched pair shared by the PagingByCondition and QueryByCondition overloads, as BoxWhere and
 * BoxParams are for the box statistics. Many optional string filters are turned from null into an
 * empty string, which the SQL treats as no restriction through either "@X = ''" tests or prefix
 * matches of the form like @X || '%'.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL.Stock
{
    /// <summary>
    /// 库存: 按库房和商品(SKU)
    /// </summary>
    public class Storage
    {
        /// <summary>
        /// Column list aliased to s, so any query that uses it must name Storage as s.
        /// </summary>
        private const string FIELDS = "s.HouseCode, s.ProductCode, s.ProductName, s.Unit, s.Size, s.Quality, s.QualityPos, s.Broken, s.BrokenPos, s.ForOrder, s.OnWay, s.BrokenOnWay, s.Unrepaired, s.LowerLimit, s.BoxCapability, s.IsRedeploy";

        /// <summary>
        /// 1 成功; -1 该货位已放了本库的其它商品
        /// </summary>
        public int CreateQualityPos(string productCode, string houseCode, string qualityPos)
        {
            // The used CTE looks for another product already on this position in the same house;
            // if one exists, the insert is skipped and -1 is returned. Otherwise the row is
            // inserted, or on a clash over (HouseCode, ProductCode) its QualityPos is replaced,
            // and returning 1 makes the count 1. Example: position A01 is held by X in house 0100;
            // a call for Y gives -1, and a call for X gives 1.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("with used as (select 1 from Storage where HouseCode = @HouseCode and QualityPos = @Pos and ProductCode <> @ProductCode), " +
                "ins as (insert into Storage(HouseCode, ProductCode, QualityPos) select @HouseCode, @ProductCode, @Pos where not exists (select 1 from used) " +
                "on conflict (HouseCode, ProductCode) do update set QualityPos = excluded.QualityPos returning 1) " +
                "select case when exists (select 1 from used) then -1 else (select count(*) from ins) end", Key(houseCode, productCode, SqlHelper.Param("@Pos", qualityPos))));
        }

        public void ClearQualityPos(string qualityPos)
        {
            // There is no house or product test, so every row on this position is cleared, in any
            // house.
            SqlHelper.ExecuteNonQuery("update Storage set QualityPos = '' where QualityPos = @Pos", SqlHelper.Param("@Pos", qualityPos));
        }

        public bool UpdateQualityPos(string houseCode, string productCode, string qualityPos)
        {
            // Returns true when a row matched; unlike CreateQualityPos, a missing row is not
            // created.
            return SqlHelper.ExecuteNonQuery("update Storage set QualityPos = coalesce(@Pos, '') where HouseCode = @HouseCode and ProductCode = @ProductCode",
                Key(houseCode, productCode, SqlHelper.Param("@Pos", qualityPos))) > 0;
        }

        public bool UpdateQualityLimit(string houseCode, string productCode, int lowerLimit, int boxCapability)
        {
            // Returns false when no Storage row exists for the key.
            return SqlHelper.ExecuteNonQuery("update Storage set LowerLimit = @LowerLimit, BoxCapability = @BoxCapability where HouseCode = @HouseCode and ProductCode = @ProductCode",
                Key(houseCode, productCode, SqlHelper.Param("@LowerLimit", lowerLimit), SqlHelper.Param("@BoxCapability", boxCapability))) > 0;
        }

        public void UpdateBrokenPos(string houseCode, string productCode, string brokenPos)
        {
            // Unlike UpdateQualityPos, the value is written without coalesce and the row count is
            // discarded.
            SqlHelper.ExecuteNonQuery("update Storage set BrokenPos = @Pos where HouseCode = @HouseCode and ProductCode = @ProductCode", Key(houseCode, productCode, SqlHelper.Param("@Pos", brokenPos)));
        }

        public string GetQualityPos(string houseCode, string productCode)
        {
            // A missing row or a null value comes back as an empty string.
            return Convert.ToString(SqlHelper.ExecuteScalar("select QualityPos from Storage where HouseCode = @HouseCode and ProductCode = @ProductCode", Key(houseCode, productCode)));
        }

        public string GetBrokenPos(string houseCode, string productCode)
        {
            return Convert.ToString(SqlHelper.ExecuteScalar("select BrokenPos from Storage where HouseCode = @HouseCode and ProductCode = @ProductCode", Key(houseCode, productCode)));
        }

        public int GetForOrder(string houseCode, string productCode)
        {
            // max over the key always yields exactly one row, and coalesce turns the no-row null
            // into 0.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select coalesce(max(ForOrder), 0) from Storage where HouseCode = @HouseCode and ProductCode = @ProductCode", Key(houseCode, productCode)));
        }

        public int GetQuality(string houseCode, string productCode)
        {
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select coalesce(max(Quality), 0) from Storage where HouseCode = @HouseCode and ProductCode = @ProductCode", Key(houseCode, productCode)));
        }

        public void GetForOrderAndBroken(string houseCode, string productCode, out int forOrder, out int broken)
        {
            // The aggregates make Rows[0] exist even when the key has no row, in which case both
            // outputs are 0.
            DataRow row = SqlHelper.ExecuteDataTable("select coalesce(max(ForOrder), 0) A, coalesce(max(Broken), 0) B from Storage where HouseCode = @HouseCode and ProductCode = @ProductCode",
                Key(houseCode, productCode)).Rows[0];
            forOrder = (int)row["A"];
            broken = (int)row["B"];
        }

        public void GetQualityAndBroken(string houseCode, string productCode, out int quality, out int broken)
        {
            DataRow row = SqlHelper.ExecuteDataTable("select coalesce(max(Quality), 0) A, coalesce(max(Broken), 0) B from Storage where HouseCode = @HouseCode and ProductCode = @ProductCode",
                Key(houseCode, productCode)).Rows[0];
            quality = (int)row["A"];
            broken = (int)row["B"];
        }

        public DataSet PagingByHouseCode(string houseCode, int pageSize, int pageNo, out int records, out int pages)
        {
            // records counts only this house's rows.
            return SqlHelper.Paging(FIELDS, "Storage s", "s.HouseCode = @HouseCode", "order by s.ProductCode", pageSize, pageNo, out records, out pages, SqlHelper.Param("@HouseCode", houseCode));
        }

        /// <summary>
        /// 货位、商品按前缀; productStatus "1" 有正品 "0" 无正品, 其它不限
        /// </summary>
        public DataSet SelectQualityPos(string houseCode, string qualityPos, string productCode, string productStatus)
        {
            // qualityPos and productCode are matched as prefixes. Status "1" keeps rows with
            // Quality > 0, and "0" keeps rows with Quality <= 0, because both sides of the
            // equality are then false. Any other value turns the test off.
            return SqlHelper.ExecuteDataSet("select " + FIELDS + " from Storage s where s.HouseCode = @HouseCode and s.QualityPos like @Pos || '%' and s.ProductCode like @ProductCode || '%' " +
                "and (@Status not in ('0', '1') or (s.Quality > 0) = (@Status = '1')) order by s.QualityPos, s.ProductCode",
                Key(houseCode, productCode ?? "", SqlHelper.Param("@Pos", qualityPos ?? ""), SqlHelper.Param("@Status", productStatus ?? "")));
        }

        /// <summary>
        /// iIndex 0 低于下限的, 1 设了下限的, 其它不限; strBoxCapability 非空时按箱容量
        /// </summary>
        public DataSet SelectQualityLimit(int iIndex, string houseCode, string qualityPos, string productCode, string strBoxCapability)
        {
            // iIndex 0 keeps rows below LowerLimit, 1 keeps rows that have any LowerLimit set, and
            // other values skip both tests. An empty strBoxCapability skips the box test;
            // otherwise it is cast to integer, so text that is not a number makes the query fail.
            return SqlHelper.ExecuteDataSet("select " + FIELDS + " from Storage s where s.HouseCode = @HouseCode and s.QualityPos like @Pos || '%' and s.ProductCode like @ProductCode || '%' " +
                "and (@Index <> 0 or s.Quality < s.LowerLimit) and (@Index <> 1 or s.LowerLimit > 0) and (@Box = '' or s.BoxCapability = nullif(@Box, '')::integer) order by s.QualityPos, s.ProductCode",
                Key(houseCode, productCode ?? "", SqlHelper.Param("@Pos", qualityPos ?? ""), SqlHelper.Param("@Index", iIndex), SqlHelper.Param("@Box", strBoxCapability ?? "")));
        }

        public DataSet QualityLimitPagingByCondition(string condition, int pageSize, int pageNo, out int records, out int pages)
        {
            // condition is appended after "s.LowerLimit > 0", so it must be empty or start with
            // and.
            return SqlHelper.Paging(FIELDS, "Storage s", "s.LowerLimit > 0 " + condition, "order by s.HouseCode, s.ProductCode", pageSize, pageNo, out records, out pages);
        }

        /// <summary>
        /// 一个商品的各 SKU
        /// </summary>
        public DataSet ListForParticular(string houseCode, string productCode)
        {
            // The house must match exactly and the product code is a prefix, so a style code lists
            // every SKU beginning with it.
            return SqlHelper.ExecuteDataSet("select " + FIELDS + " from Storage s where s.HouseCode = @HouseCode and s.ProductCode like @ProductCode || '%' order by s.ProductCode", Key(houseCode, productCode));
        }

        public DataSet PagingByCondition(string houseCode, string productCode, string stockPos, IList<string> productCategories, int filterIndex, int pageSize, int pageNo, out int records, out int pages)
        {
            // A productCatetory of 0 turns off the type test in Where.
            return PagingByCondition(houseCode, productCode, stockPos, productCategories, filterIndex, pageSize, pageNo, out records, out pages, 0);
        }

        public DataSet PagingByCondition(string houseCode, string productCode, string stockPos, IList<string> productCategories, int filterIndex, int pageSize, int pageNo, out int records, out int pages, int productCatetory)
        {
            // Where names @HouseCode, @ProductCode, @Pos, @Categories, @Filter and @Type, and
            // Params must supply each of them, so the two have to change together.
            return SqlHelper.Paging(FIELDS, "Storage s", Where(), "order by s.HouseCode, s.ProductCode", pageSize, pageNo, out records, out pages,
                Params(houseCode, productCode, stockPos, productCategories, filterIndex, productCatetory));
        }

        public DataSet PagingByCondition(string houseCode, string productCode, string stockPos, int filterIndex, int pageSize, int pageNo, out int records, out int pages)
        {
            // Params turns a null category list into an empty array, so no category test applies.
            return PagingByCondition(houseCode, productCode, stockPos, null, filterIndex, pageSize, pageNo, out records, out pages, 0);
        }

        public DataSet QueryByCondition(string houseCode, string productCode, string stockPos, int filterIndex, IList<string> productCategories)
        {
            // Uses the same filter as the paging overloads but returns every matching row, with
            // productCatetory fixed at 0.
            return SqlHelper.ExecuteDataSet("select " + FIELDS + " from Storage s where " + Where() + " order by s.HouseCode, s.ProductCode",
                Params(houseCode, productCode, stockPos, productCategories, filterIndex, 0));
        }

        public DataSet QueryByCondition(string houseCode, string productCode, string stockPos, int filterIndex)
        {
            return QueryByCondition(houseCode, productCode, stockPos, filterIndex, null);
        }

        /// <summary>
        /// 同城各库房中该商品的库存
        /// </summary>
        public DataSet ListForFiliale(string houseCode, string productCode)
        {
            // The first two characters of HouseCode act as the city, so house 0100 lists itself
            // and also 0102. Houses missing from Storehouse drop out of the join.
            return SqlHelper.ExecuteDataSet("select " + FIELDS + ", h.HouseName from Storage s join Storehouse h on h.HouseCode = s.HouseCode " +
                "where left(s.HouseCode, 2) = left(@HouseCode, 2) and s.ProductCode = @ProductCode order by s.HouseCode", Key(houseCode, productCode));
        }

        /// <summary>
        /// 各库房可用量: 0100:5,0200:3
        /// </summary>
        public string ForOrderStr(string productCode)
        {
            // With no rows, string_agg yields null, which Convert.ToString returns as an empty
            // string.
            return Convert.ToString(SqlHelper.ExecuteScalar("select string_agg(HouseCode || ':' || ForOrder, ',' order by HouseCode) from Storage where ProductCode = @ProductCode",
                SqlHelper.Param("@ProductCode", productCode)));
        }

        public SqlDataReader View(string houseCode, string productCode)
        {
            // The caller must close the reader to free a connection that was opened outside a unit
            // of work.
            return SqlHelper.ExecuteReader("select " + FIELDS + " from Storage s where s.HouseCode = @HouseCode and s.ProductCode = @ProductCode", Key(houseCode, productCode));
        }

        public bool IsOOS(string clothesCode, string houseCode, int needNum, out int forOrder)
        {
            // A missing row counts as 0 available. For example, ForOrder 3 with needNum 5 returns
            // true and sets forOrder to 3.
            forOrder = GetForOrder(houseCode, clothesCode);
            return forOrder < needNum;
        }

        /// <summary>
        /// index 0 本库可用量, 1 同城各库可用量之和, 2 本库可用量加在途; OOSStatus 缺货的 SKU 数
        /// </summary>
        public bool APIIsOOS(int index, string clothesCode, string houseCode, int needNum, out int OOSStatus, out int forOrder)
        {
            // Index 0 sums this house, index 1 adds every house with the same first two
            // characters, and index 2 sums ForOrder + OnWay for this house only; other values
            // behave like 0. Example: index 1, house 0100 holding 2 and house 0102 holding 4, with
            // needNum 5, gives forOrder 6 and returns false.
            forOrder = Convert.ToInt32(SqlHelper.ExecuteScalar("select coalesce(sum(case when @Index = 2 then ForOrder + OnWay else ForOrder end), 0) from Storage " +
                "where ProductCode = @ProductCode and (HouseCode = @HouseCode or (@Index = 1 and left(HouseCode, 2) = left(@HouseCode, 2)))",
                Key(houseCode, clothesCode, SqlHelper.Param("@Index", index))));
            // Set to 1 when short and 0 otherwise.
            OOSStatus = forOrder < needNum ? 1 : 0;
            return OOSStatus > 0;
        }

        public DataSet ListBroken(string houseCode)
        {
            // Lists only rows with broken stock, ordered by their broken-goods position.
            return SqlHelper.ExecuteDataSet("select " + FIELDS + " from Storage s where s.HouseCode = @HouseCode and s.Broken > 0 order by s.BrokenPos, s.ProductCode", SqlHelper.Param("@HouseCode", houseCode));
        }

        /// <summary>
        /// 可用库存; privList 为有权限的库房(逗号分隔), 空则不限
        /// </summary>
        public SqlDataReader GetAllStorage(string houseCode, string productCode, string privList)
        {
            // privList has quotes and spaces stripped and is split on commas, so "'0100', '0200'"
            // becomes 0100 and 0200. HouseCode must still equal houseCode, so the list can only
            // narrow the result. Only rows with positive ForOrder are read.
            return SqlHelper.ExecuteReader("select " + FIELDS + " from Storage s where s.HouseCode = @HouseCode and s.ProductCode like @ProductCode || '%' and s.ForOrder > 0 " +
                "and (@Priv = '' or s.HouseCode = any(string_to_array(replace(replace(@Priv, '''', ''), ' ', ''), ','))) order by s.ProductCode",
                Key(houseCode, productCode ?? "", SqlHelper.Param("@Priv", privList ?? "")));
        }

        public SqlDataReader GetAllStorageBig(string districtCode)
        {
            // Reads HouseType 0, which is labelled 整库 in PagingLocationStorageByCondition.
            return ByDistrict(districtCode, 0);
        }

        public SqlDataReader GetAllStorageSmall(string districtCode)
        {
            // Reads HouseType 1, which is labelled 零库 there.
            return ByDistrict(districtCode, 1);
        }

        public DataSet GroupByHouseCode(string productCode)
        {
            // Sums each house's rows over every product code that starts with productCode.
            return SqlHelper.ExecuteDataSet("select s.HouseCode, h.HouseName, sum(s.Quality) Quality, sum(s.Broken) Broken, sum(s.ForOrder) ForOrder, sum(s.OnWay) OnWay " +
                "from Storage s join Storehouse h on h.HouseCode = s.HouseCode where s.ProductCode like @ProductCode || '%' group by s.HouseCode, h.HouseName order by s.HouseCode",
                SqlHelper.Param("@ProductCode", productCode));
        }

        /// <summary>
        /// 北京(01)、上海(02)、广州(03)各 SKU 的可用量
        /// </summary>
        public DataSet Get3CityStock(string productCode)
        {
            return CityStock(productCode, "s.ForOrder");
        }

        /// <summary>
        /// 含在途(中转仓)
        /// </summary>
        public DataSet Get3CityStock4WMS(string productCode)
        {
            return CityStock(productCode, "s.ForOrder + s.OnWay");
        }

        /// <summary>
        /// 可用量加上该订单行已占用的仍不够即缺货
        /// </summary>
        public bool IsOOSByOrder(string houseCode, long lineId, string productCode, int amount)
        {
            // The line's own StorageOccupy amount is added to ForOrder, so stock this line already
            // holds counts toward it. Example: ForOrder 2, occupied 3 and amount 4 give 5 < 4,
            // which is false. A missing row on either side counts as 0.
            return Convert.ToBoolean(SqlHelper.ExecuteScalar("select coalesce((select ForOrder from Storage where HouseCode = @HouseCode and ProductCode = @ProductCode), 0) " +
                "+ coalesce((select Amount from StorageOccupy where HouseCode = @HouseCode and LineID = @LineID and ProductCode = @ProductCode), 0) < @Amount",
                Key(houseCode, productCode, SqlHelper.Param("@LineID", lineId), SqlHelper.Param("@Amount", amount))));
        }

        public DataSet GetStatus(string statusType)
        {
            return SqlHelper.ExecuteDataSet("select Code, CodeName from StatusCode where CodeType = @CodeType order by Code", SqlHelper.Param("@CodeType", statusType));
        }

        /// <summary>
        /// 商品所在货位: index 0 本库, 1 同城各库
        /// </summary>
        public DataSet LocationStorageQuery(int index, string productCode, string houseCode)
        {
            // Index 1 also takes locations whose DistrictCode equals the first two characters of
            // houseCode; any other index keeps only this house's locations.
            return SqlHelper.ExecuteDataSet("select l.LocationNo, l.HouseCode, l.DistrictCode, l.BelongTo, s.ProductCode, s.Amount from LocationStorage s join Location l on l.LocationNo = s.LocationNo " +
                "where s.ProductCode = @ProductCode and s.Amount > 0 and (l.HouseCode = @HouseCode or (@Index = 1 and l.DistrictCode = left(@HouseCode, 2))) order by l.LocationNo",
                Key(houseCode, productCode, SqlHelper.Param("@Index", index)));
        }

        /// <summary>
        /// 货位上的商品: index 0 有数量的, 1 含数量为 0 的
        /// </summary>
        public DataSet LocationStorageQueryByLocation(int index, string locationNo)
        {
            // Index 1 also lists zero amounts; any other index keeps only positive ones.
            return SqlHelper.ExecuteDataSet("select s.LocationNo, s.ProductCode, s.Amount from LocationStorage s where s.LocationNo = @LocationNo and (@Index = 1 or s.Amount > 0) order by s.ProductCode",
                SqlHelper.Param("@LocationNo", locationNo), SqlHelper.Param("@Index", index));
        }

        public DataSet StorageForOrderOccupyQuery(string houseCode, string productCode)
        {
            // Lists the oldest occupancy first, with ties broken by OrderID.
            return SqlHelper.ExecuteDataSet("select HouseCode, ProductCode, OrderID, LineID, Amount, OccupyTime from StorageOccupy where HouseCode = @HouseCode and ProductCode = @ProductCode order by OccupyTime, OrderID",
                Key(houseCode, productCode));
        }

        /// <summary>
        /// boxType 非空时只统计该箱型; boxTypeList 非空时只统计其中的箱型(逗号分隔)
        /// </summary>
        public DataSet OrderBoxConsumeStat(string houseCode, string beginTime, string endTime, string boxType, string boxTypeList)
        {
            // BoxWhere begins with a space, so "where" plus its text reads correctly. boxTypeList
            // is stripped and split the same way as privList in GetAllStorage, and Orders counts
            // the distinct orders per box.
            return SqlHelper.ExecuteDataSet("select b.BoxCode, b.BoxName, sum(c.Amount) Amount, count(distinct c.OrderID) Orders from OrderBoxConsume c join PackageBox b on b.BoxCode = c.BoxCode " +
                "where" + BoxWhere() + " and (@List = '' or c.BoxCode = any(string_to_array(replace(replace(@List, '''', ''), ' ', ''), ','))) group by b.BoxCode, b.BoxName order by b.BoxCode",
                BoxParams(houseCode, beginTime, endTime, boxType, SqlHelper.Param("@List", boxTypeList ?? "")));
        }

        public int GetOrderBoxCount(string houseCode, string beginTime, string endTime, string boxType)
        {
            // When there is no consumption in the range, coalesce makes the sum 0.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select coalesce(sum(c.Amount), 0) from OrderBoxConsume c where" + BoxWhere(), BoxParams(houseCode, beginTime, endTime, boxType)));
        }

        public string getBoxCode(string boxName)
        {
            // An unknown box name returns an empty string.
            return Convert.ToString(SqlHelper.ExecuteScalar("select BoxCode from PackageBox where BoxName = @BoxName", SqlHelper.Param("@BoxName", boxName)));
        }

        /// <summary>
        /// 货位库存, 各条件为空时不限
        /// </summary>
        public DataSet PagingLocationStorageByCondition(string houseCode, string houseTypeName, string districtCode, string districtName, string belongTo, int pageSize, int pageNo, out int recordsCount, out int pagesCount)
        {
            // The derived table x exposes the computed HouseTypeName and DistrictName so they can
            // be filtered, and any HouseType other than 0 to 3 is labelled 样衣库. The left join
            // keeps locations without a StockDistrict row, but a DistrictName filter then excludes
            // them.
            return SqlHelper.Paging("x.*", "(select l.LocationNo, l.HouseCode, h.HouseName, case h.HouseType when 0 then '整库' when 1 then '零库' when 2 then '低价库' when 3 then '原料库' else '样衣库' end HouseTypeName, " +
                "l.DistrictCode, d.DistrictName, l.BelongTo, s.ProductCode, s.Amount from LocationStorage s join Location l on l.LocationNo = s.LocationNo " +
                "join Storehouse h on h.HouseCode = l.HouseCode left join StockDistrict d on d.DistrictCode = l.DistrictCode) x",
                "(@HouseCode = '' or x.HouseCode = @HouseCode) and (@HouseTypeName = '' or x.HouseTypeName = @HouseTypeName) and (@DistrictCode = '' or x.DistrictCode = @DistrictCode) " +
                "and (@DistrictName = '' or x.DistrictName = @DistrictName) and (@BelongTo = '' or x.BelongTo = @BelongTo)", "order by x.LocationNo, x.ProductCode", pageSize, pageNo, out recordsCount, out pagesCount,
                SqlHelper.Param("@HouseCode", houseCode ?? ""), SqlHelper.Param("@HouseTypeName", houseTypeName ?? ""), SqlHelper.Param("@DistrictCode", districtCode ?? ""),
                SqlHelper.Param("@DistrictName", districtName ?? ""), SqlHelper.Param("@BelongTo", belongTo ?? ""));
        }

        /// <summary>
        /// 该地区的直发库房中, 按次序第一个所有 SKU(分号分隔)都有可用量的
        /// </summary>
        public bool DirectSendAPI(string areaId, string skuIds, out string newWarehouseId)
        {
            // The area's houses are tried in Sort order, then HouseCode order. A house is rejected
            // if any non-empty SKU in skuIds has ForOrder of 0 or less there, with a missing row
            // counting as 0. Empty entries, such as the one after a trailing ';', are skipped, so
            // an empty list accepts the first house.
            newWarehouseId = Convert.ToString(SqlHelper.ExecuteScalar("select d.HouseCode from DirectSendHouse d where d.AreaID = @AreaID and not exists (select 1 from unnest(string_to_array(@Skus, ';')) k " +
                "where k <> '' and coalesce((select ForOrder from Storage s where s.HouseCode = d.HouseCode and s.ProductCode = k), 0) <= 0) order by d.Sort, d.HouseCode limit 1",
                SqlHelper.Param("@AreaID", areaId), SqlHelper.Param("@Skus", skuIds ?? "")));
            // When no house qualifies, the null scalar becomes an empty string, so Length 0
            // returns false.
            return newWarehouseId.Length > 0;
        }

        public DataSet ValidateHouseCode(string houseCode)
        {
            // A cancelled or unknown house returns an empty table.
            return SqlHelper.ExecuteDataSet("select HouseCode, HouseName from Storehouse where HouseCode = @HouseCode and not IsCancelled", SqlHelper.Param("@HouseCode", houseCode));
        }

        private static SqlDataReader ByDistrict(string districtCode, int houseType)
        {
            // The district is the first two characters of HouseCode, and only rows with positive
            // Quality are read.
            return SqlHelper.ExecuteReader("select " + FIELDS + " from Storage s join Storehouse h on h.HouseCode = s.HouseCode where h.HouseType = @HouseType and left(s.HouseCode, 2) = @District " +
                "and s.Quality > 0 order by s.HouseCode, s.ProductCode", SqlHelper.Param("@HouseType", houseType), SqlHelper.Param("@District", districtCode));
        }

        private static DataSet CityStock(string productCode, string amount)
        {
            // amount is SQL text placed into three sums, one for each house prefix 01, 02 and 03.
            // Houses with other prefixes add 0 to each sum, but their products still get a row.
            return SqlHelper.ExecuteDataSet("select s.ProductCode, sum(case when left(s.HouseCode, 2) = '01' then " + amount + " else 0 end) Quality01, " +
                "sum(case when left(s.HouseCode, 2) = '02' then " + amount + " else 0 end) Quality02, sum(case when left(s.HouseCode, 2) = '03' then " + amount + " else 0 end) Quality03 " +
                "from Storage s where s.ProductCode like @ProductCode || '%' group by s.ProductCode order by s.ProductCode", SqlHelper.Param("@ProductCode", productCode));
        }

        /// <summary>
        /// filterIndex 0 不限 1 有正品 2 有残品 3 无库存; productCatetory 按 Storehouse.EnumProductType: 1 正品 2 残品 3、4 待修
        /// </summary>
        private static string Where()
        {
            // filterIndex 1 needs Quality > 0, 2 needs Broken > 0, 3 needs both to be 0, and other
            // values skip the test. productCatetory 1 and 2 test the same columns, and 3 or 4
            // needs Unrepaired > 0. An empty @HouseCode skips the house test, and an empty
            // @Categories array skips the category test.
            return "(@HouseCode = '' or s.HouseCode = @HouseCode) and s.ProductCode like @ProductCode || '%' and s.QualityPos like @Pos || '%' " +
                "and (cardinality(@Categories) = 0 or s.ProductCode like any(@Categories)) " +
                "and (@Filter <> 1 or s.Quality > 0) and (@Filter <> 2 or s.Broken > 0) and (@Filter <> 3 or (s.Quality = 0 and s.Broken = 0)) " +
                "and (@Type <> 1 or s.Quality > 0) and (@Type <> 2 or s.Broken > 0) and (@Type not in (3, 4) or s.Unrepaired > 0)";
        }

        private static SqlParameter[] Params(string houseCode, string productCode, string stockPos, IList<string> productCategories, int filterIndex, int productCatetory)
        {
            List<string> categories = new List<string>();
            if (productCategories != null)
            {
                foreach (string category in productCategories)
                {
                    // Each category becomes a prefix pattern, so "A1" matches every product code
                    // starting with A1.
                    categories.Add(category + "%");
                }
            }
            // Null strings become empty ones, so the prefix tests in Where and the house test pass
            // every row.
            return new SqlParameter[] { SqlHelper.Param("@HouseCode", houseCode ?? ""), SqlHelper.Param("@ProductCode", productCode ?? ""), SqlHelper.Param("@Pos", stockPos ?? ""),
                SqlHelper.Param("@Categories", categories.ToArray()), SqlHelper.Param("@Filter", filterIndex), SqlHelper.Param("@Type", productCatetory) };
        }

        private static string BoxWhere()
        {
            // The leading space lets callers put "where" directly before it. between includes both
            // ends, and beginTime and endTime must be text the database can cast to timestamp.
            return " c.HouseCode = @HouseCode and c.OutTime between cast(@Begin as timestamp) and cast(@End as timestamp) and (@BoxType = '' or c.BoxCode = @BoxType)";
        }

        private static SqlParameter[] BoxParams(string houseCode, string beginTime, string endTime, string boxType, params SqlParameter[] more)
        {
            List<SqlParameter> parms = new List<SqlParameter> { SqlHelper.Param("@HouseCode", houseCode), SqlHelper.Param("@Begin", beginTime), SqlHelper.Param("@End", endTime),
                SqlHelper.Param("@BoxType", boxType ?? "") };
            parms.AddRange(more);
            return parms.ToArray();
        }

        private static SqlParameter[] Key(string houseCode, string productCode, params SqlParameter[] more)
        {
            // Unlike Params, both key values pass through exactly as given.
            List<SqlParameter> parms = new List<SqlParameter> { SqlHelper.Param("@HouseCode", houseCode), SqlHelper.Param("@ProductCode", productCode) };
            parms.AddRange(more);
            return parms.ToArray();
        }
    }
}
