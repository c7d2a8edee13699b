/*
 * Data access for self-selected suits (SelfSuit) and their detail rows (SelfSuitDetail): creating,
 * editing and deleting a suit, adding and clearing details, checking codes and names, and reading
 * details joined to categories, products or individual items. Whether a suit is currently valid is
 * one shared SQL fragment, used by ListValid and GetWebProduct. Match chooses from the suit type
 * how a detail code is matched to item codes. Delete removes details and suit in one command. To
 * replace details, call ClearDetail and then AddDetail once per row.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL.Product
{
    /// <summary>
    /// 自选套装
    /// </summary>
    public class SelfSuitData
    {
        /// <summary>
        /// A suit is valid when IsTrue is set and the current time lies between BeginTime and
        /// EndTime, both ends inclusive. A null BeginTime or EndTime is replaced by the current
        /// time, so a missing bound never excludes the suit. The fragment uses the alias s, so
        /// every query that embeds it must name SelfSuit as s.
        /// </summary>
        private const string ValidWhere = "s.IsTrue and coalesce(s.BeginTime, localtimestamp) <= localtimestamp and coalesce(s.EndTime, localtimestamp) >= localtimestamp";

        public int Add(string selfCode, string selfName, int amount, decimal discount, DateTime beginTime, DateTime endTime, bool isTrue, decimal quotaPrice)
        {
            // Returns the insert's affected row count, 1 for the single values row. Add and Edit
            // share Params, so both statements bind the same eight names.
            return SqlHelper.ExecuteNonQuery("insert into SelfSuit(SelfCode, SelfName, Amount, Discount, BeginTime, EndTime, IsTrue, QuotaPrice) " +
                "values(@SelfCode, @SelfName, @Amount, @Discount, @BeginTime, @EndTime, @IsTrue, @QuotaPrice)",
                Params(selfCode, selfName, amount, discount, beginTime, endTime, isTrue, quotaPrice));
        }

        public void Edit(string selfCode, string selfName, int amount, decimal discount, DateTime beginTime, DateTime endTime, bool isTrue, decimal quotaPrice)
        {
            // Updates every column except SelfCode, which only selects the row. An unknown code
            // updates no row.
            SqlHelper.ExecuteNonQuery("update SelfSuit set SelfName = @SelfName, Amount = @Amount, Discount = @Discount, BeginTime = @BeginTime, EndTime = @EndTime, " +
                "IsTrue = @IsTrue, QuotaPrice = @QuotaPrice where SelfCode = @SelfCode",
                Params(selfCode, selfName, amount, discount, beginTime, endTime, isTrue, quotaPrice));
        }

        /// <summary>
        /// 删除套装及其明细
        /// </summary>
        public void Delete(string selfCode)
        {
            // Deletes the details first and then the suit, in one batch. The single @SelfCode
            // parameter serves both statements.
            SqlHelper.ExecuteNonQuery("delete from SelfSuitDetail where SelfCode = @SelfCode; delete from SelfSuit where SelfCode = @SelfCode", SqlHelper.Param("@SelfCode", selfCode));
        }

        /// <summary>
        /// 套装和它的明细两张表
        /// </summary>
        public DataSet View(string selfCode)
        {
            // In the second table, ClassName comes from DictCategory, matched on the first and
            // second characters of the detail's product code. The left join keeps details with no
            // matching category, and their ClassName is null.
            return SqlHelper.ExecuteDataSet("select * from SelfSuit where SelfCode = @SelfCode; " +
                "select d.SelfCode, d.ProductCode, d.ProductName, d.MustNum, d.OrderBy, c.CategoryName as ClassName, d.ProductList, d.ClassType from SelfSuitDetail d " +
                "left join DictCategory c on c.RootCode = substr(d.ProductCode, 1, 1) and c.CategoryCode = substr(d.ProductCode, 2, 1) where d.SelfCode = @SelfCode order by d.OrderBy, d.ID",
                SqlHelper.Param("@SelfCode", selfCode));
        }

        /// <summary>
        /// 套装和明细关联的商品两张表
        /// </summary>
        public DataSet ViewRelation(string selfCode)
        {
            // Unlike View, this uses an inner join, so detail rows whose ProductCode has no
            // Product row are dropped. Price and IsOff are read from Product.
            return SqlHelper.ExecuteDataSet("select * from SelfSuit where SelfCode = @SelfCode; " +
                "select d.SelfCode, d.ProductCode, p.ProductName, d.MustNum, d.OrderBy, d.ProductList, d.ClassType, p.Price, p.IsOff from SelfSuitDetail d " +
                "join Product p on p.ProductCode = d.ProductCode where d.SelfCode = @SelfCode order by d.OrderBy, d.ID",
                SqlHelper.Param("@SelfCode", selfCode));
        }

        public DataSet ListAll()
        {
            return SqlHelper.ExecuteDataSet("select * from SelfSuit order by CreateTime desc, SelfCode");
        }

        public DataSet ListValid()
        {
            return SqlHelper.ExecuteDataSet("select * from SelfSuit s where " + ValidWhere + " order by s.CreateTime desc, s.SelfCode");
        }

        public void AddDetail(string selfCode, string productCode, string productName, int mustNum, int orderBy, string productList, string classType)
        {
            SqlHelper.ExecuteNonQuery("insert into SelfSuitDetail(SelfCode, ProductCode, ProductName, MustNum, OrderBy, ProductList, ClassType) " +
                "values(@SelfCode, @ProductCode, @ProductName, @MustNum, @OrderBy, @ProductList, @ClassType)",
                SqlHelper.Param("@SelfCode", selfCode), SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@ProductName", productName), SqlHelper.Param("@MustNum", mustNum),
                SqlHelper.Param("@OrderBy", orderBy), SqlHelper.Param("@ProductList", productList), SqlHelper.Param("@ClassType", classType));
        }

        public void ClearDetail(string selfCode)
        {
            SqlHelper.ExecuteNonQuery("delete from SelfSuitDetail where SelfCode = @SelfCode", SqlHelper.Param("@SelfCode", selfCode));
        }

        public bool IsUsedCode(string code)
        {
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from SelfSuit where SelfCode = @Code", SqlHelper.Param("@Code", code))) > 0;
        }

        public bool IsUsedName(string name)
        {
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from SelfSuit where SelfName = @Name", SqlHelper.Param("@Name", name))) > 0;
        }

        /// <summary>
        /// 有效自选套装中可列的在售单件; suitType 1 精确 (明细商品编码), 2 模糊 (明细商品编码为前缀)
        /// </summary>
        public DataSet GetWebProduct(string suitType)
        {
            // Lists the items (Clothes rows not IsOff) reachable from the details of any valid
            // suit. distinct removes repeats when several details of one suit match the same item.
            // Example: with suitType "2", a detail code 'AB' matches every item whose ProductCode
            // starts with 'AB'.
            return SqlHelper.ExecuteDataSet("select distinct d.SelfCode, c.ClothesCode, c.ProductCode, p.ProductName, c.Size, c.XPrice from SelfSuit s join SelfSuitDetail d on d.SelfCode = s.SelfCode " +
                "join Clothes c on " + Match(suitType) + " join Product p on p.ProductCode = c.ProductCode where " + ValidWhere + " and not c.IsOff order by d.SelfCode, c.ClothesCode");
        }

        /// <summary>
        /// 一个自选套装的明细能够列选的单件
        /// </summary>
        public DataSet GetRelationProduct(string selfCode, string suitType)
        {
            // Uses the same match as GetWebProduct but for one suit. There is no validity filter,
            // off-shelf items are kept, and IsOff is returned for each row.
            return SqlHelper.ExecuteDataSet("select distinct c.ClothesCode, c.ProductCode, p.ProductName, c.Size, c.XPrice, c.IsOff from SelfSuitDetail d " +
                "join Clothes c on " + Match(suitType) + " join Product p on p.ProductCode = c.ProductCode where d.SelfCode = @SelfCode order by c.ClothesCode",
                SqlHelper.Param("@SelfCode", selfCode));
        }

        private static string Match(string suitType)
        {
            // Only "2" selects prefix matching; any other value, null included, gives exact
            // equality. The returned text is pasted into a join and refers to the aliases c and d.
            return suitType == "2" ? "c.ProductCode like d.ProductCode || '%'" : "c.ProductCode = d.ProductCode";
        }

        private static SqlParameter[] Params(string selfCode, string selfName, int amount, decimal discount, DateTime beginTime, DateTime endTime, bool isTrue, decimal quotaPrice)
        {
            // Add and Edit both reference all eight names, so their SQL must keep these parameter
            // names.
            return new SqlParameter[] { SqlHelper.Param("@SelfCode", selfCode), SqlHelper.Param("@SelfName", selfName), SqlHelper.Param("@Amount", amount),
                SqlHelper.Param("@Discount", discount), SqlHelper.Param("@BeginTime", beginTime), SqlHelper.Param("@EndTime", endTime),
                SqlHelper.Param("@IsTrue", isTrue), SqlHelper.Param("@QuotaPrice", quotaPrice) };
        }
    }
}
