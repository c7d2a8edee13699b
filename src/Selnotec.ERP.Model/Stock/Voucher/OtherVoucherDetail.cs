/*
 * One line of a miscellaneous document. ProductType is a raw int, so values outside the enum named
 * in the summary are not rejected here.
 */
namespace Selnotec.ERP.Model.Stock.Voucher
{
    /// <summary>
    /// 其它出入库单明细; ProductType 为 OtherForm.ProductTypeEnum 的值
    /// </summary>
    public class OtherVoucherDetail
    {
        public string ProductCode { get; set; }

        public string ProductName { get; set; }

        public string Size { get; set; }

        public int Amount { get; set; }

        public int ProductType { get; set; }
    }
}
