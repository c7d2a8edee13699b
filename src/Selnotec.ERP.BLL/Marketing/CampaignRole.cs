/*
 * Loads a campaign role either by campaign ID or by order ID and maps it to a CampaignRoleDTO.
 * Both lookups return null when the DAL result is empty and otherwise map only the first row of
 * the first table. GetModelByDataRow uses direct casts, so each column must already hold the exact
 * CLR type it is cast to.
 */
using System;
using System.Data;
using Selnotec.Services.Marketing;
using Selnotec.Services.Marketing.DTO;
using DAL = Selnotec.ERP.DAL.Marketing;

namespace Selnotec.ERP.BLL.Marketing
{
    public class CampaignRole
    {
        private readonly DAL.CampaignRole dal = new DAL.CampaignRole();

        public CampaignRoleDTO GetByCampaignId(string campaignId)
        {
            DataSet ds = this.dal.GetByCampaignId(campaignId);
            if (ERP.Common.Data.Common.DataSetIsEmpty(ds))
            {
                return null;
            }

            return this.GetModelByDataRow(ds.Tables[0].Rows[0]);
        }

        public CampaignRoleDTO GetByOrderId(string orderId)
        {
            DataSet ds = this.dal.GetByOrderId(orderId);
            if (ERP.Common.Data.Common.DataSetIsEmpty(ds))
            {
                return null;
            }

            return this.GetModelByDataRow(ds.Tables[0].Rows[0]);
        }


        /// <summary>
        /// A DBNull in any cast column throws InvalidCastException, while DBNull in a ToString
        /// column becomes "". The enum columns are cast to CampaignPaymentStyle or
        /// CampaignProductEditStyle, and ToString then stores the member name, or the number if no
        /// member matches.
        /// </summary>
        private CampaignRoleDTO GetModelByDataRow(DataRow dr)
        {
            return new CampaignRoleDTO
            {
                CampaignId = dr["CampaignId"].ToString(),
                CanExchange = (bool)dr["CanExchange"],
                CanInvoice = (bool)dr["CanInvoice"],
                CanUseGiftCard = (bool)dr["CanUseGiftCard"],
                CanReject = (bool)dr["CanReject"],
                CanReturn = (bool)dr["CanReturn"],
                CreateBy = dr["CreateBy"].ToString(),
                CreateTime = (DateTime)dr["CreateTime"],
                Enable = (bool)dr["Enable"],
                FinancePaymentTypeId = dr["FinancePaymentTypeID"].ToString(),
                Id = dr["CampaignRoleId"].ToString(),
                IsNeedAddresseeStep = (bool)dr["IsNeedAddresseeStep"],
                IsNeedOrderDetailsStep = (bool)dr["IsNeedOrderDetailsStep"],
                IsNeedPaymentStep = (bool)dr["IsNeedPaymentStep"],
                IsNeedReceiveTimeStep = (bool)dr["IsNeedReceiveTimeStep"],
                IsNeedTransferStep = (bool)dr["IsNeedTransferStep"],
                IsShowInWeb = (bool)dr["IsShowInWeb"],
                IsTransferPriceFree = (bool)dr["IsTransferPriceFree"],
                IsUnChangeblePayment = (bool)dr["IsUnChangeblePayment"],
                PaymentStyle = ((CampaignPaymentStyle)dr["PaymentStyle"]).ToString(),
                PaymentTypeId = dr["PaymentTypeID"].ToString(),
                PointProportion = (decimal)dr["PointProportion"],
                ProductEditStyle = ((CampaignProductEditStyle)dr["ProductEditStyle"]).ToString(),
                PointsJoinNeeded = (int)dr["PointsJoinNeeded"]
            };
        }
    }
}
