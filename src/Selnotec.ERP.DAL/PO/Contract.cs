/*
 * Data access for purchase contracts and the records hung off them: purchase and pay plans,
 * payment terms and their collections, prepayments, payment records, purchase-plan links,
 * assurance money and payment notices. All of it runs as parameterized SQL through SqlHelper.
 * Create, Update, AddPrepay, InsertTermGathering and UpdatePlan run their statements inside a unit
 * of work from Work() and call Complete only after every statement has returned. The Read helpers
 * cast result columns straight into model objects. Settlement methods move Status or SettleStatus
 * one step and touch only rows in the expected prior state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Selnotec.Common;
using Selnotec.Domain.Repository;
using Selnotec.ERP.Model;
using Selnotec.ERP.Model.PO;

namespace Selnotec.ERP.DAL.PO
{
    /// <summary>
    /// 采购合同 (RatifyStatus: EnumRatifyFlag; ExecuteStatus: ContractExecuteStatus)
    /// </summary>
    public class Contract
    {
        /// <summary>
        /// Shared select prefixes. Each ends with a space so callers can append a where clause
        /// directly. The inner join with Supplier drops any contract whose supplier row is missing.
        /// </summary>
        private const string ContractFields = "select c.Code, c.SupplierID, s.SupplierName, c.TotalMoney, c.PrePayMoney, c.BalanceMode, c.InTaxRate, c.Freight, c.PurchasePlanId, c.RatifyStatus, " +
            "c.ExecuteStatus, c.IsClosed, c.Recorder, c.CreateTime, c.Remarks from Contract c join Supplier s on s.SupplierID = c.SupplierID ";
        /// <summary>
        /// The join brings in the contract's SupplierID, which ReadPrepays needs to build each
        /// ContractInfo.
        /// </summary>
        private const string PrepayFields = "select d.ID, d.ContractCode, c.SupplierID, d.Type, d.Money, d.Oper, d.SerialNo, d.Remarks, d.Status, d.PayInfoId, d.RecordTime from PrePayDetail d join Contract c on c.Code = d.ContractCode ";
        /// <summary>
        /// Inner join with TermDict: a term whose TermId has no dictionary row never appears in any
        /// term query.
        /// </summary>
        private const string TermFields = "select t.ID, t.ContractCode, t.TermId, k.Name as TermName, t.ShouldMoney, t.AlreadyMoney, t.PayDate, t.RatifyFlag from ContractTermDetail t join TermDict k on k.ID = t.TermId ";
        /// <summary>
        /// ReadPurchases expects exactly these columns.
        /// </summary>
        private const string PurchaseFields = "select d.PurchaseCode, d.ProductCode, d.ClothesCode, d.ProductName, d.UnitPrice, d.Amount, p.PurchaseTime from Purchase p join PurchaseDetail d on d.PurchaseCode = p.PurchaseCode ";

        /// <summary>
        /// Resolves the factory registered as adoNetUnitOfWorkFactory and opens a unit of work with
        /// the default definition. Callers dispose it through using and call Complete as their last
        /// step.
        /// </summary>
        private static IUnitOfWork Work()
        {
            return ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition);
        }

        public bool Exists(string contractCode)
        {
            // True when one or more contracts have exactly this code.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from Contract where Code = @Code", SqlHelper.Param("@Code", contractCode))) > 0;
        }

        #region 合同
        /// <summary>
        /// 合同编号为空时生成 HT + 日期 + 流水号; 采购计划中对应的 SKU 记到本合同下
        /// </summary>
        public void Create(ContractInfo contract)
        {
            // The contract insert, details, terms, plan linking and log line all run before
            // Complete. An exception at any step means Complete is never called.
            using (IUnitOfWork work = Work())
            {
                // nullif turns an empty Code into null, so coalesce builds 'HT', the YYYYMMDD date
                // and a five-digit ContractNo sequence value; sequence value 7 gives 'HT', the
                // date, then '00007'. A non-empty Code is stored as given. The stored code comes
                // back through returning and is written onto the contract, so every later insert
                // uses it.
                contract.Code = (string)SqlHelper.ExecuteScalar("insert into Contract(Code, SupplierID, TotalMoney, PrePayMoney, BalanceMode, InTaxRate, Freight, PurchasePlanId, Recorder, Remarks) " +
                    "values(coalesce(nullif(@Code, ''), 'HT' || to_char(getdate(), 'YYYYMMDD') || lpad(nextval('ContractNo')::text, 5, '0')), @SupplierID, @TotalMoney, @PrePayMoney, @BalanceMode, @InTaxRate, @Freight, @PurchasePlanId, @Recorder, @Remarks) returning Code",
                    ContractParams(contract));
                // Must run before the plan update below, because that update's subquery reads this
                // contract's ContractPurchaseProject rows.
                InsertDetails(contract);
                // Terms are optional. Each inserted term gets its new ID and the contract code
                // written back onto the object.
                if (contract.Terms != null)
                {
                    foreach (ContractTermDetailInfo t in contract.Terms)
                    {
                        t.ID = Convert.ToInt32(SqlHelper.ExecuteScalar("insert into ContractTermDetail(ContractCode, TermId, ShouldMoney, PayDate) values(@ContractCode, @TermId, @ShouldMoney, @PayDate) returning ID",
                            SqlHelper.Param("@ContractCode", contract.Code), SqlHelper.Param("@TermId", t.TermId), SqlHelper.Param("@ShouldMoney", t.ShouldMoney), SqlHelper.Param("@PayDate", t.PayDate)));
                        t.ContractCode = contract.Code;
                    }
                }
                // Links plan rows that belong to no contract yet and whose ClothesCode appears in
                // this contract's purchase projects. Rows already linked to another contract stay
                // as they are.
                SqlHelper.ExecuteNonQuery("update PurchasePlanDetail set ContractCode = @Code where PlanId = @PlanId and ContractCode is null and ClothesCode in (select ClothesCode from ContractPurchaseProject where ContractCode = @Code)",
                    SqlHelper.Param("@Code", contract.Code), SqlHelper.Param("@PlanId", contract.PurchasePlanId));
                WriteLog(contract.Code, contract.Recorder, "新建合同");
                work.Complete();
            }
        }

        /// <summary>
        /// 修改合同主体, 重写采购计划和付款计划
        /// </summary>
        public void Update(ContractInfo contract)
        {
            // Unlike Create, this leaves terms, Recorder, the contract log and PurchasePlanDetail
            // links untouched.
            using (IUnitOfWork work = Work())
            {
                // One command updates the header and deletes every purchase and pay project of the
                // contract. InsertDetails then reinserts them from the object, so their IDs change
                // on every update.
                SqlHelper.ExecuteNonQuery("update Contract set SupplierID = @SupplierID, TotalMoney = @TotalMoney, PrePayMoney = @PrePayMoney, BalanceMode = @BalanceMode, InTaxRate = @InTaxRate, " +
                    "Freight = @Freight, PurchasePlanId = @PurchasePlanId, Remarks = @Remarks where Code = @Code; " +
                    "delete from ContractPurchaseProject where ContractCode = @Code; delete from ContractPayProject where ContractCode = @Code", ContractParams(contract));
                InsertDetails(contract);
                work.Complete();
            }
        }

        /// <summary>
        /// Writes the purchase projects and pay projects of a contract whose Code is already set,
        /// storing each new ID on its object. PurchaseProject is iterated without a null check, so
        /// it must be non-null; a null PayProject is skipped.
        /// </summary>
        private static void InsertDetails(ContractInfo contract)
        {
            foreach (ContractPurchaseProjectInfo p in contract.PurchaseProject)
            {
                // The ID comes from the insert's returning clause.
                p.ID = InsertPurchaseProject(contract.Code, p);
            }
            if (contract.PayProject != null)
            {
                foreach (ContractPayProjectInfo p in contract.PayProject)
                {
                    p.ID = Convert.ToInt32(SqlHelper.ExecuteScalar("insert into ContractPayProject(ContractCode, PayTypeId, ShouldPayMoney, PayDate, Remarks) values(@ContractCode, @PayTypeId, @ShouldPayMoney, @PayDate, @Remarks) returning ID",
                        SqlHelper.Param("@ContractCode", contract.Code), SqlHelper.Param("@PayTypeId", p.PayTypeId), SqlHelper.Param("@ShouldPayMoney", p.ShouldPayMoney),
                        SqlHelper.Param("@PayDate", p.PayDate), SqlHelper.Param("@Remarks", p.Remarks)));
                }
            }
        }

        /// <summary>
        /// Shared by InsertDetails and UpdatePlan. Returns the new row's ID from returning.
        /// </summary>
        private static int InsertPurchaseProject(string contractCode, ContractPurchaseProjectInfo p)
        {
            return Convert.ToInt32(SqlHelper.ExecuteScalar("insert into ContractPurchaseProject(ContractCode, ProductCode, ClothesCode, CategoryCode, UnitPrice, Amount, PlanDate) " +
                "values(@ContractCode, @ProductCode, @ClothesCode, @CategoryCode, @UnitPrice, @Amount, @PlanDate) returning ID",
                SqlHelper.Param("@ContractCode", contractCode), SqlHelper.Param("@ProductCode", p.ProductCode), SqlHelper.Param("@ClothesCode", p.ClothesCode), SqlHelper.Param("@CategoryCode", p.CategoryCode),
                SqlHelper.Param("@UnitPrice", p.UnitPrice), SqlHelper.Param("@Amount", p.Amount), SqlHelper.Param("@PlanDate", p.PlanDate)));
        }

        private static SqlParameter[] ContractParams(ContractInfo c)
        {
            // Builds the parameter array used by both the insert in Create and the update in
            // Update.
            return new SqlParameter[] { SqlHelper.Param("@Code", c.Code), SqlHelper.Param("@SupplierID", c.SupplierID), SqlHelper.Param("@TotalMoney", c.TotalMoney), SqlHelper.Param("@PrePayMoney", c.PrePayMoney),
                SqlHelper.Param("@BalanceMode", c.BalanceMode), SqlHelper.Param("@InTaxRate", c.InTaxRate), SqlHelper.Param("@Freight", c.Freight), SqlHelper.Param("@PurchasePlanId", c.PurchasePlanId),
                SqlHelper.Param("@Recorder", c.Recorder), SqlHelper.Param("@Remarks", c.Remarks) };
        }

        public void Ratify(string id, int flag, string ratifier)
        {
            // Sets RatifyStatus to flag and stamps the ratifier and the database time; id is the
            // contract code.
            SqlHelper.ExecuteNonQuery("update Contract set RatifyStatus = @Flag, Ratifier = @Ratifier, RatifyTime = getdate() where Code = @Code",
                SqlHelper.Param("@Code", id), SqlHelper.Param("@Flag", flag), SqlHelper.Param("@Ratifier", ratifier));
        }

        public void TransferExecuteStatus(string contractCode, ContractExecuteStatus status)
        {
            // Stores the enum's integer value.
            SqlHelper.ExecuteNonQuery("update Contract set ExecuteStatus = @Status where Code = @Code", SqlHelper.Param("@Code", contractCode), SqlHelper.Param("@Status", (int)status));
        }

        public List<ContractInfo> Query(string code, int supplierId, bool inTimeRange, DateTime beginTime, DateTime endTime, int ratifyStatus, int exeStatus, bool finishedOnly, List<int> managedSuppliers)
        {
            // Each filter is switched off by a sentinel: empty or null code, supplierId 0,
            // inTimeRange false, ratifyStatus or exeStatus below 0, finishedOnly false, or
            // managedSuppliers null. code is a substring match, so "0012" finds any code
            // containing it, and between includes both ends. finishedOnly keeps only ExecuteStatus
            // 2. A non-null but empty managedSuppliers list matches nothing, since any over an
            // empty array is false.
            return ReadContracts(SqlHelper.ExecuteDataTable(ContractFields + "where (@Code = '' or c.Code like '%' || @Code || '%') and (@SupplierID = 0 or c.SupplierID = @SupplierID) " +
                "and (not @InTimeRange or c.CreateTime between @Begin and @End) and (@RatifyStatus < 0 or c.RatifyStatus = @RatifyStatus) and (@ExeStatus < 0 or c.ExecuteStatus = @ExeStatus) " +
                "and (not @FinishedOnly or c.ExecuteStatus = 2) and (@AllSuppliers or c.SupplierID = any(@Suppliers)) order by c.Code",
                SqlHelper.Param("@Code", code ?? ""), SqlHelper.Param("@SupplierID", supplierId), SqlHelper.Param("@InTimeRange", inTimeRange), SqlHelper.Param("@Begin", beginTime),
                SqlHelper.Param("@End", endTime), SqlHelper.Param("@RatifyStatus", ratifyStatus), SqlHelper.Param("@ExeStatus", exeStatus), SqlHelper.Param("@FinishedOnly", finishedOnly),
                SqlHelper.Param("@AllSuppliers", managedSuppliers == null), SqlHelper.Param("@Suppliers", (managedSuppliers ?? new List<int>()).ToArray())));
        }

        public ContractInfo GetModel(string id)
        {
            // Loads the details as well.
            return GetModel(id, true);
        }

        public ContractInfo GetModel(string id, bool includeDetails)
        {
            List<ContractInfo> list = ReadContracts(SqlHelper.ExecuteDataTable(ContractFields + "where c.Code = @Code", SqlHelper.Param("@Code", id)));
            // No matching row gives null. Otherwise only the first row is used.
            if (list.Count == 0)
            {
                return null;
            }
            if (includeDetails)
            {
                // Details are loaded only for a found contract and replace its PurchaseProject,
                // PayProject and Terms.
                GetDetails(list[0]);
            }
            return list[0];
        }

        /// <summary>
        /// 采购计划、付款计划和付款条款
        /// </summary>
        public void GetDetails(ContractInfo contract)
        {
            List<ContractPurchaseProjectInfo> projects = new List<ContractPurchaseProjectInfo>();
            foreach (DataRow row in SqlHelper.ExecuteDataTable("select ID, ProductCode, ClothesCode, CategoryCode, UnitPrice, Amount, PlanDate, PlanStatus from ContractPurchaseProject where ContractCode = @Code order by ID",
                SqlHelper.Param("@Code", contract.Code)).Rows)
            {
                // Nullable columns are read with ToString, where DBNull becomes an empty string,
                // or as DateTime?, where DBNull becomes null. All other columns are cast directly
                // and throw on DBNull.
                projects.Add(new ContractPurchaseProjectInfo { ID = (int)row["ID"], ProductCode = (string)row["ProductCode"], ClothesCode = row["ClothesCode"].ToString(), CategoryCode = (int)row["CategoryCode"],
                    UnitPrice = (decimal)row["UnitPrice"], Amount = (int)row["Amount"], PlanDate = row["PlanDate"] as DateTime?, PlanStatus = (int)row["PlanStatus"] });
            }
            contract.PurchaseProject = projects;
            // The three lists come from three separate queries, each ordered by ID.
            contract.PayProject = GetPayProject(contract.Code);
            contract.Terms = ReadTerms(SqlHelper.ExecuteDataTable(TermFields + "where t.ContractCode = @Code order by t.ID", SqlHelper.Param("@Code", contract.Code)));
        }

        public IList<ContractPayProjectInfo> GetPayProject(string contractCode)
        {
            List<ContractPayProjectInfo> list = new List<ContractPayProjectInfo>();
            foreach (DataRow row in SqlHelper.ExecuteDataTable("select ID, PayTypeId, ShouldPayMoney, PayDate, Remarks from ContractPayProject where ContractCode = @Code order by ID",
                SqlHelper.Param("@Code", contractCode)).Rows)
            {
                // A null PayDate gives a null DateTime?, and a null Remarks gives an empty string.
                list.Add(new ContractPayProjectInfo { ID = (int)row["ID"], PayTypeId = (int)row["PayTypeId"], ShouldPayMoney = (decimal)row["ShouldPayMoney"], PayDate = row["PayDate"] as DateTime?,
                    Remarks = row["Remarks"].ToString() });
            }
            return list;
        }

        /// <summary>
        /// 结束合同; checkPayment 时有未付完的条款则不结束
        /// </summary>
        public bool Finish(string contractCode, bool checkPayment)
        {
            // Sets ExecuteStatus to 2. With checkPayment, any term whose ShouldMoney exceeds
            // AlreadyMoney blocks the update: a term of 1000 with 600 paid leaves the contract
            // open and returns false. False also comes back when no contract has that code.
            return SqlHelper.ExecuteNonQuery("update Contract set ExecuteStatus = 2 where Code = @Code and (not @Check or not exists (select 1 from ContractTermDetail where ContractCode = @Code and ShouldMoney > AlreadyMoney))",
                SqlHelper.Param("@Code", contractCode), SqlHelper.Param("@Check", checkPayment)) > 0;
        }

        public int Close(string contractId)
        {
            // Returns the affected row count: 1 when closed now, 0 when already closed or not
            // found.
            return SqlHelper.ExecuteNonQuery("update Contract set IsClosed = true where Code = @Code and not IsClosed", SqlHelper.Param("@Code", contractId));
        }

        public bool IsLatestUpdateMan(string contractCode, string staffName)
        {
            // Looks only at the newest log row by ID. With no log rows the count is 0 and the
            // result is false.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from (select Oper from ContractLog where ContractCode = @Code order by ID desc limit 1) l where l.Oper = @Staff",
                SqlHelper.Param("@Code", contractCode), SqlHelper.Param("@Staff", staffName))) == 1;
        }

        public void GetPromotions(ContractInfo contract)
        {
            // Stores the raw DataTable on the contract instead of model objects, ordered by
            // BeginTime, then ID.
            contract.Promotions = SqlHelper.ExecuteDataTable("select ID, Title, BeginTime, EndTime from ContractPromotion where ContractCode = @Code order by BeginTime, ID", SqlHelper.Param("@Code", contract.Code));
        }

        public decimal GetInTaxRateByContractCode(string contractId)
        {
            // The outer coalesce returns 0 both when the contract is missing and when its
            // InTaxRate is null.
            return Convert.ToDecimal(SqlHelper.ExecuteScalar("select coalesce((select InTaxRate from Contract where Code = @Code), 0)", SqlHelper.Param("@Code", contractId)));
        }

        public void WriteLog(string contractCode, string oper, string description)
        {
            // The contract log read by GetLogs and IsLatestUpdateMan and written by Create and
            // AddPrepay; ID and LogTime are filled by the database.
            SqlHelper.ExecuteNonQuery("insert into ContractLog(ContractCode, Oper, Description) values(@Code, @Oper, @Description)",
                SqlHelper.Param("@Code", contractCode), SqlHelper.Param("@Oper", oper), SqlHelper.Param("@Description", description));
        }

        public IList<ContractLogInfo> GetLogs(string contractCode)
        {
            List<ContractLogInfo> list = new List<ContractLogInfo>();
            foreach (DataRow row in SqlHelper.ExecuteDataTable("select ContractCode, Oper, Description, LogTime from ContractLog where ContractCode = @Code order by ID", SqlHelper.Param("@Code", contractCode)).Rows)
            {
                // LogTime is cast directly; Oper and Description go through ToString, so null
                // becomes an empty string.
                list.Add(new ContractLogInfo { ContractCode = (string)row["ContractCode"], Oper = row["Oper"].ToString(), Description = row["Description"].ToString(), LogTime = (DateTime)row["LogTime"] });
            }
            return list;
        }

        private static List<ContractInfo> ReadContracts(DataTable t)
        {
            List<ContractInfo> list = new List<ContractInfo>();
            foreach (DataRow row in t.Rows)
            {
                // Expects the ContractFields columns. PurchasePlanId, Recorder and Remarks go
                // through ToString, so null becomes an empty string; the other columns must be
                // non-null.
                list.Add(new ContractInfo { Code = (string)row["Code"], SupplierID = (int)row["SupplierID"], SupplierName = (string)row["SupplierName"], TotalMoney = (decimal)row["TotalMoney"],
                    PrePayMoney = (decimal)row["PrePayMoney"], BalanceMode = (int)row["BalanceMode"], InTaxRate = (decimal)row["InTaxRate"], Freight = (decimal)row["Freight"],
                    PurchasePlanId = row["PurchasePlanId"].ToString(), RatifyStatus = (int)row["RatifyStatus"], ExecuteStatus = (int)row["ExecuteStatus"], IsClosed = (bool)row["IsClosed"],
                    Recorder = row["Recorder"].ToString(), CreateTime = (DateTime)row["CreateTime"], Remarks = row["Remarks"].ToString() });
            }
            return list;
        }
        #endregion

        #region 字典
        public IList<DictInfo> GetTermDict(bool getValidOnly)
        {
            // With getValidOnly false, the not @ValidOnly term is true and every row returns; with
            // true, only IsValid rows return.
            return ReadDict(SqlHelper.ExecuteDataTable("select ID, Name from TermDict where IsValid or not @ValidOnly order by ID", SqlHelper.Param("@ValidOnly", getValidOnly)));
        }

        public IList<DictInfo> GetPayModeDict(bool getValidOnly)
        {
            return ReadDict(SqlHelper.ExecuteDataTable("select ID, Name from PayModeDict where IsValid or not @ValidOnly order by ID", SqlHelper.Param("@ValidOnly", getValidOnly)));
        }

        public IList<DictInfo> GetInvoiceDict()
        {
            return ReadDict(SqlHelper.ExecuteDataTable("select ID, Name from InvoiceDict order by ID"));
        }

        private static IList<DictInfo> ReadDict(DataTable t)
        {
            List<DictInfo> list = new List<DictInfo>();
            foreach (DataRow row in t.Rows)
            {
                // ID and Name are cast directly, so a null Name throws.
                list.Add(new DictInfo((int)row["ID"], (string)row["Name"]));
            }
            return list;
        }
        #endregion

        #region 预付款
        /// <summary>
        /// 写入预付明细并记合同日志
        /// </summary>
        public bool AddPrepay(PrePayDetailInfo payInfo)
        {
            // The detail insert and its log line run in one unit of work. ret is what
            // AddPrepayDetail reported.
            using (IUnitOfWork work = Work())
            {
                bool ret = AddPrepayDetail(payInfo);
                // The amount is formatted with two decimals, so 1500 gives '预付明细 1500.00'.
                WriteLog(payInfo.Contract.Code, payInfo.Oper, "预付明细 " + payInfo.Money.ToString("0.00"));
                work.Complete();
                return ret;
            }
        }

        public bool AddPrepayDetail(PrePayDetailInfo payInfo)
        {
            // Status, PayInfoId and RecordTime are left to the database, and payInfo.Contract must
            // be non-null. The returned ID is written back onto payInfo, and a positive ID counts
            // as success.
            payInfo.ID = Convert.ToInt32(SqlHelper.ExecuteScalar("insert into PrePayDetail(ContractCode, Type, Money, Oper, SerialNo, Remarks) values(@Code, @Type, @Money, @Oper, @SerialNo, @Remarks) returning ID",
                SqlHelper.Param("@Code", payInfo.Contract.Code), SqlHelper.Param("@Type", (int)payInfo.TypeEnum), SqlHelper.Param("@Money", payInfo.Money), SqlHelper.Param("@Oper", payInfo.Oper),
                SqlHelper.Param("@SerialNo", payInfo.SerialNo), SqlHelper.Param("@Remarks", payInfo.Remarks)));
            return payInfo.ID > 0;
        }

        /// <summary>
        /// 预付余额: 未反审核的预付明细之和
        /// </summary>
        public decimal GetPrepayBalance(string contractCode)
        {
            // Rows of every status except -1 are counted, so pending (0) and approved (1) both add
            // in. For example, 500 approved, 300 pending and 200 at -1 give 800.
            return Convert.ToDecimal(SqlHelper.ExecuteScalar("select coalesce(sum(Money), 0) from PrePayDetail where ContractCode = @Code and Status <> -1", SqlHelper.Param("@Code", contractCode)));
        }

        public IList<PrePayDetailInfo> GetPrepay(ContractInfo contract, int status)
        {
            return ReadPrepays(SqlHelper.ExecuteDataTable(PrepayFields + "where d.ContractCode = @Code and d.Status = @Status order by d.ID", SqlHelper.Param("@Code", contract.Code), SqlHelper.Param("@Status", status)));
        }

        /// <summary>
        /// Covers every contract of the supplier, filtered by detail status.
        /// </summary>
        public IList<PrePayDetailInfo> GetPrepayBySupplier(int supplierId, int status)
        {
            return ReadPrepays(SqlHelper.ExecuteDataTable(PrepayFields + "where c.SupplierID = @SupplierID and d.Status = @Status order by d.ID", SqlHelper.Param("@SupplierID", supplierId), SqlHelper.Param("@Status", status)));
        }

        public IList<PrePayDetailInfo> GetPrepayByPayInfoId(int payInfoId)
        {
            // Returns details of every status tied to one payment record.
            return ReadPrepays(SqlHelper.ExecuteDataTable(PrepayFields + "where d.PayInfoId = @PayInfoId order by d.ID", SqlHelper.Param("@PayInfoId", payInfoId)));
        }

        /// <summary>
        /// flag 1: 审核未审核的明细; -1: 反审核已审核的明细
        /// </summary>
        public bool ApproveOrCancell(int prePayDetailId, string staffName, int flag)
        {
            // flag 1 only touches a row in status 0. Any other flag only touches a row in status 1
            // and writes flag as the new status. A row in any other state is left alone and the
            // call returns false.
            return SqlHelper.ExecuteNonQuery("update PrePayDetail set Status = @Flag, Approver = @Staff, ApproveTime = getdate() where ID = @ID and Status = case when @Flag = 1 then 0 else 1 end",
                SqlHelper.Param("@ID", prePayDetailId), SqlHelper.Param("@Staff", staffName), SqlHelper.Param("@Flag", flag)) > 0;
        }

        public DataSet PrintPrePay(int prePayDetailId)
        {
            // Adds the supplier's bank details for one prepay detail. An unknown ID gives an empty
            // table.
            return SqlHelper.ExecuteDataSet("select d.ID, d.ContractCode, c.SupplierID, s.SupplierName, s.Bank, s.BankAccount, d.Money, d.Oper, d.Approver, d.Remarks, d.RecordTime " +
                "from PrePayDetail d join Contract c on c.Code = d.ContractCode join Supplier s on s.SupplierID = c.SupplierID where d.ID = @ID", SqlHelper.Param("@ID", prePayDetailId));
        }

        public void SettleBalanceConfirm(List<string> prePayDetail, int payInfoId)
        {
            // Confirm step, SettleStatus 0 to 1. The ids are strings cast to an integer array in
            // SQL, and each matched row is tied to payInfoId. Rows already past 0 are skipped
            // without error.
            SqlHelper.ExecuteNonQuery("update PrePayDetail set SettleStatus = 1, PayInfoId = @PayInfoId where ID = any(cast(@Ids as integer[])) and SettleStatus = 0",
                SqlHelper.Param("@Ids", prePayDetail.ToArray()), SqlHelper.Param("@PayInfoId", payInfoId));
        }

        public void SettleBalanceApprove(int payInfoId)
        {
            // Approve step, 1 to 2, for every row confirmed under payInfoId.
            SqlHelper.ExecuteNonQuery("update PrePayDetail set SettleStatus = 2 where PayInfoId = @PayInfoId and SettleStatus = 1", SqlHelper.Param("@PayInfoId", payInfoId));
        }

        public void SettleBalanceDefault(int payInfoId)
        {
            // Reset step, 1 back to 0, clearing the payInfoId link so the rows can be confirmed
            // again. Rows already at 2 keep their state.
            SqlHelper.ExecuteNonQuery("update PrePayDetail set SettleStatus = 0, PayInfoId = null where PayInfoId = @PayInfoId and SettleStatus = 1", SqlHelper.Param("@PayInfoId", payInfoId));
        }

        private static IList<PrePayDetailInfo> ReadPrepays(DataTable t)
        {
            List<PrePayDetailInfo> list = new List<PrePayDetailInfo>();
            foreach (DataRow row in t.Rows)
            {
                // Builds a ContractInfo holding only Code and SupplierID; the remaining detail
                // fields are set one by one below.
                PrePayDetailInfo info = new PrePayDetailInfo(new ContractInfo { Code = (string)row["ContractCode"], SupplierID = (int)row["SupplierID"] }, (PrePayType)(int)row["Type"],
                    (decimal)row["Money"], row["Oper"].ToString(), row["SerialNo"].ToString());
                info.ID = (int)row["ID"];
                info.Remarks = row["Remarks"].ToString();
                info.Status = (int)row["Status"];
                // A null PayInfoId becomes 0.
                info.PayInfoId = row["PayInfoId"] == DBNull.Value ? 0 : (int)row["PayInfoId"];
                info.RecordTime = (DateTime)row["RecordTime"];
                list.Add(info);
            }
            return list;
        }
        #endregion

        #region 付款条款
        public void RatifyTerm(int[] idList, int flag, string ratifier)
        {
            // Applies the same flag, ratifier and time to every listed term. An empty array
            // changes nothing.
            SqlHelper.ExecuteNonQuery("update ContractTermDetail set RatifyFlag = @Flag, Ratifier = @Ratifier, RatifyTime = getdate() where ID = any(@Ids)",
                SqlHelper.Param("@Ids", idList), SqlHelper.Param("@Flag", flag), SqlHelper.Param("@Ratifier", ratifier));
        }

        public IList<ContractTermDetailInfo> GetUnpayTerms(string contractCode)
        {
            // Unpaid means ShouldMoney still exceeds AlreadyMoney; fully paid and overpaid terms
            // are left out.
            return ReadTerms(SqlHelper.ExecuteDataTable(TermFields + "where t.ContractCode = @Code and t.ShouldMoney > t.AlreadyMoney order by t.ID", SqlHelper.Param("@Code", contractCode)));
        }

        public IList<ContractTermDetailInfo> GetRatifiedTerms(string contractCode)
        {
            // Only terms with RatifyFlag 1.
            return ReadTerms(SqlHelper.ExecuteDataTable(TermFields + "where t.ContractCode = @Code and t.RatifyFlag = 1 order by t.ID", SqlHelper.Param("@Code", contractCode)));
        }

        /// <summary>
        /// 写入汇总记录, 并累加各条款的已付金额
        /// </summary>
        public void InsertTermGathering(List<ContractTermGatheringInfo> gatherings)
        {
            // Every gathering row and its term update run before Complete.
            using (IUnitOfWork work = Work())
            {
                foreach (ContractTermGatheringInfo g in gatherings)
                {
                    // The insert and the term update are one command, and the scalar read back is
                    // the insert's returning ID. The term's AlreadyMoney grows by ThisMoney, so
                    // 300 already paid plus 200 gives 500. The gathering's own AlreadyMoney is
                    // stored as passed in, not taken from the term. Term, PayMode and InvoiceType
                    // must be non-null.
                    g.ID = Convert.ToInt32(SqlHelper.ExecuteScalar("insert into ContractTermGathering(TermDetailId, ThisMoney, AlreadyMoney, PayModeId, InvoiceTypeId, InvoiceNo, Comments, Recorder) " +
                        "values(@TermId, @ThisMoney, @AlreadyMoney, @PayModeId, @InvoiceTypeId, @InvoiceNo, @Comments, @Recorder) returning ID; " +
                        "update ContractTermDetail set AlreadyMoney = AlreadyMoney + @ThisMoney where ID = @TermId",
                        SqlHelper.Param("@TermId", g.Term.ID), SqlHelper.Param("@ThisMoney", g.ThisMoney), SqlHelper.Param("@AlreadyMoney", g.AlreadyMoney), SqlHelper.Param("@PayModeId", g.PayMode.Id),
                        SqlHelper.Param("@InvoiceTypeId", g.InvoiceType.Id), SqlHelper.Param("@InvoiceNo", g.InvoiceNo), SqlHelper.Param("@Comments", g.Comments), SqlHelper.Param("@Recorder", g.Recorder)));
                }
                work.Complete();
            }
        }

        public IList<ContractTermGatheringInfo> GetGatherdTerms(string contractCode)
        {
            List<ContractTermGatheringInfo> list = new List<ContractTermGatheringInfo>();
            // Rows are found through the term's ContractCode. The left joins keep gatherings whose
            // pay mode or invoice type is missing from the dictionaries; those get id 0 and an
            // empty name.
            foreach (DataRow row in SqlHelper.ExecuteDataTable("select g.ID, g.TermDetailId, t.TermId, g.ThisMoney, g.AlreadyMoney, g.PayModeId, m.Name as PayModeName, g.InvoiceTypeId, i.Name as InvoiceTypeName, " +
                "g.InvoiceNo, g.Comments, g.Recorder, g.RecordTime from ContractTermGathering g join ContractTermDetail t on t.ID = g.TermDetailId left join PayModeDict m on m.ID = g.PayModeId " +
                "left join InvoiceDict i on i.ID = g.InvoiceTypeId where t.ContractCode = @Code order by g.ID", SqlHelper.Param("@Code", contractCode)).Rows)
            {
                // The term object carries only ID, ContractCode and TermId.
                list.Add(new ContractTermGatheringInfo { ID = (int)row["ID"], Term = new ContractTermDetailInfo { ID = (int)row["TermDetailId"], ContractCode = contractCode, TermId = (int)row["TermId"] },
                    ThisMoney = (decimal)row["ThisMoney"], AlreadyMoney = (decimal)row["AlreadyMoney"],
                    PayMode = new DictInfo(row["PayModeId"] == DBNull.Value ? 0 : (int)row["PayModeId"], row["PayModeName"].ToString()),
                    InvoiceType = new DictInfo(row["InvoiceTypeId"] == DBNull.Value ? 0 : (int)row["InvoiceTypeId"], row["InvoiceTypeName"].ToString()),
                    InvoiceNo = row["InvoiceNo"].ToString(), Comments = row["Comments"].ToString(), Recorder = row["Recorder"].ToString(), RecordTime = (DateTime)row["RecordTime"] });
            }
            return list;
        }

        private static IList<ContractTermDetailInfo> ReadTerms(DataTable t)
        {
            List<ContractTermDetailInfo> list = new List<ContractTermDetailInfo>();
            foreach (DataRow row in t.Rows)
            {
                // TermName comes from the TermDict join, and PayDate may be null.
                list.Add(new ContractTermDetailInfo { ID = (int)row["ID"], ContractCode = (string)row["ContractCode"], TermId = (int)row["TermId"], TermName = (string)row["TermName"],
                    ShouldMoney = (decimal)row["ShouldMoney"], AlreadyMoney = (decimal)row["AlreadyMoney"], PayDate = row["PayDate"] as DateTime?, RatifyFlag = (int)row["RatifyFlag"] });
            }
            return list;
        }
        #endregion

        #region 付款记录
        public void AddCheque(ChequeInfo c, decimal prepay)
        {
            // PrepayMoney is taken from the prepay argument, not from c.PrepayMoney.
            SqlHelper.ExecuteNonQuery("insert into Cheque(SerialNo, ContractCode, RealMoney, PrepayMoney, Recorder) values(@SerialNo, @Code, @RealMoney, @Prepay, @Recorder)",
                SqlHelper.Param("@SerialNo", c.SerialNo), SqlHelper.Param("@Code", c.Contract.Code), SqlHelper.Param("@RealMoney", c.RealMoney), SqlHelper.Param("@Prepay", prepay), SqlHelper.Param("@Recorder", c.Recorder));
        }

        public IList<ChequeInfo> GetChequeRecord(string contractCode)
        {
            List<ChequeInfo> list = new List<ChequeInfo>();
            foreach (DataRow row in GetPaidRecord(contractCode).Rows)
            {
                // Contract holds only Code, and the ID column is not copied.
                list.Add(new ChequeInfo { SerialNo = row["SerialNo"].ToString(), Contract = new ContractInfo { Code = contractCode }, RealMoney = (decimal)row["RealMoney"],
                    PrepayMoney = (decimal)row["PrepayMoney"], Recorder = row["Recorder"].ToString(), PayTime = (DateTime)row["PayTime"] });
            }
            return list;
        }

        public DataSet GetPaidRecord(ContractInfo cInfo)
        {
            // Returns the DataSet that owns the table from the private GetPaidRecord.
            return GetPaidRecord(cInfo.Code).DataSet;
        }

        public DataTable GetPaidRecord(string contractCode, out decimal totalSum)
        {
            DataTable t = GetPaidRecord(contractCode);
            totalSum = 0;
            // Sums RealMoney only, so 1000 and 250.50 give 1250.50. With no rows, totalSum stays
            // 0.
            foreach (DataRow row in t.Rows)
            {
                totalSum += (decimal)row["RealMoney"];
            }
            return t;
        }

        private static DataTable GetPaidRecord(string contractCode)
        {
            // Shared by the three public overloads above.
            return SqlHelper.ExecuteDataTable("select ID, SerialNo, ContractCode, RealMoney, PrepayMoney, Recorder, PayTime from Cheque where ContractCode = @Code order by ID", SqlHelper.Param("@Code", contractCode));
        }
        #endregion

        #region 入库
        /// <summary>
        /// 供应商已审批、未结束、未关闭的合同
        /// </summary>
        public IList<ContractInfo> GetPurchaseContractBySupplier(int supplierId)
        {
            // Open contracts: RatifyStatus 1, ExecuteStatus not 2, and not closed.
            return ReadContracts(SqlHelper.ExecuteDataTable(ContractFields + "where c.SupplierID = @SupplierID and c.RatifyStatus = 1 and c.ExecuteStatus <> 2 and not c.IsClosed order by c.Code",
                SqlHelper.Param("@SupplierID", supplierId)));
        }

        public IList<ContractInfo> GetPurchaseContractByFanKuSupplier(int supplierId)
        {
            // Same filter, plus the supplier must have IsFanKu set; otherwise the list is empty.
            return ReadContracts(SqlHelper.ExecuteDataTable(ContractFields + "where c.SupplierID = @SupplierID and s.IsFanKu and c.RatifyStatus = 1 and c.ExecuteStatus <> 2 and not c.IsClosed order by c.Code",
                SqlHelper.Param("@SupplierID", supplierId)));
        }

        public IList<string> GetPurchaseTimeList(string contractCode)
        {
            List<string> list = new List<string>();
            // Returns each distinct purchase day as 'YYYY-MM-DD' text in ascending order, the form
            // GetPurchaseListByDate compares against.
            foreach (DataRow row in SqlHelper.ExecuteDataTable("select distinct to_char(PurchaseTime, 'YYYY-MM-DD') as Day from Purchase where ContractCode = @Code and PurchaseTime is not null order by 1",
                SqlHelper.Param("@Code", contractCode)).Rows)
            {
                list.Add((string)row["Day"]);
            }
            return list;
        }

        public object GetMaxPurchaseTime(string contractCode)
        {
            // Returns the raw scalar. With no purchases, max is null, which arrives as DBNull.
            return SqlHelper.ExecuteScalar("select max(PurchaseTime) from Purchase where ContractCode = @Code", SqlHelper.Param("@Code", contractCode));
        }

        /// <summary>
        /// date: yyyy-MM-dd
        /// </summary>
        public IList<PurchaseDetailInfo> GetPurchaseListByDate(string contractCode, string date)
        {
            // Compares formatted text, so date must be a zero-padded year-month-day joined by
            // hyphens; any other form matches nothing.
            return ReadPurchases(SqlHelper.ExecuteDataTable(PurchaseFields + "where p.ContractCode = @Code and to_char(p.PurchaseTime, 'YYYY-MM-DD') = @Date order by p.PurchaseTime, d.ClothesCode",
                SqlHelper.Param("@Code", contractCode), SqlHelper.Param("@Date", date)));
        }

        public IList<PurchaseDetailInfo> GetPurchaseList(string contractCode)
        {
            // Purchases without a PurchaseTime are left out.
            return ReadPurchases(SqlHelper.ExecuteDataTable(PurchaseFields + "where p.ContractCode = @Code and p.PurchaseTime is not null order by p.PurchaseTime, d.ClothesCode", SqlHelper.Param("@Code", contractCode)));
        }

        public bool HasPurchase(string contractCode)
        {
            // Counts every purchase on the contract, including those with no PurchaseTime.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from Purchase where ContractCode = @Code", SqlHelper.Param("@Code", contractCode))) > 0;
        }

        private static IList<PurchaseDetailInfo> ReadPurchases(DataTable t)
        {
            List<PurchaseDetailInfo> list = new List<PurchaseDetailInfo>();
            foreach (DataRow row in t.Rows)
            {
                list.Add(new PurchaseDetailInfo { PurchaseCode = (string)row["PurchaseCode"], ProductCode = (string)row["ProductCode"], ClothesCode = row["ClothesCode"].ToString(),
                    ProductName = row["ProductName"].ToString(), UnitPrice = (decimal)row["UnitPrice"], Amount = (int)row["Amount"], PurchaseTime = row["PurchaseTime"] as DateTime? });
            }
            return list;
        }
        #endregion

        #region 欠款与付款通知单
        public DataTable StatCurrentUncompletedPayment(string strEmployeeNo)
        {
            // ManagerWhere is spliced into the where clause. An empty or null employee number
            // returns every row of ContractPaymentStat.
            return SqlHelper.ExecuteDataTable("select * from ContractPaymentStat where " + ManagerWhere + " order by 合同编号", SqlHelper.Param("@EmployeeNo", strEmployeeNo ?? ""));
        }

        public DataTable StatCurrentUncompletedPaymentBySupplier(string strEmployeeNo)
        {
            // Sums the per-contract columns into one row per supplier.
            return SqlHelper.ExecuteDataTable("select 供应商代码, 供应商名称, sum(应付账款) as 应付账款, sum(已到账期金额) as 已到账期金额, sum(合同扣款) as 合同扣款, sum(已核销扣款) as 已核销扣款, " +
                "sum(质保金) as 质保金, sum(运费) as 运费 from ContractPaymentStat where " + ManagerWhere + " group by 供应商代码, 供应商名称 order by 供应商代码",
                SqlHelper.Param("@EmployeeNo", strEmployeeNo ?? ""));
        }

        private const string ManagerWhere = "(@EmployeeNo = '' or 供应商代码 in (select SupplierID from SupplierManager where ManagerID = @EmployeeNo))";
        private const string PayInfoFields = "select p.PayInfoId, p.SerialNo, p.SupplierID, s.SupplierName, s.Bank, s.BankAccount, p.ContractCode, p.PayType, p.ShouldMoney, p.Status, p.Recorder, p.RecordTime " +
            "from PayInfo p join Supplier s on s.SupplierID = p.SupplierID ";

        /// <summary>
        /// 付款单及其结算明细两张表
        /// </summary>
        public DataSet GetPayNoticePrintData(int payNoticeId)
        {
            // Two statements give two tables: the payment record first, then its
            // PurchaseBalanceDetail rows.
            return SqlHelper.ExecuteDataSet(PayInfoFields + "where p.PayInfoId = @ID; select PurchaseCode, ContractCode, Money from PurchaseBalanceDetail where PayInfoId = @ID order by ID",
                SqlHelper.Param("@ID", payNoticeId));
        }

        /// <summary>
        /// 另取: 供应商未付发票余额、合同质保金、未扣完的扣款、付款计划说明
        /// </summary>
        public DataSet GetPayNoticePrintData(int payNoticeId, out decimal invoiceBalance, out decimal backSum, out decimal deductSum, out string payPlan)
        {
            // Four subqueries over the one PayInfo row, each coalesced so an empty set gives 0 or
            // ''. InvoiceBalance sums the supplier's Status 0 invoices with no parent. BackSum
            // sums pay-plan rows of type 2. DeductSum sums unpaid remainders of terms whose
            // dictionary entry IsDeduction. PayPlan joins 'name:amount' pairs with ';' by row ID,
            // naming type 0 预付款, type 1 货到付款 and any other 质量保证金. Rows[0] needs the payment record
            // to exist.
            DataRow row = SqlHelper.ExecuteDataTable("select " +
                "coalesce((select sum(i.Money) from Invoice i where i.SupplierID = p.SupplierID and i.ParentID is null and i.Status = 0), 0) as InvoiceBalance, " +
                "coalesce((select sum(x.ShouldPayMoney) from ContractPayProject x where x.ContractCode = p.ContractCode and x.PayTypeId = 2), 0) as BackSum, " +
                "coalesce((select sum(t.ShouldMoney - t.AlreadyMoney) from ContractTermDetail t join TermDict k on k.ID = t.TermId where t.ContractCode = p.ContractCode and k.IsDeduction), 0) as DeductSum, " +
                "coalesce((select string_agg(case x.PayTypeId when 0 then '预付款' when 1 then '货到付款' else '质量保证金' end || ':' || x.ShouldPayMoney, ';' order by x.ID) " +
                "from ContractPayProject x where x.ContractCode = p.ContractCode), '') as PayPlan from PayInfo p where p.PayInfoId = @ID", SqlHelper.Param("@ID", payNoticeId)).Rows[0];
            invoiceBalance = (decimal)row["InvoiceBalance"];
            backSum = (decimal)row["BackSum"];
            deductSum = (decimal)row["DeductSum"];
            payPlan = (string)row["PayPlan"];
            // The out values are filled first; the returned DataSet comes from the two-table
            // overload.
            return GetPayNoticePrintData(payNoticeId);
        }

        /// <summary>
        /// 无需审核的付款单: 未经审批流程 (状态仍为待审批) 的单据
        /// </summary>
        public DataSet GetNonExamineAndApprovePrintInfo(string payInfoSerialNo)
        {
            // Status 0 only; a record in any other status gives an empty table.
            return SqlHelper.ExecuteDataSet(PayInfoFields + "where p.SerialNo = @SerialNo and p.Status = 0", SqlHelper.Param("@SerialNo", payInfoSerialNo));
        }

        public void PayInfoPrintAdd(string payInfoSerialNo, string oper)
        {
            // Each print adds a row, so PayInfoIsPrint turns true after the first call.
            SqlHelper.ExecuteNonQuery("insert into PayInfoPrintLog(PayInfoSerialNo, Oper) values(@SerialNo, @Oper)", SqlHelper.Param("@SerialNo", payInfoSerialNo), SqlHelper.Param("@Oper", oper));
        }

        public bool PayInfoIsPrint(string payInfoSerialNo)
        {
            // True once at least one print row exists for the serial number.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from PayInfoPrintLog where PayInfoSerialNo = @SerialNo", SqlHelper.Param("@SerialNo", payInfoSerialNo))) > 0;
        }

        /// <summary>
        /// 付款单及其打印记录两张表
        /// </summary>
        public DataSet GetPayInfoPrint(string payInfoSerialNo)
        {
            // The second table lists every print of the record, oldest ID first.
            return SqlHelper.ExecuteDataSet(PayInfoFields + "where p.SerialNo = @SerialNo; select Oper, PrintTime from PayInfoPrintLog where PayInfoSerialNo = @SerialNo order by ID",
                SqlHelper.Param("@SerialNo", payInfoSerialNo));
        }
        #endregion

        #region 采购计划
        /// <summary>
        /// 采购项目的计划日期、数量和单价; ID 为 0 的新增, lstDeleted 中的删除
        /// </summary>
        public void UpdatePlan(ContractInfo contract, IList<ContractPurchaseProjectInfo> lstDeleted)
        {
            // Inserts, updates and deletes all run before Complete.
            using (IUnitOfWork work = Work())
            {
                foreach (ContractPurchaseProjectInfo p in contract.PurchaseProject)
                {
                    // ID 0 marks a new project: it is inserted and its new ID written back.
                    if (p.ID == 0)
                    {
                        p.ID = InsertPurchaseProject(contract.Code, p);
                        continue;
                    }
                    // Only PlanDate, Amount and UnitPrice are rewritten. This update and the
                    // delete below also match ContractCode, so an ID belonging to another contract
                    // changes nothing.
                    SqlHelper.ExecuteNonQuery("update ContractPurchaseProject set PlanDate = @PlanDate, Amount = @Amount, UnitPrice = @UnitPrice where ID = @ID and ContractCode = @Code",
                        SqlHelper.Param("@ID", p.ID), SqlHelper.Param("@Code", contract.Code), SqlHelper.Param("@PlanDate", p.PlanDate), SqlHelper.Param("@Amount", p.Amount), SqlHelper.Param("@UnitPrice", p.UnitPrice));
                }
                // Deletes run after the inserts and updates; a null list deletes nothing.
                if (lstDeleted != null)
                {
                    foreach (ContractPurchaseProjectInfo p in lstDeleted)
                    {
                        SqlHelper.ExecuteNonQuery("delete from ContractPurchaseProject where ID = @ID and ContractCode = @Code", SqlHelper.Param("@ID", p.ID), SqlHelper.Param("@Code", contract.Code));
                    }
                }
                work.Complete();
            }
        }

        /// <summary>
        /// 按计划日期区间汇总已审批合同的采购项目, 可按供应商/月份/SKU分组 (均不分组时按货号)
        /// </summary>
        public DataTable SelectPurchaseProjectPlan(DateTime dtBegin, DateTime dtEnd, int supplierID, int categoryCode, string productCode, bool isGroupBySupplier, bool isGroupByTime, bool isGroupByClothes)
        {
            // ProductCode always leads the grouping, and each flag appends one expression. The
            // same list is used for select, group by and order by. For example, the supplier and
            // time flags give ProductCode, SupplierID, then the YYYY-MM month of PlanDate.
            StringBuilder group = new StringBuilder("pp.ProductCode");
            if (isGroupBySupplier)
            {
                group.Append(", c.SupplierID");
            }
            if (isGroupByTime)
            {
                group.Append(", to_char(pp.PlanDate, 'YYYY-MM')");
            }
            if (isGroupByClothes)
            {
                group.Append(", pp.ClothesCode");
            }
            // Only ratified contracts (RatifyStatus 1) count. The date range includes dtBegin and
            // excludes dtEnd. supplierID 0, categoryCode 0 and an empty or null productCode switch
            // their filters off. Money sums Amount times UnitPrice row by row.
            return SqlHelper.ExecuteDataTable("select " + group + ", sum(pp.Amount) as Amount, sum(pp.Amount * pp.UnitPrice) as Money from ContractPurchaseProject pp join Contract c on c.Code = pp.ContractCode " +
                "where c.RatifyStatus = 1 and pp.PlanDate >= @Begin and pp.PlanDate < @End and (@SupplierID = 0 or c.SupplierID = @SupplierID) and (@CategoryCode = 0 or pp.CategoryCode = @CategoryCode) " +
                "and (@ProductCode = '' or pp.ProductCode = @ProductCode) group by " + group + " order by " + group,
                SqlHelper.Param("@Begin", dtBegin), SqlHelper.Param("@End", dtEnd), SqlHelper.Param("@SupplierID", supplierID), SqlHelper.Param("@CategoryCode", categoryCode),
                SqlHelper.Param("@ProductCode", productCode ?? ""));
        }

        public void SetPurchaseProjectPlan(string contractCode)
        {
            // Marks every purchase project of the contract with PlanStatus 1.
            SqlHelper.ExecuteNonQuery("update ContractPurchaseProject set PlanStatus = 1 where ContractCode = @Code", SqlHelper.Param("@Code", contractCode));
        }

        /// <summary>
        /// 0: 计划不存在; 1: 可用; 2: 已被合同使用
        /// </summary>
        public int CheckPurchasePlanId(string planId)
        {
            // Existence is checked first, so a missing plan gives 0 even if a contract names it.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select case when not exists (select 1 from PurchasePlan where PlanId = @PlanId) then 0 " +
                "when exists (select 1 from Contract where PurchasePlanId = @PlanId) then 2 else 1 end", SqlHelper.Param("@PlanId", planId)));
        }

        public DataSet GetPurchasePlanDetailsForContract(string planId)
        {
            // Returns only plan rows not yet linked to any contract.
            return SqlHelper.ExecuteDataSet("select ID, ProductCode, ClothesCode, Amount, UnitPrice from PurchasePlanDetail where PlanId = @PlanId and ContractCode is null order by ID", SqlHelper.Param("@PlanId", planId));
        }

        public DataSet GetPurchasePlanDetailsForContractModify(string planId, string contractCode)
        {
            // Also returns rows already linked to this contract, so editing a contract still shows
            // its own rows.
            return SqlHelper.ExecuteDataSet("select ID, ProductCode, ClothesCode, Amount, UnitPrice, ContractCode from PurchasePlanDetail where PlanId = @PlanId and (ContractCode is null or ContractCode = @Code) order by ID",
                SqlHelper.Param("@PlanId", planId), SqlHelper.Param("@Code", contractCode));
        }

        public bool CheckClothesCodeInPurchasePlan(string clothesCode, string planId)
        {
            // True when the plan holds at least one row with that ClothesCode.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from PurchasePlanDetail where PlanId = @PlanId and ClothesCode = @ClothesCode",
                SqlHelper.Param("@PlanId", planId), SqlHelper.Param("@ClothesCode", clothesCode))) > 0;
        }

        public string GetPurchasePlanStatus(string contractCode)
        {
            // The as string cast gives null when the contract or its plan is missing, or when the
            // value is not text.
            return SqlHelper.ExecuteScalar("select pp.Status from Contract c join PurchasePlan pp on pp.PlanId = c.PurchasePlanId where c.Code = @Code", SqlHelper.Param("@Code", contractCode)) as string;
        }

        public DataSet GetProductCodeByContractCode(string contractId)
        {
            // Distinct product codes of the contract, sorted.
            return SqlHelper.ExecuteDataSet("select distinct ProductCode from ContractPurchaseProject where ContractCode = @Code order by ProductCode", SqlHelper.Param("@Code", contractId));
        }

        public DataSet GetUnitPriceByContractCodeClothesCode(string contractId, string clothesCode)
        {
            // Returns every project row with that ClothesCode, one UnitPrice per row, ordered by
            // ID.
            return SqlHelper.ExecuteDataSet("select ClothesCode, UnitPrice from ContractPurchaseProject where ContractCode = @Code and ClothesCode = @ClothesCode order by ID",
                SqlHelper.Param("@Code", contractId), SqlHelper.Param("@ClothesCode", clothesCode));
        }
        #endregion

        #region 实摆金额 (Status: 0 未审核, 1 已审核; SettleStatus: 0 未核销, 1 核销确认, 2 已核销)
        public void AddAssureMoney(int assureMoneyId, string supplierId, string contractCode, decimal money, DateTime assureTime, string user, string remark, string payType)
        {
            // The caller supplies AssureMoneyId. supplierId arrives as text and is cast to integer
            // in SQL.
            SqlHelper.ExecuteNonQuery("insert into AssureMoney(AssureMoneyId, SupplierID, ContractCode, Money, AssureTime, Oper, Remark, PayType) values(@ID, cast(@SupplierID as integer), @Code, @Money, @AssureTime, @Oper, @Remark, @PayType)",
                SqlHelper.Param("@ID", assureMoneyId), SqlHelper.Param("@SupplierID", supplierId), SqlHelper.Param("@Code", contractCode), SqlHelper.Param("@Money", money),
                SqlHelper.Param("@AssureTime", assureTime), SqlHelper.Param("@Oper", user), SqlHelper.Param("@Remark", remark), SqlHelper.Param("@PayType", payType));
        }

        public DataSet GetAssureMoneyDetail(string condition)
        {
            // condition is placed after where as written and may use the aliases a and s; null or
            // empty returns all rows.
            return SqlHelper.ExecuteDataSet("select a.*, s.SupplierName from AssureMoney a join Supplier s on s.SupplierID = a.SupplierID" + (string.IsNullOrEmpty(condition) ? "" : " where " + condition) + " order by a.AssureMoneyId");
        }

        public int UpdateAssureMoneyStatus(int assureMoneyId, int status, string userName)
        {
            // Returns the affected row count. Sets Status and Auditor without checking the
            // previous status.
            return SqlHelper.ExecuteNonQuery("update AssureMoney set Status = @Status, Auditor = @User where AssureMoneyId = @ID",
                SqlHelper.Param("@ID", assureMoneyId), SqlHelper.Param("@Status", status), SqlHelper.Param("@User", userName));
        }

        public int UpdateAssureMoneyPayType(int assureMoneyId, string payType)
        {
            return SqlHelper.ExecuteNonQuery("update AssureMoney set PayType = @PayType where AssureMoneyId = @ID", SqlHelper.Param("@ID", assureMoneyId), SqlHelper.Param("@PayType", payType));
        }

        public void SettleBalanceConfirmByAssureMoney(List<string> assureMoneyDetail, int payInfoId)
        {
            // The same 0 to 1 confirm step as for prepay details, keyed by AssureMoneyId.
            SqlHelper.ExecuteNonQuery("update AssureMoney set SettleStatus = 1, PayInfoId = @PayInfoId where AssureMoneyId = any(cast(@Ids as integer[])) and SettleStatus = 0",
                SqlHelper.Param("@Ids", assureMoneyDetail.ToArray()), SqlHelper.Param("@PayInfoId", payInfoId));
        }

        public void SettleBalanceApproveByAssureMoney(int payInfoId)
        {
            // Moves rows under payInfoId from 1 to 2.
            SqlHelper.ExecuteNonQuery("update AssureMoney set SettleStatus = 2 where PayInfoId = @PayInfoId and SettleStatus = 1", SqlHelper.Param("@PayInfoId", payInfoId));
        }

        public void SettleBalanceDefaultByAssureMoney(int payInfoId)
        {
            // Moves rows under payInfoId from 1 back to 0, clearing PayInfoId.
            SqlHelper.ExecuteNonQuery("update AssureMoney set SettleStatus = 0, PayInfoId = null where PayInfoId = @PayInfoId and SettleStatus = 1", SqlHelper.Param("@PayInfoId", payInfoId));
        }

        /// <summary>
        /// 生成预付款时直接核销
        /// </summary>
        public void SettleBalanceConfirmByAssureMoneyForPrepayCreate(List<string> assureMoneyDetail)
        {
            // Moves rows straight from 0 to 2 without setting PayInfoId, skipping the confirm
            // step.
            SqlHelper.ExecuteNonQuery("update AssureMoney set SettleStatus = 2 where AssureMoneyId = any(cast(@Ids as integer[])) and SettleStatus = 0", SqlHelper.Param("@Ids", assureMoneyDetail.ToArray()));
        }
        #endregion
    }
}
