/*
 * Lists every company account set from the Company table, ordered by CompanyID, as a DataSet.
 */
using System.Data;

namespace Selnotec.ERP.DAL
{
    public class Company
    {
        /// <summary>
        /// 所有公司帐套
        /// </summary>
        public DataSet ListAll()
        {
            return SqlHelper.ExecuteDataSet("select CompanyID, CompanyName, Address, Postalcode, Phone, Fax, Email from Company order by CompanyID");
        }
    }
}
