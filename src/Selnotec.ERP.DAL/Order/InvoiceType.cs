/*
 * Lists every invoice type's ID and name, ordered by ID, as a DataSet.
 */
using System.Data;

namespace Selnotec.ERP.DAL.Order
{
    /// <summary>
    /// 发票类型
    /// </summary>
    public class InvoiceType
    {
        public DataSet ListAll()
        {
            return SqlHelper.ExecuteDataSet("select InvoiceTypeID, InvoiceType from InvoiceType order by InvoiceTypeID");
        }
    }
}
