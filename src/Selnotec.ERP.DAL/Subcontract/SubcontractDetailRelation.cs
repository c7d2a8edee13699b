/*
 * Stores and reads links between a detail line of one form and a detail line of another, each link
 * carrying an amount. Save inserts one link and writes the database-generated Id back onto the
 * DTO. GetByFormId returns the links whose FormId matches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Selnotec.Services.Logistics.Subcontract.DTO;

namespace Selnotec.ERP.DAL.Subcontract
{
    /// <summary>
    /// 单据明细之间的关联
    /// </summary>
    public class SubcontractDetailRelation
    {
        public long Save(SubcontractDetailRelationDTO dto)
        {
            // The returning clause hands back the new Id, so the caller's DTO is updated in place
            // as well as the value being returned.
            dto.Id = Convert.ToInt64(SqlHelper.ExecuteScalar("insert into SubcontractDetailRelation(FormId, DetailId, RelationFormId, RelationDetailId, Amount) values(@FormId, @DetailId, @RelationFormId, @RelationDetailId, @Amount) returning Id",
                SqlHelper.Param("@FormId", dto.FormId), SqlHelper.Param("@DetailId", dto.DetailId), SqlHelper.Param("@RelationFormId", dto.RelationFormId),
                SqlHelper.Param("@RelationDetailId", dto.RelationDetailId), SqlHelper.Param("@Amount", dto.Amount)));
            return dto.Id;
        }

        public IList<SubcontractDetailRelationDTO> GetByFormId(string formId)
        {
            List<SubcontractDetailRelationDTO> list = new List<SubcontractDetailRelationDTO>();
            // Ordering by Id returns links in the order they were inserted. A form with no links
            // gives an empty list, not null.
            foreach (DataRow row in SqlHelper.ExecuteDataTable("select Id, FormId, DetailId, RelationFormId, RelationDetailId, Amount from SubcontractDetailRelation where FormId = @FormId order by Id",
                SqlHelper.Param("@FormId", formId)).Rows)
            {
                // Every column is read with a direct cast, so a null in any of them throws when
                // mapping rather than producing a default.
                list.Add(new SubcontractDetailRelationDTO
                {
                    Id = (long)row["Id"], FormId = (string)row["FormId"], DetailId = (long)row["DetailId"], RelationFormId = (string)row["RelationFormId"],
                    RelationDetailId = (long)row["RelationDetailId"], Amount = (int)row["Amount"]
                });
            }
            return list;
        }
    }
}
