/*
 * Business logic for inbound return, exchange, rejection and combined return-or-exchange vouchers,
 * built on a data-access class of the same name held in one static field. Write paths may first
 * raise ProductSum and TotalSum by the same small amount. They then draw a serial Code whose
 * prefix follows the voucher type, hand the voucher to the data layer, and some of them finally
 * add an order log line naming the new code. Read paths map one data-reader row onto a
 * ReturnInVoucher, or pass DataSets, first tables and scalars straight through, with a few guards
 * on empty codes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Selnotec.ERP.DAL.Stock.Voucher;
using Selnotec.ERP.Model.Stock.Voucher;

namespace Selnotec.ERP.BLL.Stock.Voucher
{
    /// <summary>
    /// Holds only constants and a static data-access field, so instances carry no state of their
    /// own and each method works only on the voucher or codes it is given.
    /// </summary>
    public class ReturnsForm
    {
        #region 属性

        /// <summary>
        /// 退货单
        /// </summary>
        private const string RETURN_PREFIX = "T";

        /// <summary>
        /// 换货单
        /// </summary>
        private const string CHANGE_PREFIX = "H";

        /// <summary>
        /// 拒收单
        /// </summary>
        private const string REJECT_PREFIX = "JS";

        /// <summary>
        /// 退换单
        /// </summary>
        private const string RETURNORCHANGE_PREFIX = "TH";

        #endregion

        #region 枚举类型
        /// <summary>
        /// Input kinds for a return, each with an explicit value: UnKnown is -1 and the others run
        /// from 0 to 5, so the stored numbers do not depend on member order.
        /// </summary>
        public enum ReturnInputType
        {
            UnKnown = -1,
            Order = 0,
            FetchChange = 1,//折回换货商品
            FetchChangeRefuse = 2,//折返换货拒收
            FetchReturn = 3,//折返退货商品
            FetchReturnRefuse = 4,//折返退货拒收
            FetchChangeAsOrder = 5
        }
        #endregion

        #region 属性
        /// <summary>
        /// Static, so one data-access instance is shared by every ReturnsForm object and every
        /// thread that calls them.
        /// </summary>
        private static Selnotec.ERP.DAL.Stock.Voucher.ReturnsForm dal = new Selnotec.ERP.DAL.Stock.Voucher.ReturnsForm();
        #endregion

        #region 方法
        #region 私有

        /// <summary>
        /// Maps the voucher type to one of the four prefix constants and asks VoucherSerialNumber
        /// for the next number for that prefix and warehouse. Only the four listed types are given
        /// a prefix.
        /// </summary>
        private static string GetSerialNumber(ReturnInVoucher.ReturnInVoucherType voucherType, string houseCode)
        {
            string module = string.Empty;

            switch (voucherType)
            {
                case ReturnInVoucher.ReturnInVoucherType.CHANGE_IN:
                    module = CHANGE_PREFIX;
                    break;
                case ReturnInVoucher.ReturnInVoucherType.REJECT_IN:
                    module = REJECT_PREFIX;
                    break;
                case ReturnInVoucher.ReturnInVoucherType.RETURN_IN:
                    module = RETURN_PREFIX;
                    break;
                case ReturnInVoucher.ReturnInVoucherType.RETURN_CHANGE_IN:
                    module = RETURNORCHANGE_PREFIX;
                    break;
            }

            return VoucherSerialNumber.Get(module, houseCode);
        }
        #endregion

        public bool Update(ReturnInVoucher voucher)
        {
            // Takes the cents digit of ProductSum. Convert.ToInt32 rounds ProductSum*100 to a
            // whole number, sending halves to even, and %10 keeps the last digit; for example,
            // 12.37 gives 1237 and digit 7.
            int tmp = Convert.ToInt32((voucher.ProductSum * 100)) % 10;
            // Digits 5 to 9 are raised to the next ten cents and digits 0 to 4 are left alone. A
            // negative sum yields a negative remainder, so it is never raised.
            if (tmp >= 5)
            {
                // The offset is the distance to the next tenth. Digit 7 gives (10-7)/100 = 0.03,
                // so 12.37 becomes 12.40. TotalSum gets the same 0.03, which keeps the gap between
                // the two sums unchanged.
                decimal offset =
                    Math.Round(Convert.ToDecimal(10 - tmp) / 100, 2);
                voucher.ProductSum += offset;
                voucher.TotalSum += offset;
            }
            // The caller's voucher is changed in place before it is saved, so the adjusted sums
            // are visible to the caller after the call.
            return dal.Update(voucher);
        }

        /// <summary>
        /// Unlike CreateReturnsForm, this applies no rounding and draws no new code; the voucher
        /// goes to the data layer exactly as given.
        /// </summary>
        public decimal UpdateReturnsForm(ReturnInVoucher voucher)
        {
            return dal.UpdateReturnsForm(voucher);
        }

        public decimal CreateReturnsForm(ReturnInVoucher voucher)
        {
            // Same ten-cent rounding as Update; for example, 8.46 becomes 8.50 and 8.44 stays as
            // it is.
            int tmp = Convert.ToInt32((voucher.ProductSum * 100)) % 10;
            if (tmp >= 5)
            {
                decimal offset =
                    Math.Round(Convert.ToDecimal(10 - tmp) / 100, 2);
                voucher.ProductSum += offset;
                voucher.TotalSum += offset;
            }
            // The code is drawn after the sums are adjusted and replaces any Code the caller set,
            // using the VoucherType and HouseCode on the voucher at this moment.
            voucher.Code = GetSerialNumber(voucher.VoucherType, voucher.HouseCode);
            return dal.CreateReturnsForm(voucher);
        }

        /// <summary>
        /// 创建退换单
        /// </summary>
        /// <param name="voucher"></param>
        /// <param name="oper"></param>
        /// <param name="ip"></param>
        public void Create(ReturnInVoucher voucher, string oper, string ip)
        {
            //由于在确认处理的时候，商品总价的末尾数字必须以5或者0结尾。所以这里做了一下修改：
            int tmp = Convert.ToInt32((voucher.ProductSum * 100)) % 10;
            if (tmp >= 5)
            {
                decimal offset =
                    Math.Round(Convert.ToDecimal(10 - tmp) / 100, 2);
                voucher.ProductSum += offset;
                voucher.TotalSum += offset;
            }
            // A fresh code of the voucher's type is assigned before the insert, so both the stored
            // voucher and the log line below carry it.
            voucher.Code = GetSerialNumber(voucher.VoucherType, voucher.HouseCode);
            // If dal.Create throws, the exception skips the order log, so a log line exists only
            // for an insert that returned normally.
            dal.Create(voucher);

            Selnotec.ERP.BLL.Order.OrderForm order = new Selnotec.ERP.BLL.Order.OrderForm();
            order.FormCode = voucher.OrderCode;
            // The log text is the type's display name followed by 入库，入库单号 and the code drawn
            // above.
            order.Log.LogTxt = string.Format("{0}入库，入库单号{1}", ReturnInVoucher.GetVoucherTypeName(voucher.VoucherType), voucher.Code);
            order.Log.Operater = oper;
            order.Log.IP = ip;
            order.AddLog();
        }

        /// <summary>
        /// Reads one voucher by its code. Only the first row is used, and null is returned when the
        /// reader has no row.
        /// </summary>
        public ReturnInVoucher View(string returnsCode)
        {
            SqlDataReader reader = dal.View(returnsCode);
            ReturnInVoucher voucher = null;

            // The using block disposes the reader even if one of the casts below throws.
            using (reader)
            {
                if (reader.Read())
                {
                    voucher = new ReturnInVoucher();
                    voucher.Code = reader["ReturnsCode"].ToString();
                    // The direct casts on ReturnsType, FormCode, CiXiu, ZhiBan and PackageSum need
                    // the column to hold exactly a byte, Int64 or decimal; a DBNull or any other
                    // numeric type throws InvalidCastException.
                    voucher.VoucherTypeValue = (byte)reader["ReturnsType"];
                    voucher.NoticeCode = reader["NoticeCode"].ToString();
                    voucher.OrderCode = (Int64)reader["FormCode"];
                    voucher.HouseCode = reader["HouseCode"].ToString();
                    voucher.InputTime = Convert.ToDateTime(reader["CreateTime"]);
                    voucher.Remark = reader["Remark"].ToString();
                    voucher.Inputer = reader["Maker"].ToString();
                    // MakerName is the one column tested for DBNull. The other text columns go
                    // through ToString, which already turns DBNull into an empty string.
                    voucher.InputerName = (reader["MakerName"] != DBNull.Value) ? reader["MakerName"].ToString() : "";
                    // Freight and ReturnMoney are rounded to two decimal places as they are read.
                    voucher.Freight = Math.Round(Convert.ToDecimal(reader["TransferPrice"]), 2);
                    voucher.ReturnMoney = Math.Round(Convert.ToDecimal(reader["ReturnMoney"]), 2);
                    voucher.StateCode = Convert.ToInt32(reader["Status"]);
                    voucher.ExpressCompanyID = Convert.ToInt32(reader["ExpressCompanyID"]);
                    voucher.ExpressCompanyName = reader["Companyname"].ToString();
                    voucher.ReasonID = reader["ReasonID"].ToString();
                    voucher.CiXiu = (decimal)reader["CiXiu"];
                    voucher.ZhiBan = (decimal)reader["ZhiBan"];
                    voucher.PackageSum = (decimal)reader["PackageSum"];
                }

                reader.Close();
            }

            return voucher;
        }

        public DataTable GetByFormCode(Int64 orderID)
        {
            // Only the first table of the data layer's DataSet is returned.
            return dal.GetByFormCode(orderID).Tables[0];
        }

        public DataTable GetDetail(string returnsCode)
        {
            // Detail rows come through a ReturnsDetail object keyed by the returns code, and only
            // its first table is kept.
            ReturnsDetail detail = new ReturnsDetail();
            detail.ReturnsCode = returnsCode;
            return detail.ListByReturnsCode().Tables[0];
        }
        //退回合计积分
        public DataTable GetReturnSumPoints(string returnsCode)
        {
            ReturnsDetail detail = new ReturnsDetail();
            detail.ReturnsCode = returnsCode;
            // The code is set on the detail object and also passed as the argument.
            return detail.GetReturnSumPoints(returnsCode);
        }
        public DataTable GetDetailWithPos(string returnsCode)
        {
            ReturnsDetail detail = new ReturnsDetail();
            detail.ReturnsCode = returnsCode;
            return detail.ListByReturnsCodeWithPos().Tables[0];
        }

        public DataSet Search(string condition)
        {
            return dal.Search(condition);
        }

        public decimal GetCanReturnMoney(Int64 formCode)
        {
            return dal.GetCanReturnMoney(formCode);
        }

        public DataSet GetCancelByFormCode(Int64 formCode)
        {
            return dal.GetCancelByFormCode(formCode);
        }

        public DataSet GetChangeByFormCode(Int64 formCode)
        {
            return dal.GetChangeByFormCode(formCode);
        }

        public int Cancel(string returnsCode, string oper, string ip, string reason)
        {
            // A null or empty code is rejected with an exception before the data layer is reached;
            // otherwise the data layer's int result is returned.
            if (string.IsNullOrEmpty(returnsCode))
            {
                throw new Exception("ReturnsCode cann't be null");
            }

            return dal.Cancel(returnsCode, oper, ip, reason);
        }

        public void UpdateReturnsReason(ReturnInVoucher voucher)
        {
            dal.UpdateReturnsReason(voucher);
        }

        /// <summary>
        /// 修改退换单状态
        /// </summary>
        /// <param name="iEditType">修改类型，1退单修改;2拒收单修改</param>
        /// <param name="modelReturnInVoucher">包括退货单信息，修改信息</param>  
        public void EditReturn(int iEditType, ReturnInVoucher modelReturnInVoucher, string stroper, string ip, string strBatchNo)
        {
            ///退货金额如果末位是9,加0.01元
            if (Convert.ToInt32((modelReturnInVoucher.ProductSum * 100)) % 10 == 9)
            {
                // Only a cents digit of exactly 9 is raised, so 12.39 becomes 12.40. Digits 5 to 8
                // are kept, which is narrower than the rounding used by Create and Update.
                modelReturnInVoucher.ProductSum += 0.01m;
                modelReturnInVoucher.TotalSum += 0.01m;
            }
            // Edit type 1 gets a freshly drawn code of the voucher's type. All other types keep
            // the Code the caller set.
            if (iEditType == 1)
            {
                modelReturnInVoucher.Code = GetSerialNumber(modelReturnInVoucher.VoucherType, modelReturnInVoucher.HouseCode);
            }
            // Type 3 is the only edit type whose data-layer call receives the caller's ip. The
            // other types go through the overload without it.
            if (iEditType == 3)
            {
                dal.EditReturn(iEditType, modelReturnInVoucher, strBatchNo, stroper, ip);
            }
            else
            {
                dal.EditReturn(iEditType, modelReturnInVoucher, strBatchNo, stroper);
            }
        }

        /// <summary>
        /// 修改退换单状态
        /// </summary>
        /// <param name="iEditType">修改类型，1退单修改;2拒收单修改</param>
        /// <param name="modelReturnInVoucher">包括退货单信息，修改信息</param>  
        public string EditReturn(int iEditType, ReturnInVoucher modelReturnInVoucher, string stroper, string ip, string strBatchNo, string parcelNo, decimal transferFee, bool isUnClear)
        {
            ///退货金额如果末位是9,加0.01元
            if (Convert.ToInt32((modelReturnInVoucher.ProductSum * 100)) % 10 == 9)
            {
                modelReturnInVoucher.ProductSum += 0.01m;
                modelReturnInVoucher.TotalSum += 0.01m;
            }
            // Uses the same 9-only adjustment as the first overload, then draws a new code for
            // type 1 only.
            if (iEditType == 1)
            {
                modelReturnInVoucher.Code = GetSerialNumber(modelReturnInVoucher.VoucherType, modelReturnInVoucher.HouseCode);
            }


            // This overload hands ip, parcel number, transfer fee and the isUnClear flag to the
            // data layer for every edit type.
            dal.EditReturn(iEditType, modelReturnInVoucher, strBatchNo, stroper, parcelNo, transferFee, isUnClear, ip);
            // Returns the Code now on the voucher: the newly drawn one for type 1, or the caller's
            // own code otherwise.
            return modelReturnInVoucher.Code;
        }


        /// <summary>
        /// 根据退换单号查询
        /// </summary>
        /// <param name="strRetrunsCode">退换单号</param>
        /// <param name="iStatus"></param>
        /// <returns></returns>
        public DataTable QueryByReturnsCode(string strRetrunsCode, int iStatus)
        {
            // The status filter is passed through unchanged, and only the first table is returned.
            return dal.QueryByReturnsCode(strRetrunsCode, iStatus).Tables[0];
        }

        public DataSet QueryByCondition(int iIndex, string condition)
        {

            return dal.QueryByCondition(iIndex, condition);
        }

        /// <summary>
        /// 修改退换总单
        /// </summary>             
        /// <param name="mReturnBatchHead">退换总单信息</param>           
        public bool EditReturnIn(ReturnBatchHead mReturnBatchHead, string stroper, string ip)
        {
            // Returns the data layer's bool unchanged; false from the data layer gives false here.
            if (!dal.EditReturnIn(mReturnBatchHead, stroper))
            {
                return false;
            }

            return true;
        }

        public bool EditReturnInByUnit(ReturnBatchHead mReturnBatchHead, string stroper, string ip)
        {
            // Same as EditReturnIn, but through the data layer's per-unit method.
            if (!dal.EditReturnInByUnit(mReturnBatchHead, stroper))
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// 获取客户退款金额
        /// </summary>
        /// <param name="returnsCode">退货单号</param>
        /// <returns>客户退款金额</returns>
        public decimal GetRefundMoney(string returnsCode)
        {
            // A null or empty code returns 0 without calling the data layer.
            if (string.IsNullOrEmpty(returnsCode))
                return 0;

            return dal.GetRefundMoney(returnsCode);
        }
        //退回礼品卡金额
        public decimal GetGiftCardMoney(string returnsCode)
        {
            if (string.IsNullOrEmpty(returnsCode))
                return 0;

            return dal.GetGiftCardMoney(returnsCode);
        }
        //退回礼品卡金额
        public decimal GetGiftCardMoney(long formCode)
        {
            // A form code of 0 is treated as no order and returns 0 without calling the data
            // layer.
            if (formCode == 0)
                return 0;

            return dal.GetGiftCardMoney(formCode);
        }

        public void CreateReplaceMent(ReturnInVoucher voucher, string oper, string ip, Int64 newFormCode)
        {
            // Replacement vouchers get no sum adjustment. A code is drawn first because both the
            // store call and the log line use it.
            voucher.Code = GetSerialNumber(voucher.VoucherType, voucher.HouseCode);

            // The voucher is stored against newFormCode, while the log line goes on the voucher's
            // own OrderCode.
            dal.CreateReplaceMent(voucher, newFormCode);

            AddOrderFormLog(voucher, oper, ip);
        }

        /// <summary>
        /// Builds an OrderForm for voucher.OrderCode and adds one log line with the type name and
        /// voucher code, so it must be called after Code has been set.
        /// </summary>
        private void AddOrderFormLog(ReturnInVoucher voucher, string oper, string ip)
        {
            Selnotec.ERP.BLL.Order.OrderForm order = new Selnotec.ERP.BLL.Order.OrderForm();

            order.FormCode = voucher.OrderCode;
            order.Log.LogTxt = string.Format("{0}入库，入库单号{1}", ReturnInVoucher.GetVoucherTypeName(voucher.VoucherType),
                voucher.Code);
            order.Log.Operater = oper;
            order.Log.IP = ip;
            order.AddLog();
        }

        /// <summary>
        /// Applies the same ten-cent rounding as Update and Create: digits 5 to 9 are raised, so
        /// 3.15 becomes 3.20, and digits 0 to 4 are left alone.
        /// </summary>
        private void RoundProductAndTotalSum(ReturnInVoucher voucher)
        {
            int tmp = Convert.ToInt32((voucher.ProductSum * 100)) % 10;
            if (tmp >= 5)
            {
                decimal offset =
                    Math.Round(Convert.ToDecimal(10 - tmp) / 100, 2);
                voucher.ProductSum += offset;
                voucher.TotalSum += offset;
            }
        }

        public decimal GetCanUseMoney(string returnsCode)
        {
            // A null or empty code returns 0 without calling the data layer.
            if (string.IsNullOrEmpty(returnsCode))
                return 0;

            return dal.GetCanUseMoney(returnsCode);
        }

        public bool IsOnSiteReplacement(string returnsCode)
        {
            // A null or empty code returns false without calling the data layer.
            if (string.IsNullOrEmpty(returnsCode))
                return false;

            return dal.IsOnSiteReplacement(returnsCode);
        }

        /// <summary>
        /// 判断该单是否有重复的退货记录
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public bool IfReturnRecordRepeated(long formCode)
        {
            return dal.IfReturnRecordRepeated(formCode);
        }

        /// <summary>
        /// 包裹明细中的退货记录匹配物流单
        /// </summary>
        /// <returns></returns>
        public bool ParcelDetailMatchingOrder(ReturnInVoucher modelReturnInVoucher, string staffNameAndNo, string userIp, string batchNo, out string returnInCode)
        {
            ///退货金额如果末位是9,加0.01元
            if (Convert.ToInt32((modelReturnInVoucher.ProductSum * 100)) % 10 == 9)
            {
                // Applies the same 9-only adjustment as EditReturn, so 4.99 becomes 5.00.
                modelReturnInVoucher.ProductSum += 0.01m;
                modelReturnInVoucher.TotalSum += 0.01m;
            }
            modelReturnInVoucher.Code = GetSerialNumber(modelReturnInVoucher.VoucherType, modelReturnInVoucher.HouseCode);
            // The out code is set from the freshly drawn code before the data-layer call, so the
            // caller receives it even when that call returns false.
            returnInCode = modelReturnInVoucher.Code;
            return dal.ParcelDetailMatchingOrder(modelReturnInVoucher, staffNameAndNo, userIp, batchNo);
        }

        /// <summary>
        /// 包裹明细中的退货记录匹配物流单(不判断单位)
        /// </summary>
        /// <returns></returns>
        public bool ParcelDetailMatchingOrderWithoutUnit(ReturnInVoucher modelReturnInVoucher, string staffNameAndNo, string staffNo, string userIp, string batchNo, out string returnInCode)
        {
            ///退货金额如果末位是9,加0.01元
            if (Convert.ToInt32((modelReturnInVoucher.ProductSum * 100)) % 10 == 9)
            {
                modelReturnInVoucher.ProductSum += 0.01m;
                modelReturnInVoucher.TotalSum += 0.01m;
            }
            // Draws a code in the same way, but calls the data layer's without-unit method and
            // passes staffNo as well.
            modelReturnInVoucher.Code = GetSerialNumber(modelReturnInVoucher.VoucherType, modelReturnInVoucher.HouseCode);
            returnInCode = modelReturnInVoucher.Code;
            return dal.ParcelDetailMatchingOrderWithoutUnit(modelReturnInVoucher, staffNameAndNo, staffNo, userIp, batchNo);
        }

        public bool GetRerutnExistByProductAndHouse(string productCode, string houseCode)
        {
            return dal.GetRerutnExistByProductAndHouse(productCode, houseCode);
        }

        /// <summary>
        /// 根据订单号查询出相应的单据类型和单据号
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public DataTable GetOrderTask(long orderId)
        {
            // Only the first table of the data layer's result is returned.
            return dal.GetOrderTask(orderId).Tables[0];
        }

        /// <summary>
        /// 获取退货商品总数量
        /// </summary>
        /// <param name="returnCodeList"></param>
        /// <returns></returns>
        public int GetProductCount(string returnCodeList)
        {
            // The list of codes is passed to the data layer as a single string without being split
            // or checked here.
            return dal.GetProductCount(returnCodeList);
        }

        /// <summary>
        /// 获取退货商品SKU总数量
        /// </summary>
        /// <param name="returnCodeList"></param>
        /// <returns></returns>
        public int GetSKUCount(string returnCodeList)
        {
            return dal.GetSKUCount(returnCodeList);
        }

        public string GetParcelNoByReturnsCode(string returnsCode)
        {
            return dal.GetParcelNoByReturnsCode(returnsCode);
        }

        public bool AcceptAnalyzeException(string returnsId, out string acceptId)
        {
            // acceptId is filled by the data layer's own out parameter.
            return dal.AcceptAnalyzeException(returnsId, out acceptId);
        }

        public bool AcceptAnalyzeExceptionUpdateUserPoints(string returnsId)
        {
            return dal.AcceptAnalyzeExceptionUpdateUserPoints(returnsId);
        }

        public bool IsAcceptMade(string acceptId)
        {
            return dal.IsAcceptMade(acceptId);
        }

        public IList<string> GetAnalyzeExceptionReturnsCode()
        {
            // The list from the data layer is returned as it is.
            return dal.GetAnalyzeExceptionReturnsCode();
        }

        public void UpdateAnalyzeExceptionStatus(string returnsId, int staus)
        {
            dal.UpdateAnalyzeExceptionStatus(returnsId, staus);
        }

        public IList<Selnotec.DataStructure.Pair<string, string>> GetReturnOnSiteRejectReturnsCode()
        {
            // The pairs of strings from the data layer are returned unchanged.
            return dal.GetReturnOnSiteRejectReturnsCode();
        }

        public IList<Selnotec.DataStructure.Pair<string, string>> GetReturnReceiptNormalReturnsCode()
        {
            return dal.GetReturnReceiptNormalReturnsCode();
        }

        #endregion
    }
}
