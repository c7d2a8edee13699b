/*
 * Reads all product categories, or one category by code, returning the first table of the DAL
 * result.
 */
using DAL = Selnotec.ERP.DAL.Product.DictData;
using System.Data;

namespace Selnotec.ERP.BLL.Product.CodeDict
{
    public class Category
    {
        private DAL.Category dal = new Selnotec.ERP.DAL.Product.DictData.Category();

        public DataTable GetCategories()
        {
            return this.dal.GetCategories().Tables[0];
        }

        public DataTable GetCategory(string categoryCode)
        {
            return this.dal.GetCategory(categoryCode).Tables[0];
        }
    }
}
