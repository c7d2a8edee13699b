/*
 * Data access for suits in the Suit table: adding, editing, setting the show flag, plain listing,
 * and a paged listing that attaches the SuitProduct rows of the page's suits as a related child
 * table. Add relies on the insert's conflict clause rather than checking for the code first.
 */
using System.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL.Product
{
    public class Suit
    {
        /// <summary>
        /// 套装代码已存在时返回 false
        /// </summary>
        public bool Add(string suitCode, string suitName, decimal vPrice, decimal price, int brandID)
        {
            // On a conflict no row is inserted, ExecuteNonQuery returns 0, and Add returns false.
            // Which conflicts count depends on the table's constraints.
            return SqlHelper.ExecuteNonQuery("insert into Suit(SuitCode, SuitName, VPrice, Price, BrandID) values(@SuitCode, @SuitName, @VPrice, @Price, @BrandID) on conflict do nothing",
                Params(suitCode, suitName, vPrice, price, brandID)) > 0;
        }

        public void Edit(string suitCode, string suitName, decimal vPrice, decimal price, int brandID)
        {
            SqlHelper.ExecuteNonQuery("update Suit set SuitName = @SuitName, VPrice = @VPrice, Price = @Price, BrandID = @BrandID where SuitCode = @SuitCode",
                Params(suitCode, suitName, vPrice, price, brandID));
        }

        public void UpdateShow(string suitCode, bool isShow)
        {
            SqlHelper.ExecuteNonQuery("update Suit set IsShow = @IsShow where SuitCode = @SuitCode", SqlHelper.Param("@SuitCode", suitCode), SqlHelper.Param("@IsShow", isShow));
        }

        /// <summary>
        /// 分页取套装, 第二张表为本页套装的商品
        /// </summary>
        public DataSet PagingAll(int pageSize, int pageNo, out int records, out int pages)
        {
            // Paging fills records and pages through the out parameters and returns the requested
            // page as table 0.
            DataSet ds = SqlHelper.Paging("*", "Suit", null, "order by AddTime desc, SuitCode", pageSize, pageNo, out records, out pages);
            // Fetches only the products of suits on this page. Codes turns the page's SuitCode
            // column into an array bound with = any. An empty page gives an empty array and no
            // products.
            DataTable products = SqlHelper.ExecuteDataTable("select * from SuitProduct where SuitCode = any(@Codes) order by SuitCode, ProductCode",
                SqlHelper.Param("@Codes", Codes(ds.Tables[0])));
            // Table 1 of the result is this copy, named SuitProduct.
            DataTable sub = products.Copy();
            sub.TableName = "SuitProduct";
            ds.Tables.Add(sub);
            // The SuitProducts relation links parent SuitCode to child SuitCode, so each suit row
            // yields its products through GetChildRows. Adding it also creates constraints by
            // default: SuitCode must be unique on the page, and every child SuitCode must exist
            // there, which the any(@Codes) filter ensures.
            ds.Relations.Add("SuitProducts", ds.Tables[0].Columns["SuitCode"], ds.Tables[1].Columns["SuitCode"]);
            return ds;
        }

        public DataSet ListAll()
        {
            return SqlHelper.ExecuteDataSet("select * from Suit order by SuitCode");
        }

        public SqlDataReader View(string suitCode)
        {
            // The caller owns the returned reader and must dispose it.
            return SqlHelper.ExecuteReader("select * from Suit where SuitCode = @SuitCode", SqlHelper.Param("@SuitCode", suitCode));
        }

        private static string[] Codes(DataTable dt)
        {
            string[] codes = new string[dt.Rows.Count];
            for (int i = 0; i < codes.Length; i++)
            {
                codes[i] = dt.Rows[i]["SuitCode"].ToString();
            }
            return codes;
        }

        private static SqlParameter[] Params(string suitCode, string suitName, decimal vPrice, decimal price, int brandID)
        {
            return new SqlParameter[] { SqlHelper.Param("@SuitCode", suitCode), SqlHelper.Param("@SuitName", suitName), SqlHelper.Param("@VPrice", vPrice),
                SqlHelper.Param("@Price", price), SqlHelper.Param("@BrandID", brandID) };
        }
    }
}
