/*
 * Stores returned parcels in Parcel, their lines in ParcelDetail and an action trail in ParcelLog.
 * ParcelMakeBill creates the header when missing, marks it made with Status 1 and logs it, while
 * ParcelBillUpdate changes the same fields and leaves status alone; both then replace all lines
 * through SaveDetails inside one unit of work. ParcelBillDelete only sets Status -1, while
 * DeleteParcel removes the rows. Searches join company, status name, return batch and lines, so
 * conditions can filter on any of them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Selnotec.Common;
using Selnotec.Domain.Repository;
using Selnotec.Services.Delivery.DTO;

namespace Selnotec.ERP.DAL.Delivery
{
    /// <summary>
    /// 包裹单 (客户寄回的包裹) 及其明细
    /// </summary>
    public class Parcel
    {
        public void InsertParcel(string parcelNo, string houseCode, int deliveryCompanyID, int paymentType, string byPeople)
        {
            // Sets only house, company, payment type and sender; the other fields are filled by
            // the bill methods.
            SqlHelper.ExecuteNonQuery("insert into Parcel(ParcelListNo, HouseCode, DeliveryCompanyID, PaymentType, ByPeople) values(@No, @HouseCode, @CompanyID, @PaymentType, @ByPeople)",
                SqlHelper.Param("@No", parcelNo), SqlHelper.Param("@HouseCode", houseCode), SqlHelper.Param("@CompanyID", deliveryCompanyID),
                SqlHelper.Param("@PaymentType", paymentType), SqlHelper.Param("@ByPeople", byPeople));
        }

        public void DeleteParcel(string parcelNo)
        {
            // Lines are deleted before the header in the same command, so no ParcelDetail rows
            // remain for a removed parcel.
            SqlHelper.ExecuteNonQuery("delete from ParcelDetail where ParcelListNo = @No; delete from Parcel where ParcelListNo = @No", SqlHelper.Param("@No", parcelNo));
        }

        public void UpdateParcel(string parcelNo, int deliveryCompanyID, int paymentType, string updateBy, string remark)
        {
            SqlHelper.ExecuteNonQuery("update Parcel set DeliveryCompanyID = @CompanyID, PaymentType = @PaymentType, UpdateBy = @UpdateBy, Remark = @Remark, UpdateTime = localtimestamp where ParcelListNo = @No",
                SqlHelper.Param("@No", parcelNo), SqlHelper.Param("@CompanyID", deliveryCompanyID), SqlHelper.Param("@PaymentType", paymentType),
                SqlHelper.Param("@UpdateBy", updateBy), SqlHelper.Param("@Remark", remark));
        }

        /// <summary>
        /// condition: 以 WHERE 开头的条件 (p 包裹单, rbd 退货批次, 明细的 productCode/productName)
        /// </summary>
        public DataSet GetParcelList(string condition)
        {
            // condition goes right after the joins and must be empty or start with where; distinct
            // collapses repeats from the batch and line joins, so a parcel with three lines
            // appears once per batch number.
            return SqlHelper.ExecuteDataSet("select distinct p.ParcelListNo, p.HouseCode, p.DeliveryCompanyID, c.DeliveryCompanyName, p.PaymentType, p.DeliveryTime, p.ByPeople, p.Phone, p.MobilePhone, p.Remark,"
                + " p.Status as StatusId, s.CodeName as StatusName, p.MakeBillBy, p.MakeBillTime, p.InStoreBy, p.InStoreTime, p.TransferFee, p.IsUnClear, p.IsRefund, p.RefundOrderId, p.ServiceRemark, rbd.BatchNo"
                + " from Parcel p left join DeliveryCompany c on c.DeliveryCompanyID = p.DeliveryCompanyID left join StatusCode s on s.CodeType = 'ParcelStatus' and s.Code = p.Status"
                + " left join ReturnBatchDetail rbd on rbd.ParcelNo = p.ParcelListNo left join ParcelDetail d on d.ParcelListNo = p.ParcelListNo "
                + condition);
        }

        public DataSet GetDetailByParcelNo(string parcelNo)
        {
            // Lines in entry order by DetailID; Status is 1 for a disposed line and 0 otherwise,
            // as written by SaveDetails.
            return SqlHelper.ExecuteDataSet("select ParcelListNo, ProductCode, ProductName, Size, Unit, Amount, DisposedAmount, Status, UnitPrice from ParcelDetail where ParcelListNo = @No order by DetailID",
                SqlHelper.Param("@No", parcelNo));
        }

        /// <summary>
        /// 明细表格: 中文列名
        /// </summary>
        public DataSet GetParcelDetailByNo(string parcelNo)
        {
            // Same lines as GetDetailByParcelNo, with display column names and without Status.
            return SqlHelper.ExecuteDataSet("select ProductCode as 商品编码, ProductName as 商品名称, Size as 尺码, Unit as 单位, Amount as 数量, UnitPrice as 单价, DisposedAmount as 已处理数量"
                + " from ParcelDetail where ParcelListNo = @No order by DetailID", SqlHelper.Param("@No", parcelNo));
        }

        /// <summary>
        /// 制单: 包裹单 (没有则新建) 记为已制单, 写入明细和日志
        /// </summary>
        public void ParcelMakeBill(ParcelDTO parcelInfo, IList<ParcelDetailDTO> details, string ip)
        {
            // The header statement and SaveDetails share one unit of work, and Complete is reached
            // only when every statement before it succeeded.
            using (IUnitOfWork work = ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                // on conflict do nothing keeps an existing header, so the update that follows
                // fills it in either way and sets Status 1 and MakeBillTime before the log row is
                // added. DeliveryCompanyId must be numeric or int.Parse throws, and PaymentType is
                // parsed as a PaymentTypeValue name, so CustomerPay gives 0 and an unknown name
                // throws.
                SqlHelper.ExecuteNonQuery("insert into Parcel(ParcelListNo, HouseCode, DeliveryCompanyID, PaymentType, ByPeople) values(@No, @HouseCode, @CompanyID, @PaymentType, @ByPeople) on conflict (ParcelListNo) do nothing;"
                    + " update Parcel set Phone = @Phone, MobilePhone = @MobilePhone, Remark = @Remark, TransferFee = @TransferFee, DeliveryTime = @DeliveryTime, Status = 1, MakeBillBy = @MakeBillBy, MakeBillTime = localtimestamp where ParcelListNo = @No;"
                    + " insert into ParcelLog(ParcelListNo, Oper, IP, LogTxt) values(@No, @MakeBillBy, @IP, '制单')",
                    SqlHelper.Param("@No", parcelInfo.ParcelNo), SqlHelper.Param("@HouseCode", parcelInfo.HouseId), SqlHelper.Param("@CompanyID", int.Parse(parcelInfo.DeliveryCompanyId)),
                    SqlHelper.Param("@PaymentType", (int)Enum.Parse(typeof(PaymentTypeValue), parcelInfo.PaymentType)), SqlHelper.Param("@ByPeople", parcelInfo.ByPeople),
                    SqlHelper.Param("@Phone", parcelInfo.Phone), SqlHelper.Param("@MobilePhone", parcelInfo.MobilePhone), SqlHelper.Param("@Remark", parcelInfo.Remark),
                    SqlHelper.Param("@TransferFee", parcelInfo.TransferFee), SqlHelper.Param("@DeliveryTime", DeliveryTime(parcelInfo)),
                    SqlHelper.Param("@MakeBillBy", parcelInfo.MakeBillBy), SqlHelper.Param("@IP", ip));
                // Lines are replaced only after the header exists.
                SaveDetails(parcelInfo.ParcelNo, details);
                work.Complete();
            }
        }

        /// <summary>
        /// 修改单据: parcelInfo.PaymentType 为支付方式的数值
        /// </summary>
        public void ParcelBillUpdate(ParcelDTO parcelInfo, IList<ParcelDetailDTO> details)
        {
            using (IUnitOfWork work = ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                // Unlike ParcelMakeBill, PaymentType arrives as the numeric value and goes through
                // int.Parse; Status and the MakeBill fields stay as they are.
                SqlHelper.ExecuteNonQuery("update Parcel set DeliveryCompanyID = @CompanyID, PaymentType = @PaymentType, Phone = @Phone, MobilePhone = @MobilePhone, Remark = @Remark,"
                    + " TransferFee = @TransferFee, DeliveryTime = @DeliveryTime, UpdateBy = @UpdateBy, UpdateTime = localtimestamp where ParcelListNo = @No",
                    SqlHelper.Param("@No", parcelInfo.ParcelNo), SqlHelper.Param("@CompanyID", int.Parse(parcelInfo.DeliveryCompanyId)), SqlHelper.Param("@PaymentType", int.Parse(parcelInfo.PaymentType)),
                    SqlHelper.Param("@Phone", parcelInfo.Phone), SqlHelper.Param("@MobilePhone", parcelInfo.MobilePhone), SqlHelper.Param("@Remark", parcelInfo.Remark),
                    SqlHelper.Param("@TransferFee", parcelInfo.TransferFee), SqlHelper.Param("@DeliveryTime", DeliveryTime(parcelInfo)), SqlHelper.Param("@UpdateBy", parcelInfo.UpdateBy));
                SaveDetails(parcelInfo.ParcelNo, details);
                work.Complete();
            }
        }

        /// <summary>
        /// 删除单据: 包裹单记为已删除 (-1) 并记日志
        /// </summary>
        public void ParcelBillDelete(string parcelNo, string oper, string ip)
        {
            // Soft delete: the rows stay, and GetParcelExistByProductAndHouse skips them through
            // its Status >= 0 filter.
            SqlHelper.ExecuteNonQuery("update Parcel set Status = -1, UpdateBy = @Oper, UpdateTime = localtimestamp where ParcelListNo = @No;"
                + " insert into ParcelLog(ParcelListNo, Oper, IP, LogTxt) values(@No, @Oper, @IP, '删除')",
                SqlHelper.Param("@No", parcelNo), SqlHelper.Param("@Oper", oper), SqlHelper.Param("@IP", ip));
        }

        public bool GetParcelExistByProductAndHouse(string productCode, string houseCode)
        {
            // True when any parcel of the house that is not deleted holds a line for the product.
            return Convert.ToInt64(SqlHelper.ExecuteScalar("select count(*) from ParcelDetail d inner join Parcel p on p.ParcelListNo = d.ParcelListNo where d.ProductCode = @ProductCode and p.HouseCode = @HouseCode and p.Status >= 0",
                SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@HouseCode", houseCode))) > 0;
        }

        public void UpdateParcelRefundInfo(string parcelNo, bool isRefund, string refundOrderId)
        {
            SqlHelper.ExecuteNonQuery("update Parcel set IsRefund = @IsRefund, RefundOrderId = @RefundOrderId where ParcelListNo = @No",
                SqlHelper.Param("@No", parcelNo), SqlHelper.Param("@IsRefund", isRefund), SqlHelper.Param("@RefundOrderId", refundOrderId));
        }

        private static void SaveDetails(string parcelNo, IList<ParcelDetailDTO> details)
        {
            // Replace, not merge: all lines are deleted first and each DTO becomes one row, so an
            // empty list leaves the parcel with no lines.
            SqlHelper.ExecuteNonQuery("delete from ParcelDetail where ParcelListNo = @No", SqlHelper.Param("@No", parcelNo));
            foreach (ParcelDetailDTO detail in details)
            {
                // IsDisposed becomes Status 1 or 0, and ProductId is stored as ProductCode.
                SqlHelper.ExecuteNonQuery("insert into ParcelDetail(ParcelListNo, ProductCode, ProductName, Size, Unit, Amount, DisposedAmount, Status, UnitPrice) values(@No, @ProductCode, @ProductName, @Size, @Unit, @Amount, @DisposedAmount, @Status, @UnitPrice)",
                    SqlHelper.Param("@No", parcelNo), SqlHelper.Param("@ProductCode", detail.ProductId), SqlHelper.Param("@ProductName", detail.ProductName),
                    SqlHelper.Param("@Size", detail.Size), SqlHelper.Param("@Unit", detail.Unit), SqlHelper.Param("@Amount", detail.Amount),
                    SqlHelper.Param("@DisposedAmount", detail.DisposedAmount), SqlHelper.Param("@Status", detail.IsDisposed ? 1 : 0), SqlHelper.Param("@UnitPrice", detail.UnitPrice));
            }
        }

        private static object DeliveryTime(ParcelDTO parcelInfo)
        {
            // DateTime.MinValue is treated as no delivery time and sent as null; the object cast
            // gives both branches one type.
            return parcelInfo.DeliveryTime == DateTime.MinValue ? (object)null : parcelInfo.DeliveryTime;
        }

        /// <summary>
        /// 制单时页面送来的支付方式名称 (同 BLL.Delivery.ParcelPaymentType)
        /// </summary>
        private enum PaymentTypeValue
        {
            /// <summary>
            /// Names matched by Enum.Parse in ParcelMakeBill; the numbers are what
            /// Parcel.PaymentType stores.
            /// </summary>
            CustomerPay = 0,
            ReceivePay = 1
        }
    }
}
