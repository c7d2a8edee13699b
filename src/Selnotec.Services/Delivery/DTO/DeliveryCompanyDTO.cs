/*
 * A courier company's int id and name, with the users who created and last updated it.
 */
namespace Selnotec.Services.Delivery.DTO
{
    /// <summary>
    /// 快递公司
    /// </summary>
    public class DeliveryCompanyDTO
    {
        public int DeliveryCompanyID { get; set; }

        public string DeliveryCompanyName { get; set; }

        public string CreateBy { get; set; }

        public string UpdateBy { get; set; }
    }
}
