/*
 * Forwards product-return records and queries to a data-layer object created with each instance.
 * Each method passes its arguments on unchanged and returns the data layer's table or success
 * flag.
 */
using System.Data;
using Selnotec.ERP.DAL.Stock.Voucher;
namespace Selnotec.ERP.BLL.Stock.Voucher
{
    public class ReturnNotSelnotecProduct
    {
        /// <summary>
        /// One data-layer object per instance, shared by all five methods; no arguments are checked
        /// here before being passed on.
        /// </summary>
        Selnotec.ERP.DAL.Stock.Voucher.ReturnNotSelnotecProduct dal = new Selnotec.ERP.DAL.Stock.Voucher.ReturnNotSelnotecProduct();
        public DataTable GetProductCodes()
        {
            return dal.GetProductCodes();
        }

        public bool AddProducts(string returnsId, long  orderId, int returnType, string productCode, string productName, int qty, string  oper, string acceptCode, string houseCode)
        {
            return dal.AddProducts(returnsId,orderId,returnType,productCode,productName,qty,oper,acceptCode,houseCode);
        }
        public DataTable GetProductsByReturnsId(string returnsId)
        {
            return dal.GetProductsByReturnsId(returnsId);
        }
        public DataTable GetProductsByFormCode(long formCode)
        {
            return dal.GetProductsByFormCode(formCode);
        }
        public bool DelById(long id)
        {
            return dal.DelById(id);
        }
    }
}
