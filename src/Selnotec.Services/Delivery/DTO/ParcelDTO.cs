/*
 * Describes a parcel record: warehouse and carrier ids as strings, payment type, a contact name
 * and numbers, status id and name, who made and received it and when, transfer fee, unclear and
 * refund flags with a refund order id, a service remark and a return batch number.
 */
using System;

namespace Selnotec.Services.Delivery.DTO
{
    /// <summary>
    /// 包裹单
    /// </summary>
    public class ParcelDTO
    {
        public string ParcelNo { get; set; }

        public string HouseId { get; set; }

        /// <summary>
        /// A string here, while DeliveryCompanyDTO keeps its id as an int.
        /// </summary>
        public string DeliveryCompanyId { get; set; }

        public string DeliveryCompanyName { get; set; }

        /// <summary>
        /// 支付方式: ParcelPaymentType 的名称 (或其数值)
        /// </summary>
        public string PaymentType { get; set; }

        public DateTime DeliveryTime { get; set; }

        public string ByPeople { get; set; }

        public string Phone { get; set; }

        public string MobilePhone { get; set; }

        public string Remark { get; set; }

        public string StatusId { get; set; }

        public string StatusName { get; set; }

        public string MakeBillBy { get; set; }

        /// <summary>
        /// These DateTime fields are DateTime.MinValue until they are set.
        /// </summary>
        public DateTime MakeBillTime { get; set; }

        public string InStoreBy { get; set; }

        public DateTime InStoreTime { get; set; }

        public decimal TransferFee { get; set; }

        public bool IsUnClear { get; set; }

        public bool IsRefund { get; set; }

        public string RefundOrderId { get; set; }

        public string ServiceRemark { get; set; }

        public string BatchNo { get; set; }

        public string UpdateBy { get; set; }
    }
}
