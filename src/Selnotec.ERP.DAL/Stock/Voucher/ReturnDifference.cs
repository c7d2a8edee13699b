/*
 * Computes per-product differences between what a return should have contained and what actually
 * came back, and stores them in ReturnDifference. The call order is: CreatTable for the two
 * scratch tables, ClearDiff, then InsertTmp1 for each expected line and InsertTmp2 for each
 * received line (GetReturnDetail reads both sets), then AddDifference; GcTable drops the scratch
 * tables. The scratch tables are ordinary tables shared by every caller, not per session.
 * Differences marked IsComplete survive a recalculation. Listing and export take caller-written
 * SQL conditions over the aliases d and r.
 */
using System;
using System.Data;

namespace Selnotec.ERP.DAL.Stock.Voucher
{
    /// <summary>
    /// 退货差异: 应退 (ReturnDiffTmp1) 与实退 (ReturnDiffTmp2) 按商品相减, 负数为退差, 正数为入差
    /// </summary>
    public class ReturnDifference
    {
        /// <summary>
        /// Aliases d (difference) and r (returns form) are the names the caller's condition strings
        /// must use.
        /// </summary>
        private const string DiffFrom = "ReturnDifference d left join ReturnsForm r on r.ReturnsCode = d.ReturnsID";

        public void CreatTable()
        {
            // `like` copies the column definitions, so both scratch tables have the same columns;
            // `if not exists` makes repeated calls harmless.
            SqlHelper.ExecuteNonQuery("create table if not exists ReturnDiffTmp1(ProductCode varchar(30) not null, Qty integer not null, Price numeric(18, 2) not null, Type integer not null); " +
                "create table if not exists ReturnDiffTmp2(like ReturnDiffTmp1)");
        }

        public void GcTable()
        {
            // Drops both scratch tables in one statement; missing tables raise no error.
            SqlHelper.ExecuteNonQuery("drop table if exists ReturnDiffTmp1, ReturnDiffTmp2");
        }

        /// <summary>
        /// 清空临时表, 并删去该退货单未处理的差异以便重算
        /// </summary>
        public void ClearDiff(string returnsId)
        {
            // Empties both scratch tables completely, not just this return's rows. It then deletes
            // only the unfinished differences of returnsId; completed ones stay and sit next to
            // the rows AddDifference inserts later.
            SqlHelper.ExecuteNonQuery("delete from ReturnDiffTmp1; delete from ReturnDiffTmp2; delete from ReturnDifference where ReturnsID = @ReturnsID and not IsComplete",
                SqlHelper.Param("@ReturnsID", returnsId));
        }

