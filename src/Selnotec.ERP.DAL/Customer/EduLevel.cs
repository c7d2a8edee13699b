/*
 * Returns the EduLevel lookup list ordered by ID, either as a SqlDataReader the caller must
 * dispose or as a DataSet.
 */
using System.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL.Customer
{
    public class EduLevel
    {
        public SqlDataReader ListAll()
        {
            return SqlHelper.ExecuteReader("select EduLevelID, EduLevelName from EduLevel order by EduLevelID");
        }

        public DataSet GetAll()
        {
            return SqlHelper.ExecuteDataSet("select EduLevelID, EduLevelName from EduLevel order by EduLevelID");
        }
    }
}
