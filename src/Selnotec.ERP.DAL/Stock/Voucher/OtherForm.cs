/*
 * Data access for other in/out vouchers: OtherForm heads, OtherFormDetail lines and their
 * OtherType. Create flattens the model's detail list into parallel arrays for the OtherForm_Create
 * function, and Execute is left to OtherForm_Execute. The remaining status changes are plain
 * updates guarded by the current status, so a call on a voucher in another status changes nothing.
 * Search, SearchDetail and SumDetail share the WHERE filter and Params, where an empty string or
 * zero switches a filter off. View rebuilds a model voucher from the HEAD row plus GetDetail.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Selnotec.ERP.Model.Stock.Voucher;

namespace Selnotec.ERP.DAL.Stock.Voucher
{
    /// <summary>
    /// 其它出入库单: Status 0 制单 1 已审核 2 已执行 -1 取消
    /// </summary>
    public class OtherForm
    {
        /// <summary>
        /// Ends with a space so callers can append "where ..." directly; the inner join drops forms
        /// whose TypeID has no OtherType row.
        /// </summary>
        private const string HEAD = "select f.OtherCode, f.HouseCode, f.TypeID, t.TypeName, t.IOFlag, f.ForOrder, f.Maker, f.CreateTime, f.Auditer, f.AuditTime, f.Executer, f.ExecuteTime, f.Remark, f.Status " +
            "from OtherForm f join OtherType t on t.TypeID = f.TypeID ";
        private const string WHERE = " f.CreateTime between @Begin and @End and (@Code = '' or f.OtherCode = @Code) and (@HouseCode = '' or f.HouseCode = @HouseCode) and (@TypeID = 0 or f.TypeID = @TypeID)";

        /// <summary>
        /// 建单, 成功时回填单号
        /// </summary>
        public int Create(OtherVoucher ov)
        {
            // The five arrays are index-aligned: element i of each comes from Details[i]. With no
            // details every array is empty.
            int count = ov.Details.Count;
            string[] products = new string[count], names = new string[count], sizes = new string[count];
            int[] amounts = new int[count], types = new int[count];
            for (int i = 0; i < count; i++)
            {
                products[i] = ov.Details[i].ProductCode;
                names[i] = ov.Details[i].ProductName;
                sizes[i] = ov.Details[i].Size;
                amounts[i] = ov.Details[i].Amount;
                types[i] = ov.Details[i].ProductType;
            }
            // Rows[0] expects the function to return exactly one row.
            DataRow row = SqlHelper.ExecuteDataTable("select result, code from OtherForm_Create(@HouseCode, @TypeID, @ForOrder, @Maker, @Remark, @Products, @Names, @Sizes, @Amounts, @Types)",
                SqlHelper.Param("@HouseCode", ov.HouseCode), SqlHelper.Param("@TypeID", ov.TypeID), SqlHelper.Param("@ForOrder", ov.ForOrder), SqlHelper.Param("@Maker", ov.Maker),
                SqlHelper.Param("@Remark", ov.Remark), SqlHelper.Param("@Products", products), SqlHelper.Param("@Names", names), SqlHelper.Param("@Sizes", sizes),
                SqlHelper.Param("@Amounts", amounts), SqlHelper.Param("@Types", types)).Rows[0];
            // The code is written back into ov before result is returned, whatever result holds.
            ov.OtherCode = Convert.ToString(row["code"]);
            return Convert.ToInt32(row["result"]);
        }

        public void Cancel(string otherCode)
        {
            // Executed (2) and already cancelled (-1) forms are left alone, and nothing reports
            // whether a row changed.
            SqlHelper.ExecuteNonQuery("update OtherForm set Status = -1 where OtherCode = @Code and Status in (0, 1)", SqlHelper.Param("@Code", otherCode));
        }

        public DataSet GetOtherTpyeByHouseCode(string houseCode)
        {
            // Types with a null HouseType apply to every house; the others only when they match
            // the house's HouseType. For an unknown house code the subquery yields null, so only
            // the null-HouseType types come back.
            return SqlHelper.ExecuteDataSet("select t.TypeID, t.TypeName, t.IOFlag, t.NeedForOrder from OtherType t where t.HouseType is null " +
                "or t.HouseType = (select HouseType from Storehouse where HouseCode = @HouseCode) order by t.TypeID", SqlHelper.Param("@HouseCode", houseCode));
        }

        public OtherVoucher View(string otherCode)
        {
            DataTable table = SqlHelper.ExecuteDataTable(HEAD + "where f.OtherCode = @Code", SqlHelper.Param("@Code", otherCode));
            // No head row gives null rather than an empty voucher.
            if (table.Rows.Count == 0)
            {
                return null;
            }
            DataRow row = table.Rows[0];
            // The direct casts need each listed column to hold a value; a database null would
            // throw InvalidCastException.
            OtherVoucher ov = new OtherVoucher
            {
                OtherCode = (string)row["OtherCode"], HouseCode = (string)row["HouseCode"], TypeID = (int)row["TypeID"], TypeName = (string)row["TypeName"],
                ForOrder = (string)row["ForOrder"], Maker = (string)row["Maker"], CreateTime = (DateTime)row["CreateTime"], Auditer = (string)row["Auditer"],
                Executer = (string)row["Executer"], Remark = (string)row["Remark"], Status = (int)row["Status"]
            };
            // Lines come from a second query, in GetDetail's product code and type order.
            foreach (DataRow detail in GetDetail(otherCode).Tables[0].Rows)
            {
                ov.Details.Add(new OtherVoucherDetail { ProductCode = (string)detail["ProductCode"], ProductName = (string)detail["ProductName"], Size = (string)detail["Size"],
                    Amount = (int)detail["Amount"], ProductType = (int)detail["ProductType"] });
            }
            return ov;
        }

        public DataSet Paging(string condition, int pageSize, int pageNo, out int records, out int pages)
        {
            // condition is appended verbatim after "1 = 1 ", so it has to start with "and" and use
            // the f and t aliases.
            return SqlHelper.Paging("f.OtherCode, f.HouseCode, f.TypeID, t.TypeName, f.ForOrder, f.Maker, f.CreateTime, f.Status", "OtherForm f join OtherType t on t.TypeID = f.TypeID",
                "1 = 1 " + condition, "order by f.OtherCode desc", pageSize, pageNo, out records, out pages);
        }

        public void Aduit(string otherCode, string aduiter)
        {
            // Only a form still at status 0 moves to 1; the auditor and database local time are
            // stamped in the same update.
            SqlHelper.ExecuteNonQuery("update OtherForm set Status = 1, Auditer = @Auditer, AuditTime = localtimestamp where OtherCode = @Code and Status = 0",
                SqlHelper.Param("@Code", otherCode), SqlHelper.Param("@Auditer", aduiter));
        }

        public int Execute(string otherCode, string executer)
        {
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select OtherForm_Execute(@Code, @Executer)", SqlHelper.Param("@Code", otherCode), SqlHelper.Param("@Executer", executer)));
        }

        public DataSet GetDetail(string otherCode)
        {
            return SqlHelper.ExecuteDataSet("select OtherCode, ProductCode, ProductName, Size, Amount, ProductType from OtherFormDetail where OtherCode = @Code order by ProductCode, ProductType",
                SqlHelper.Param("@Code", otherCode));
        }

        /// <summary>
        /// 打印明细: 带库房、类型和货位
        /// </summary>
        public DataSet GetPrintDetail(string otherCode)
        {
            // Pos takes BrokenPos for ProductType 2 and QualityPos for every other type. Lines
            // with no Storage row or a null position get '', so they sort ahead of lines with a
            // real position.
            return SqlHelper.ExecuteDataSet("select f.OtherCode, h.HouseName, t.TypeName, d.ProductCode, d.ProductName, d.Size, d.Amount, d.ProductType, " +
                "coalesce(case when d.ProductType = 2 then s.BrokenPos else s.QualityPos end, '') Pos from OtherFormDetail d join OtherForm f on f.OtherCode = d.OtherCode " +
                "join OtherType t on t.TypeID = f.TypeID join Storehouse h on h.HouseCode = f.HouseCode left join Storage s on s.HouseCode = f.HouseCode and s.ProductCode = d.ProductCode " +
                "where d.OtherCode = @Code order by Pos, d.ProductCode", SqlHelper.Param("@Code", otherCode));
        }

        public DataSet Search(string otherCode, string houseCode, int typeID, DateTime begin, DateTime end, string productCode, bool isRepairing)
        {
            // A form matches only when at least one of its lines passes both the product filter
            // and the repair filter. With isRepairing false the type test is off; with true only
            // lines of ProductType 3 or 4 count. One head row is returned per form.
            return SqlHelper.ExecuteDataSet(HEAD + "where" + WHERE + " and exists (select 1 from OtherFormDetail d where d.OtherCode = f.OtherCode " +
                "and (@ProductCode = '' or d.ProductCode = @ProductCode) and (not @Repairing or d.ProductType in (3, 4))) order by f.OtherCode",
                Params(otherCode, houseCode, typeID, begin, end, productCode, SqlHelper.Param("@Repairing", isRepairing)));
        }

        public DataSet SearchDetail(string otherCode, string houseCode, int typeID, DateTime begin, DateTime end, string productCode)
        {
            // One row per matching line, so a form appears once for each of its lines that passes
            // the product filter.
            return SqlHelper.ExecuteDataSet("select f.OtherCode, f.HouseCode, t.TypeName, f.CreateTime, f.Status, d.ProductCode, d.ProductName, d.Size, d.Amount, d.ProductType " +
                "from OtherForm f join OtherType t on t.TypeID = f.TypeID join OtherFormDetail d on d.OtherCode = f.OtherCode where" + WHERE +
                " and (@ProductCode = '' or d.ProductCode = @ProductCode) order by f.OtherCode, d.ProductCode", Params(otherCode, houseCode, typeID, begin, end, productCode));
        }

        /// <summary>
        /// 按商品汇总入库和出库数量(不含取消的单据)
        /// </summary>
        public DataSet SumDetail(string otherCode, string houseCode, int typeID, DateTime begin, DateTime end, string productCode)
        {
            // Lines of types with IOFlag above zero count as in and below zero as out; IOFlag 0
            // adds to neither. Example: lines of 5 in and 3 out for one product give InAmount 5,
            // OutAmount 3. max picks one name when lines disagree.
            return SqlHelper.ExecuteDataSet("select d.ProductCode, max(d.ProductName) ProductName, sum(case when t.IOFlag > 0 then d.Amount else 0 end) InAmount, " +
                "sum(case when t.IOFlag < 0 then d.Amount else 0 end) OutAmount from OtherForm f join OtherType t on t.TypeID = f.TypeID join OtherFormDetail d on d.OtherCode = f.OtherCode " +
                "where" + WHERE + " and f.Status <> -1 and (@ProductCode = '' or d.ProductCode = @ProductCode) group by d.ProductCode order by d.ProductCode",
                Params(otherCode, houseCode, typeID, begin, end, productCode));
        }

        private static SqlParameter[] Params(string otherCode, string houseCode, int typeID, DateTime begin, DateTime end, string productCode, params SqlParameter[] more)
        {
            SqlParameter[] parms = new SqlParameter[6 + more.Length];
            parms[0] = SqlHelper.Param("@Code", otherCode ?? "");
            parms[1] = SqlHelper.Param("@HouseCode", houseCode ?? "");
            parms[2] = SqlHelper.Param("@TypeID", typeID);
            parms[3] = SqlHelper.Param("@Begin", begin);
            parms[4] = SqlHelper.Param("@End", end);
            parms[5] = SqlHelper.Param("@ProductCode", productCode ?? "");
            // Extra parameters follow the six fixed ones: Search adds @Repairing, SearchDetail and
            // SumDetail add none.
            more.CopyTo(parms, 6);
            return parms;
        }
    }
}
