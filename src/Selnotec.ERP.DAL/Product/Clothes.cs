/*
 * Data access for garment units (clothes codes), each belonging to a product. It covers detail and
 * paged views, stock and alarm lists, purchase-plan updates, exports and self-selected suit
 * listings. The shared ViewFrom and ViewFields strings give the detail and paging queries the same
 * column set. Methods that return SqlDataReader leave the reader open, so the caller owns it and
 * must dispose it. Paging methods that take a condition insert that SQL text as-is, so it has to
 * use the aliases c, p and s.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace Selnotec.ERP.DAL.Product
{
    public class Clothes
    {
        /// <summary>
        /// The status join is a left join, so units with no or unknown StatusID still appear, with
        /// a null StatusName.
        /// </summary>
        private const string ViewFrom =
            "Clothes c join Product p on p.ProductCode = c.ProductCode left join ProductStatus s on s.StatusID = c.StatusID";

        /// <summary>
        /// Product and unit both have an SPrice, so they are aliased to ProductSprice and
        /// ClothesSprice to keep the columns apart. ForOrder is left out here because each query
        /// adds its own version.
        /// </summary>
        private const string ViewFields =
            "c.ClothesCode, c.ProductCode, p.RootCode, p.DirCode, p.ProductName, p.Image, p.Intro, p.BrandID, p.Unit, p.MoneyType, p.VPrice, p.Price, p.Points, " +
            "c.IsOff, c.IsShow, p.AlarmNum, p.AddTime, c.Materail, c.Color, c.Size, c.Sex, c.Tech, c.Style, c.Spec, c.Storage, c.XPrice, " +
            "p.SPrice as ProductSprice, c.SPrice as ClothesSprice, c.StatusID, s.StatusName, c.PurchaseNum, c.PurchaseTime, p.IsSpe, c.SalesFlag";

        public bool IsExists(string clothesCode)
        {
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from Clothes where ClothesCode = @ClothesCode", SqlHelper.Param("@ClothesCode", clothesCode))) > 0;
        }

        public void Add(string clothesCode, string productCode, string materail, string color, string size, string sex, string tech, string style, string spec, decimal xPrice, int statusID, bool isOff)
        {
            // @XPrice is bound to both XPrice and SPrice, so a new unit starts with its sale price
            // equal to XPrice.
            SqlHelper.ExecuteNonQuery(
                "insert into Clothes(ClothesCode, ProductCode, Materail, Color, Size, Sex, Tech, Style, Spec, XPrice, SPrice, StatusID, IsOff) " +
                "values(@ClothesCode, @ProductCode, @Materail, @Color, @Size, @Sex, @Tech, @Style, @Spec, @XPrice, @XPrice, @StatusID, @IsOff)",
                SqlHelper.Param("@ClothesCode", clothesCode), SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@Materail", materail),
                SqlHelper.Param("@Color", color), SqlHelper.Param("@Size", size), SqlHelper.Param("@Sex", sex), SqlHelper.Param("@Tech", tech),
                SqlHelper.Param("@Style", style), SqlHelper.Param("@Spec", spec), SqlHelper.Param("@XPrice", xPrice), SqlHelper.Param("@StatusID", statusID), SqlHelper.Param("@IsOff", isOff));
        }

        public SqlDataReader SimpleView(string clothesCode)
        {
            return SqlHelper.ExecuteReader("select p.ProductName, p.Unit, c.Size from Clothes c join Product p on p.ProductCode = c.ProductCode where c.ClothesCode = @ClothesCode",
                SqlHelper.Param("@ClothesCode", clothesCode));
        }

        /// <summary>
        /// isInc: 可订库存是否含采购在途数量
        /// </summary>
        public SqlDataReader View(string clothesCode, bool isInc)
        {
            // Orderable stock is ForOrder, plus PurchaseNum when isInc is true. Example: ForOrder
            // 5 and PurchaseNum 3 give 8 with isInc and 5 without.
            return SqlHelper.ExecuteReader("select " + ViewFields + ", c.ForOrder + case when @IsInc then c.PurchaseNum else 0 end as ForOrder from " + ViewFrom +
                " where c.ClothesCode = @ClothesCode", SqlHelper.Param("@ClothesCode", clothesCode), SqlHelper.Param("@IsInc", isInc));
        }

        public SqlDataReader ViewByBarCode(string barCode)
        {
            // The barcode is computed per row by ClothesBarCode and compared to the input, rather
            // than looked up from a stored column.
            return SqlHelper.ExecuteReader("select c.ClothesCode, c.ProductCode, p.ProductName, c.Size from Clothes c join Product p on p.ProductCode = c.ProductCode where ClothesBarCode(c.ClothesCode) = @BarCode",
                SqlHelper.Param("@BarCode", barCode));
        }

        public DataSet PagingAllByDirCode(string dirCode, int pageSize, int pageNo, out int records, out int pages)
        {
            return SqlHelper.Paging(ViewFields + ", c.ForOrder", ViewFrom, "p.DirCode = @DirCode", "order by c.ClothesCode", pageSize, pageNo, out records, out pages,
                SqlHelper.Param("@DirCode", dirCode));
        }

        public DataSet PagingByCondition(string condition, int pageSize, int pageNo, out int records, out int pages)
        {
            return SqlHelper.Paging(ViewFields + ", c.ForOrder", ViewFrom, condition, "order by c.ClothesCode", pageSize, pageNo, out records, out pages);
        }

        public decimal GetXPrice(string clothesCode)
        {
            // Coalesce turns a missing unit into 0, so the scalar is never empty.
            return Convert.ToDecimal(SqlHelper.ExecuteScalar("select coalesce((select XPrice from Clothes where ClothesCode = @ClothesCode), 0)", SqlHelper.Param("@ClothesCode", clothesCode)));
        }

        public DataSet GetAllSize(string productCode)
        {
            return SqlHelper.ExecuteDataSet("select ClothesCode, Size, ForOrder, Storage, IsOff from Clothes where ProductCode = @ProductCode order by ClothesCode", SqlHelper.Param("@ProductCode", productCode));
        }

        public DataSet GetAllSizeWithStock(string productCode)
        {
            // Same as GetAllSize but keeps only sizes with ForOrder above zero and leaves out
            // IsOff.
            return SqlHelper.ExecuteDataSet("select ClothesCode, Size, ForOrder, Storage from Clothes where ProductCode = @ProductCode and ForOrder > 0 order by ClothesCode", SqlHelper.Param("@ProductCode", productCode));
        }

        /// <summary>
        /// 可订数量不高于警告数量的在售单件, 按货号分组
        /// </summary>
        public DataSet ListAlarm()
        {
            // The ForOrder <= AlarmNum test is applied to each unit before grouping, so a Spec is
            // listed if any on-sale unit is at or below the alarm. The summed ForOrder can then
            // exceed AlarmNum. Example: sizes with 3 and 4 and AlarmNum 5 both pass, and the row
            // shows 7.
            return SqlHelper.ExecuteDataSet("select c.Spec, min(p.ProductName) as ProductName, sum(c.ForOrder) as ForOrder, min(p.AlarmNum) as AlarmNum from Clothes c join Product p on p.ProductCode = c.ProductCode " +
                "where not c.IsOff and c.ForOrder <= p.AlarmNum group by c.Spec order by c.Spec");
        }

        public void UpdateStatus(string clothesCode, int statusID)
        {
            SqlHelper.ExecuteNonQuery("update Clothes set StatusID = @StatusID where ClothesCode = @ClothesCode", SqlHelper.Param("@ClothesCode", clothesCode), SqlHelper.Param("@StatusID", statusID));
        }

        public void UpdateStatus(string clothesCode, bool isOff, int statusID)
        {
            SqlHelper.ExecuteNonQuery("update Clothes set IsOff = @IsOff, StatusID = @StatusID where ClothesCode = @ClothesCode",
                SqlHelper.Param("@ClothesCode", clothesCode), SqlHelper.Param("@IsOff", isOff), SqlHelper.Param("@StatusID", statusID));
        }

        public void UpdatePurchasePlan(string clothesCode, int purchaseNum, DateTime purchaseTime)
        {
            SqlHelper.ExecuteNonQuery("update Clothes set PurchaseNum = @PurchaseNum, PurchaseTime = @PurchaseTime where ClothesCode = @ClothesCode",
                SqlHelper.Param("@ClothesCode", clothesCode), SqlHelper.Param("@PurchaseNum", purchaseNum), SqlHelper.Param("@PurchaseTime", purchaseTime));
        }

        /// <summary>
        /// 批量更新采购计划(ClothesCode, PurchaseNum, PurchaseTime), 一次提交
        /// </summary>
        public void UpdatePurchasePlanDataTable(DataTable dt)
        {
            // Every row becomes its own update statement, and the index i keeps parameter names
            // unique. Row 0 uses @C0, @N0 and @T0, row 1 uses @C1 and so on. The batch goes to the
            // database in one call.
            StringBuilder sql = new StringBuilder();
            List<SqlParameter> parms = new List<SqlParameter>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow row = dt.Rows[i];
                sql.AppendFormat("update Clothes set PurchaseNum = @N{0}, PurchaseTime = @T{0} where ClothesCode = @C{0};", i);
                parms.Add(SqlHelper.Param("@C" + i, row["ClothesCode"]));
                parms.Add(SqlHelper.Param("@N" + i, row["PurchaseNum"]));
                parms.Add(SqlHelper.Param("@T" + i, row["PurchaseTime"]));
            }
            // An empty table builds no SQL, so the call is skipped.
            if (sql.Length > 0)
            {
                SqlHelper.ExecuteNonQuery(sql.ToString(), parms.ToArray());
            }
        }

        public void UpdateIsOff(string clothesCode, bool isOff)
        {
            SqlHelper.ExecuteNonQuery("update Clothes set IsOff = @IsOff where ClothesCode = @ClothesCode", SqlHelper.Param("@ClothesCode", clothesCode), SqlHelper.Param("@IsOff", isOff));
        }

        public void UpdateIsShow(string clothesCode, bool isShow)
        {
            SqlHelper.ExecuteNonQuery("update Clothes set IsShow = @IsShow where ClothesCode = @ClothesCode", SqlHelper.Param("@ClothesCode", clothesCode), SqlHelper.Param("@IsShow", isShow));
        }

        /// <summary>
        /// 按产品分类导出: includeSku 为单件一行, 否则产品一行; onlineOnly 只取在售的
        /// </summary>
        public DataTable GetExportingData(bool includeSku, bool onlineOnly, IList<string> productCategories)
        {
            // With includeSku there is one row per unit. Otherwise distinct gives one row per
            // product, even when it has many units.
            string fields = includeSku ? "c.ClothesCode, p.ProductCode, p.ProductName, c.Size, c.XPrice, c.ForOrder" : "distinct p.ProductCode, p.ProductName, p.Price";
            // onlineOnly filters units, so in product mode a product is still exported if at least
            // one of its units is on sale.
            return SqlHelper.ExecuteDataTable("select " + fields + " from Clothes c join Product p on p.ProductCode = c.ProductCode where p.DirCode = any(@Categories)" +
                (onlineOnly ? " and not c.IsOff" : "") + " order by p.ProductCode", SqlHelper.Param("@Categories", new List<string>(productCategories).ToArray()));
        }

        /// <summary>
        /// 按选中的产品导出; 不能查看所有分类时只导出指定分类下的
        /// </summary>
        public DataTable GetExportData(IList<string> productIds, IList<string> productCategories, bool canViewAllCategories)
        {
            // The categories parameter is always bound, but the category filter is only added when
            // the caller cannot view all categories.
            return SqlHelper.ExecuteDataTable("select c.ClothesCode, p.ProductCode, p.ProductName, p.DirCode, c.Size, c.XPrice, c.ForOrder from Clothes c join Product p on p.ProductCode = c.ProductCode " +
                "where p.ProductCode = any(@ProductIds)" + (canViewAllCategories ? "" : " and p.DirCode = any(@Categories)") + " order by c.ClothesCode",
                SqlHelper.Param("@ProductIds", new List<string>(productIds).ToArray()), SqlHelper.Param("@Categories", new List<string>(productCategories).ToArray()));
        }

        /// <summary>
        /// 不存在该货号的单件时返回 true
        /// </summary>
        public bool HadSpec(string codes)
        {
            // Counts units whose Spec equals the given text exactly.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from Clothes where Spec = @Spec", SqlHelper.Param("@Spec", codes))) == 0;
        }

        public decimal GetFinalPrice(string clothesCode)
        {
            // Returns the lower of the unit's sale price and XPrice. Example: SPrice 120 and
            // XPrice 99 give 99. An unknown code gives 0.
            return Convert.ToDecimal(SqlHelper.ExecuteScalar("select coalesce((select least(SPrice, XPrice) from Clothes where ClothesCode = @ClothesCode), 0)", SqlHelper.Param("@ClothesCode", clothesCode)));
        }

        /// <summary>
        /// 面料字典 (第 3 位属性)
        /// </summary>
        public DataTable GetMaterial()
        {
            return SqlHelper.ExecuteDataTable("select distinct PropCode, PropName from DictProp where ParaNo = 3 order by PropCode");
        }

        public void UpdateLatestIsOnOffTime(string clothesCode, bool isOff)
        {
            // The column name comes from one of two fixed literals chosen by isOff, so only the
            // matching timestamp is set to the database's local time.
            SqlHelper.ExecuteNonQuery("update Clothes set " + (isOff ? "LatestOffTime" : "LatestOnTime") + " = localtimestamp where ClothesCode = @ClothesCode", SqlHelper.Param("@ClothesCode", clothesCode));
        }

        /// <summary>
        /// 同一产品下在售且有可订库存的尺码
        /// </summary>
        public DataTable GetOrderAllowedSize(string clothesCode)
        {
            // The join on ProductCode finds sibling units of the given code, including that unit
            // itself when it is on sale with stock. An unknown code returns no rows.
            return SqlHelper.ExecuteDataTable("select c.ClothesCode, c.Size, c.ForOrder from Clothes c join Clothes o on o.ProductCode = c.ProductCode " +
                "where o.ClothesCode = @ClothesCode and not c.IsOff and c.ForOrder > 0 order by c.ClothesCode", SqlHelper.Param("@ClothesCode", clothesCode));
        }

        public DataSet PagingSelfSuitByCondition(string condition, int pageSize, int pageNo, out int records, out int pages)
        {
            return SqlHelper.Paging("*", "SelfSuit", condition, "order by CreateTime desc, SelfCode", pageSize, pageNo, out records, out pages);
        }

        /// <summary>
        /// 网站上可用的自选套装: 有效且在有效期内
        /// </summary>
        public DataSet PagingSelfSuitByWebCondition(string condition, int pageSize, int pageNo, out int records, out int pages)
        {
            // A null BeginTime or EndTime counts as an open bound, so a suit with neither date is
            // valid whenever IsTrue holds.
            string where = "IsTrue and coalesce(BeginTime, localtimestamp) <= localtimestamp and coalesce(EndTime, localtimestamp) >= localtimestamp";
            // The caller's condition is wrapped in parentheses, so an or inside it cannot bypass
            // the base validity filter. Example: "a or b" becomes "base and (a or b)".
            return SqlHelper.Paging("*", "SelfSuit", string.IsNullOrEmpty(condition) ? where : where + " and (" + condition + ")", "order by CreateTime desc, SelfCode",
                pageSize, pageNo, out records, out pages);
        }

        /// <summary>
        /// 按列名取单件的一个属性值
        /// </summary>
        public string GetPropertyValue(string clothesCode, string propertyName)
        {
            // Turns the row into JSON and reads the key named by propertyName. The name is
            // lowercased to match the lowercase keys. An unknown column or unit yields null, which
            // Convert.ToString turns into an empty string.
            return Convert.ToString(SqlHelper.ExecuteScalar("select to_jsonb(c) ->> lower(@Name) from Clothes c where ClothesCode = @ClothesCode",
                SqlHelper.Param("@ClothesCode", clothesCode), SqlHelper.Param("@Name", propertyName)));
        }

        public DataSet GetClothesBySkus(IList<string> skus)
        {
            // Codes with no matching unit are simply missing from the result; duplicates in skus
            // still give one row per unit.
            return SqlHelper.ExecuteDataSet("select " + ViewFields + ", c.ForOrder from " + ViewFrom + " where c.ClothesCode = any(@Skus) order by c.ClothesCode",
                SqlHelper.Param("@Skus", new List<string>(skus).ToArray()));
        }
    }
}
