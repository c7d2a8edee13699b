/*
 * Carries parcel search filters. Every id and the phone filter are strings that stay null until
 * set, and DateTimeRangeTypeId picks which date the range applies to.
 */
using System;

namespace Selnotec.Services.Delivery.DTO
{
    /// <summary>
    /// 包裹单查询条件
    /// </summary>
    public class ParcelQueryDTO
    {
        public string ParcelNo { get; set; }

        public string HouseId { get; set; }

        public string DeliveryCompanyId { get; set; }

        public string PaymentTypeId { get; set; }

        public string StatusId { get; set; }

        public string PhoneOrMobilePhone { get; set; }

        /// <summary>
        /// "0" 配送时间, "1" 制单时间, "2" 入库时间
        /// </summary>
        public string DateTimeRangeTypeId { get; set; }

        /// <summary>
        /// Both bounds are DateTime.MinValue until they are set.
        /// </summary>
        public DateTime DateTimeBegin { get; set; }

        public DateTime DateTimeEnd { get; set; }

        public string ReturnBatchId { get; set; }

        public string ClothesCode { get; set; }

        public string ClothesName { get; set; }
    }
}
