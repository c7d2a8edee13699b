/*
 * Manages subcontract out forms and moves them through numeric statuses. Save inserts a form when
 * no Id is given, or else edits one and resets it to 0. Auditing moves 0 to 1, Reject moves 0 or 1
 * to 2, OutStore moves 1 to 3 and Close moves 3 to 4, all through ChangeStatus. Save's edit and
 * Delete only affect forms at 0 or 2. A call made in the wrong status matches no row and raises no
 * error. Two helpers total a form's detail amounts and count its in-store forms.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Selnotec.Services.Logistics.Subcontract.DTO;

namespace Selnotec.ERP.DAL.Subcontract
{
    /// <summary>
    /// 分包出货单
    /// </summary>
    public class SubcontractOutForm
    {
        /// <summary>
        /// ToList reads exactly these columns.
        /// </summary>
        private const string Fields = "select Id, SupplierId, HouseCode, Status, Remark, RejectReason, CreateBy, CreateTime, OperateBy, OperateTime from SubcontractOutForm";

        /// <summary>
        /// 无单号时新建, 有单号时修改(仅新建或驳回的单据)
        /// </summary>
        public string Save(SubcontractOutFormDTO dto)
        {
            // One parameter array serves both branches. @Id is bound even on insert, where the
            // statement does not use it.
            SqlParameter[] parms = { SqlHelper.Param("@Id", dto.Id), SqlHelper.Param("@SupplierId", dto.SupplierId), SqlHelper.Param("@HouseCode", dto.HouseCode),
                SqlHelper.Param("@Remark", dto.Remark), SqlHelper.Param("@CreateBy", dto.CreateBy) };
            // A null or empty Id means a new form.
            if (string.IsNullOrEmpty(dto.Id))
            {
                // The Id is 'SO', the date as YYYYMMDD and the SubcontractSeq value zero-padded to
                // six digits.
                dto.Id = Convert.ToString(SqlHelper.ExecuteScalar("insert into SubcontractOutForm(Id, SupplierId, HouseCode, Remark, CreateBy) values('SO' || to_char(localtimestamp, 'YYYYMMDD') || lpad(nextval('SubcontractSeq')::text, 6, '0'), @SupplierId, @HouseCode, @Remark, @CreateBy) returning Id", parms));
            }
            else
            {
                // Editing sets Status back to 0, so a rejected form has to be audited again. If
                // the form is at any other status no row changes, yet the same Id is still
                // returned.
                SqlHelper.ExecuteNonQuery("update SubcontractOutForm set SupplierId = @SupplierId, HouseCode = @HouseCode, Remark = @Remark, Status = 0, OperateBy = @CreateBy, OperateTime = localtimestamp where Id = @Id and Status in (0, 2)", parms);
            }
            return dto.Id;
        }

        public IList<SubcontractOutFormDTO> Query(SubcontractOutFormQueryCriteria criteria)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            string where = SubcontractQuery.Where(criteria.SupplierId, criteria.HouseCode, criteria.Status, criteria.BeginTime, criteria.EndTime, parms);
            return ToList(SqlHelper.ExecuteDataTable(Fields + where + " order by Id", parms.ToArray()));
        }

        public SubcontractOutFormDTO GetById(string id)
        {
            IList<SubcontractOutFormDTO> list = ToList(SqlHelper.ExecuteDataTable(Fields + " where Id = @Id", SqlHelper.Param("@Id", id)));
            return list.Count > 0 ? list[0] : null;
        }

        public void Delete(string id, string operateBy)
        {
            // Only forms at 0 or 2 are removed. For any other status the statement silently
            // deletes nothing.
            SqlHelper.ExecuteNonQuery("delete from SubcontractOutForm where Id = @Id and Status in (0, 2)", SqlHelper.Param("@Id", id));
        }

        public void Auditing(string id, string operateBy)
        {
            ChangeStatus(id, operateBy, 1, "0", null);
        }

        public void Reject(string id, string operateBy, string rejectReason)
        {
            // Reject is the only transition that passes a reason.
            ChangeStatus(id, operateBy, 2, "0, 1", rejectReason);
        }

        public void OutStore(string id, string operateBy)
        {
            ChangeStatus(id, operateBy, 3, "1", null);
        }

        public void Close(string id, string operateBy)
        {
            ChangeStatus(id, operateBy, 4, "3", null);
        }

        public int GetOutFromAmountByOutFormIdAndOutProductId(string outFormId, string outProductId)
        {
            // Sums amounts of this form's detail lines whose ProductId equals outProductId.
            // coalesce turns "no lines" into 0 instead of null.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select coalesce(sum(Amount), 0) from SubcontractOutDetail where OutFormId = @OutFormId and ProductId = @ProductId",
                SqlHelper.Param("@OutFormId", outFormId), SqlHelper.Param("@ProductId", outProductId)));
        }

        public int GetInStoreFromCountByOutFormId(string outFormId)
        {
            // Counts the in-store forms that point at this out form.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from SubcontractInStoreForm where OutFormId = @OutFormId", SqlHelper.Param("@OutFormId", outFormId)));
        }

        private static void ChangeStatus(string id, string operateBy, int status, string fromStatus, string rejectReason)
        {
            // fromStatus is placed into the in list as text, so callers pass literals such as "0,
            // 1". Passing null as DBNull lets coalesce keep the stored RejectReason, so later
            // transitions do not wipe the reason from an earlier reject.
            SqlHelper.ExecuteNonQuery("update SubcontractOutForm set Status = @Status, OperateBy = @OperateBy, OperateTime = localtimestamp, RejectReason = coalesce(@RejectReason, RejectReason) where Id = @Id and Status in (" + fromStatus + ")",
                SqlHelper.Param("@Id", id), SqlHelper.Param("@Status", status), SqlHelper.Param("@OperateBy", operateBy), SqlHelper.Param("@RejectReason", (object)rejectReason ?? DBNull.Value));
        }

        private static IList<SubcontractOutFormDTO> ToList(DataTable table)
        {
            List<SubcontractOutFormDTO> list = new List<SubcontractOutFormDTO>();
            foreach (DataRow row in table.Rows)
            {
                // OperateTime is null until the first change and maps to DateTime.MinValue.
                list.Add(new SubcontractOutFormDTO
                {
                    Id = (string)row["Id"], SupplierId = (string)row["SupplierId"], HouseCode = (string)row["HouseCode"], Status = (int)row["Status"],
                    Remark = row["Remark"] as string, RejectReason = row["RejectReason"] as string, CreateBy = (string)row["CreateBy"], CreateTime = (DateTime)row["CreateTime"],
                    OperateBy = row["OperateBy"] as string, OperateTime = row["OperateTime"] == DBNull.Value ? DateTime.MinValue : (DateTime)row["OperateTime"]
                });
            }
            return list;
        }
    }
}
