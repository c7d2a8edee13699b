/*
 * Maintains the Vocation lookup list. Add and Edit each write one row. ListAll and GetAll return
 * the same two columns in VocationID order, the first as an open reader the caller must close and
 * the second as a DataSet.
 */
using System.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL.Customer
{
    public class Vocation
    {
        public void Add(string vocationName)
        {
            SqlHelper.ExecuteNonQuery("insert into Vocation(VocationName) values(@VocationName)", SqlHelper.Param("@VocationName", vocationName));
        }

        public void Edit(int vocationID, string vocationName)
        {
            // An unknown vocationID updates nothing and reports nothing.
            SqlHelper.ExecuteNonQuery("update Vocation set VocationName = @VocationName where VocationID = @VocationID",
                SqlHelper.Param("@VocationID", vocationID), SqlHelper.Param("@VocationName", vocationName));
        }

        public SqlDataReader ListAll()
        {
            return SqlHelper.ExecuteReader("select VocationID, VocationName from Vocation order by VocationID");
        }

        public DataSet GetAll()
        {
            return SqlHelper.ExecuteDataSet("select VocationID, VocationName from Vocation order by VocationID");
        }
    }
}