        public void InsertTmp1(string productCode, int qty, decimal price, int type)
        {
            // Rows are stored as given; repeated products are summed later in AddDifference.
            SqlHelper.ExecuteNonQuery("insert into ReturnDiffTmp1(ProductCode, Qty, Price, Type) values(@ProductCode, @Qty, @Price, @Type)",
                SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@Qty", qty), SqlHelper.Param("@Price", price), SqlHelper.Param("@Type", type));
        }

        public void InsertTmp2(string productCode, int qty, decimal price, int type)
        {
            SqlHelper.ExecuteNonQuery("insert into ReturnDiffTmp2(ProductCode, Qty, Price, Type) values(@ProductCode, @Qty, @Price, @Type)",
                SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@Qty", qty), SqlHelper.Param("@Price", price), SqlHelper.Param("@Type", type));
        }

        /// <summary>
        /// 算出差异写入差异表, 并更新退货单的差异数量
        /// </summary>
        public void AddDifference(string returnsId, int returnType)
        {
            // Each side is grouped per product (quantities summed, max price and type) and the two
            // are full-joined, so a product on only one side still counts. Qty is received minus
            // expected, and only nonzero rows are kept. Example: expected 3 of A and received 1
            // gives −2; 2 of B received but not expected gives +2. Price and Type come from the
            // expected side when it exists. DiffCount then counts every difference row of the
            // return, completed ones included.
            SqlHelper.ExecuteNonQuery("insert into ReturnDifference(ReturnsID, ReturnType, ProductCode, Qty, Price, Type) " +
                "select @ReturnsID, @ReturnType, coalesce(a.ProductCode, b.ProductCode), coalesce(b.Qty, 0) - coalesce(a.Qty, 0), coalesce(a.Price, b.Price), coalesce(a.Type, b.Type) " +
                "from (select ProductCode, sum(Qty) as Qty, max(Price) as Price, max(Type) as Type from ReturnDiffTmp1 group by ProductCode) a " +
                "full join (select ProductCode, sum(Qty) as Qty, max(Price) as Price, max(Type) as Type from ReturnDiffTmp2 group by ProductCode) b on b.ProductCode = a.ProductCode " +
                "where coalesce(b.Qty, 0) <> coalesce(a.Qty, 0); " +
                "update ReturnsForm set DiffCount = (select count(*) from ReturnDifference where ReturnsID = @ReturnsID) where ReturnsCode = @ReturnsID",
                SqlHelper.Param("@ReturnsID", returnsId), SqlHelper.Param("@ReturnType", returnType));
        }

        public DataSet PagingByCondition(string condition, string conditionEx, int pageSize, int pageNo, out int records, out int pages)
        {
            // Newest differences first; the filter comes from Where.
            return SqlHelper.Paging("d.*, r.FormCode, r.BatchNo", DiffFrom, Where(condition, conditionEx), "order by d.ID desc", pageSize, pageNo, out records, out pages);
        }

        public DataSet ExportByCondition(string condition, string conditionEx)
        {
            // An empty filter comes back as "", so no where clause is added below.
            string where = Where(condition, conditionEx);
            // Unlike paging, the export is in ascending ID order.
            return SqlHelper.ExecuteDataSet("select d.*, r.FormCode, r.BatchNo from " + DiffFrom + (where.Length == 0 ? "" : " where " + where) + " order by d.ID");
        }

        /// <summary>
        /// 应退明细 (售后申请) 与实退明细 (退货单) 两张表
        /// </summary>
        public DataSet GetReturnDetail(string returnsCode, string acceptCode)
        {
            // The first table holds expected lines from the after-sales application, priced from
            // the matching order line (same order, product, suit code and suit row), or 0 when
            // there is none, with ApplyType as Type. The second table holds received lines from
            // ReturnsDetail and has no Type column. acceptCode must be numeric or Convert.ToInt64
            // throws; null converts to 0.
            return SqlHelper.ExecuteDataSet("select d.ProductCode, d.Amount as Qty, coalesce(o.SellPrice, 0) as Price, a.ApplyType as Type from AfterSalesApplicationDetail d " +
                "inner join AfterSalesApplication a on a.AcceptCode = d.AcceptCode " +
                "left join OrderDetail o on o.FormCode = a.FormCode and o.ProductCode = d.ProductCode and o.SuitCode = d.SuitCode and o.SuitRowNo = d.SuitRowNo where d.AcceptCode = @AcceptCode; " +
                "select ProductCode, Amount as Qty, SellPrice as Price from ReturnsDetail where ReturnsCode = @ReturnsCode",
                SqlHelper.Param("@AcceptCode", Convert.ToInt64(acceptCode)), SqlHelper.Param("@ReturnsCode", returnsCode));
        }

        public void SetDifferenceComplete(string returnsId)
        {
            // Marks every difference of the return complete, so a later ClearDiff keeps them.
            SqlHelper.ExecuteNonQuery("update ReturnDifference set IsComplete = true where ReturnsID = @ReturnsID", SqlHelper.Param("@ReturnsID", returnsId));
        }

        public void SetDifferenceCompleteByBatchNo(string batchNo)
        {
            // Marks the differences of every return form in the batch, whatever its status.
            SqlHelper.ExecuteNonQuery("update ReturnDifference set IsComplete = true where ReturnsID in (select ReturnsCode from ReturnsForm where BatchNo = @BatchNo)",
                SqlHelper.Param("@BatchNo", batchNo));
        }

        private static string Where(string condition, string conditionEx)
        {
            // Both empty gives ""; only conditionEx gives it alone, with null turned into "".
            if (string.IsNullOrEmpty(condition)) return conditionEx ?? "";
            // Both present are joined with " and ", e.g. "d.Qty < 0" and "r.BatchNo = 'X'" become
            // "d.Qty < 0 and r.BatchNo = 'X'".
            return string.IsNullOrEmpty(conditionEx) ? condition : condition + " and " + conditionEx;
        }
    }
}
