/*
 * Writes and reads subcontract in-store form headers in SubcontractInStoreForm. Create has the
 * database build the id and writes it back into the given DTO. The list queries share the Fields
 * column list and the ToList mapping. One method instead sums amounts from
 * SubcontractInStoreDetail.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Selnotec.Services.Logistics.Subcontract.DTO;

namespace Selnotec.ERP.DAL.Subcontract
{
    /// <summary>
    /// 委外入库单
    /// </summary>
    public class SubcontractInStoreForm
    {
        /// <summary>
        /// ToList reads each of these columns by name, so the two must be changed together.
        /// </summary>
        private const string Fields = "select Id, InStorePlanId, OutFormId, HouseCode, CreateBy, CreateTime from SubcontractInStoreForm";

        public string Create(SubcontractInStoreFormDTO dto)
        {
            // The id is built in SQL as SI, then the current date as YYYYMMDD, then the next
            // SubcontractSeq value left-padded with zeros to six characters; for example, sequence
            // value 42 gives SI, the eight date digits, and 000042.
            dto.Id = Convert.ToString(SqlHelper.ExecuteScalar("insert into SubcontractInStoreForm(Id, InStorePlanId, OutFormId, HouseCode, CreateBy) values('SI' || to_char(localtimestamp, 'YYYYMMDD') || lpad(nextval('SubcontractSeq')::text, 6, '0'), @InStorePlanId, @OutFormId, @HouseCode, @CreateBy) returning Id",
                SqlHelper.Param("@InStorePlanId", dto.InStorePlanId), SqlHelper.Param("@OutFormId", dto.OutFormId), SqlHelper.Param("@HouseCode", dto.HouseCode), SqlHelper.Param("@CreateBy", dto.CreateBy)));
            return dto.Id;
        }

        public IList<SubcontractInStoreFormDTO> GetByInStorePlanIdAndOutFormId(string inStorePlanId, string outFormId)
        {
            return ToList(SqlHelper.ExecuteDataTable(Fields + " where InStorePlanId = @InStorePlanId and OutFormId = @OutFormId order by Id",
                SqlHelper.Param("@InStorePlanId", inStorePlanId), SqlHelper.Param("@OutFormId", outFormId)));
        }

        public IList<SubcontractInStoreFormDTO> GetByInStorePlanId(string inStorePlanId)
        {
            return ToList(SqlHelper.ExecuteDataTable(Fields + " where InStorePlanId = @InStorePlanId order by Id", SqlHelper.Param("@InStorePlanId", inStorePlanId)));
        }

        public int GetInStoreAmountByOutFormIdAndOutProductId(string outFormId, string outProductId)
        {
            // With no matching detail rows the sum is null, and coalesce turns it into 0.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select coalesce(sum(Amount), 0) from SubcontractInStoreDetail where OutFormId = @OutFormId and OutProductId = @OutProductId",
                SqlHelper.Param("@OutFormId", outFormId), SqlHelper.Param("@OutProductId", outProductId)));
        }

        public IList<SubcontractInStoreFormDTO> GetAllInStoreForm()
        {
            return ToList(SqlHelper.ExecuteDataTable(Fields + " order by Id"));
        }

        /// <summary>
        /// Id and CreateTime use direct casts, so a null in either throws; the other columns use as
        /// and become null on DBNull.
        /// </summary>
        private static IList<SubcontractInStoreFormDTO> ToList(DataTable table)
        {
            List<SubcontractInStoreFormDTO> list = new List<SubcontractInStoreFormDTO>();
            foreach (DataRow row in table.Rows)
            {
                list.Add(new SubcontractInStoreFormDTO
                {
                    Id = (string)row["Id"], InStorePlanId = row["InStorePlanId"] as string, OutFormId = row["OutFormId"] as string,
                    HouseCode = row["HouseCode"] as string, CreateBy = row["CreateBy"] as string, CreateTime = (DateTime)row["CreateTime"]
                });
            }
            return list;
        }
    }
}
