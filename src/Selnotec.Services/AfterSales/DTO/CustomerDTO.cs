namespace Selnotec.Services.AfterSales.DTO
{
    /// <summary>
    /// 购买人
    /// </summary>
    public class CustomerDTO
    {
        /// <summary>
        /// 客户等级, Customers.DTO.Level 的名称
        /// </summary>
        public string Level { get; set; }

        /// <summary>
        /// 媒体来源的用户标识
        /// </summary>
        public string MediumId { get; set; }
    }
}
