/*
 * Reads campaign rows through a data-access object and turns each row into a CampaignDTO. The
 * single-record lookups return null when the data set is null, has no tables or has no rows in its
 * first table, while GetAll returns an empty list in those cases. CreateOrderCampaign passes its
 * DTO straight through. In the overloads with out parameters, the amount and balance come from the
 * data layer even when the returned DTO is null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Selnotec.Services.Marketing.DTO;
using Selnotec.ERP.DAL.Marketing;

namespace Selnotec.ERP.BLL.Marketing
{
    public class Campaign
    {
        private readonly Selnotec.ERP.DAL.Marketing.Campaign dal = new Selnotec.ERP.DAL.Marketing.Campaign();
        public CampaignDTO GetById(int campaignId)
        {
            DataSet dsCampaign = dal.GetById(campaignId);
            // The checks are ordered so Tables[0] is touched only once a table is known to exist;
            // if several rows come back, only the first is used.
            if (dsCampaign == null || dsCampaign.Tables.Count == 0 || dsCampaign.Tables[0].Rows.Count == 0)
            {
                return null;
            }
            else
                return GetModel(dsCampaign.Tables[0].Rows[0]);
        }

        public CampaignDTO GetByOrderId(long orderId, out decimal campaignAmount, out decimal campaignBalance)
        {
            DataSet dsCampaign = dal.GetByOrderId(orderId, out campaignAmount, out campaignBalance);
            if (dsCampaign == null || dsCampaign.Tables.Count == 0 || dsCampaign.Tables[0].Rows.Count == 0)
            {
                return null;
            }
            else
                return GetModel(dsCampaign.Tables[0].Rows[0]);
        }

        public CampaignDTO GetById(int campaignId, out decimal campaignAmount, out decimal campaignBalance)
        {
            DataSet dsCampaign = dal.GetById(campaignId, out campaignAmount, out campaignBalance);
            if (dsCampaign == null || dsCampaign.Tables.Count == 0 || dsCampaign.Tables[0].Rows.Count == 0)
            {
                return null;
            }
            else
                return GetModel(dsCampaign.Tables[0].Rows[0]);
        }

        public IList<CampaignDTO> GetAll()
        {
            IList<CampaignDTO> lstCampaignDTO = new List<CampaignDTO>();
            DataSet dsCampaign = dal.GetAll();
            // No row count check is needed here, because a table with zero rows just leaves the
            // list empty.
            if (dsCampaign == null || dsCampaign.Tables.Count == 0)
            {
                return lstCampaignDTO;
            }
            else
            {
                foreach(DataRow dr in dsCampaign.Tables[0].Rows)
                {
                    lstCampaignDTO.Add(GetModel(dr));
                }
                return lstCampaignDTO;
            }
                
        }

        public void CreateOrderCampaign(OrderCampaignDTO orderCampaignDTO)
        {
            dal.CreateOrderCampaign(orderCampaignDTO);
        }

        private CampaignDTO GetModel(DataRow dr)
        {
            // StartTime and EndTime fall back to DateTime.MinValue on DBNull, but CreateTime is
            // cast directly, so a null CreateTime throws InvalidCastException; the string fields
            // use ToString, which gives an empty string for DBNull.
            return new CampaignDTO
            {
                StartTime = dr["StartTime"] == DBNull.Value ? DateTime.MinValue : (DateTime)dr["StartTime"],
                EndTime = dr["EndTime"] == DBNull.Value ? DateTime.MinValue : (DateTime)dr["EndTime"],
                CreateBy = dr["CreateBy"].ToString(),
                CreateTime = (DateTime)dr["CreateTime"],
                DepartmentId = dr["DeptNo"].ToString(),
                DepartmentName = dr["DeptName"].ToString(),
                Description = dr["Description"].ToString(),
                Id = dr["CampaignId"].ToString(),
                Name = dr["Name"].ToString()
            };
        }
    }
}
