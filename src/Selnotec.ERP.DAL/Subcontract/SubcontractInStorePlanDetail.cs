/*
 * Stores the product lines of an in-store plan, each naming the out form and out product it comes
 * from, its product, code, bar id and planned amount. Create inserts one line and writes back its
 * generated Id. Lines are read by out form and product, by plan, or as the first match for a plan
 * and product. RemoveByInStorePlanId deletes all lines of a plan. All reads select through Fields
 * and are mapped by ToList.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Selnotec.Services.Logistics.Subcontract.DTO;

namespace Selnotec.ERP.DAL.Subcontract
{
    /// <summary>
    /// 委外入库计划明细
    /// </summary>
    public class SubcontractInStorePlanDetail
    {
        /// <summary>
        /// ToList reads exactly these columns, so the two must change together.
        /// </summary>
        private const string Fields = "select Id, InStorePlanId, OutFormId, OutProductId, ProductId, ProductCode, ProductBarId, Amount from SubcontractInStorePlanDetail";

        public long Create(SubcontractInStorePlanDetailDTO dto)
        {
            // The returning clause supplies the new Id, which is stored on the DTO and also
            // returned.
            dto.Id = Convert.ToInt64(SqlHelper.ExecuteScalar("insert into SubcontractInStorePlanDetail(InStorePlanId, OutFormId, OutProductId, ProductId, ProductCode, ProductBarId, Amount) values(@InStorePlanId, @OutFormId, @OutProductId, @ProductId, @ProductCode, @ProductBarId, @Amount) returning Id",
                SqlHelper.Param("@InStorePlanId", dto.InStorePlanId), SqlHelper.Param("@OutFormId", dto.OutFormId), SqlHelper.Param("@OutProductId", dto.OutProductId),
                SqlHelper.Param("@ProductId", dto.ProductId), SqlHelper.Param("@ProductCode", dto.ProductCode), SqlHelper.Param("@ProductBarId", dto.ProductBarId), SqlHelper.Param("@Amount", dto.Amount)));
            return dto.Id;
        }

        public IList<SubcontractInStorePlanDetailDTO> GetByOutFormIdAndOutProductId(string outFormId, string outProductId)
        {
            // Both out form and out product must match. Lines come back in Id order, or as an
            // empty list when none match.
            return ToList(SqlHelper.ExecuteDataTable(Fields + " where OutFormId = @OutFormId and OutProductId = @OutProductId order by Id",
                SqlHelper.Param("@OutFormId", outFormId), SqlHelper.Param("@OutProductId", outProductId)));
        }

        public IList<SubcontractInStorePlanDetailDTO> GetByInStorePlanId(string inStorePlanId)
        {
            return ToList(SqlHelper.ExecuteDataTable(Fields + " where InStorePlanId = @InStorePlanId order by Id", SqlHelper.Param("@InStorePlanId", inStorePlanId)));
        }

        public SubcontractInStorePlanDetailDTO GetByPlanIdAndProductId(string planId, string productId)
        {
            // If a plan holds several lines for the same product, only the one with the lowest Id
            // is returned. No match gives null.
            IList<SubcontractInStorePlanDetailDTO> list = ToList(SqlHelper.ExecuteDataTable(Fields + " where InStorePlanId = @InStorePlanId and ProductId = @ProductId order by Id",
                SqlHelper.Param("@InStorePlanId", planId), SqlHelper.Param("@ProductId", productId)));
            return list.Count > 0 ? list[0] : null;
        }

        public void RemoveByInStorePlanId(string planId)
        {
            // Removes every line of the plan in one statement. The plan row itself is not touched.
            SqlHelper.ExecuteNonQuery("delete from SubcontractInStorePlanDetail where InStorePlanId = @InStorePlanId", SqlHelper.Param("@InStorePlanId", planId));
        }

        private static IList<SubcontractInStorePlanDetailDTO> ToList(DataTable table)
        {
            List<SubcontractInStorePlanDetailDTO> list = new List<SubcontractInStorePlanDetailDTO>();
            foreach (DataRow row in table.Rows)
            {
                // InStorePlanId and ProductId are cast directly and must be non-null. The other
                // text columns may be null.
                list.Add(new SubcontractInStorePlanDetailDTO
                {
                    Id = (long)row["Id"], InStorePlanId = (string)row["InStorePlanId"], OutFormId = row["OutFormId"] as string, OutProductId = row["OutProductId"] as string,
                    ProductId = (string)row["ProductId"], ProductCode = row["ProductCode"] as string, ProductBarId = row["ProductBarId"] as string, Amount = (int)row["Amount"]
                });
            }
            return list;
        }
    }
}
