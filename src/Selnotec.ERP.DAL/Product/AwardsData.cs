/*
 * Keeps the list of products that can be redeemed with points, one row per ProductCode. Add relies
 * on the insert conflict rule to refuse a product that is already listed. Each Update method
 * changes a single column by product code. Paging lists the rows joined to the product name.
 */
using System;
using System.Data;

namespace Selnotec.ERP.DAL.Product
{
    /// <summary>
    /// 积分兑换商品
    /// </summary>
    public class AwardsData
    {
        /// <summary>
        /// 新增, 返回 1; 该产品已是兑换商品时返回 -1
        /// </summary>
        public int Add(string productCode, int points, decimal price, DateTime beginTime, DateTime endTime)
        {
            // With on conflict do nothing, an insert that would break a unique constraint is
            // skipped and affects 0 rows instead of failing.
            int rows = SqlHelper.ExecuteNonQuery("insert into Awards(ProductCode, Points, Price, BeginTime, EndTime) values(@ProductCode, @Points, @Price, @BeginTime, @EndTime) on conflict do nothing",
                SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@Points", points), SqlHelper.Param("@Price", price),
                SqlHelper.Param("@BeginTime", beginTime), SqlHelper.Param("@EndTime", endTime));
            // A single-row insert yields 1 on success; 0 is turned into -1 so callers can tell a
            // duplicate apart.
            return rows > 0 ? rows : -1;
        }

        public void UpdateIsCancel(string productCode, bool isCancel)
        {
            // Sets the cancel flag only; the row is kept, so re-enabling is the same call with
            // false.
            SqlHelper.ExecuteNonQuery("update Awards set IsCancel = @IsCancel where ProductCode = @ProductCode", SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@IsCancel", isCancel));
        }

        public void UpdatePoints(string productCode, int points)
        {
            SqlHelper.ExecuteNonQuery("update Awards set Points = @Points where ProductCode = @ProductCode", SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@Points", points));
        }

        public void UpdatePrice(string productCode, decimal price)
        {
            SqlHelper.ExecuteNonQuery("update Awards set Price = @Price where ProductCode = @ProductCode", SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@Price", price));
        }

        public void UpdateBeginTime(string productCode, DateTime beginTime)
        {
            SqlHelper.ExecuteNonQuery("update Awards set BeginTime = @BeginTime where ProductCode = @ProductCode", SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@BeginTime", beginTime));
        }

        public void UpdateEndTime(string productCode, DateTime endTime)
        {
            SqlHelper.ExecuteNonQuery("update Awards set EndTime = @EndTime where ProductCode = @ProductCode", SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@EndTime", endTime));
        }

        public DataSet Paging(string condition, int pageSize, int pageNo, out int records, out int pages)
        {
            // The condition is SQL text inserted into the where clause, so it must use the aliases
            // a and p. The left join keeps awards whose product row is missing, with a null
            // ProductName. ProductCode breaks ties between equal CreateTime values so page
            // boundaries stay stable.
            return SqlHelper.Paging("a.*, p.ProductName", "Awards a left join Product p on p.ProductCode = a.ProductCode", condition, "order by a.CreateTime desc, a.ProductCode",
                pageSize, pageNo, out records, out pages);
        }
    }
}
