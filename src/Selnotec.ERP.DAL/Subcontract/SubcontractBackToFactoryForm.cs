/*
 * Handles subcontract return form headers. Create generates the form Id in SQL, and every read
 * goes through ToList. Auditing, Reject and OutStore move Status through ChangeStatus, each
 * accepting only certain current states. GetStorageOfSupplier reads SubcontractStorage for one
 * supplier and house.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Selnotec.Services.Logistics.Subcontract.DTO;

namespace Selnotec.ERP.DAL.Subcontract
{
    /// <summary>
    /// 分包退货单
    /// </summary>
    public class SubcontractBackToFactoryForm
    {
        /// <summary>
        /// There is no trailing space, so each appended clause must begin with one.
        /// </summary>
        private const string Fields = "select Id, SupplierId, HouseCode, OutFormId, Status, Remark, CreateBy, CreateTime, OperateBy, OperateTime from SubcontractBackToFactoryForm";

        public SubcontractBackToFactoryFormDTO GetById(string id)
        {
            IList<SubcontractBackToFactoryFormDTO> list = ToList(SqlHelper.ExecuteDataTable(Fields + " where Id = @Id", SqlHelper.Param("@Id", id)));
            // Returns null when no form has this Id.
            return list.Count > 0 ? list[0] : null;
        }

        public IList<SubcontractBackToFactoryFormDTO> GetByStatus(int status)
        {
            return ToList(SqlHelper.ExecuteDataTable(Fields + " where Status = @Status order by Id", SqlHelper.Param("@Status", status)));
        }

        public IList<SubcontractBackToFactoryFormDTO> Query(SubcontractBackToFactoryQueryCriteria criteria)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            // Where fills parms as it builds the clause, so parms is converted to an array only
            // after this call.
            string where = SubcontractQuery.Where(criteria.SupplierId, criteria.HouseCode, criteria.Status, criteria.BeginTime, criteria.EndTime, parms);
            return ToList(SqlHelper.ExecuteDataTable(Fields + where + " order by Id", parms.ToArray()));
        }

        public string Create(SubcontractBackToFactoryFormDTO dto)
        {
            // The Id is 'SB', then the current date as YYYYMMDD, then the sequence value
            // zero-padded to 6 digits. For example, sequence value 42 gives SB + date + 000042.
            // Status and CreateTime are not written by this insert.
            dto.Id = Convert.ToString(SqlHelper.ExecuteScalar("insert into SubcontractBackToFactoryForm(Id, SupplierId, HouseCode, OutFormId, Remark, CreateBy) values('SB' || to_char(localtimestamp, 'YYYYMMDD') || lpad(nextval('SubcontractSeq')::text, 6, '0'), @SupplierId, @HouseCode, @OutFormId, @Remark, @CreateBy) returning Id",
                SqlHelper.Param("@SupplierId", dto.SupplierId), SqlHelper.Param("@HouseCode", dto.HouseCode), SqlHelper.Param("@OutFormId", dto.OutFormId),
                SqlHelper.Param("@Remark", dto.Remark), SqlHelper.Param("@CreateBy", dto.CreateBy)));
            return dto.Id;
        }

        public void Auditing(string id, string operateBy)
        {
            // Moves Status from 0 to 1.
            ChangeStatus(id, operateBy, 1, "0");
        }

        public void Reject(string id, string operateBy)
        {
            // Moves Status from 0 or 1 to 2.
            ChangeStatus(id, operateBy, 2, "0, 1");
        }

        public void OutStore(string id, string operateBy)
        {
            // Moves Status from 1 to 3.
            ChangeStatus(id, operateBy, 3, "1");
        }

        /// <summary>
        /// 指定供应商在指定仓库名下的库存
        /// </summary>
        public IList<SubcontractStorageDTO> GetStorageOfSupplier(string supplierId, string houseCode)
        {
            List<SubcontractStorageDTO> list = new List<SubcontractStorageDTO>();
            foreach (DataRow row in SqlHelper.ExecuteDataTable("select SupplierId, HouseCode, ProductId, ProductCode, Amount from SubcontractStorage where SupplierId = @SupplierId and HouseCode = @HouseCode order by ProductId",
                SqlHelper.Param("@SupplierId", supplierId), SqlHelper.Param("@HouseCode", houseCode)).Rows)
            {
                // ProductCode may be null; the other fields are cast directly and must be present.
                list.Add(new SubcontractStorageDTO { SupplierId = (string)row["SupplierId"], HouseCode = (string)row["HouseCode"], ProductId = (string)row["ProductId"], ProductCode = row["ProductCode"] as string, Amount = (int)row["Amount"] });
            }
            return list;
        }

        private static void ChangeStatus(string id, string operateBy, int status, string fromStatus)
        {
            // fromStatus is inserted as text into the IN list. A form not currently in one of
            // those states is left unchanged, and the caller is not told.
            SqlHelper.ExecuteNonQuery("update SubcontractBackToFactoryForm set Status = @Status, OperateBy = @OperateBy, OperateTime = localtimestamp where Id = @Id and Status in (" + fromStatus + ")",
                SqlHelper.Param("@Id", id), SqlHelper.Param("@Status", status), SqlHelper.Param("@OperateBy", operateBy));
        }

        private static IList<SubcontractBackToFactoryFormDTO> ToList(DataTable table)
        {
            List<SubcontractBackToFactoryFormDTO> list = new List<SubcontractBackToFactoryFormDTO>();
            foreach (DataRow row in table.Rows)
            {
                // OutFormId, Remark and OperateBy may be null. An OperateTime that was never set
                // is mapped to DateTime.MinValue.
                list.Add(new SubcontractBackToFactoryFormDTO
                {
                    Id = (string)row["Id"], SupplierId = (string)row["SupplierId"], HouseCode = (string)row["HouseCode"], OutFormId = row["OutFormId"] as string,
                    Status = (int)row["Status"], Remark = row["Remark"] as string, CreateBy = (string)row["CreateBy"], CreateTime = (DateTime)row["CreateTime"],
                    OperateBy = row["OperateBy"] as string, OperateTime = row["OperateTime"] == DBNull.Value ? DateTime.MinValue : (DateTime)row["OperateTime"]
                });
            }
            return list;
        }
    }
}
