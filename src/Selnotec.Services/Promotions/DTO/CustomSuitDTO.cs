/*
 * Holds a custom suit's string Id and integer SerialNumber.
 */
namespace Selnotec.Services.Promotions.DTO
{
    /// <summary>
    /// 自定义套装
    /// </summary>
    public class CustomSuitDTO
    {
        public string Id { get; set; }

        public int SerialNumber { get; set; }
    }
}
