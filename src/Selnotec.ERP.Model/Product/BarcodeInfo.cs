/*
 * Ties a single-item barcode to its clothes code, product name, size and price, with no
 * validation.
 */
namespace Selnotec.ERP.Model.Product
{
    /// <summary>
    /// 单件条码
    /// </summary>
    public class BarcodeInfo
    {
        public string ClothesCode { get; set; }

        public string BarCode { get; set; }

        public string ProductName { get; set; }

        public string Size { get; set; }

        public decimal Price { get; set; }
    }
}
