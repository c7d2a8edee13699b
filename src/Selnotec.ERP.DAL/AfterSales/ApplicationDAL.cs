/*
 * Queries and updates after-sales applications. The detail queries share one select that ties each
 * applied line to its order line, then differ only in filter and order. Each status change writes
 * its ApplicationLog row in the same statement.
 */
using System;
using System.Data;

namespace Selnotec.ERP.DAL.AfterSales
{
    /// <summary>
    /// 售后申请: StationID 0 待审核, 1 待寄回, 2 已收货, 3 已完成, -1 已取消
    /// </summary>
    public class ApplicationDAL
    {
        /// <summary>
        /// An applied line is matched to its order line through the application's FormCode plus
        /// product, suit code and suit row. Lines with no match drop out of the inner joins.
        /// </summary>
        private const string DetailSelect = "select d.ProductCode, d.ProductName, d.Unit, d.Size, d.SellPrice, d.SuitCode, d.SuitRowNo, a.Amount, a.FaultInfo " +
            "from AfterSalesApplicationDetail a inner join AfterSalesApplication p on p.AcceptCode = a.AcceptCode " +
            "inner join OrderDetail d on d.FormCode = p.FormCode and d.ProductCode = a.ProductCode and d.SuitCode = a.SuitCode and d.SuitRowNo = a.SuitRowNo " +
            "where a.AcceptCode = @AcceptCode";

        /// <summary>
        /// 申请退换的散件 (不属套装), 带故障信息
        /// </summary>
        public DataSet GetDetailWithForOrder(long acceptCode)
        {
            // SuitCode '0' is what marks a loose item in this filter.
            return SqlHelper.ExecuteDataSet(DetailSelect + " and a.SuitCode = '0' order by d.ProductCode", SqlHelper.Param("@AcceptCode", acceptCode));
        }

        /// <summary>
        /// 申请退换的全部商品, 套装中的单件也在内
        /// </summary>
        public DataSet GetDetailWithForOrder1(long acceptCode)
        {
            // Ordering by suit code and row keeps the members of each suit together.
            return SqlHelper.ExecuteDataSet(DetailSelect + " order by d.SuitCode, d.SuitRowNo, d.ProductCode", SqlHelper.Param("@AcceptCode", acceptCode));
        }

        /// <summary>
        /// 申请退换的单件所属的套装
        /// </summary>
        public DataSet GetSuitDetailFromOrderDetail(long acceptCode)
        {
            // A suit is returned only if at least one applied line matches both its suit code and
            // its row.
            return SqlHelper.ExecuteDataSet("select s.SuitCode, s.SuitRowNo, s.SuitName, s.VPrice, s.Price from OrderSuit s inner join AfterSalesApplication p on p.FormCode = s.FormCode " +
                "where p.AcceptCode = @AcceptCode and exists (select 1 from AfterSalesApplicationDetail a where a.AcceptCode = p.AcceptCode and a.SuitCode = s.SuitCode and a.SuitRowNo = s.SuitRowNo) " +
                "order by s.SuitRowNo", SqlHelper.Param("@AcceptCode", acceptCode));
        }

        /// <summary>
        /// condition goes to SqlHelper.Paging as given, so it must use the aliases a and o. The
        /// records and pages counts come back from Paging.
        /// </summary>
        public DataSet PagingByCondition(string condition, int pageSize, int pageNo, out int records, out int pages)
        {
            return SqlHelper.Paging("a.*, o.UserName, o.Addressee, o.Phone, o.MobilePhone", "AfterSalesApplication a left join OrderForm o on o.FormCode = a.FormCode",
                condition, "order by a.AcceptCode desc", pageSize, pageNo, out records, out pages);
        }

        /// <summary>
        /// 改变申请的状态并记日志
        /// </summary>
        public bool SetStation(long formCode, int stationID, string oper, string ip)
        {
            // The update is keyed by FormCode, so every application of that order changes state,
            // and the CTE logs one row per updated application. It returns false when no
            // application matches.
            return SqlHelper.ExecuteNonQuery("with a as (update AfterSalesApplication set StationID = @StationID, UpdateTime = getdate() where FormCode = @FormCode returning AcceptCode, StationID) " +
                "insert into ApplicationLog(AcceptCode, StationID, Operator, IP) select AcceptCode, StationID, @Operator, @IP from a",
                SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@StationID", stationID), SqlHelper.Param("@Operator", oper), SqlHelper.Param("@IP", ip)) > 0;
        }

        public DataTable GetApplicationByIdForPrint(string applicationId)
        {
            // Convert.ToInt64 throws FormatException for text that is not a number.
            return SqlHelper.ExecuteDataTable("select a.*, o.UserName, o.Addressee, o.Phone, o.MobilePhone, o.Province, o.City, o.Area, o.Address, o.Postalcode " +
                "from AfterSalesApplication a left join OrderForm o on o.FormCode = a.FormCode where a.AcceptCode = @AcceptCode",
                SqlHelper.Param("@AcceptCode", Convert.ToInt64(applicationId)));
        }

        /// <summary>
        /// 待寄回超过设定天数 (Config: ApplicationAutoCancelDays) 的申请
        /// </summary>
        public DataSet AutoCancelList()
        {
            // The cut-off is now minus the configured days, so 7 selects applications still in
            // state 1 that were last updated more than seven days ago.
            return SqlHelper.ExecuteDataSet("select AcceptCode, FormCode, UpdateTime from AfterSalesApplication where StationID = 1 " +
                "and UpdateTime < getdate() - (select ConfigValue from Config where ConfigID = 'ApplicationAutoCancelDays')::integer * interval '1 day' order by AcceptCode");
        }

        /// <summary>
        /// 待寄回的申请自动取消, 记日志
        /// </summary>
        public bool AutoCancel(long acceptCode)
        {
            // Rechecking StationID = 1 leaves alone an application that changed state after the
            // list was read, and then false is returned. The log row names system as the operator.
            return SqlHelper.ExecuteNonQuery("with a as (update AfterSalesApplication set StationID = -1, UpdateTime = getdate() where AcceptCode = @AcceptCode and StationID = 1 returning AcceptCode, StationID) " +
                "insert into ApplicationLog(AcceptCode, StationID, Operator) select AcceptCode, StationID, 'system' from a",
                SqlHelper.Param("@AcceptCode", acceptCode)) > 0;
        }
    }
}
