/*
 * Handles after-sales return and replacement pretreatment. Queries turn the criteria DTO into a
 * SQL condition fragment and hand it to the DAL. Saves map the pretreated return and exchange
 * items into stock and order detail models. GetAfterSalesReceiptOrder calls BuildConditionString,
 * which runs text values through EscapeSqlValue, and then the DAL.
 * SavePretreatmentReturnReplacementInfo builds both detail lists first and then makes one DAL call
 * with them. The remaining lookups forward their arguments unchanged: most go to the per-instance
 * DAL field, and one goes to a ReturnsDetail data object created for that call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Selnotec.Services.AfterSales.DTO;
using Selnotec.ERP.Model.Stock.Voucher;
using Selnotec.ERP.Model.Order;
using Selnotec.Services.Order.DTO;

namespace Selnotec.ERP.BLL.AfterSales
{
    public class ReturnReplacementPretreatment
    {


        /// <summary>
        /// DAL object owned by this instance and used by every method except
        /// GetReturnsInfoByReturnsId.
        /// </summary>
        private Selnotec.ERP.DAL.AfterSales.ReturnReplacementPretreatmentDAL returnReplacementPretreatmentDAL = new DAL.AfterSales.ReturnReplacementPretreatmentDAL();
       
        /// <summary>
        /// 获取售后入库单
        /// </summary>
        /// <param name="returnReplacementInfoQueryCriteriaDTO">入库查询条件</param>
        /// <param name="returnCnt">返回记录数</param>
        /// <returns>返回信息</returns>
        public DataTable GetAfterSalesReceiptOrder(ReturnReplacementInfoQueryCriteriaDTO returnReplacementInfoQueryCriteriaDTO, out int returnCnt)
        {
            // The fragment is empty when no criterion is set. Otherwise every part starts with "
            // and", so the DAL can append it after its own WHERE clause. returnCnt is filled only
            // by the DAL.
            string conditionwhere = BuildConditionString(returnReplacementInfoQueryCriteriaDTO);
            return returnReplacementPretreatmentDAL.GetAfterSalesReceiptOrder(conditionwhere, out returnCnt);
        }

        /// <summary>
        /// 显示分配到某客服专员的售后预处理工作项
        /// </summary>
        /// <param name="IsDraw">是否分配工作项</param>
        /// <param name="CSNo">客服员工工号</param>
        /// <param name="CSIp">客服员工IP</param>
        /// <returns></returns>
        public DataTable GetAssignedPretreatedReturnReplacementInfo(String IsDraw,String CSNo, String CSIp, out int returnCnt)
        {
            // Forwards the arguments unchanged, including IsDraw as a string. The record count
            // comes back through returnCnt from the DAL.
            return returnReplacementPretreatmentDAL.GetAssignedPretreatedReturnReplacementInfo(IsDraw,CSNo, CSIp, out returnCnt);
        }

        /// <summary>
        /// 保存售后退换货入库预处理单
        /// </summary>
        /// <param name="staffNO">客服员工编号</param>
        /// <param name="iP">操作的客户端IP</param>
        /// <param name="preFrom">预处理来源</param>
        /// <param name="pretreatedReplaceDetails">预处理的退换货信息</param>
        public void SavePretreatmentReturnReplacementInfo(String staffNO, String iP, int preFrom, ReturnReplacementInfoDTO pretreatedReplaceDetails)
        {
            // Each returned item becomes one ReturnInDetail, in input order. An empty
            // ReturnsProduct gives an empty list, not null.
            IList<ReturnInDetail> listReturnInDetail = new List<ReturnInDetail>();
            foreach (PretreatmentProductInfoDTO getItem in pretreatedReplaceDetails.ReturnsProduct)
            {
                PretreatmentProductInfoDTO ppiDTO = getItem;
                ReturnInDetail returnProductItem = new ReturnInDetail();
                returnProductItem.ProductCode = ppiDTO.ProductId;
                returnProductItem.SuitCode = ppiDTO.SuitCode;
                returnProductItem.SuitRowNO = ppiDTO.SuitRowNo;
                // Only returned items carry a cancel reason. The replacement rows built below have
                // no reason field.
                returnProductItem.ReasonID = ppiDTO.CancelReasonID;
                returnProductItem.Size = ppiDTO.Size;
                // The returned quantity comes from the DTO's OrderAmount.
                returnProductItem.Amount = ppiDTO.OrderAmount;

                listReturnInDetail.Add(returnProductItem);
            }
            // Each replacement item becomes an OrderDetailInfo. The same SuitRowNo lands in
            // SuitSerial here, whereas the return rows above store it in SuitRowNO.
            IList<OrderDetailInfo> listOrderDetail = new List<OrderDetailInfo>();
            foreach (PretreatmentProductInfoDTO getItem in pretreatedReplaceDetails.ReplaceProduct)
            {
                PretreatmentProductInfoDTO ppiDTO = getItem;
                OrderDetailInfo exchangeProductItem = new OrderDetailInfo();
                exchangeProductItem.ProductCode = ppiDTO.ProductId;
                exchangeProductItem.SuitCode = ppiDTO.SuitCode;
                exchangeProductItem.SuitSerial = ppiDTO.SuitRowNo;
                exchangeProductItem.OrderAmount = ppiDTO.OrderAmount;
                exchangeProductItem.Size = ppiDTO.Size;
                listOrderDetail.Add(exchangeProductItem);
            }

            String returnsCode = pretreatedReplaceDetails.ReturnsId;
            String remark = pretreatedReplaceDetails.Remark;
            String refundment = pretreatedReplaceDetails.Refundment;
            int returnType = pretreatedReplaceDetails.ReturnsTypeId;
            // Header values and both detail lists go to the DAL in one call, so returns and
            // replacements are saved together.
            returnReplacementPretreatmentDAL.SavePretreatmentReturnReplacementInfo(staffNO, iP, preFrom, returnsCode, remark, refundment, returnType, listReturnInDetail, listOrderDetail);
        }


        /// <summary>
        /// 获取售后入库单退换货信息中的一部分信息(主要包括退换货产品信息)
        /// </summary>
        /// <param name="ReturnId">获取记录的一部分信息（主要退换货产品信息）</param>
        /// <returns></returns>
        public DataTable GetReturnsInfoByReturnsId(String ReturnId)
        {
            // A new ReturnsDetail data object is created on each call, and only the first table of
            // its DataSet is returned.
            DAL.Stock.Voucher.ReturnsDetail returnsDetailData = new DAL.Stock.Voucher.ReturnsDetail();
            return returnsDetailData.ListByReturnsCode(ReturnId).Tables[0];
        }

        /// <summary>
        ///  获取售售后退换货预处理单
        /// </summary>
        /// <param name="Flag"> 0代表获取客服提交的售后退换货预处理单，1代表经理提交
        ///				            的售后退换货预处理单（修改处理结果的那种预处理单）</param>
        /// <param name="ReturnId">订单号</param>
        /// <returns></returns>
        public DataTable GetPretreatmentReturnReplacementDetail(int Flag, String ReturnId)
        {
            // Flag is passed through unchanged, with 0 meaning the customer-service version and 1
            // the manager version, as the summary states.
            return returnReplacementPretreatmentDAL.GetPretreatmentReturnReplacementDetail(Flag, ReturnId);
        }


        /// <summary>
        /// 构造查询语句
        /// </summary>
        /// <param name="returnReplacementInfoQueryCriteriaDTO">查询条件</param>
        /// <returns>格式化后的查询语句</returns>
        private String BuildConditionString(ReturnReplacementInfoQueryCriteriaDTO returnReplacementInfoQueryCriteriaDTO)
        {
            // Conditions are appended in a fixed order, each with a leading " and".
            StringBuilder conditionBuilder = new StringBuilder();

            #region 判断条件是否存在
            // Apart from CSNo, these string fields are read with .Length and no null check.
            // Callers must therefore pass empty strings for unused criteria, and an empty string
            // means "no filter".
            string returnId = returnReplacementInfoQueryCriteriaDTO.ReturnId;
            string orderId = returnReplacementInfoQueryCriteriaDTO.OrderId;
            string username = returnReplacementInfoQueryCriteriaDTO.UserName;
            string addressee = returnReplacementInfoQueryCriteriaDTO.Addressee;
            string phone = returnReplacementInfoQueryCriteriaDTO.Phone;
            string csno = returnReplacementInfoQueryCriteriaDTO.CSNo;
            bool isDate = returnReplacementInfoQueryCriteriaDTO.IsDate;
            string dateName = returnReplacementInfoQueryCriteriaDTO.DateName;
            DateTime dateFrom = returnReplacementInfoQueryCriteriaDTO.DateFrom;
            DateTime dateTo = returnReplacementInfoQueryCriteriaDTO.DateTo;
            int returnStatus = returnReplacementInfoQueryCriteriaDTO.ReturnStatus;
            string preStatus = returnReplacementInfoQueryCriteriaDTO.PreStatus;
            string inHouseCode = returnReplacementInfoQueryCriteriaDTO.InHouseCode;
            // preType is read from PreStatus. csNo, not csno, is the copy of CSNo that the filter
            // below uses.
            string csNo = returnReplacementInfoQueryCriteriaDTO.CSNo;
            String preType=returnReplacementInfoQueryCriteriaDTO.PreStatus;
            #endregion

            #region  格式化
            // Free-text values go through EscapeSqlValue before being quoted into the fragment.
            if (returnId.Length > 0)
            {
                conditionBuilder.Append(String.Format(" and T1.returnscode='{0}'", EscapeSqlValue(returnId)));
            }
            if (orderId.Length > 0)
            {
                conditionBuilder.Append(String.Format(" and T1.formcode='{0}'", EscapeSqlValue(orderId)));
            }
            if (username.Length > 0)
            {
                conditionBuilder.Append(String.Format(" and T2.UserName='{0}'", EscapeSqlValue(username)));
            }
            if (addressee.Length > 0)
            {
                conditionBuilder.Append(String.Format(" and T2.Addressee='{0}'", EscapeSqlValue(addressee)));
            }
            if (phone.Length > 0)
            {
                // One phone value is matched against both Phone and MobilePhone, because {0} is
                // used twice.
                conditionBuilder.Append(String.Format(" and ( T2.Phone='{0}' or T2.MobilePhone='{0}' )", EscapeSqlValue(phone)));
            }
            // The date filter applies only when IsDate is set and DateName is non-empty. The label
            // picks the column, and the range is inclusive at both ends.
            if (isDate && dateName.Length > 0)
            {
                string datestr = "";
                switch (dateName)
                {
                    case "入库时间":
                        datestr = "T1.AuditTime";
                        break;
                    case "发货时间":
                        datestr = "T2.SendTime";
                        break;
                    case "最后更新":
                        datestr = "T2.UpdateTime";
                        break;
                    default:
                        break;
                }
                // Both dates are written in DateTime's default string form. For example, "发货时间"
                // gives " AND T2.SendTime>='<from>' AND T2.SendTime <='<to>'".
                conditionBuilder.Append(String.Format(" AND {2}>='{0}' AND {2} <='{1}'", dateFrom, dateTo, datestr));
            }
            if (inHouseCode.Length > 0)
            {
                conditionBuilder.Append(String.Format(" and T1.HouseCode='{0}'", EscapeSqlValue(inHouseCode)));
            }
            // CSNo is the only criterion checked for null, so a null value simply skips the
            // customer-service filter.
            if (csNo!=null && csNo.Length > 0)
            {
                conditionBuilder.Append(String.Format(" and T3.CSNo='{0}'", EscapeSqlValue(csNo)));
            }
            // Mapping: 1 gives Status 0 with ReturnsType 3, 2 gives Status 1 with ReturnsType 3, 3
            // gives ReturnsType 0, and 4 gives ReturnsType 1. A value of 0 or any other number
            // adds nothing.
            if (returnStatus != 0)
            {
                if (returnStatus == 1)
                {
                    conditionBuilder.Append(String.Format(" and (T1.Status={0} and T1.ReturnsType = 3)",0));
                }
                else if (returnStatus == 2)
                {
                    conditionBuilder.Append(String.Format(" and (T1.Status={0} and T1.ReturnsType = 3)", 1));
                }
                else if (returnStatus == 3)
                {
                    conditionBuilder.Append(" and T1.ReturnsType= 0");
                }
                else if (returnStatus == 4)
                {
                    conditionBuilder.Append(" and T1.ReturnsType= 1");
                }

            }
            // An empty PreStatus or "0" adds no pretreatment filter. Values "7", "8" and "9" get
            // special handling, and any other value is matched literally.
            if (preType.Length > 0 && !preType.Equals("0"))
            {
                if (preType.Equals("8"))
                {
                    // "8" selects rows with no pretreatment status whose ReturnsType is neither 0
                    // nor 1.
                    conditionBuilder.Append(" and (T3.PreStatus is null and (T1.ReturnsType<> 0 and T1.ReturnsType<> 1))");
                }
                else if (preType.Equals("7"))
                {
                    // "7" matches status '7' or a null status, limited to ReturnsType 0 or 1.
                    // Null-status rows are therefore split between "7" and "8" by ReturnsType.
                    conditionBuilder.Append(String.Format(" and ((T3.PreStatus ='{0}' or T3.PreStatus is null) and (T1.ReturnsType = 0 or T1.ReturnsType = 1))",preType));
                }
                else if (preType.Equals("9"))
                {
                    // Here preType can only be the literal "9", so it is inserted without
                    // escaping. The "7" branch does the same.
                    conditionBuilder.Append(String.Format(" and T3.PreStatus ='{0}'", preType));
                }
                else
                {
                    conditionBuilder.Append(String.Format(" and T3.PreStatus='{0}'", EscapeSqlValue(preType)));
                }
            }


            #endregion
            return conditionBuilder.ToString();

        }

        /// <summary>
        /// 转义查询值中的单引号
        /// </summary>
        private static String EscapeSqlValue(String value)
        {
            // Doubles every single quote so the value stays inside its quoted literal. For
            // example, "a'b" becomes "a''b".
            return value.Replace("'", "''");
        }


    }
}
