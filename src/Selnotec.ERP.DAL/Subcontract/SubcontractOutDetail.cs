/*
 * Stores and reads the product lines of out forms, each with an amount, a per-unit loss price and
 * the user who entered it. Save inserts a line and writes back its Id. Lines are read per form,
 * optionally narrowed to one entering user, and UpdateSingleLossPrice rewrites the price for every
 * line of a form that has a given product code.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Selnotec.Services.Logistics.Subcontract.DTO;

namespace Selnotec.ERP.DAL.Subcontract
{
    /// <summary>
    /// 分包出货单明细
    /// </summary>
    public class SubcontractOutDetail
    {
        /// <summary>
        /// Column list shared with ToList.
        /// </summary>
        private const string Fields = "select Id, OutFormId, ProductId, ProductCode, Amount, SingleLossPrice, CreateBy from SubcontractOutDetail";

        public long Save(SubcontractOutDetailDTO dto)
        {
            // The new Id from the returning clause is set on the DTO and returned.
            dto.Id = Convert.ToInt64(SqlHelper.ExecuteScalar("insert into SubcontractOutDetail(OutFormId, ProductId, ProductCode, Amount, SingleLossPrice, CreateBy) values(@OutFormId, @ProductId, @ProductCode, @Amount, @SingleLossPrice, @CreateBy) returning Id",
                SqlHelper.Param("@OutFormId", dto.OutFormId), SqlHelper.Param("@ProductId", dto.ProductId), SqlHelper.Param("@ProductCode", dto.ProductCode),
                SqlHelper.Param("@Amount", dto.Amount), SqlHelper.Param("@SingleLossPrice", dto.SingleLossPrice), SqlHelper.Param("@CreateBy", dto.CreateBy)));
            return dto.Id;
        }

        public IList<SubcontractOutDetailDTO> GetByFormId(string formId)
        {
            return ToList(SqlHelper.ExecuteDataTable(Fields + " where OutFormId = @OutFormId order by Id", SqlHelper.Param("@OutFormId", formId)));
        }

        /// <summary>
        /// 出库单中由该操作人录入的明细
        /// </summary>
        public IList<SubcontractOutDetailDTO> GetDetailsByFormId(string formId, string operateBy)
        {
            // Filters on both the form and the CreateBy column, so lines entered by other users of
            // the same form are left out.
            return ToList(SqlHelper.ExecuteDataTable(Fields + " where OutFormId = @OutFormId and CreateBy = @CreateBy order by Id",
                SqlHelper.Param("@OutFormId", formId), SqlHelper.Param("@CreateBy", operateBy)));
        }

        public void UpdateSingleLossPrice(string outFormId, string productCode, decimal singleLossPrice)
        {
            // Every line of the form with that code gets the new price, including duplicate lines
            // for one code. A null code matches no row, since equality with null is never true in
            // SQL.
            SqlHelper.ExecuteNonQuery("update SubcontractOutDetail set SingleLossPrice = @SingleLossPrice where OutFormId = @OutFormId and ProductCode = @ProductCode",
                SqlHelper.Param("@OutFormId", outFormId), SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@SingleLossPrice", singleLossPrice));
        }

        private static IList<SubcontractOutDetailDTO> ToList(DataTable table)
        {
            List<SubcontractOutDetailDTO> list = new List<SubcontractOutDetailDTO>();
            foreach (DataRow row in table.Rows)
            {
                // SingleLossPrice is cast straight to decimal, so it must be non-null. A null
                // would throw here.
                list.Add(new SubcontractOutDetailDTO
                {
                    Id = (long)row["Id"], OutFormId = (string)row["OutFormId"], ProductId = (string)row["ProductId"], ProductCode = row["ProductCode"] as string,
                    Amount = (int)row["Amount"], SingleLossPrice = (decimal)row["SingleLossPrice"], CreateBy = row["CreateBy"] as string
                });
            }
            return list;
        }
    }
}
