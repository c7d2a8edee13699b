/*
 * Reads and writes supplier return vouchers and their totals, mostly through SQL text built from
 * shared fragments. Heads supplies the header columns for the list and view queries. OutStockWhere
 * and OutStockParams are always used together, and UnpaidPurchase feeds both approval checks. A
 * voucher is created with a generated code, moves from status 0 to 1 in Confirm, and is then
 * posted out of stock by a database function that returns a result code. Empty strings, zero or
 * negative numbers in the search parameters switch the matching filter off.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL.Stock.Voucher
{
    /// <summary>
    /// 退供单 (退货给供应商)
    /// </summary>
    public class Backtrack
    {
        /// <summary>
        /// Both joins are left joins, so a voucher without a supplier or factory row is still
        /// listed. BackAddress takes the factory's return address first and falls back to the
        /// supplier's.
        /// </summary>
        private const string Heads = "select b.*, s.SupplierName, f.FactoryName, coalesce(f.BackAddress, s.ReturnAddress) as BackAddress from Backtrack b " +
            "left join Supplier s on s.SupplierID = b.SupplierID left join Factory f on f.FactoryID = b.FactoryID ";
        private const string ManagedBy = "(@EmployeeNo = '' or exists (select 1 from SupplierManager m where m.SupplierID = b.SupplierID and m.ManagerID = @EmployeeNo)) ";
        private const string OutStockWhere = "from Backtrack b join BacktrackDetail d on d.BacktrackCode = b.BacktrackCode left join Supplier s on s.SupplierID = b.SupplierID " +
            "where b.Status = 2 and b.AuditTime >= @Begin and b.AuditTime < @End and (@Code = '' or b.BacktrackCode = @Code) and (@HouseCode = '' or b.HouseCode = @HouseCode) " +
            "and (@ByPeople = '' or b.HouseAdmin = @ByPeople) and (@SupplierID = 0 or b.SupplierID = @SupplierID) and (@PayState < 0 or b.PayState = @PayState) " +
            "and (@BackType < 0 or coalesce(nullif(b.BacktrackType, ''), '0') = @BackType::varchar) and (@ContractCode = '' or b.ContractCode = @ContractCode) and " + ManagedBy;
        /// <summary>
        /// The fragment ends with "and ", so the caller appends one supplier predicate. It totals
        /// UnitPrice times Quality over audited (Status 2) purchases that are still unpaid
        /// (PayState 0), and coalesce returns 0 when nothing matches.
        /// </summary>
        private const string UnpaidPurchase = "select coalesce(sum(d.UnitPrice * d.Quality), 0) from Purchase p join PurchaseDetail d on d.PurchaseCode = p.PurchaseCode where p.Status = 2 and p.PayState = 0 and ";

        /// <summary>
        /// 退供单是否已出库
        /// </summary>
        public bool ExistsOutStock(string id)
        {
            // A voucher counts as posted only when its row has Status 2. An unknown code gives a
            // count of 0 and returns false.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from Backtrack where BacktrackCode = @Code and Status = 2", SqlHelper.Param("@Code", id))) > 0;
        }

        /// <summary>
        /// Calls the same serial function that Add runs inside its insert, with the same prefix and
        /// width, and returns its value as a string.
        /// </summary>
        public string CrtBacktrackCode(string houseCode)
        {
            return Convert.ToString(SqlHelper.ExecuteScalar("select VoucherSerialNumber_Get('TG', @HouseCode, 4)", SqlHelper.Param("@HouseCode", houseCode)));
        }

        /// <summary>
        /// Delegates with a null SupplierNameFanKu and an empty BacktrackType.
        /// </summary>
        public string Add(string houseCode, int supplierID, string remark, string maker, string contractCode, int status, string factoryID, string contractCodeFanKu, string supplierIDFanKu)
        {
            return Add(houseCode, supplierID, remark, maker, contractCode, status, factoryID, contractCodeFanKu, supplierIDFanKu, null, "");
        }

        public string Add(string houseCode, int supplierID, string remark, string maker, string contractCode, int status, string factoryID, string contractCodeFanKu, string supplierIDFanKu,
            string supplierNameFanKu, string backtrackType)
        {
            // The code is generated inside the insert and read back through returning, so no
            // separate call to CrtBacktrackCode is needed. An empty supplierIDFanKu is stored as
            // 0. A non-numeric value makes Convert.ToInt32 throw before anything is inserted.
            return Convert.ToString(SqlHelper.ExecuteScalar("insert into Backtrack(BacktrackCode, HouseCode, SupplierID, Remark, Maker, ContractCode, Status, FactoryID, ContractCodeFanKu, SupplierIDFanKu, SupplierNameFanKu, BacktrackType) " +
                "values (VoucherSerialNumber_Get('TG', @HouseCode, 4), @HouseCode, @SupplierID, @Remark, @Maker, @ContractCode, @Status, @FactoryID, @ContractCodeFanKu, @SupplierIDFanKu, @SupplierNameFanKu, @BacktrackType) returning BacktrackCode",
                SqlHelper.Param("@HouseCode", houseCode), SqlHelper.Param("@SupplierID", supplierID), SqlHelper.Param("@Remark", remark), SqlHelper.Param("@Maker", maker),
                SqlHelper.Param("@ContractCode", contractCode), SqlHelper.Param("@Status", status), SqlHelper.Param("@FactoryID", factoryID), SqlHelper.Param("@ContractCodeFanKu", contractCodeFanKu),
                SqlHelper.Param("@SupplierIDFanKu", string.IsNullOrEmpty(supplierIDFanKu) ? 0 : Convert.ToInt32(supplierIDFanKu)), SqlHelper.Param("@SupplierNameFanKu", supplierNameFanKu),
                SqlHelper.Param("@BacktrackType", backtrackType ?? "")));
        }

        public void Cancel(string backtrackCode)
        {
            // Only status 0 or 1 vouchers become -1. A posted or already cancelled voucher is left
            // unchanged, and the caller gets no sign of it.
            SqlHelper.ExecuteNonQuery("update Backtrack set Status = -1 where BacktrackCode = @Code and Status in (0, 1)", SqlHelper.Param("@Code", backtrackCode));
        }

        public void Confirm(string backtrackCode, string manager)
        {
            // Only moves a voucher from 0 to 1. PassTime takes the database server's local clock,
            // not the caller's.
            SqlHelper.ExecuteNonQuery("update Backtrack set Status = 1, Manager = @Manager, PassTime = localtimestamp where BacktrackCode = @Code and Status = 0",
                SqlHelper.Param("@Code", backtrackCode), SqlHelper.Param("@Manager", manager));
        }

        /// <summary>
        /// 出库: 返回 1 成功, 0 已提交过, -1/-2/-3 正品/待修品/残品库存不足
        /// </summary>
        public int Auditing(string backtrackCode, string houseAdmin)
        {
            // The whole stock check and posting happen in the database function. This method only
            // passes its integer result back.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select Backtrack_Audit(@Code, @HouseAdmin)", SqlHelper.Param("@Code", backtrackCode), SqlHelper.Param("@HouseAdmin", houseAdmin)));
        }

        public DataTable ListByStatus(int status, string employeeNo, List<string> houses)
        {
            // houses is converted to an array for any(@Houses), so a null list throws here. An
            // empty list matches no voucher.
            return SqlHelper.ExecuteDataTable(Heads + "where b.Status = @Status and b.HouseCode = any(@Houses) and " + ManagedBy + "order by b.BacktrackCode",
                SqlHelper.Param("@Status", status), SqlHelper.Param("@Houses", houses.ToArray()), SqlHelper.Param("@EmployeeNo", employeeNo ?? ""));
        }

        public DataTable ListByStatus1(int status, string employeeNo)
        {
            // Same as ListByStatus but without the warehouse filter.
            return SqlHelper.ExecuteDataTable(Heads + "where b.Status = @Status and " + ManagedBy + "order by b.BacktrackCode",
                SqlHelper.Param("@Status", status), SqlHelper.Param("@EmployeeNo", employeeNo ?? ""));
        }

        /// <summary>
        /// 已审核待出库的退供单明细 (库房在权限内或为指定库房)
        /// </summary>
        public DataTable GetConfirmedByStoreHouse1(string backtrackCode, List<string> arrHouse, string specialHouse)
        {
            // Returns one row per detail line. An empty code lists every confirmed voucher whose
            // warehouse is in the list or equals the special warehouse.
            return SqlHelper.ExecuteDataTable("select b.BacktrackCode, b.HouseCode, b.SupplierID, d.ProductCode, d.ProductName, d.Size, d.Quality, d.Broken, d.Unrepaired from Backtrack b " +
                "join BacktrackDetail d on d.BacktrackCode = b.BacktrackCode where b.Status = 1 and (@Code = '' or b.BacktrackCode = @Code) and (b.HouseCode = any(@Houses) or b.HouseCode = @Special) " +
                "order by b.BacktrackCode, d.ProductCode", ConfirmedParams(backtrackCode, arrHouse, specialHouse));
        }

        public DataTable GetConfirmedByStoreHouse(string backtrackCode, List<string> arrHouse, string specialHouse)
        {
            // Header-level version of the method above, filtered by the same parameters from
            // ConfirmedParams.
            return SqlHelper.ExecuteDataTable(Heads + "where b.Status = 1 and (@Code = '' or b.BacktrackCode = @Code) and (b.HouseCode = any(@Houses) or b.HouseCode = @Special) order by b.BacktrackCode",
                ConfirmedParams(backtrackCode, arrHouse, specialHouse));
        }

        public IDataReader View(string backtrackCode)
        {
            // Loads the row fully into a DataTable first, so the returned reader works over memory
            // and holds no database connection.
            return SqlHelper.ExecuteDataTable(Heads + "where b.BacktrackCode = @Code", SqlHelper.Param("@Code", backtrackCode)).CreateDataReader();
        }

        public DataSet SearchOutStock(string backtrackCode, string houseCode, string byPeople, int supplierId, string employeeNO, DateTime beginTime, DateTime endTime, int payState, int backType,
            string contractId, out int amount, out decimal sum)
        {
            // Both statements in the batch reuse this one parameter array.
            SqlParameter[] parms = OutStockParams(backtrackCode, houseCode, byPeople, supplierId, employeeNO, beginTime, endTime, payState, backType, contractId);
            // Sends two statements in one batch. The first groups detail lines per voucher and
            // adds Quality, Broken and Unrepaired into Amount and Money. The second repeats the
            // same filter without grouping to get grand totals.
            DataSet ds = SqlHelper.ExecuteDataSet("select b.BacktrackCode, b.HouseCode, b.SupplierID, max(s.SupplierName) as SupplierName, b.ContractCode, b.HouseAdmin, b.AuditTime, b.PayState, " +
                "sum(d.Quality + d.Broken + d.Unrepaired)::int as Amount, sum((d.Quality + d.Broken + d.Unrepaired) * d.UnitPrice) as Money " + OutStockWhere +
                "group by b.BacktrackCode order by b.BacktrackCode; select coalesce(sum(d.Quality + d.Broken + d.Unrepaired), 0)::int, coalesce(sum((d.Quality + d.Broken + d.Unrepaired) * d.UnitPrice), 0) " + OutStockWhere, parms);
            // The totals query always returns one row, because coalesce turns an empty match into
            // 0 and 0, so indexing Rows[0] cannot miss.
            amount = (int)ds.Tables[1].Rows[0][0];
            sum = (decimal)ds.Tables[1].Rows[0][1];
            // The totals table is dropped, so callers receive only the per-voucher list plus the
            // out values.
            ds.Tables.RemoveAt(1);
            return ds;
        }

        /// <summary>
        /// condition 为 " and ..." 条件 (b: 退供单, s: 供应商)
        /// </summary>
        public DataSet Search(string condition)
        {
            // "where 1=1" lets an empty condition list every voucher and lets each condition start
            // with "and".
            return SqlHelper.ExecuteDataSet(Heads + "where 1=1 " + condition + " order by b.BacktrackCode");
        }

        /// <summary>
        /// 退货金额超过该供应商未付的已入库货款时需审批
        /// </summary>
        public bool IsRequireRatify(int supplierId, decimal returnSum)
        {
            // The comparison is strict. With 1000 unpaid, a return of 1000 needs no approval and a
            // return of 1000.01 does.
            return returnSum > Convert.ToDecimal(SqlHelper.ExecuteScalar(UnpaidPurchase + "p.SupplierID = @SupplierID", SqlHelper.Param("@SupplierID", supplierId)));
        }

        /// <summary>
        /// 返库退供: 与以该供应商为目标供应商的未付货款相比
        /// </summary>
        public bool IsRequireRatifyFanKu(int supplierId, decimal returnSum)
        {
            // Same check, but it totals the unpaid purchases whose TargetSupplierID is this
            // supplier.
            return returnSum > Convert.ToDecimal(SqlHelper.ExecuteScalar(UnpaidPurchase + "p.TargetSupplierID = @SupplierID", SqlHelper.Param("@SupplierID", supplierId)));
        }

        public DataTable ExportDetail(string backtrackCode, string houseCode, string byPeople, int supplierID, string employeeNo, DateTime beginTime, DateTime endTime, int payState, int backType, string contractId)
        {
            // Column aliases become the export's headings. Each row is one detail line.
            return SqlHelper.ExecuteDataTable("select b.BacktrackCode as 退供单号, b.HouseCode as 仓库, s.SupplierName as 供应商, b.ContractCode as 合同号, b.AuditTime as 出库时间, d.ProductCode as 商品编号, " +
                "d.ProductName as 商品名称, d.Size as 尺码, d.Quality as 正品数, d.Broken as 残品数, d.Unrepaired as 待修数, d.UnitPrice as 单价 " + OutStockWhere + "order by b.BacktrackCode, d.ProductCode",
                OutStockParams(backtrackCode, houseCode, byPeople, supplierID, employeeNo, beginTime.Date, endTime.Date.AddDays(1), payState, backType, contractId));
        }

        /// <summary>
        /// 返回 1 成功, -1 已结算, -2 合同不对, -3 合同已结束
        /// </summary>
        public int UpdateContractCode(string backtrackCode, string newContractCode)
        {
            // The check runs once in CTE c. CTE u updates the contract code only when that result
            // is 1, and the statement returns c's result, so a failed check changes nothing. The
            // caller still sees why it failed.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("with c as (select Voucher_ContractCheck(PayState, SupplierID, @Contract) as Result from Backtrack where BacktrackCode = @Code), " +
                "u as (update Backtrack set ContractCode = @Contract where BacktrackCode = @Code and (select Result from c) = 1) select Result from c",
                SqlHelper.Param("@Code", backtrackCode), SqlHelper.Param("@Contract", newContractCode)));
        }

        public DataSet GetProductCodeByContractCode(string contractId)
        {
            // ClothesCode is preferred over ProductCode, and distinct folds repeats.
            return SqlHelper.ExecuteDataSet("select distinct coalesce(ClothesCode, ProductCode) as ProductCode from ContractPurchaseProject where ContractCode = @Code order by 1", SqlHelper.Param("@Code", contractId));
        }

        /// <summary>
        /// 返库合同: 取该合同实际入库的商品
        /// </summary>
        public DataSet GetProductCodeByFanKuContractCode(string contractId)
        {
            return SqlHelper.ExecuteDataSet("select distinct d.ProductCode from Purchase p join PurchaseDetail d on d.PurchaseCode = p.PurchaseCode where p.ContractCode = @Code and p.Status = 2 order by 1",
                SqlHelper.Param("@Code", contractId));
        }

        public DataSet GetUnitPriceByContractCodeClothesCode(string contractId, string clothesCode)
        {
            // A code may match either column. Several prices can come back, ordered by ID.
            return SqlHelper.ExecuteDataSet("select UnitPrice from ContractPurchaseProject where ContractCode = @Code and (ClothesCode = @ClothesCode or ProductCode = @ClothesCode) order by ID",
                SqlHelper.Param("@Code", contractId), SqlHelper.Param("@ClothesCode", clothesCode));
        }

        public DataSet GetUnitPriceByFankuContractCodeClothesCode(string contractId, string clothesCode)
        {
            // Only audited purchases count. The newest StoreTime comes first, so row 0 is the
            // latest price.
            return SqlHelper.ExecuteDataSet("select d.UnitPrice from Purchase p join PurchaseDetail d on d.PurchaseCode = p.PurchaseCode where p.ContractCode = @Code and p.Status = 2 and d.ProductCode = @ClothesCode order by p.StoreTime desc",
                SqlHelper.Param("@Code", contractId), SqlHelper.Param("@ClothesCode", clothesCode));
        }

        public decimal GetInTaxRateByContractCode(string contractId)
        {
            // Returns 0 when the contract does not exist or has no rate.
            return Convert.ToDecimal(SqlHelper.ExecuteScalar("select coalesce(max(InTaxRate), 0) from Contract where Code = @Code", SqlHelper.Param("@Code", contractId)));
        }

        /// <summary>
        /// 返库合同: 取该合同入库明细的税率
        /// </summary>
        public decimal GetInTaxRateByFanKuContractCode(string contractId)
        {
            // Takes the highest TaxRate among the contract's purchase details, or 0 if there are
            // none.
            return Convert.ToDecimal(SqlHelper.ExecuteScalar("select coalesce(max(d.TaxRate), 0) from Purchase p join PurchaseDetail d on d.PurchaseCode = p.PurchaseCode where p.ContractCode = @Code",
                SqlHelper.Param("@Code", contractId)));
        }

        private static SqlParameter[] ConfirmedParams(string backtrackCode, List<string> arrHouse, string specialHouse)
        {
            // Null arguments become empty values. An empty code turns the code filter off, and an
            // empty warehouse list leaves only the special warehouse able to match.
            return new SqlParameter[] { SqlHelper.Param("@Code", backtrackCode ?? ""), SqlHelper.Param("@Houses", (arrHouse ?? new List<string>()).ToArray()), SqlHelper.Param("@Special", specialHouse ?? "") };
        }

        private static SqlParameter[] OutStockParams(string backtrackCode, string houseCode, string byPeople, int supplierId, string employeeNo, DateTime beginTime, DateTime endTime, int payState, int backType, string contractId)
        {
            // Nulls become empty strings, which the OutStockWhere filters treat as "no filter".
            // Numeric filters are passed as given, so the caller chooses 0 or a negative value to
            // disable them.
            return new SqlParameter[] { SqlHelper.Param("@Code", backtrackCode ?? ""), SqlHelper.Param("@HouseCode", houseCode ?? ""), SqlHelper.Param("@ByPeople", byPeople ?? ""),
                SqlHelper.Param("@SupplierID", supplierId), SqlHelper.Param("@EmployeeNo", employeeNo ?? ""), SqlHelper.Param("@Begin", beginTime), SqlHelper.Param("@End", endTime),
                SqlHelper.Param("@PayState", payState), SqlHelper.Param("@BackType", backType), SqlHelper.Param("@ContractCode", contractId ?? "") };
        }
    }
}
