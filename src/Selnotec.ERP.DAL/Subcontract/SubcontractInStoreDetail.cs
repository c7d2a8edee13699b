/*
 * Persists and queries the detail lines of subcontract in-store forms. Each line records a product
 * amount received against an in-store plan and an out form. Create inserts a single line.
 * MultiInStroe, in one SQL statement, creates a new in-store form and its detail line, and sets
 * the plan to status 2 once the running total reaches the target. Params builds the parameter set
 * shared by both inserts, and ToList maps rows selected through Fields into DTOs. The aggregate
 * reads summarize amounts and codes across every stored line.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Selnotec.Services.Logistics.Subcontract.DTO;

namespace Selnotec.ERP.DAL.Subcontract
{
    /// <summary>
    /// 委外入库单明细
    /// </summary>
    public class SubcontractInStoreDetail
    {
        /// <summary>
        /// This column list is shared by every Get query, and ToList reads exactly these columns,
        /// so adding or removing one needs a matching change there.
        /// </summary>
        private const string Fields = "select Id, InStoreFormId, InStorePlanId, OutFormId, OutProductId, ProductId, ProductCode, Amount, CreateBy from SubcontractInStoreDetail";

        public long Create(SubcontractInStoreDetailDTO dto)
        {
            // Here CreateBy is taken from the DTO itself, whereas MultiInStroe passes the operator
            // in that slot.
            dto.Id = Convert.ToInt64(SqlHelper.ExecuteScalar("insert into SubcontractInStoreDetail(InStoreFormId, InStorePlanId, OutFormId, OutProductId, ProductId, ProductCode, Amount, CreateBy) values(@InStoreFormId, @InStorePlanId, @OutFormId, @OutProductId, @ProductId, @ProductCode, @Amount, @CreateBy) returning Id",
                Params(dto, dto.CreateBy)));
            return dto.Id;
        }

        /// <summary>
        /// 各商品已入库数量
        /// </summary>
        public Dictionary<string, int> GetAllProductAmount()
        {
            Dictionary<string, int> amounts = new Dictionary<string, int>();
            // Sums across all lines regardless of form or plan. For example, two lines of 30 and
            // 20 for one product give a single entry of 50. The sum may come back as a wider
            // numeric type than the column, hence Convert.ToInt32 rather than a cast.
            foreach (DataRow row in SqlHelper.ExecuteDataTable("select ProductId, sum(Amount) as Amount from SubcontractInStoreDetail group by ProductId").Rows)
            {
                // Group by makes each ProductId appear once, so the indexer never overwrites an
                // earlier entry.
                amounts[(string)row["ProductId"]] = Convert.ToInt32(row["Amount"]);
            }
            return amounts;
        }

        public IList<string> GetAllProductCodes()
        {
            List<string> codes = new List<string>();
            // Nulls are excluded before distinct, so the list holds each non-null code once,
            // sorted.
            foreach (DataRow row in SqlHelper.ExecuteDataTable("select distinct ProductCode from SubcontractInStoreDetail where ProductCode is not null order by ProductCode").Rows)
            {
                codes.Add((string)row["ProductCode"]);
            }
            return codes;
        }

        public IList<SubcontractInStoreDetailDTO> GetByInStoreFormId(string inStoreFormId)
        {
            // The three lookups below share Fields and ToList and return lines in Id order. Each
            // returns an empty list when nothing matches.
            return ToList(SqlHelper.ExecuteDataTable(Fields + " where InStoreFormId = @Id order by Id", SqlHelper.Param("@Id", inStoreFormId)));
        }

        public IList<SubcontractInStoreDetailDTO> GetByInStorePlanId(string inStorePlanId)
        {
            return ToList(SqlHelper.ExecuteDataTable(Fields + " where InStorePlanId = @Id order by Id", SqlHelper.Param("@Id", inStorePlanId)));
        }

        public IList<SubcontractInStoreDetailDTO> GetByOutFormIdAndOutProductId(string outFormId, string outProductId)
        {
            return ToList(SqlHelper.ExecuteDataTable(Fields + " where OutFormId = @OutFormId and OutProductId = @OutProductId order by Id",
                SqlHelper.Param("@OutFormId", outFormId), SqlHelper.Param("@OutProductId", outProductId)));
        }

        public IList<SubcontractInStoreDetailDTO> GetByProductId(string productId)
        {
            return ToList(SqlHelper.ExecuteDataTable(Fields + " where ProductId = @Id order by Id", SqlHelper.Param("@Id", productId)));
        }

        /// <summary>
        /// 多次入库: 一次生成入库单和明细; 计划累计入库数达到 totalAmount 时计划完成
        /// </summary>
        public bool MultiInStroe(SubcontractInStoreDetailDTO model, string houseCode, string oper, int totalAmount)
        {
            // Starts from the same parameters as Create, with oper bound to @CreateBy, and then
            // adds the warehouse and target total used only by this statement.
            List<SqlParameter> parms = new List<SqlParameter>(Params(model, oper));
            parms.Add(SqlHelper.Param("@HouseCode", houseCode));
            parms.Add(SqlHelper.Param("@TotalAmount", totalAmount));
            // f inserts the form with an Id made of 'SI', the date as YYYYMMDD and the next
            // SubcontractSeq value zero-padded to six digits. d inserts the detail line under that
            // Id, and p sets the plan to status 2. All parts of a PostgreSQL data-modifying
            // statement see the same snapshot, so p's sum cannot see d's new row; that is why d's
            // Amount is added explicitly. Example: earlier lines totalling 60 plus this 40 against
            // a total of 100 gives 100 >= 100, so the plan changes. With a total of 120 only the
            // form and line are written.
            DataTable table = SqlHelper.ExecuteDataTable(
                "with f as (insert into SubcontractInStoreForm(Id, InStorePlanId, OutFormId, HouseCode, CreateBy) values('SI' || to_char(localtimestamp, 'YYYYMMDD') || lpad(nextval('SubcontractSeq')::text, 6, '0'), @InStorePlanId, @OutFormId, @HouseCode, @CreateBy) returning Id), " +
                "d as (insert into SubcontractInStoreDetail(InStoreFormId, InStorePlanId, OutFormId, OutProductId, ProductId, ProductCode, Amount, CreateBy) select Id, @InStorePlanId, @OutFormId, @OutProductId, @ProductId, @ProductCode, @Amount, @CreateBy from f returning Id, InStoreFormId, Amount), " +
                "p as (update SubcontractInStorePlan set Status = 2, OperateBy = @CreateBy, OperateTime = localtimestamp where Id = @InStorePlanId " +
                "and (select coalesce(sum(Amount), 0) from SubcontractInStoreDetail where InStorePlanId = @InStorePlanId) + (select Amount from d) >= @TotalAmount returning Id) " +
                "select Id, InStoreFormId from d", parms.ToArray());
            // The final select returns the row inserted by d. With no row back, the model keeps
            // its previous Id and form number and the caller gets false.
            if (table.Rows.Count == 0)
            {
                return false;
            }
            // Copies the generated detail Id and the new form number back onto the caller's model.
            model.Id = (long)table.Rows[0]["Id"];
            model.InStoreFormId = (string)table.Rows[0]["InStoreFormId"];
            return true;
        }

        /// <summary>
        /// Names must match the placeholders in both insert statements. createBy is a separate
        /// argument so each caller can choose which user is recorded.
        /// </summary>
        private static SqlParameter[] Params(SubcontractInStoreDetailDTO dto, string createBy)
        {
            return new SqlParameter[] { SqlHelper.Param("@InStoreFormId", dto.InStoreFormId), SqlHelper.Param("@InStorePlanId", dto.InStorePlanId), SqlHelper.Param("@OutFormId", dto.OutFormId),
                SqlHelper.Param("@OutProductId", dto.OutProductId), SqlHelper.Param("@ProductId", dto.ProductId), SqlHelper.Param("@ProductCode", dto.ProductCode),
                SqlHelper.Param("@Amount", dto.Amount), SqlHelper.Param("@CreateBy", createBy) };
        }

        private static IList<SubcontractInStoreDetailDTO> ToList(DataTable table)
        {
            List<SubcontractInStoreDetailDTO> list = new List<SubcontractInStoreDetailDTO>();
            foreach (DataRow row in table.Rows)
            {
                // The directly cast columns must be non-null. Columns read with as string map a
                // database null to a null property.
                list.Add(new SubcontractInStoreDetailDTO
                {
                    Id = (long)row["Id"], InStoreFormId = (string)row["InStoreFormId"], InStorePlanId = row["InStorePlanId"] as string, OutFormId = row["OutFormId"] as string,
                    OutProductId = row["OutProductId"] as string, ProductId = (string)row["ProductId"], ProductCode = row["ProductCode"] as string, Amount = (int)row["Amount"], CreateBy = row["CreateBy"] as string
                });
            }
            return list;
        }
    }
}
