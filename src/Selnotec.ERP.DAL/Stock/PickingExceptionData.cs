/*
 * Adds, lists and marks handled the rows of PickingException, which are identified by form code
 * and product code, all through SqlHelper.
 */
using System.Data;

namespace Selnotec.ERP.DAL.Stock
{
    /// <summary>
    /// 拣货异常(缺货单)
    /// </summary>
    public class PickingExceptionData
    {
        public void addPickingException(long formCode, string productCode, string status, string createBy, string updateBy)
        {
            // UpdateTime is set to localtimestamp on insert, and UpdateBy falls back to an empty
            // string through coalesce. CreateTime is not written here.
            SqlHelper.ExecuteNonQuery("insert into PickingException(FormCode, ProductCode, Status, CreateBy, UpdateBy, UpdateTime) values(@FormCode, @ProductCode, @Status, @CreateBy, coalesce(@UpdateBy, ''), localtimestamp)",
                SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@Status", status),
                SqlHelper.Param("@CreateBy", createBy), SqlHelper.Param("@UpdateBy", updateBy));
        }

        public DataSet queryPickingExceptionByCondition(string condition)
        {
            // condition follows "1 = 1", so it must be empty or begin with and.
            return SqlHelper.ExecuteDataSet("select ID, FormCode, ProductCode, Status, CreateBy, CreateTime, UpdateBy, UpdateTime, IsHandled, HandlerUserID, HandleTime from PickingException where 1 = 1 " +
                condition + " order by ID");
        }

        public void setPickingExceptionHandled(long formCode, string handlerUserId)
        {
            // Marks every unhandled row of the form at once. The not IsHandled test stops rows
            // that are already handled from getting a new handler or time, so a repeat call
            // changes nothing.
            SqlHelper.ExecuteNonQuery("update PickingException set IsHandled = true, HandlerUserID = @Handler, HandleTime = localtimestamp, UpdateBy = @Handler, UpdateTime = localtimestamp where FormCode = @FormCode and not IsHandled",
                SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@Handler", handlerUserId));
        }
    }
}
