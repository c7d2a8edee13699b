/*
 * Answers promotion questions against the SalesPromotion, SalesPromotionProduct and PromotionRule
 * tables. Most public methods are thin wrappers that pass a fixed promotion code to one of three
 * private helpers. IsOver checks the end time. Codes joins one product group into a
 * comma-separated string. Products returns product rows only while the promotion is inside its
 * time window. Promotion0621 and IsClothesInWebCategory query their own tables directly. Nothing
 * is kept between calls, and each method runs a single statement.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL.Order
{
    /// <summary>
    /// 促销活动及其商品、规则
    /// </summary>
    public class SalesPromotion
    {
        /// <summary>
        /// The IsXxxOver wrappers differ only in the promotion code they pass; a code with no
        /// SalesPromotion row is reported as over.
        /// </summary>
        public bool IsPoloOver(DateTime time)
        {
            return IsOver("Polo", time);
        }

        public bool Is0806Over(DateTime time)
        {
            return IsOver("0806", time);
        }

        public bool Is0808Over(DateTime time)
        {
            return IsOver("0808", time);
        }

        public bool Is199Add1Over(DateTime time)
        {
            return IsOver("199Add1", time);
        }

        public bool Is0825Over(DateTime time)
        {
            return IsOver("0825", time);
        }

        /// <summary>
        /// Groups 1 and 2 of the same promotion are read separately; each gives a sorted
        /// comma-separated list, or an empty string when the group has no products.
        /// </summary>
        public string GetCodes1_0825()
        {
            return Codes("0825", 1);
        }

        public string GetCodes2_0825()
        {
            return Codes("0825", 2);
        }

        public string[] GetTenpayProducts()
        {
            string codes = Codes("Tenpay", 1);
            // Codes gives an empty string for an empty group, and Split would turn that into a
            // one-element array holding an empty string, so the length check returns a zero-length
            // array instead.
            return codes.Length == 0 ? new string[0] : codes.Split(',');
        }

        public DataTable GetChoice()
        {
            // Uses the current time, so once the promotion is outside its begin/end window the
            // table has no rows.
            return Products("Choice", DateTime.Now).Tables[0];
        }

        public DataTable GetCodes_0408(DateTime time)
        {
            return Products("0408", time).Tables[0];
        }

        public DataTable GetCodes_0506(DateTime time)
        {
            return Products("0506", time).Tables[0];
        }

        /// <summary>
        /// Unlike the other Products wrappers, this returns the whole DataSet rather than its first
        /// table.
        /// </summary>
        public DataSet GetCodes_0727(DateTime time)
        {
            return Products("0727", time);
        }

        /// <summary>
        /// 订单下单时有效、满足金额的减价规则中门槛最高的一条
        /// </summary>
        public SqlDataReader Promotion0621(long formCode, decimal price)
        {
            // The order's PostTime picks the rule; when the form code has no order row or PostTime
            // is null, the current time is used instead. Among rules with MinPrice at most the
            // price, the highest MinPrice wins: with rules at 100 and 200, a price of 250 gives
            // the 200 rule and a price of 50 gives no row.
            return SqlHelper.ExecuteReader("select r.RuleID, r.RuleName, r.DecPrice from PromotionRule r where r.PromotionCode = '0621' and r.MinPrice <= @Price"
                + " and coalesce((select PostTime from OrderForm where FormCode = @FormCode), localtimestamp) between r.BeginTime and r.EndTime order by r.MinPrice desc limit 1",
                SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@Price", price));
        }

        public bool IsClothesInWebCategory(string clothesCode, int categoryId)
        {
            // Any count above zero means the clothes code is in the category, so duplicate rows
            // still give true.
            return Convert.ToInt64(SqlHelper.ExecuteScalar("select count(*) from WebCategoryClothes where ClothesCode = @ClothesCode and CategoryID = @CategoryID",
                SqlHelper.Param("@ClothesCode", clothesCode), SqlHelper.Param("@CategoryID", categoryId))) > 0;
        }

        private static bool IsOver(string promotionCode, DateTime time)
        {
            // The inner select is null when no promotion has that code, and coalesce turns that
            // into true, so an unknown code counts as over. Only EndTime is compared, so a time
            // before BeginTime still counts as not over.
            return Convert.ToBoolean(SqlHelper.ExecuteScalar("select coalesce((select @Time > EndTime from SalesPromotion where PromotionCode = @Code), true)",
                SqlHelper.Param("@Code", promotionCode), SqlHelper.Param("@Time", time)));
        }

        private static string Codes(string promotionCode, int groupNo)
        {
            // string_agg over zero rows gives null, which coalesce replaces with an empty string;
            // ordering by ProductCode keeps the list stable between calls.
            return Convert.ToString(SqlHelper.ExecuteScalar("select coalesce(string_agg(ProductCode, ',' order by ProductCode), '') from SalesPromotionProduct where PromotionCode = @Code and GroupNo = @GroupNo",
                SqlHelper.Param("@Code", promotionCode), SqlHelper.Param("@GroupNo", groupNo)));
        }

        private static DataSet Products(string promotionCode, DateTime time)
        {
            // The join to SalesPromotion applies the time window; between is inclusive at both
            // ends, so a time equal to EndTime still returns the products.
            return SqlHelper.ExecuteDataSet("select d.ProductCode, d.GroupNo, d.Price from SalesPromotionProduct d inner join SalesPromotion p on p.PromotionCode = d.PromotionCode"
                + " where d.PromotionCode = @Code and @Time between p.BeginTime and p.EndTime order by d.ProductCode",
                SqlHelper.Param("@Code", promotionCode), SqlHelper.Param("@Time", time));
        }
    }
}
