/*
 * Forwards a product's auxiliary-material inserts, clears and lookups to one shared data-access
 * object, keyed by the product code's first six characters.
 */
using System.Collections.Generic;
using Selnotec.ERP.Model.Product;

namespace Selnotec.ERP.BLL.Product
{
    /// <summary>
    /// 产品关联的辅料
    /// </summary>
    public class ProductMaterial
    {
        /// <summary>
        /// Static, so all instances share this data-access object.
        /// </summary>
        static DAL.Product.ProductMaterial dal = new Selnotec.ERP.DAL.Product.ProductMaterial();

        public static string GetProductCodePrefix(string productCode)
        {
            // "ABC123XYZ" yields "ABC123"; a code shorter than six characters throws
            // ArgumentOutOfRangeException.
            return productCode.Substring(0, 6);
        }
        /// <summary>
        /// 添加一行辅料
        /// </summary>
        public void Insert(ProductMaterialInfo info)
        {
            dal.Insert(info);
        }
        /// <summary>
        /// 删除产品所有关联辅料
        /// </summary>
        /// <param name="codePrefix">产品条码前6位</param>
        public void Clear(string codePrefix)
        {
            dal.Clear(codePrefix);
        }
        /// <summary>
        /// 列出某个产品关联的辅料
        /// </summary>
        /// <param name="codePrefix">产品条码前6位</param>
        public List<ProductMaterialInfo> ListByProduct(string codePrefix)
        {
            // Takes the six-character prefix, as returned by GetProductCodePrefix, not a full
            // product code.
            return dal.ListByProduct(codePrefix);
        }
    }
}
