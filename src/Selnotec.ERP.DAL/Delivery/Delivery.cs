/*
 * Lists, adds and stamps DeliveryCompany rows, and counts the Parcel rows that reference a
 * company.
 */
using System;
using System.Data;

namespace Selnotec.ERP.DAL.Delivery
{
    /// <summary>
    /// 快递公司
    /// </summary>
    public class Delivery
    {
        /// <summary>
        /// condition: where 之后的条件, 可为空
        /// </summary>
        public DataSet GetDeliveryDataSet(string condition)
        {
            // A null or empty condition lists every company; otherwise it follows where as given.
            return SqlHelper.ExecuteDataSet("select * from DeliveryCompany" + (string.IsNullOrEmpty(condition) ? "" : " where " + condition) + " order by DeliveryCompanyID");
        }

        public void InsertDeliveryCompany(string name, string createBy)
        {
            SqlHelper.ExecuteNonQuery("insert into DeliveryCompany(DeliveryCompanyName, CreateBy) values(@Name, @CreateBy)",
                SqlHelper.Param("@Name", name), SqlHelper.Param("@CreateBy", createBy));
        }

        public void UpdateDeliveryCompany(int deliveryCompanyID, string updateBy)
        {
            // Only UpdateBy and UpdateTime change; no company data is passed in.
            SqlHelper.ExecuteNonQuery("update DeliveryCompany set UpdateBy = @UpdateBy, UpdateTime = localtimestamp where DeliveryCompanyID = @ID",
                SqlHelper.Param("@ID", deliveryCompanyID), SqlHelper.Param("@UpdateBy", updateBy));
        }

        /// <summary>
        /// 使用该快递公司的包裹单数
        /// </summary>
        public int CheckDeliveryUsed(int deliveryCompanyID)
        {
            // 0 means no parcel of any status, Status -1 included, refers to the company.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from Parcel where DeliveryCompanyID = @ID", SqlHelper.Param("@ID", deliveryCompanyID)));
        }
    }
}
