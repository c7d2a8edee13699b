/*
 * One product line of a stock transfer order: code, name, unit, size and the int Quality.
 */
namespace Selnotec.ERP.Model
{
    /// <summary>
    /// 转仓单明细
    /// </summary>
    public class RedeployDetail
    {
        public string ProductCode { get; set; }

        public string ProductName { get; set; }

        public string Unit { get; set; }

        public string Size { get; set; }

        public int Quality { get; set; }
    }
}
