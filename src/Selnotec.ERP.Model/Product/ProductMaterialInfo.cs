/*
 * Links a product, by code prefix, to a material code, name and amount. The six-character prefix
 * length is only documented and is not enforced here.
 */
namespace Selnotec.ERP.Model.Product
{
    /// <summary>
    /// 产品关联的辅料
    /// </summary>
    public class ProductMaterialInfo
    {
        /// <summary>
        /// 产品编码前 6 位
        /// </summary>
        public string CodePrefix { get; set; }

        public string MaterialCode { get; set; }

        public string MaterialName { get; set; }

        public int Amount { get; set; }
    }
}
