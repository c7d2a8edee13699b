/*
 * Reads and changes delivery company records through one DAL Delivery instance and turns query
 * rows into DTOs.
 */
using System.Collections.Generic;
using System.Data;
using Selnotec.Services.Delivery.DTO;
using Selnotec.ERP.DAL.Delivery;

namespace Selnotec.ERP.BLL.Delivery
{
    /// <summary>
    /// 快递公司信息业务逻辑层
    /// </summary>
    public class Delivery
    {
        /// <summary>
        /// 快递公司DataAccess
        /// </summary>
        private readonly Selnotec.ERP.DAL.Delivery.Delivery mDeliveryData = new Selnotec.ERP.DAL.Delivery.Delivery();

        /// <summary>
        /// 获取快递公司记录
        /// </summary>
        /// <param name="strSqlCondition"></param>
        /// <returns></returns>
        public IList<DeliveryCompanyDTO> GetDeliveryList(string strSqlCondition)
        {
            // The condition string goes to the DAL unchanged. Only the first table is read, and
            // each row becomes a DTO with just its ID and name set.
            DataTable dtbDeliveryInfo = mDeliveryData.GetDeliveryDataSet(strSqlCondition).Tables[0];
            IList<DeliveryCompanyDTO> irtDeliveryCompanyDTO = new List<DeliveryCompanyDTO>();
            DeliveryCompanyDTO objDeliveryCompany;
            foreach (DataRow drow in dtbDeliveryInfo.Rows)
            {
                objDeliveryCompany = new DeliveryCompanyDTO();
                // DBNull prints as an empty string, so a DBNull or non-numeric ID makes int.Parse
                // throw FormatException. Every row therefore needs an integer DeliveryCompanyID.
                objDeliveryCompany.DeliveryCompanyID = int.Parse(drow["DeliveryCompanyID"].ToString());
                objDeliveryCompany.DeliveryCompanyName = drow["DeliveryCompanyName"].ToString();
                irtDeliveryCompanyDTO.Add(objDeliveryCompany);
            }
            return irtDeliveryCompanyDTO;            
        }
        /// <summary>
        /// 增加快递公司记录
        /// </summary>
        /// <param name="deliveryDto">DeliveryDTO</param>
        public void InsertDeliveryCompany(DeliveryCompanyDTO deliveryDto)
        {
            // Only the name and the creator are taken from the DTO. Its ID and other fields play
            // no part in an insert.
            mDeliveryData.InsertDeliveryCompany(deliveryDto.DeliveryCompanyName, deliveryDto.CreateBy);
        }
        /// <summary>
        /// 修改快递公司记录
        /// </summary>
        /// <param name="deliveryDto">DeliveryCompanyDTO</param>
        public void UpdateDeliveryCompany(DeliveryCompanyDTO deliveryDto)
        {
            mDeliveryData.UpdateDeliveryCompany(deliveryDto.DeliveryCompanyID, deliveryDto.UpdateBy);
        }
        /// <summary>
        /// 检查快递公司是否已被使用
        /// </summary>
        /// <param name="iDeliveryId"></param>
        /// <returns></returns>
        public int CheckDeliveryUsed(int iDeliveryId)
        {
            // The DAL's integer result is returned unchanged.
            return mDeliveryData.CheckDeliveryUsed(iDeliveryId);
        }

    }
}
