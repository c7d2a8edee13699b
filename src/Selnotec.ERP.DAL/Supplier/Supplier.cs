/*
 * Covers suppliers: creating, editing and viewing records, linking suppliers to products,
 * replacing manager assignments, filling dropdown lists, and building purchase and
 * entrust-processing reports. The purchase reports share the PurchaseMoney join. The reports share
 * filter fragments (EntrustWhere, ManagerWhere, SupplierWhere) in which an empty-string parameter
 * switches a filter off. String filter arguments are therefore coalesced to "" before binding. Add
 * and Edit bind their values through the shared Params builder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL.Supplier
{
    /// <summary>
    /// 供应商 (SupplierType: 0 原料, 1 成品, 2 委托加工; SettlementType: 0 经销, 1 代销, 2 联营)
    /// </summary>
    public class Supplier
    {
        /// <summary>
        /// Shared by ListBySupplierType and both ListByManager overloads. The ListByManager
        /// overloads append SupplierType after it.
        /// </summary>
        private const string ListFields = "SupplierID, SupplierName, Linkman, Phone, Province, City, Address, Postalcode, SupplierCode";
        /// <summary>
        /// FROM fragment that joins purchase headers, their lines and the supplier. The inner joins
        /// drop purchases without lines or without a supplier row. It ends with a space so callers
        /// can append "where" directly.
        /// </summary>
        private const string PurchaseMoney = "from Purchase p join PurchaseDetail d on d.PurchaseCode = p.PurchaseCode join Supplier s on s.SupplierID = p.SupplierID ";

        public bool Exists(string supplierName)
        {
            // Exact name match. It returns true as soon as at least one row has that name.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from Supplier where SupplierName = @SupplierName", SqlHelper.Param("@SupplierName", supplierName))) > 0;
        }

        public void Add(string supplierName, byte supplierType, string linkman, string phone, string province, string city, string address, string postalcode, string bank, string bankAccount, string bankCard,
            decimal taxRate, string supplierCode, string email, string mobile, string returnAddress, int settlementType)
        {
            // Passes 0 as the ID to Params. The insert never references @SupplierID, so the
            // database assigns the ID. Duplicate names are not checked here; that is Exists' job.
            SqlHelper.ExecuteNonQuery("insert into Supplier(SupplierName, SupplierType, Linkman, Phone, Province, City, Address, Postalcode, Bank, BankAccount, BankCard, TaxRate, SupplierCode, Email, Mobile, ReturnAddress, SettlementType) " +
                "values(@SupplierName, @SupplierType, @Linkman, @Phone, @Province, @City, @Address, @Postalcode, @Bank, @BankAccount, @BankCard, @TaxRate, @SupplierCode, @Email, @Mobile, @ReturnAddress, @SettlementType)",
                Params(0, supplierName, supplierType, linkman, phone, province, city, address, postalcode, bank, bankAccount, bankCard, taxRate, supplierCode, email, mobile, returnAddress, settlementType));
        }

        public void Edit(int supplierId, byte supplierType, string supplierName, string linkman, string phone, string province, string city, string address, string postalcode, string bank, string bankAccount, string bankCard,
            decimal taxRate, string supplierCode, string email, string mobile, string returnAddress, int settlementType)
        {
            // The parameter order differs from Add, with supplierType before supplierName, but
            // both methods forward the values to Params in the same order. An unknown supplierId
            // updates nothing and raises no error.
            SqlHelper.ExecuteNonQuery("update Supplier set SupplierName = @SupplierName, SupplierType = @SupplierType, Linkman = @Linkman, Phone = @Phone, Province = @Province, City = @City, Address = @Address, " +
                "Postalcode = @Postalcode, Bank = @Bank, BankAccount = @BankAccount, BankCard = @BankCard, TaxRate = @TaxRate, SupplierCode = @SupplierCode, Email = @Email, Mobile = @Mobile, " +
                "ReturnAddress = @ReturnAddress, SettlementType = @SettlementType where SupplierID = @SupplierID",
                Params(supplierId, supplierName, supplierType, linkman, phone, province, city, address, postalcode, bank, bankAccount, bankCard, taxRate, supplierCode, email, mobile, returnAddress, settlementType));
        }

        public SqlDataReader View(int supplierId)
        {
            // Returns an open reader that the caller must read and dispose of.
            return SqlHelper.ExecuteReader("select * from Supplier where SupplierID = @SupplierID", SqlHelper.Param("@SupplierID", supplierId));
        }

        /// <summary>
        /// 建立供应商与产品的关系, 已存在时返回 false
        /// </summary>
        public bool SupplierProductInsert(int supplierId, string productCode)
        {
            // On conflict, nothing is inserted, the affected count is 0 and the method returns
            // false. The link therefore stays unique without a prior existence check.
            return SqlHelper.ExecuteNonQuery("insert into SupplierProduct(SupplierID, ProductCode) values(@SupplierID, @ProductCode) on conflict do nothing",
                SqlHelper.Param("@SupplierID", supplierId), SqlHelper.Param("@ProductCode", productCode)) > 0;
        }

        public List<string> GetManagers(int supplierId)
        {
            List<string> managers = new List<string>();
            // Managers come back ordered by ManagerID.
            foreach (DataRow row in SqlHelper.ExecuteDataTable("select ManagerID from SupplierManager where SupplierID = @SupplierID order by ManagerID", SqlHelper.Param("@SupplierID", supplierId)).Rows)
            {
                // The direct cast would throw InvalidCastException if ManagerID were DBNull.
                managers.Add((string)row["ManagerID"]);
            }
            return managers;
        }

        public void SaveManagers(int supplierId, List<string> managers)
        {
            // Replaces all assignments. It deletes the old rows, then inserts the distinct
            // elements of the array, so ["a", "b", "a"] stores two rows and an empty list leaves
            // the supplier with no managers. A null list throws at ToArray.
            SqlHelper.ExecuteNonQuery("delete from SupplierManager where SupplierID = @SupplierID; insert into SupplierManager(SupplierID, ManagerID) select distinct @SupplierID, unnest(@Managers)",
                SqlHelper.Param("@SupplierID", supplierId), SqlHelper.Param("@Managers", managers.ToArray()));
        }

        public DataSet GetProcSupplier()
        {
            // Type 2 in the class's supplier-type table.
            return ListForComboBox(2);
        }

        public DataSet ListAllForComboBox()
        {
            return SqlHelper.ExecuteDataSet("select SupplierID, SupplierName from Supplier order by SupplierName");
        }

        public DataSet ListAllForComboBoxFanKu()
        {
            // Only suppliers whose IsFanKu flag is true.
            return SqlHelper.ExecuteDataSet("select SupplierID, SupplierName from Supplier where IsFanKu order by SupplierName");
        }

        public DataSet ListBySupplierType(byte supplierType)
        {
            // The byte is widened to int before binding.
            return SqlHelper.ExecuteDataSet("select " + ListFields + " from Supplier where SupplierType = @SupplierType order by SupplierID", SqlHelper.Param("@SupplierType", (int)supplierType));
        }

        public DataTable ListByManager(string managerId)
        {
            // The IN subquery yields each supplier once even if the same manager is linked to it
            // more than once.
            return SqlHelper.ExecuteDataTable("select " + ListFields + ", SupplierType from Supplier where SupplierID in (select SupplierID from SupplierManager where ManagerID = @ManagerID) order by SupplierID",
                SqlHelper.Param("@ManagerID", managerId));
        }

        public DataTable ListByManager(string managerId, byte supplierType)
        {
            // Same as the single-argument overload, narrowed further to one supplier type.
            return SqlHelper.ExecuteDataTable("select " + ListFields + ", SupplierType from Supplier where SupplierType = @SupplierType and SupplierID in (select SupplierID from SupplierManager where ManagerID = @ManagerID) order by SupplierID",
                SqlHelper.Param("@ManagerID", managerId), SqlHelper.Param("@SupplierType", (int)supplierType));
        }

        public DataSet ListForComboBox(byte supplierType)
        {
            return SqlHelper.ExecuteDataSet("select SupplierID, SupplierName from Supplier where SupplierType = @SupplierType order by SupplierName", SqlHelper.Param("@SupplierType", (int)supplierType));
        }

        public DataSet ListForFinishClothes()
        {
            // Type 1 in the class's supplier-type table.
            return ListForComboBox(1);
        }

        public DataSet ListByProductCode(string productCode)
        {
            // One row per supplier-product link. UnitPrice and TaxRate come from the link, not
            // from the Supplier row.
            return SqlHelper.ExecuteDataSet("select s.SupplierID, s.SupplierName, sp.UnitPrice, sp.TaxRate from Supplier s join SupplierProduct sp on sp.SupplierID = s.SupplierID where sp.ProductCode = @ProductCode order by s.SupplierID",
                SqlHelper.Param("@ProductCode", productCode));
        }

        /// <summary>
        /// 按月、结算类型汇总入库金额
        /// </summary>
        public DataSet SupplierMonthSettlement()
        {
            // Groups by the month text and settlement type, which are select positions 1 and 2. It
            // counts distinct suppliers and sums price × amount. Purchases without a PurchaseTime
            // are skipped.
            return SqlHelper.ExecuteDataSet("select to_char(p.PurchaseTime, 'YYYY-MM') as 月份, s.SettlementType, count(distinct p.SupplierID) as 供应商数, sum(d.UnitPrice * d.Amount) as 金额 " + PurchaseMoney +
                "where p.PurchaseTime is not null group by 1, 2 order by 1, 2");
        }

        /// <summary>
        /// 某月 (yyyy-MM) 各供应商入库金额
        /// </summary>
        public DataSet SupplierMonthSettlementDetail(string date)
        {
            // @Month must be in the same YYYY-MM text form that to_char produces, because the
            // comparison is on text.
            return SqlHelper.ExecuteDataSet("select p.SupplierID, s.SupplierName, s.SettlementType, sum(d.Amount) as 数量, sum(d.UnitPrice * d.Amount) as 金额 " + PurchaseMoney +
                "where to_char(p.PurchaseTime, 'YYYY-MM') = @Month group by p.SupplierID, s.SupplierName, s.SettlementType order by p.SupplierID", SqlHelper.Param("@Month", date));
        }

        public DataSet QueryEntrustCloseBill(DateTime dtBegin, DateTime dtEnd, string supplierID, string operationCode)
        {
            // Closed entrust-processing rows only, each with Money = Amount × UnitPrice.
            return SqlHelper.ExecuteDataSet("select e.ID, e.SupplierID, s.SupplierName, e.OperationCode, e.ProductCode, e.Amount, e.UnitPrice, e.Amount * e.UnitPrice as Money, e.ProcessTime " +
                "from EntrustProcess e join Supplier s on s.SupplierID = e.SupplierID where e.IsClosed and " + EntrustWhere + " order by e.ID", EntrustParams(dtBegin, dtEnd, supplierID, operationCode));
        }

        public DataSet QueryEntrustProcessDetail(DateTime dtBegin, DateTime dtEnd, string supplierID, string operationCode)
        {
            // Same filters as QueryEntrustCloseBill, but covering both open and closed rows, with
            // IsClosed returned.
            return SqlHelper.ExecuteDataSet("select e.ID, e.SupplierID, s.SupplierName, e.OperationCode, e.ProductCode, e.Amount, e.UnitPrice, e.Amount * e.UnitPrice as Money, e.ProcessTime, e.IsClosed " +
                "from EntrustProcess e join Supplier s on s.SupplierID = e.SupplierID where " + EntrustWhere + " order by e.ID", EntrustParams(dtBegin, dtEnd, supplierID, operationCode));
        }

        public DataSet QueryEntrustProcessSum(DateTime dtBegin, DateTime dtEnd, string supplierID, string operationCode)
        {
            // One total per supplier and operation code over the filtered rows.
            return SqlHelper.ExecuteDataSet("select e.SupplierID, s.SupplierName, e.OperationCode, sum(e.Amount) as Amount, sum(e.Amount * e.UnitPrice) as Money " +
                "from EntrustProcess e join Supplier s on s.SupplierID = e.SupplierID where " + EntrustWhere + " group by e.SupplierID, s.SupplierName, e.OperationCode order by e.SupplierID, e.OperationCode",
                EntrustParams(dtBegin, dtEnd, supplierID, operationCode));
        }

        /// <summary>
        /// 代销供应商截至某日的入库金额, 员工号为空时不限经理
        /// </summary>
        public DataSet QuerySupplierAgentReport(DateTime dtEnd, string strEmployeeNo)
        {
            // Includes only purchases strictly before dtEnd. An empty or null employee number
            // takes the '' branch of ManagerWhere and covers all settlement-type-1 suppliers.
            return SqlHelper.ExecuteDataSet("select p.SupplierID, s.SupplierName, sum(d.Amount) as Amount, sum(d.UnitPrice * d.Amount) as Money " + PurchaseMoney +
                "where s.SettlementType = 1 and p.PurchaseTime < @End and " + ManagerWhere + " group by p.SupplierID, s.SupplierName order by p.SupplierID",
                SqlHelper.Param("@End", dtEnd), SqlHelper.Param("@EmployeeNo", strEmployeeNo ?? ""));
        }

        public DataSet QuerySupplierAgentReportDetails(DateTime dtEnd, int supplierId)
        {
            // There is no manager filter here; the detail rows are selected by supplier ID alone.
            return SqlHelper.ExecuteDataSet("select p.PurchaseCode, p.ContractCode, p.PurchaseTime, d.ProductCode, d.ClothesCode, d.Amount, d.UnitPrice, d.UnitPrice * d.Amount as Money " + PurchaseMoney +
                "where s.SettlementType = 1 and p.PurchaseTime < @End and p.SupplierID = @SupplierID order by p.PurchaseTime, d.ClothesCode",
                SqlHelper.Param("@End", dtEnd), SqlHelper.Param("@SupplierID", supplierId));
        }

        public DataSet QuerySupplierJointReportDetail(DateTime dtBegin, DateTime dtEnd, int supplierId)
        {
            // Uses the half-open window [dtBegin, dtEnd), so a purchase at dtEnd belongs to the
            // next period.
            return SqlHelper.ExecuteDataSet("select p.PurchaseCode, p.ContractCode, p.PurchaseTime, d.ProductCode, d.ClothesCode, d.Amount, d.UnitPrice, d.UnitPrice * d.Amount as Money " + PurchaseMoney +
                "where s.SettlementType = 2 and p.PurchaseTime >= @Begin and p.PurchaseTime < @End and p.SupplierID = @SupplierID order by p.PurchaseTime, d.ClothesCode",
                SqlHelper.Param("@Begin", dtBegin), SqlHelper.Param("@End", dtEnd), SqlHelper.Param("@SupplierID", supplierId));
        }

        public DataSet QuerySupplierJointReportSum(DateTime dtBegin, DateTime dtEnd, string strEmployeeNo)
        {
            // Summary counterpart of QuerySupplierJointReportDetail, with the optional manager
            // filter added.
            return SqlHelper.ExecuteDataSet("select p.SupplierID, s.SupplierName, sum(d.Amount) as Amount, sum(d.UnitPrice * d.Amount) as Money " + PurchaseMoney +
                "where s.SettlementType = 2 and p.PurchaseTime >= @Begin and p.PurchaseTime < @End and " + ManagerWhere + " group by p.SupplierID, s.SupplierName order by p.SupplierID",
                SqlHelper.Param("@Begin", dtBegin), SqlHelper.Param("@End", dtEnd), SqlHelper.Param("@EmployeeNo", strEmployeeNo ?? ""));
        }

        /// <summary>
        /// 联营供应商按合同汇总
        /// </summary>
        public DataSet QuerySupplierJointReportSum2(DateTime dtBegin, DateTime dtEnd, string supplierID)
        {
            // A null or "" supplierID covers every settlement-type-2 supplier. Non-numeric text
            // fails when it is cast to integer.
            return SqlHelper.ExecuteDataSet("select p.SupplierID, s.SupplierName, p.ContractCode, sum(d.Amount) as Amount, sum(d.UnitPrice * d.Amount) as Money " + PurchaseMoney +
                "where s.SettlementType = 2 and p.PurchaseTime >= @Begin and p.PurchaseTime < @End and " + SupplierWhere + " group by p.SupplierID, s.SupplierName, p.ContractCode order by p.SupplierID, p.ContractCode",
                SqlHelper.Param("@Begin", dtBegin), SqlHelper.Param("@End", dtEnd), SqlHelper.Param("@SupplierID", supplierID ?? ""));
        }

        /// <summary>
        /// 联营合同的入库明细
        /// </summary>
        public DataSet QuerySupplierJointReportSum2Detail(DateTime dtBegin, DateTime dtEnd, string supplierID, string contractCode)
        {
            // Lines of one contract in the window, optionally limited to one supplier through
            // SupplierWhere.
            return SqlHelper.ExecuteDataSet("select p.PurchaseCode, p.PurchaseTime, d.ProductCode, d.ClothesCode, d.Amount, d.UnitPrice, d.UnitPrice * d.Amount as Money " + PurchaseMoney +
                "where s.SettlementType = 2 and p.PurchaseTime >= @Begin and p.PurchaseTime < @End and " + SupplierWhere + " and p.ContractCode = @ContractCode order by p.PurchaseTime, d.ClothesCode",
                SqlHelper.Param("@Begin", dtBegin), SqlHelper.Param("@End", dtEnd), SqlHelper.Param("@SupplierID", supplierID ?? ""), SqlHelper.Param("@ContractCode", contractCode));
        }

        /// <summary>
        /// 联营合同按货号汇总
        /// </summary>
        public DataSet QuerySupplierJointReportSum3Detail(DateTime dtBegin, DateTime dtEnd, string supplierID, string contractCode)
        {
            // The same selection as the contract detail, totalled per product code.
            return SqlHelper.ExecuteDataSet("select d.ProductCode, sum(d.Amount) as Amount, sum(d.UnitPrice * d.Amount) as Money " + PurchaseMoney +
                "where s.SettlementType = 2 and p.PurchaseTime >= @Begin and p.PurchaseTime < @End and " + SupplierWhere + " and p.ContractCode = @ContractCode group by d.ProductCode order by d.ProductCode",
                SqlHelper.Param("@Begin", dtBegin), SqlHelper.Param("@End", dtEnd), SqlHelper.Param("@SupplierID", supplierID ?? ""), SqlHelper.Param("@ContractCode", contractCode));
        }

        /// <summary>
        /// The date window is half-open. The supplier ID arrives as text, and nullif turns '' into
        /// null before the integer cast, because SQL does not promise to evaluate the "= ''" branch
        /// first and casting '' to integer fails. For example, "" with an empty operation code
        /// selects everything in the window, while "12" keeps only supplier 12.
        /// </summary>
        private const string EntrustWhere = "e.ProcessTime >= @Begin and e.ProcessTime < @End and (@SupplierID = '' or e.SupplierID = cast(nullif(@SupplierID, '') as integer)) and (@OperationCode = '' or e.OperationCode = @OperationCode)";
        private const string ManagerWhere = "(@EmployeeNo = '' or p.SupplierID in (select SupplierID from SupplierManager where ManagerID = @EmployeeNo))";
        /// <summary>
        /// Optional single-supplier filter with the same nullif cast as EntrustWhere.
        /// </summary>
        private const string SupplierWhere = "(@SupplierID = '' or p.SupplierID = cast(nullif(@SupplierID, '') as integer))";

        private static SqlParameter[] EntrustParams(DateTime dtBegin, DateTime dtEnd, string supplierID, string operationCode)
        {
            // Null filters become "" so they take the "= ''" branch that disables them in
            // EntrustWhere.
            return new SqlParameter[] { SqlHelper.Param("@Begin", dtBegin), SqlHelper.Param("@End", dtEnd), SqlHelper.Param("@SupplierID", supplierID ?? ""), SqlHelper.Param("@OperationCode", operationCode ?? "") };
        }

        private static SqlParameter[] Params(int supplierId, string supplierName, byte supplierType, string linkman, string phone, string province, string city, string address, string postalcode,
            string bank, string bankAccount, string bankCard, decimal taxRate, string supplierCode, string email, string mobile, string returnAddress, int settlementType)
        {
            // Binds all eighteen values. The insert in Add ignores @SupplierID, and the type byte
            // is widened to int.
            return new SqlParameter[] { SqlHelper.Param("@SupplierID", supplierId), SqlHelper.Param("@SupplierName", supplierName), SqlHelper.Param("@SupplierType", (int)supplierType),
                SqlHelper.Param("@Linkman", linkman), SqlHelper.Param("@Phone", phone), SqlHelper.Param("@Province", province), SqlHelper.Param("@City", city), SqlHelper.Param("@Address", address),
                SqlHelper.Param("@Postalcode", postalcode), SqlHelper.Param("@Bank", bank), SqlHelper.Param("@BankAccount", bankAccount), SqlHelper.Param("@BankCard", bankCard),
                SqlHelper.Param("@TaxRate", taxRate), SqlHelper.Param("@SupplierCode", supplierCode), SqlHelper.Param("@Email", email), SqlHelper.Param("@Mobile", mobile),
                SqlHelper.Param("@ReturnAddress", returnAddress), SqlHelper.Param("@SettlementType", settlementType) };
        }
    }
}
