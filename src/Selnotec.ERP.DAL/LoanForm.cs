/*
 * Data access for requisition, loan and return forms (LoanForm) and their lines (LoanDetail). A
 * form is created by AddOut or AddOut2, approved by CashierCheck (Status 0 to 1), handed to the
 * database function LoanForm_OutStock for stock issue, and can be cancelled before issue; AddIn
 * creates a return form already completed. Listing and report queries share the HEAD column list
 * and the WHERE filter, whose sentinel values come from Params, and AppendSum can add a total row
 * to a result table.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL
{
    /// <summary>
    /// 领借用还单: FormType 0 领用 1 借用 2 还回; Status -1 取消 0 未审核 1 已审核未出库 2 已出库未还清 3 已完成
    /// </summary>
    public class LoanForm
    {
        /// <summary>
        /// Every read through HEAD uses alias f and ends at the from clause, so text appended to it
        /// must start with where and refer to f columns.
        /// </summary>
        private const string HEAD = "select f.FormCode, f.FormType, f.HouseCode, f.Borrower, f.Remark, f.Maker, f.CreateTime, f.Cashier, f.PassTime, f.HouseAdmin, f.AuditTime, f.Status, " +
            "f.Addressee, f.AddresseePhone, f.Address, f.PostalCode, f.RelFormCode, f.DeptNo, f.PurposeNo, f.ProductTypeId, f.PickStatus from LoanForm f ";
        private const string WHERE = " (@FormType < 0 or f.FormType = @FormType) and (@HouseCode = '' or f.HouseCode = @HouseCode) and f.CreateTime between @Begin and @End " +
            "and (@Borrower = '' or f.Borrower = @Borrower)";

        /// <summary>
        /// The form code comes from VoucherSerialNumber_Get with prefix LJ1, the house code and
        /// length 4, and is returned through returning; optional text fields turn null into '', but
        /// HouseCode and Borrower are stored as given.
        /// </summary>
        public string AddOut(int formType, string houseCode, string borrower, string remark, string maker, string addressee, string addresseePhone, string address, string postalCode, string deptNo, string purposeNo)
        {
            return Convert.ToString(SqlHelper.ExecuteScalar("insert into LoanForm(FormCode, FormType, HouseCode, Borrower, Remark, Maker, Addressee, AddresseePhone, Address, PostalCode, DeptNo, PurposeNo) " +
                "values(VoucherSerialNumber_Get('LJ1', @HouseCode, 4), @FormType, @HouseCode, @Borrower, coalesce(@Remark, ''), coalesce(@Maker, ''), coalesce(@Addressee, ''), coalesce(@AddresseePhone, ''), " +
                "coalesce(@Address, ''), coalesce(@PostalCode, ''), coalesce(@DeptNo, ''), coalesce(@PurposeNo, '')) returning FormCode",
                OutParams(formType, houseCode, borrower, remark, maker, addressee, addresseePhone, address, postalCode, deptNo, purposeNo)));
        }

        /// <summary>
        /// 以给定单号建领借用单
        /// </summary>
        public void AddOut2(string formCode, int formType, string houseCode, string borrower, string remark, string maker, string addressee, string addresseePhone, string address, string postalCode,
            string deptNo, string purposeNo, int productTypeId, int pickStatus)
        {
            // Reuses the eleven AddOut parameters and grows the array by three; parameters bind by
            // name, so their position does not matter.
            SqlParameter[] parms = OutParams(formType, houseCode, borrower, remark, maker, addressee, addresseePhone, address, postalCode, deptNo, purposeNo);
            Array.Resize(ref parms, parms.Length + 3);
            parms[parms.Length - 3] = SqlHelper.Param("@FormCode", formCode);
            parms[parms.Length - 2] = SqlHelper.Param("@ProductTypeId", productTypeId);
            parms[parms.Length - 1] = SqlHelper.Param("@PickStatus", pickStatus);
            SqlHelper.ExecuteNonQuery("insert into LoanForm(FormCode, FormType, HouseCode, Borrower, Remark, Maker, Addressee, AddresseePhone, Address, PostalCode, DeptNo, PurposeNo, ProductTypeId, PickStatus) " +
                "values(@FormCode, @FormType, @HouseCode, @Borrower, coalesce(@Remark, ''), coalesce(@Maker, ''), coalesce(@Addressee, ''), coalesce(@AddresseePhone, ''), " +
                "coalesce(@Address, ''), coalesce(@PostalCode, ''), coalesce(@DeptNo, ''), coalesce(@PurposeNo, ''), @ProductTypeId, @PickStatus)", parms);
        }

        /// <summary>
        /// 还回单, 建单即完成
        /// </summary>
        public string AddIn(string houseCode, string borrower, string remark, string maker, string houseAdmin, string relFormCode)
        {
            // A return form gets prefix LJ3, FormType 2 and Status 3 at once, with AuditTime set
            // to now, so CashierCheck and Cancel never match it.
            return Convert.ToString(SqlHelper.ExecuteScalar("insert into LoanForm(FormCode, FormType, HouseCode, Borrower, Remark, Maker, HouseAdmin, AuditTime, RelFormCode, Status) " +
                "values(VoucherSerialNumber_Get('LJ3', @HouseCode, 4), 2, @HouseCode, @Borrower, coalesce(@Remark, ''), coalesce(@Maker, ''), coalesce(@HouseAdmin, ''), localtimestamp, @RelFormCode, 3) returning FormCode",
                SqlHelper.Param("@HouseCode", houseCode), SqlHelper.Param("@Borrower", borrower), SqlHelper.Param("@Remark", remark), SqlHelper.Param("@Maker", maker),
                SqlHelper.Param("@HouseAdmin", houseAdmin), SqlHelper.Param("@RelFormCode", relFormCode)));
        }

        public void CashierCheck(string formCode, string cashier)
        {
            // Only a form at Status 0 moves to 1; at any other status the update matches no row
            // and nothing changes.
            SqlHelper.ExecuteNonQuery("update LoanForm set Status = 1, Cashier = @Cashier, PassTime = localtimestamp where FormCode = @FormCode and Status = 0",
                SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@Cashier", cashier));
        }

        public void OutStock(string formCode, string houseAdmin, out string errorSKU)
        {
            // errorSKU receives the function's return value as text; a null or DBNull result
            // becomes an empty string through Convert.ToString.
            errorSKU = Convert.ToString(SqlHelper.ExecuteScalar("select LoanForm_OutStock(@FormCode, @HouseAdmin)", SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@HouseAdmin", houseAdmin)));
        }

        /// <summary>
        /// 出库前的单据才能取消
        /// </summary>
        public void Cancel(string formCode, string oper)
        {
            // Status 0 or 1 only, so a form already issued, completed or cancelled stays
            // unchanged.
            SqlHelper.ExecuteNonQuery("update LoanForm set Status = -1, Canceller = @Oper where FormCode = @FormCode and Status in (0, 1)",
                SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@Oper", oper));
        }

        /// <summary>
        /// The caller owns the returned reader and must dispose it.
        /// </summary>
        public SqlDataReader View(string formCode)
        {
            return SqlHelper.ExecuteReader(HEAD + "where f.FormCode = @FormCode", SqlHelper.Param("@FormCode", formCode));
        }

        public DataSet GetToPass()
        {
            return SqlHelper.ExecuteDataSet(HEAD + "where f.Status = 0 order by f.FormCode");
        }

        public DataSet GetPassed()
        {
            // Status 1 only, across all houses, while the overload below also includes Status 2
            // forms of one house.
            return SqlHelper.ExecuteDataSet(HEAD + "where f.Status = 1 order by f.FormCode");
        }

        public DataSet GetPassed(string houseCode)
        {
            return SqlHelper.ExecuteDataSet(HEAD + "where f.Status in (1, 2) and f.HouseCode = @HouseCode order by f.FormCode", SqlHelper.Param("@HouseCode", houseCode));
        }

        /// <summary>
        /// 礼品(ProductTypeId 非 0)的领借用单
        /// </summary>
        public DataSet GetSampleLoanDal(string houseCode)
        {
            return SqlHelper.ExecuteDataSet(HEAD + "where f.Status in (1, 2) and f.ProductTypeId <> 0 and f.HouseCode = @HouseCode order by f.FormCode", SqlHelper.Param("@HouseCode", houseCode));
        }

        public DataSet GetOutStock(string houseCode, DateTime beginTime, DateTime endTime, bool checkTime, string borrower)
        {
            // Only requisition and loan forms that are issued or completed; the range checks
            // AuditTime rather than CreateTime and applies only when checkTime is true, and a null
            // borrower means any borrower.
            return SqlHelper.ExecuteDataSet(HEAD + "where f.FormType in (0, 1) and f.Status in (2, 3) and f.HouseCode = @HouseCode and (not @CheckTime or f.AuditTime between @Begin and @End) " +
                "and (@Borrower = '' or f.Borrower = @Borrower) order by f.FormCode", SqlHelper.Param("@HouseCode", houseCode), SqlHelper.Param("@CheckTime", checkTime),
                SqlHelper.Param("@Begin", beginTime), SqlHelper.Param("@End", endTime), SqlHelper.Param("@Borrower", borrower ?? ""));
        }

        public DataSet GetUnback(string houseCode, DateTime beginTime, DateTime endTime, string borrower)
        {
            // Passing -1 as type turns off the shared FormType test, leaving FormType = 1 from the
            // outer clause; the empty product code is bound but not referenced by this SQL.
            return SqlHelper.ExecuteDataSet(HEAD + "where f.FormType = 1 and f.Status = 2 and" + WHERE + " order by f.FormCode", Params(-1, houseCode, beginTime, endTime, borrower, ""));
        }

        public DataTable GetVoucher(int type, string houseCode, DateTime beginTime, DateTime endTime, string borrower, string productCode, bool sumVisible)
        {
            // Amount is the summed quantity of the form's lines, null when it has none; a product
            // code keeps forms with at least one such line. Forms of every status appear,
            // cancelled ones included.
            DataTable table = SqlHelper.ExecuteDataTable("select f.FormCode, f.FormType, f.HouseCode, f.Borrower, f.CreateTime, f.Status, f.RelFormCode, " +
                "(select sum(d.Amount) from LoanDetail d where d.FormCode = f.FormCode) Amount from LoanForm f where" + WHERE +
                " and (@ProductCode = '' or exists (select 1 from LoanDetail d where d.FormCode = f.FormCode and d.ProductCode = @ProductCode)) order by f.FormCode",
                Params(type, houseCode, beginTime, endTime, borrower, productCode));
            // The total row is added in place; the same table object is returned either way.
            return sumVisible ? AppendSum(table, "FormCode", "Amount") : table;
        }

        public DataTable GetVoucherWithDetail(int type, string houseCode, DateTime beginTime, DateTime endTime, string borrower, string productCode, bool sumVisible)
        {
            // One row per form line, so a form with three lines appears three times; the product
            // filter drops non-matching lines rather than whole forms.
            DataTable table = SqlHelper.ExecuteDataTable("select f.FormCode, f.FormType, f.HouseCode, f.Borrower, f.CreateTime, f.Status, d.ProductCode, d.ProductName, d.Size, d.Amount, d.ReturnAmount " +
                "from LoanForm f join LoanDetail d on d.FormCode = f.FormCode where" + WHERE + " and (@ProductCode = '' or d.ProductCode = @ProductCode) order by f.FormCode, d.ProductCode",
                Params(type, houseCode, beginTime, endTime, borrower, productCode));
            return sumVisible ? AppendSum(table, "FormCode", "Amount") : table;
        }

        public DataTable GetDetailByVoucher(string formCode, bool sumVisible)
        {
            DataTable table = SqlHelper.ExecuteDataTable("select ProductCode, ProductName, Unit, Size, Amount, Broken, ReturnAmount, Price, Remark from LoanDetail where FormCode = @FormCode order by ProductCode",
                SqlHelper.Param("@FormCode", formCode));
            return sumVisible ? AppendSum(table, "ProductCode", "Amount") : table;
        }

        /// <summary>
        /// 按商品汇总领借数量和还回数量
        /// </summary>
        public DataTable GetDetailSum(int type, string houseCode, DateTime beginTime, DateTime endTime, string borrower, string productCode)
        {
            // Cancelled forms (Status -1) are left out before grouping; ProductName is taken with
            // max because grouping is by ProductCode alone.
            return SqlHelper.ExecuteDataTable("select d.ProductCode, max(d.ProductName) ProductName, sum(d.Amount) Amount, sum(d.ReturnAmount) ReturnAmount " +
                "from LoanForm f join LoanDetail d on d.FormCode = f.FormCode where f.Status <> -1 and" + WHERE + " and (@ProductCode = '' or d.ProductCode = @ProductCode) " +
                "group by d.ProductCode order by d.ProductCode", Params(type, houseCode, beginTime, endTime, borrower, productCode));
        }

        public DataSet GetDetailWithPos(string formCode)
        {
            // The left join keeps lines whose product has no Storage row in the form's house;
            // those get an empty QualityPos, and rows sort by position, then product.
            return SqlHelper.ExecuteDataSet("select d.ProductCode, d.ProductName, d.Size, d.Amount, d.Broken, d.ReturnAmount, coalesce(s.QualityPos, '') QualityPos " +
                "from LoanDetail d join LoanForm f on f.FormCode = d.FormCode left join Storage s on s.HouseCode = f.HouseCode and s.ProductCode = d.ProductCode " +
                "where d.FormCode = @FormCode order by QualityPos, d.ProductCode", SqlHelper.Param("@FormCode", formCode));
        }

        public DataTable GetUnbackDetailWithPos(string formCode)
        {
            // Lists only lines not fully returned, e.g. Amount 5 with ReturnAmount 3 gives
            // UnbackAmount 2, while 5 and 5 drops the line.
            return SqlHelper.ExecuteDataTable("select d.ProductCode, d.ProductName, d.Size, d.Amount, d.ReturnAmount, d.Amount - d.ReturnAmount UnbackAmount, coalesce(s.QualityPos, '') QualityPos " +
                "from LoanDetail d join LoanForm f on f.FormCode = d.FormCode left join Storage s on s.HouseCode = f.HouseCode and s.ProductCode = d.ProductCode " +
                "where d.FormCode = @FormCode and d.Amount > d.ReturnAmount order by QualityPos, d.ProductCode", SqlHelper.Param("@FormCode", formCode));
        }

        public void Modfiy(string borrower, string addressee, string addresseePhone, string address, string postalCode, string code, string remark)
        {
            // The update has no status condition, so any form can be edited; null text fields
            // become '' except Borrower, and code is the form code. House, DeptNo and PurposeNo
            // stay as they are.
            SqlHelper.ExecuteNonQuery("update LoanForm set Borrower = @Borrower, Addressee = coalesce(@Addressee, ''), AddresseePhone = coalesce(@AddresseePhone, ''), Address = coalesce(@Address, ''), " +
                "PostalCode = coalesce(@PostalCode, ''), Remark = coalesce(@Remark, '') where FormCode = @FormCode",
                SqlHelper.Param("@Borrower", borrower), SqlHelper.Param("@Addressee", addressee), SqlHelper.Param("@AddresseePhone", addresseePhone), SqlHelper.Param("@Address", address),
                SqlHelper.Param("@PostalCode", postalCode), SqlHelper.Param("@Remark", remark), SqlHelper.Param("@FormCode", code));
        }

        /// <summary>
        /// 按领借用单号或其还单号
        /// </summary>
        public DataSet GetLoanInfo(string strCondition, string houseCode)
        {
            // strCondition is compared as an exact form code, so this finds the form itself and
            // forms whose RelFormCode points to it, such as its return forms, within the given
            // house.
            return SqlHelper.ExecuteDataSet(HEAD + "where (f.FormCode = @Code or f.RelFormCode = @Code) and f.HouseCode = @HouseCode order by f.FormCode",
                SqlHelper.Param("@Code", strCondition), SqlHelper.Param("@HouseCode", houseCode));
        }

        public string Generate(string noType, string warehouseId, int serialNumberLength)
        {
            // The prefix is 'LJ' joined with noType, so noType "1" draws from the same LJ1 series
            // as AddOut and "3" from the LJ3 series of AddIn.
            return Convert.ToString(SqlHelper.ExecuteScalar("select VoucherSerialNumber_Get('LJ' || @NoType, @HouseCode, @Length)",
                SqlHelper.Param("@NoType", noType), SqlHelper.Param("@HouseCode", warehouseId), SqlHelper.Param("@Length", serialNumberLength)));
        }

        private static DataTable AppendSum(DataTable table, string titleColumn, string sumColumn)
        {
            // Appends the total row to the given table in place and returns that table; the row's
            // other columns stay null.
            DataRow sum = table.NewRow();
            // titleColumn must accept text, since it receives the label "合计".
            sum[titleColumn] = "合计";
            // Compute yields DBNull on an empty table or an all-null column, so the total becomes
            // 0; e.g. Amount values 3 and 4 give 7. Calling AppendSum again on the same table
            // would count this row as well.
            sum[sumColumn] = table.Compute("sum(" + sumColumn + ")", "") is DBNull ? 0 : table.Compute("sum(" + sumColumn + ")", "");
            table.Rows.Add(sum);
            return table;
        }

        private static SqlParameter[] OutParams(int formType, string houseCode, string borrower, string remark, string maker, string addressee, string addresseePhone, string address, string postalCode, string deptNo, string purposeNo)
        {
            // Eleven parameters shared by AddOut and AddOut2; null text values pass through
            // unchanged and the SQL's coalesce turns them into ''.
            return new SqlParameter[] { SqlHelper.Param("@FormType", formType), SqlHelper.Param("@HouseCode", houseCode), SqlHelper.Param("@Borrower", borrower), SqlHelper.Param("@Remark", remark),
                SqlHelper.Param("@Maker", maker), SqlHelper.Param("@Addressee", addressee), SqlHelper.Param("@AddresseePhone", addresseePhone), SqlHelper.Param("@Address", address),
                SqlHelper.Param("@PostalCode", postalCode), SqlHelper.Param("@DeptNo", deptNo), SqlHelper.Param("@PurposeNo", purposeNo) };
        }

        private static SqlParameter[] Params(int type, string houseCode, DateTime beginTime, DateTime endTime, string borrower, string productCode)
        {
            // A null house, borrower or product code becomes '', the value WHERE treats as no
            // filter; the dates are always bound, so the CreateTime range always applies.
            return new SqlParameter[] { SqlHelper.Param("@FormType", type), SqlHelper.Param("@HouseCode", houseCode ?? ""), SqlHelper.Param("@Begin", beginTime), SqlHelper.Param("@End", endTime),
                SqlHelper.Param("@Borrower", borrower ?? ""), SqlHelper.Param("@ProductCode", productCode ?? "") };
        }
    }
}
