/*
 * Adds, edits and lists product class codes. The caller sets ProductCode and ProductName, then Add
 * or Edit sends those two values to the DAL DictProduct instance. The list methods return the
 * first table of each DAL query.
 */
using System.Data;
using Selnotec.ERP.DAL.Product.DictData;

namespace Selnotec.ERP.BLL.Product.CodeDict
{
    /// <summary>
    /// 产品类编码字典业务逻辑层
    /// </summary>
    public class DictProduct
    {
        private Selnotec.ERP.DAL.Product.DictData.DictProduct mDictProductData = new Selnotec.ERP.DAL.Product.DictData.DictProduct();

        private string mProductCode;
        /// <summary>
        /// 产品类编码
        /// </summary>
        public string ProductCode
        {
            get { return mProductCode; }
            set { mProductCode = value; }
        }

        private string mProductName;
        /// <summary>
        /// 产品类名称
        /// </summary>
        public string ProductName
        {
            get { return mProductName; }
            set { mProductName = value; }
        }
        /// <summary>
        /// 添加产品类编码
        /// </summary>
        public void Add()
        {
            // Uses the current property values, which are null until set, and passes them on as
            // they are.
            mDictProductData.Add(mProductCode, mProductName);
        }
        /// <summary>
        /// 修改产品类编码
        /// </summary>
        public void Edit()
        {
            mDictProductData.Edit(mProductCode, mProductName);
        }
        /// <summary>
        /// 查询全部产品类编码
        /// </summary>
        /// <returns></returns>
        public DataTable ListAll()
        {
            // A DataSet without tables makes Tables[0] throw. The same holds for ListMajor and
            // ListProductType.
            return mDictProductData.ListAll().Tables[0];
        }
        /// <summary>
        /// 查询一级产品类编码
        /// </summary>
        /// <returns></returns>
        public DataTable ListMajor()
        {
            return mDictProductData.ListMajor().Tables[0];
        }
        /// <summary>
        /// 根据产品类型查询一级产品类编码
        /// </summary>
        /// <returns></returns>
        public DataTable ListProductType()
        {
            return mDictProductData.ListProductType().Tables[0];
        }
    }
}
