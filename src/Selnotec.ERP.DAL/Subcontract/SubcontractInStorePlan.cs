/*
 * Reads and writes subcontract in-store plans. Each plan's Id is built in the database from 'SP',
 * the current date and a zero-padded value from the SubcontractSeq sequence. Create leaves Status
 * to the table default. Confirm only moves plans still at 0 to 1, and status 2 is set by the
 * in-store detail code once the plan's received total is reached. Product and bar id lookups
 * filter through the plan detail table. Query takes its filters from SubcontractQuery, and every
 * read is mapped by ToList.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Selnotec.Services.Logistics.Subcontract.DTO;

namespace Selnotec.ERP.DAL.Subcontract
{
    /// <summary>
    /// 委外入库计划
    /// </summary>
    public class SubcontractInStorePlan
    {
        /// <summary>
        /// The alias p lets the exists subqueries in the product lookups refer to p.Id.
        /// </summary>
        private const string Fields = "select Id, SupplierId, HouseCode, OutFormId, Status, PlanDate, Remark, CreateBy, CreateTime, OperateBy, OperateTime from SubcontractInStorePlan p";

        public string Create(SubcontractInStorePlanDTO dto)
        {
            // The Id is 'SP', the date as eight digits YYYYMMDD, and the next SubcontractSeq value
            // left-padded with zeros to six digits. The sequence is also drawn on for out forms
            // and in-store forms, so numbers under one prefix are not consecutive.
            dto.Id = Convert.ToString(SqlHelper.ExecuteScalar("insert into SubcontractInStorePlan(Id, SupplierId, HouseCode, OutFormId, PlanDate, Remark, CreateBy) values('SP' || to_char(localtimestamp, 'YYYYMMDD') || lpad(nextval('SubcontractSeq')::text, 6, '0'), @SupplierId, @HouseCode, @OutFormId, @PlanDate, @Remark, @CreateBy) returning Id",
                SqlHelper.Param("@SupplierId", dto.SupplierId), SqlHelper.Param("@HouseCode", dto.HouseCode), SqlHelper.Param("@OutFormId", dto.OutFormId),
                SqlHelper.Param("@PlanDate", dto.PlanDate), SqlHelper.Param("@Remark", dto.Remark), SqlHelper.Param("@CreateBy", dto.CreateBy)));
            return dto.Id;
        }

        public SubcontractInStorePlanDTO GetById(string id)
        {
            IList<SubcontractInStorePlanDTO> list = ToList(SqlHelper.ExecuteDataTable(Fields + " where Id = @Id", SqlHelper.Param("@Id", id)));
            // Returns null when no plan has that Id.
            return list.Count > 0 ? list[0] : null;
        }

        public IList<SubcontractInStorePlanDTO> Query(SubcontractInStorePlanQueryCriteria criteria)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            // Where appends its conditions and fills parms in the same pass, so this list must be
            // the one handed to the query that uses the clause.
            string where = SubcontractQuery.Where(criteria.SupplierId, criteria.HouseCode, criteria.Status, criteria.BeginTime, criteria.EndTime, parms);
            return ToList(SqlHelper.ExecuteDataTable(Fields + where + " order by Id", parms.ToArray()));
        }

        public IList<SubcontractInStorePlanDTO> GetByProductId(string productId, string houseId)
        {
            // houseId is compared with HouseCode. A plan is listed once even if several of its
            // detail lines carry the product, because exists does not multiply rows.
            return ToList(SqlHelper.ExecuteDataTable(Fields + " where HouseCode = @HouseCode and exists (select 1 from SubcontractInStorePlanDetail d where d.InStorePlanId = p.Id and d.ProductId = @ProductId) order by Id",
                SqlHelper.Param("@HouseCode", houseId), SqlHelper.Param("@ProductId", productId)));
        }

        public IList<SubcontractInStorePlanDTO> GetByProductBarId(string productBarId, string houseId)
        {
            // Same filter as GetByProductId, but the match is on the detail's ProductBarId.
            return ToList(SqlHelper.ExecuteDataTable(Fields + " where HouseCode = @HouseCode and exists (select 1 from SubcontractInStorePlanDetail d where d.InStorePlanId = p.Id and d.ProductBarId = @ProductBarId) order by Id",
                SqlHelper.Param("@HouseCode", houseId), SqlHelper.Param("@ProductBarId", productBarId)));
        }

        /// <summary>
        /// 排程: 新建的计划转为已排程
        /// </summary>
        public void Confirm(string id, string operateBy)
        {
            // The Status = 0 guard turns the call into a silent no-op for plans already confirmed
            // or completed, and nothing is returned to show which case occurred.
            SqlHelper.ExecuteNonQuery("update SubcontractInStorePlan set Status = 1, OperateBy = @OperateBy, OperateTime = localtimestamp where Id = @Id and Status = 0",
                SqlHelper.Param("@Id", id), SqlHelper.Param("@OperateBy", operateBy));
        }

        public void Modify(SubcontractInStorePlanDTO dto)
        {
            // Applies whatever the current status is. Supplier and out form are not changed here.
            SqlHelper.ExecuteNonQuery("update SubcontractInStorePlan set HouseCode = @HouseCode, PlanDate = @PlanDate, Remark = @Remark, OperateBy = @OperateBy, OperateTime = localtimestamp where Id = @Id",
                SqlHelper.Param("@Id", dto.Id), SqlHelper.Param("@HouseCode", dto.HouseCode), SqlHelper.Param("@PlanDate", dto.PlanDate),
                SqlHelper.Param("@Remark", dto.Remark), SqlHelper.Param("@OperateBy", dto.OperateBy));
        }

        private static IList<SubcontractInStorePlanDTO> ToList(DataTable table)
        {
            List<SubcontractInStorePlanDTO> list = new List<SubcontractInStorePlanDTO>();
            foreach (DataRow row in table.Rows)
            {
                // A null PlanDate or OperateTime becomes DateTime.MinValue, the same value
                // SubcontractQuery treats as an unset date.
                list.Add(new SubcontractInStorePlanDTO
                {
                    Id = (string)row["Id"], SupplierId = (string)row["SupplierId"], HouseCode = (string)row["HouseCode"], OutFormId = row["OutFormId"] as string, Status = (int)row["Status"],
                    PlanDate = row["PlanDate"] == DBNull.Value ? DateTime.MinValue : (DateTime)row["PlanDate"], Remark = row["Remark"] as string,
                    CreateBy = (string)row["CreateBy"], CreateTime = (DateTime)row["CreateTime"],
                    OperateBy = row["OperateBy"] as string, OperateTime = row["OperateTime"] == DBNull.Value ? DateTime.MinValue : (DateTime)row["OperateTime"]
                });
            }
            return list;
        }
    }
}
