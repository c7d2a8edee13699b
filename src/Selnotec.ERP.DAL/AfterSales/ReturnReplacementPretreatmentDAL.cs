/*
 * Reads and writes the pretreatment of return and exchange forms, which customer service and then
 * a manager fill in before goods are received. A staff member first draws unassigned forms, which
 * inserts header rows with PreStatus '0' under their number. Saving then upserts the header,
 * replaces that submitter's detail rows and raises PreStatus to 1 or 2. The detail query reads
 * back one submitter's rows together with header fields, so the manager's edits and the original
 * entries sit side by side under the same ReturnsCode.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Selnotec.ERP.Model.Order;
using Selnotec.ERP.Model.Stock.Voucher;

namespace Selnotec.ERP.DAL.AfterSales
{
    /// <summary>
    /// 退换货入库预处理: PreStatus 0 已分配给客服, 1 客服已处理, 2 经理已修改; 明细 PreFrom 0 客服, 1 经理, Direction 0 退回, 1 换出
    /// </summary>
    public class ReturnReplacementPretreatmentDAL
    {
        /// <summary>
        /// 售后入库单 (T1 退换货单, T2 订单, T3 预处理); conditionwhere 以 and 开头
        /// </summary>
        public DataTable GetAfterSalesReceiptOrder(string conditionwhere, out int returnCnt)
        {
            // The left join keeps forms that have never been drawn, with CSNo and PreStatus null,
            // while the inner join drops forms whose order row is absent. conditionwhere is
            // appended after "where 1 = 1", so an empty string lists every form.
            DataTable dt = SqlHelper.ExecuteDataTable("select T1.ReturnsCode, T1.FormCode, T1.HouseCode, T1.Status, T1.ReturnsType, T1.AuditTime, T2.UserName, T2.Addressee, T2.Phone, T2.MobilePhone, " +
                "T2.SendTime, T2.UpdateTime, T3.CSNo, T3.PreStatus from ReturnsForm T1 inner join OrderForm T2 on T2.FormCode = T1.FormCode " +
                "left join ReturnPretreatment T3 on T3.ReturnsCode = T1.ReturnsCode where 1 = 1" + conditionwhere + " order by T1.ReturnsCode");
            returnCnt = dt.Rows.Count;
            return dt;
        }

        /// <summary>
        /// IsDraw 为 "1" 时先给客服分配尚未预处理的换货单 (Config: PretreatmentDrawCount 张), 再列出分配给他而未处理的
        /// </summary>
        public DataTable GetAssignedPretreatedReturnReplacementInfo(string isDraw, string csNo, string csIp, out int returnCnt)
        {
            if (isDraw == "1")
            {
                // Only forms that have no pretreatment row yet and whose ReturnsType is neither 0
                // nor 1 are taken, lowest ReturnsCode first, up to the count stored in Config. "on
                // conflict do nothing" skips a form that gained a row in the meantime instead of
                // failing.
                SqlHelper.ExecuteNonQuery("insert into ReturnPretreatment(ReturnsCode, CSNo, CSIp, PreStatus, DrawTime) select f.ReturnsCode, @CSNo, @CSIp, '0', getdate() from ReturnsForm f " +
                    "where f.ReturnsType not in (0, 1) and not exists (select 1 from ReturnPretreatment p where p.ReturnsCode = f.ReturnsCode) order by f.ReturnsCode " +
                    "limit (select ConfigValue::integer from Config where ConfigID = 'PretreatmentDrawCount') on conflict do nothing",
                    SqlHelper.Param("@CSNo", csNo), SqlHelper.Param("@CSIp", csIp));
            }
            // Lists every form still at PreStatus '0' for this staff number, including ones drawn
            // on earlier calls, oldest draw first.
            DataTable dt = SqlHelper.ExecuteDataTable("select p.*, f.FormCode, f.ReturnsType, f.HouseCode from ReturnPretreatment p inner join ReturnsForm f on f.ReturnsCode = p.ReturnsCode " +
                "where p.CSNo = @CSNo and p.PreStatus = '0' order by p.DrawTime, p.ReturnsCode", SqlHelper.Param("@CSNo", csNo));
            returnCnt = dt.Rows.Count;
            return dt;
        }

        /// <summary>
        /// 预处理单与其明细一起保存 (同一批语句)
        /// </summary>
        public void SavePretreatmentReturnReplacementInfo(string staffNO, string iP, int preFrom, string returnsCode, string remark, string refundment, int returnType, IList<ReturnInDetail> returnDetails, IList<OrderDetailInfo> exchangeDetails)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(SqlHelper.Param("@ReturnsCode", returnsCode));
            parms.Add(SqlHelper.Param("@CSNo", staffNO));
            parms.Add(SqlHelper.Param("@CSIp", iP));
            parms.Add(SqlHelper.Param("@PreFrom", preFrom));
            // The status follows the submitter: preFrom 0 gives PreStatus "1" and preFrom 1 gives
            // "2".
            parms.Add(SqlHelper.Param("@PreStatus", (preFrom + 1).ToString()));
            parms.Add(SqlHelper.Param("@Remark", remark));
            parms.Add(SqlHelper.Param("@Refundment", refundment));
            parms.Add(SqlHelper.Param("@ReturnType", returnType));
            // On an existing header only status, remark, refund, type and UpdateTime change, so
            // CSNo and CSIp keep the drawer's values. The delete removes only rows with the same
            // PreFrom, leaving the other side's details intact.
            StringBuilder sql = new StringBuilder("insert into ReturnPretreatment(ReturnsCode, CSNo, CSIp, PreStatus, Remark, Refundment, ReturnType) values(@ReturnsCode, @CSNo, @CSIp, @PreStatus, @Remark, @Refundment, @ReturnType) " +
                "on conflict (ReturnsCode) do update set PreStatus = @PreStatus, Remark = @Remark, Refundment = @Refundment, ReturnType = @ReturnType, UpdateTime = getdate(); " +
                "delete from ReturnPretreatmentDetail where ReturnsCode = @ReturnsCode and PreFrom = @PreFrom;");
            // i keeps counting across both loops so every row gets distinct parameter names: two
            // returned items and one exchanged item use suffixes 0, 1 and 2.
            int i = 0;
            foreach (ReturnInDetail d in returnDetails)
            {
                AddDetail(sql, parms, i++, 0, d.ProductCode, d.SuitCode, d.SuitRowNO, d.Size, d.Amount, d.ReasonID);
            }
            foreach (OrderDetailInfo d in exchangeDetails)
            {
                // Exchanged items carry no reason, so their ReasonID is stored as null.
                AddDetail(sql, parms, i++, 1, d.ProductCode, d.SuitCode, d.SuitSerial, d.Size, d.OrderAmount, null);
            }
            SqlHelper.ExecuteNonQuery(sql.ToString(), parms.ToArray());
        }

        /// <summary>
        /// flag 0 客服提交的, 1 经理提交的预处理明细
        /// </summary>
        public DataTable GetPretreatmentReturnReplacementDetail(int flag, string returnId)
        {
            return SqlHelper.ExecuteDataTable("select d.*, p.CSNo, p.PreStatus, p.Remark, p.Refundment, p.ReturnType from ReturnPretreatmentDetail d " +
                "inner join ReturnPretreatment p on p.ReturnsCode = d.ReturnsCode where d.ReturnsCode = @ReturnsCode and d.PreFrom = @PreFrom order by d.Direction, d.ProductCode",
                SqlHelper.Param("@ReturnsCode", returnId), SqlHelper.Param("@PreFrom", flag));
        }

        /// <summary>
        /// Appends one insert whose ReturnsCode and PreFrom come from the shared parameters and
        /// whose other values use names suffixed with i. direction is written as a literal into the
        /// SQL text rather than passed as a parameter.
        /// </summary>
        private static void AddDetail(StringBuilder sql, List<SqlParameter> parms, int i, int direction, string productCode, string suitCode, int suitRowNo, string size, int amount, string reasonID)
        {
            sql.AppendFormat(" insert into ReturnPretreatmentDetail(ReturnsCode, PreFrom, Direction, ProductCode, SuitCode, SuitRowNo, Size, Amount, ReasonID) " +
                "values(@ReturnsCode, @PreFrom, {1}, @P{0}, @S{0}, @N{0}, @Z{0}, @A{0}, @R{0});", i, direction);
            parms.Add(SqlHelper.Param("@P" + i, productCode));
            parms.Add(SqlHelper.Param("@S" + i, suitCode));
            parms.Add(SqlHelper.Param("@N" + i, suitRowNo));
            parms.Add(SqlHelper.Param("@Z" + i, size));
            parms.Add(SqlHelper.Param("@A" + i, amount));
            parms.Add(SqlHelper.Param("@R" + i, reasonID));
        }
    }
}
