/*
 * Serves the product table: existence and flag checks, updates of settings and status, listings
 * enriched with stock totals, cost lookup, deletion of a product together with its items, and
 * product reviews. Every listing starts from ViewSql, which joins each product to the sums of its
 * Clothes rows. Status names live in their own table and are read, added and renamed here, while
 * products refer to them by StatusID.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL.Product
{
    public class Product
    {
        /// <summary>
        /// Storage and ForOrder are summed over all Clothes rows of the product: sizes holding 3
        /// and 5 give a Storage of 8, and a product with no Clothes rows shows 0.
        /// </summary>
        private const string ViewSql =
            "select p.*, coalesce(s.Storage, 0) as Storage, coalesce(s.ForOrder, 0) as ForOrder from Product p " +
            "left join (select ProductCode, sum(Storage) as Storage, sum(ForOrder) as ForOrder from Clothes group by ProductCode) s on s.ProductCode = p.ProductCode";

        public bool IsExists(string productCode)
        {
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from Product where ProductCode = @ProductCode", SqlHelper.Param("@ProductCode", productCode))) > 0;
        }

        /// <summary>
        /// 切换商品的有效性
        /// </summary>
        public bool UpdateIsOff(string productCode)
        {
            // Flips the stored flag in SQL and returns true when the product exists.
            return SqlHelper.ExecuteNonQuery("update Product set IsOff = not IsOff where ProductCode = @ProductCode", SqlHelper.Param("@ProductCode", productCode)) > 0;
        }

        public void UpdateIsOff(string productCode, bool isOff)
        {
            SqlHelper.ExecuteNonQuery("update Product set IsOff = @IsOff where ProductCode = @ProductCode", SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@IsOff", isOff));
        }

        public void UpdateIsShow(string productCode, bool isShow)
        {
            SqlHelper.ExecuteNonQuery("update Product set IsShow = @IsShow where ProductCode = @ProductCode", SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@IsShow", isShow));
        }

        public void UpdateAlarmNum(string productCode, int alarmNum)
        {
            SqlHelper.ExecuteNonQuery("update Product set AlarmNum = @AlarmNum where ProductCode = @ProductCode", SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@AlarmNum", alarmNum));
        }

        public SqlDataReader View(string productCode)
        {
            return SqlHelper.ExecuteReader(ViewSql + " where p.ProductCode = @ProductCode", SqlHelper.Param("@ProductCode", productCode));
        }

        public DataTable ListByDirCode(string rootCode, string dirCode)
        {
            return SqlHelper.ExecuteDataTable(ViewSql + " where p.RootCode = @RootCode and p.DirCode = @DirCode order by p.ProductCode",
                SqlHelper.Param("@RootCode", rootCode), SqlHelper.Param("@DirCode", dirCode));
        }

        public DataTable Search(string name)
        {
            // Matches a name that contains the text anywhere, or a code exactly equal to it.
            return SqlHelper.ExecuteDataTable(ViewSql + " where p.ProductName like '%' || @Name || '%' or p.ProductCode = @Name order by p.ProductCode", SqlHelper.Param("@Name", name));
        }

        public DataTable GetByCondition(string condition)
        {
            // Wrapping ViewSql as a subquery lets the condition filter on the computed Storage and
            // ForOrder columns as well as on product columns.
            return SqlHelper.ExecuteDataTable("select * from (" + ViewSql + ") p" + (string.IsNullOrEmpty(condition) ? "" : " where " + condition) + " order by ProductCode");
        }

        /// <summary>
        /// 最近一次的成本价
        /// </summary>
        public decimal GetCostPrice(string productCode)
        {
            // The latest record wins, with ID breaking ties on equal RecordTime; a product with no
            // cost record gives 0.
            return Convert.ToDecimal(SqlHelper.ExecuteScalar("select coalesce((select CostPrice from ProductCost where ProductCode = @ProductCode order by RecordTime desc, ID desc limit 1), 0)",
                SqlHelper.Param("@ProductCode", productCode)));
        }

        public DataSet ListStatus()
        {
            return SqlHelper.ExecuteDataSet("select StatusID, StatusName from ProductStatus order by StatusID");
        }

        public void UpdateStatus(string productCode, int statusID)
        {
            SqlHelper.ExecuteNonQuery("update Product set StatusID = @StatusID where ProductCode = @ProductCode", SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@StatusID", statusID));
        }

        /// <summary>
        /// 删除产品及其单件, 返回删除的行数
        /// </summary>
        public int Delete(string productCode)
        {
            // Removes the items in Clothes before the product row, in one command.
            return SqlHelper.ExecuteNonQuery("delete from Clothes where ProductCode = @ProductCode; delete from Product where ProductCode = @ProductCode",
                SqlHelper.Param("@ProductCode", productCode));
        }

        public void UpdateSetting(string productCode, decimal vPrice, decimal price, bool isOff, bool isDuanMa, bool isSpe, decimal sPrice, string oper)
        {
            // Records the operator and the time of the change along with the new prices and flags.
            SqlHelper.ExecuteNonQuery("update Product set VPrice = @VPrice, Price = @Price, IsOff = @IsOff, IsDuanMa = @IsDuanMa, IsSpe = @IsSpe, SPrice = @SPrice, Operator = @Operator, OperTime = localtimestamp where ProductCode = @ProductCode",
                SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@VPrice", vPrice), SqlHelper.Param("@Price", price), SqlHelper.Param("@IsOff", isOff), SqlHelper.Param("@IsDuanMa", isDuanMa),
                SqlHelper.Param("@IsSpe", isSpe), SqlHelper.Param("@SPrice", sPrice), SqlHelper.Param("@Operator", oper));
        }

        public DataTable PagingForProductAppraise(string condition, int pageSize, int pageNo, out int records, out int pages)
        {
            // Only the first table of the paged result is returned, newest review first.
            return SqlHelper.Paging("a.*, p.ProductName", "ProductAppraise a join Product p on p.ProductCode = a.ProductCode", condition, "order by a.AssessID desc",
                pageSize, pageNo, out records, out pages).Tables[0];
        }

        public DataTable QueryForProductAppraise(string condition)
        {
            // condition is raw SQL without the where keyword; an empty condition lists all
            // reviews.
            return SqlHelper.ExecuteDataTable("select a.*, p.ProductName from ProductAppraise a join Product p on p.ProductCode = a.ProductCode" +
                (string.IsNullOrEmpty(condition) ? "" : " where " + condition) + " order by a.AssessID desc");
        }

        public void ProductAppraiseDeal(int assessID, string operName)
        {
            // Marks the review as handled and stamps who handled it and when.
            SqlHelper.ExecuteNonQuery("update ProductAppraise set IsDeal = true, DealOper = @DealOper, DealTime = localtimestamp where AssessID = @AssessID",
                SqlHelper.Param("@AssessID", assessID), SqlHelper.Param("@DealOper", operName));
        }

        public int PrdouctAppraiseAdd(string productCode, string clothesCode, string aTitle, string aText,
            int aOverall, int aAppearance, int aSnug, int aSize, DateTime aPostTime, int aIsGood, string email)
        {
            // Returns the AssessID generated for the new review.
            return Convert.ToInt32(SqlHelper.ExecuteScalar(
                "insert into ProductAppraise(ProductCode, ClothesCode, ATitle, AText, AOverall, AAppearance, ASnug, ASize, APostTime, AIsGood, Email) " +
                "values(@ProductCode, @ClothesCode, @ATitle, @AText, @AOverall, @AAppearance, @ASnug, @ASize, @APostTime, @AIsGood, @Email) returning AssessID",
                SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@ClothesCode", clothesCode), SqlHelper.Param("@ATitle", aTitle), SqlHelper.Param("@AText", aText),
                SqlHelper.Param("@AOverall", aOverall), SqlHelper.Param("@AAppearance", aAppearance), SqlHelper.Param("@ASnug", aSnug), SqlHelper.Param("@ASize", aSize),
                SqlHelper.Param("@APostTime", aPostTime), SqlHelper.Param("@AIsGood", aIsGood), SqlHelper.Param("@Email", email)));
        }

        public string getProductPhotoPath(string productId)
        {
            // A missing product or a null Image yields an empty string rather than null.
            return Convert.ToString(SqlHelper.ExecuteScalar("select Image from Product where ProductCode = @ProductCode", SqlHelper.Param("@ProductCode", productId)));
        }

        /// <summary>
        /// 推荐搭配的产品: 与它同在套装中的其它产品, 逗号分隔
        /// </summary>
        public string GetProductAcc(string productCode)
        {
            // Self-joins SuitProduct to collect the other members of every suit that contains the
            // product, each code once. For product A, suits {A, B} and {A, B, C} give B and C; a
            // product in no suit gives an empty string.
            return Convert.ToString(SqlHelper.ExecuteScalar("select string_agg(distinct o.ProductCode, ',') from SuitProduct s join SuitProduct o on o.SuitCode = s.SuitCode and o.ProductCode <> s.ProductCode where s.ProductCode = @ProductCode",
                SqlHelper.Param("@ProductCode", productCode)));
        }

        public bool IsDuanMa(string productCode)
        {
            // True only when the product exists and its IsDuanMa flag is set.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from Product where ProductCode = @ProductCode and IsDuanMa", SqlHelper.Param("@ProductCode", productCode))) > 0;
        }

        public int AddStatus(string statusName)
        {
            // Returns the StatusID the database generated.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("insert into ProductStatus(StatusName) values(@StatusName) returning StatusID", SqlHelper.Param("@StatusName", statusName)));
        }

        public void RenameStatus(int statusID, string statusName)
        {
            SqlHelper.ExecuteNonQuery("update ProductStatus set StatusName = @StatusName where StatusID = @StatusID", SqlHelper.Param("@StatusID", statusID), SqlHelper.Param("@StatusName", statusName));
        }
    }
}
