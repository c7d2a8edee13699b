/*
 * Inserts and reads the detail lines of a subcontract return form, mapping table rows to
 * SubcontractBackToFactoryDetailDTO.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Selnotec.Services.Logistics.Subcontract.DTO;

namespace Selnotec.ERP.DAL.Subcontract
{
    /// <summary>
    /// 分包退货单明细
    /// </summary>
    public class SubcontractBackToFactoryDetail
    {
        public long Create(SubcontractBackToFactoryDetailDTO dto)
        {
            // The database generates Id. It is written back into the passed DTO and also returned.
            dto.Id = Convert.ToInt64(SqlHelper.ExecuteScalar("insert into SubcontractBackToFactoryDetail(BackToFactoryFormId, ProductId, ProductCode, Amount) values(@FormId, @ProductId, @ProductCode, @Amount) returning Id",
                SqlHelper.Param("@FormId", dto.BackToFactoryFormId), SqlHelper.Param("@ProductId", dto.ProductId), SqlHelper.Param("@ProductCode", dto.ProductCode), SqlHelper.Param("@Amount", dto.Amount)));
            return dto.Id;
        }

        public IList<SubcontractBackToFactoryDetailDTO> GetBybackToFactoryFormId(string formId)
        {
            List<SubcontractBackToFactoryDetailDTO> list = new List<SubcontractBackToFactoryDetailDTO>();
            foreach (DataRow row in SqlHelper.ExecuteDataTable("select Id, BackToFactoryFormId, ProductId, ProductCode, Amount from SubcontractBackToFactoryDetail where BackToFactoryFormId = @FormId order by Id",
                SqlHelper.Param("@FormId", formId)).Rows)
            {
                // The direct casts need Id, form id, ProductId and Amount to be non-null and of
                // matching column types, or the cast throws. ProductCode becomes null via "as".
                list.Add(new SubcontractBackToFactoryDetailDTO { Id = (long)row["Id"], BackToFactoryFormId = (string)row["BackToFactoryFormId"], ProductId = (string)row["ProductId"], ProductCode = row["ProductCode"] as string, Amount = (int)row["Amount"] });
            }
            return list;
        }
    }
}
