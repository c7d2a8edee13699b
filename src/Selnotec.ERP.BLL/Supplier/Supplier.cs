/*
 * Keeps one supplier's details in fields that Add, Edit and View move to and from the data layer,
 * and adds many pass-through report and list queries. Callers set SupplierID before View, Edit or
 * the product-link calls, and set SupplierName before Add, which refuses a name that already
 * exists. Two data-layer objects are held: one for suppliers and one for supplier-product prices.
 * The tax rate is kept as a fraction, and IntTaxRate reads and writes it scaled by 100.
 */
namespace Selnotec.ERP.BLL.Supplier
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;

    public class Supplier
    {
        private int mSupplierID;
        /// <summary>
        /// Must be set before Add, because the duplicate check uses it.
        /// </summary>
        private string mSupplierName;
        private byte mSupplierType;
        private string mLinkman;
        private string mPhone;
        private string mProvince;
        private string mCity;
        private string mAddress;
        private string mPostalcode;
        private string mBank;
        private string mBankAccount;
        private string mBankCard;
        /// <summary>
        /// Stored as a fraction, such as 0.17; IntTaxRate shows the same value as 17.
        /// </summary>
        private decimal taxRate;
        private string supplierCode;
        private string email;
        private string mobile;
        private string returnAddress;
        /// <summary>
        /// mSupplierData handles supplier rows and reports; mSPData writes supplier-product rows
        /// with price and tax rate.
        /// </summary>
        private Selnotec.ERP.DAL.Supplier.Supplier mSupplierData = new Selnotec.ERP.DAL.Supplier.Supplier();
        private Selnotec.ERP.DAL.SupplierProduct mSPData = new Selnotec.ERP.DAL.SupplierProduct();
        /// <summary>
        /// Defaults to 0, and View leaves it unchanged when the column is DBNull.
        /// </summary>
        private int settlementType;

        public bool Add()
        {
            // Duplicates are judged by name only; a false result means nothing was written.
            if (this.mSupplierData.Exists(this.mSupplierName))
            {
                return false;
            }

            // This call returns nothing, so true only means the name check passed and no exception
            // was raised. SupplierID is not updated afterwards.
            this.mSupplierData.Add(this.mSupplierName, this.mSupplierType, this.mLinkman, this.mPhone, this.mProvince, this.mCity, this.mAddress, this.mPostalcode, this.mBank, this.mBankAccount, this.mBankCard, this.taxRate, this.supplierCode, email, 
                mobile, returnAddress, settlementType);
            return true;
        }
        
        public bool AddSupplierProductRelaction(string productCode)
        {
            // Goes through the supplier data object and returns its bool. It uses SupplierID, so
            // set that or call View first.
            return this.mSupplierData.SupplierProductInsert(this.mSupplierID, productCode);
        }

        public void AddSupplierProductRelaction(string productCode, decimal unitPrice, int taxRate)
        {
            // This overload writes through the supplier-product data object with a price and a
            // whole-number tax rate, the same scale as SupplierProduct.TaxRate, and returns
            // nothing.
            this.mSPData.Add(this.mSupplierID, productCode, unitPrice, taxRate);
        }

        /// <summary>
        /// 供应商相关模块月度结算
        /// </summary>
        /// <returns></returns>
        public DataSet SupplierMonthSettlement()
        {
            // Ignores every field on the instance; no supplier key is passed.
            return this.mSupplierData.SupplierMonthSettlement();
        }

        /// <summary>
        /// 供应商相关模块月度结算明细
        /// </summary>
        /// <returns></returns>
        public DataSet SupplierMonthSettlementDetail(string date)
        {
            // The month is passed as a string, unchecked, straight to the data layer.
            return this.mSupplierData.SupplierMonthSettlementDetail(date);
        }

        public void Edit()
        {
            // SupplierID picks the row. The type comes before the name here, the reverse of Add's
            // argument order.
            this.mSupplierData.Edit(this.mSupplierID, this.mSupplierType, this.mSupplierName, this.mLinkman, this.mPhone, this.mProvince, this.mCity, this.mAddress, this.mPostalcode, this.mBank, this.mBankAccount, this.mBankCard, this.taxRate, this.supplierCode, email, 
                mobile, returnAddress, settlementType);
        }

        public DataTable GetProcSupplier()
        {
            return this.mSupplierData.GetProcSupplier().Tables[0];
        }

        /// <summary>
        /// GetManagers and SaveManagers take the supplier ID as an argument, so the instance need
        /// not be loaded first.
        /// </summary>
        public List<string> GetManagers(int supplierId)
        {
            return this.mSupplierData.GetManagers(supplierId);
        }

        public DataSet ListAllForComboBox()
        {
            return this.mSupplierData.ListAllForComboBox();
        }

        public DataSet ListAllForComboBoxFanKu()
        {
            return this.mSupplierData.ListAllForComboBoxFanKu();
        }

        public DataTable ListBySupplierTypeForDataTable()
        {
            // Renames columns on the fetched table to display headers. Any caller reading the
            // table afterwards must use the new names, and a missing column throws
            // NullReferenceException.
            DataTable t = this.ListBySupplierType().Tables[0];
            t.Columns["SupplierID"].ColumnName = "编号";
            t.Columns["SupplierName"].ColumnName = "供应商名称";
            t.Columns["Linkman"].ColumnName = "联系人";
            t.Columns["Phone"].ColumnName = "电话";
            t.Columns["Province"].ColumnName = "省(市)";
            t.Columns["City"].ColumnName = "市(区)";
            t.Columns["Address"].ColumnName = "地址";
            t.Columns["Postalcode"].ColumnName = "邮编";
            t.Columns["SupplierCode"].ColumnName = "供应商ID";
            return t;
        }

        public DataSet ListBySupplierType()
        {
            // Filters by the SupplierType currently on the instance, which defaults to 0.
            return this.mSupplierData.ListBySupplierType(this.mSupplierType);
        }
        public DataTable ListByManager(string managerId)
        {
            return this.mSupplierData.ListByManager(managerId);
        }
        public DataTable ListByManager(string managerId,byte supplierType)
        {
            // Same lookup, narrowed by a supplier type passed as an argument rather than the
            // instance field.
            return this.mSupplierData.ListByManager(managerId, supplierType);
        }

        public DataTable ListForComboBox()
        {
            // Uses the instance's SupplierType and, like the other Tables[0] calls, throws if the
            // result holds no table.
            return this.mSupplierData.ListForComboBox(this.mSupplierType).Tables[0];
        }

        public DataTable ListForFinishClothes()
        {
            return this.mSupplierData.ListForFinishClothes().Tables[0];
        }

        public DataSet ListByProductCode(string pProductCode)
        {
            return this.mSupplierData.ListByProductCode(pProductCode);
        }

        /// <summary>
        /// The report queries below pass their arguments through unchanged and return the first
        /// table. Supplier IDs arrive as strings in some and as ints in others.
        /// </summary>
        public DataTable QueryEntrustCloseBill(DateTime dtBegin, DateTime dtEnd, string supplierID, string OperationCode)
        {
            return this.mSupplierData.QueryEntrustCloseBill(dtBegin, dtEnd, supplierID, OperationCode).Tables[0];
        }

        public DataTable QueryEntrustProcessDetail(DateTime dtBegin, DateTime dtEnd, string supplierID, string operationCode)
        {
            return this.mSupplierData.QueryEntrustProcessDetail(dtBegin, dtEnd, supplierID, operationCode).Tables[0];
        }

        public DataTable QueryEntrustProcessSum(DateTime dtBegin, DateTime dtEnd, string supplierID, string operationCode)
        {
            return this.mSupplierData.QueryEntrustProcessSum(dtBegin, dtEnd, supplierID, operationCode).Tables[0];
        }

        public DataTable QuerySupplierAgentReport(DateTime dtEnd, string strEmployeeNo)
        {
            // Takes an employee number rather than a supplier ID, unlike the details query below,
            // which takes an int supplier ID.
            return this.mSupplierData.QuerySupplierAgentReport(dtEnd, strEmployeeNo).Tables[0];
        }

        public DataTable QuerySupplierAgentReportDetails(DateTime dtEnd, int supplierId)
        {
            return this.mSupplierData.QuerySupplierAgentReportDetails(dtEnd, supplierId).Tables[0];
        }

        public DataTable QuerySupplierJointReportDetail(DateTime dtBegin, DateTime dtEnd, int supplierId)
        {
            return this.mSupplierData.QuerySupplierJointReportDetail(dtBegin, dtEnd, supplierId).Tables[0];
        }

        public DataTable QuerySupplierJointReportSum(DateTime dtBegin, DateTime dtEnd, string strEmployeeNo)
        {
            return this.mSupplierData.QuerySupplierJointReportSum(dtBegin, dtEnd, strEmployeeNo).Tables[0];
        }

        public DataTable QuerySupplierJointReportSum2(DateTime dtBegin, DateTime dtEnd, string supplierID)
        {
            return this.mSupplierData.QuerySupplierJointReportSum2(dtBegin, dtEnd, supplierID).Tables[0];
        }

        public DataTable QuerySupplierJointReportSum2Detail(DateTime dtBegin, DateTime dtEnd, string supplierID, string contractCode)
        {
            return this.mSupplierData.QuerySupplierJointReportSum2Detail(dtBegin, dtEnd, supplierID, contractCode).Tables[0];
        }

        public DataTable QuerySupplierJointReportSum3Detail(DateTime dtBegin, DateTime dtEnd, string supplierID, string contractCode)
        {
            return this.mSupplierData.QuerySupplierJointReportSum3Detail(dtBegin, dtEnd, supplierID, contractCode).Tables[0];
        }

        public void SaveManagers(int supplierId, List<string> managers)
        {
            // The supplier ID comes from the argument, and the whole list goes to the data layer
            // in one call.
            this.mSupplierData.SaveManagers(supplierId, managers);
        }

        public void View()
        {
            // The using block disposes the reader; if no row comes back, every field keeps its
            // earlier value.
            using (SqlDataReader dataReader = this.mSupplierData.View(this.mSupplierID))
            {
                if (dataReader.Read())
                {
                    // Fields are filled through the setters, so the instance then mirrors the
                    // stored row, including SupplierID as stored.
                    this.SupplierID = Convert.ToInt32(dataReader["SupplierID"]);
                    this.SupplierName = dataReader["SupplierName"].ToString();
                    this.SupplierType = Convert.ToByte(dataReader["SupplierType"]);
                    this.Linkman = dataReader["Linkman"].ToString();
                    this.Phone = dataReader["Phone"].ToString();
                    this.Province = dataReader["Province"].ToString();
                    this.City = dataReader["City"].ToString();
                    this.Address = dataReader["Address"].ToString();
                    this.Postalcode = dataReader["Postalcode"].ToString();
                    this.Bank = dataReader["Bank"].ToString();
                    this.BankAccount = dataReader["BankAccount"].ToString();
                    this.BankCard = dataReader["BankCard"].ToString();
                    // A direct cast, not Convert, so the column must hold a decimal; DBNull throws
                    // InvalidCastException.
                    this.taxRate = (decimal)dataReader["TaxRate"];
                    this.supplierCode = dataReader["SupplierCode"].ToString();
                    email = dataReader["Email"].ToString();
                    mobile = dataReader["Mobile"].ToString();
                    returnAddress = dataReader["ReturnAddress"].ToString();
                    // Only this column is guarded against DBNull; for the string columns, DBNull
                    // becomes an empty string through ToString.
                    if (DBNull.Value != dataReader["SettlementType"])
                    {
                        this.settlementType = Convert.ToInt32(dataReader["SettlementType"]);
                    }
                }
            }
        }

        /// <summary>
        /// Key used by View, Edit and both AddSupplierProductRelaction overloads; Add does not set
        /// it.
        /// </summary>
        public int SupplierID
        {
            get
            {
                return this.mSupplierID;
            }
            set
            {
                this.mSupplierID = value;
            }
        }

        public string SupplierName
        {
            get
            {
                return this.mSupplierName;
            }
            set
            {
                this.mSupplierName = value;
            }
        }

        /// <summary>
        /// Byte filter used by ListBySupplierType and ListForComboBox, and stored by Add and Edit.
        /// </summary>
        public byte SupplierType
        {
            get
            {
                return this.mSupplierType;
            }
            set
            {
                this.mSupplierType = value;
            }
        }

        public string Linkman
        {
            get
            {
                return this.mLinkman;
            }
            set
            {
                this.mLinkman = value;
            }
        }

        public string Phone
        {
            get
            {
                return this.mPhone;
            }
            set
            {
                this.mPhone = value;
            }
        }

        public string Province
        {
            get
            {
                return this.mProvince;
            }
            set
            {
                this.mProvince = value;
            }
        }

        public string City
        {
            get
            {
                return this.mCity;
            }
            set
            {
                this.mCity = value;
            }
        }

        public string Address
        {
            get
            {
                return this.mAddress;
            }
            set
            {
                this.mAddress = value;
            }
        }

        public string Postalcode
        {
            get
            {
                return this.mPostalcode;
            }
            set
            {
                this.mPostalcode = value;
            }
        }

        public string Bank
        {
            get
            {
                return this.mBank;
            }
            set
            {
                this.mBank = value;
            }
        }

        public string BankAccount
        {
            get
            {
                return this.mBankAccount;
            }
            set
            {
                this.mBankAccount = value;
            }
        }

        public string BankCard
        {
            get
            {
                return this.mBankCard;
            }
            set
            {
                this.mBankCard = value;
            }
        }

        /// <summary>
        /// Fractional rate as stored; Add, Edit and View exchange it with the data layer unchanged.
        /// </summary>
        public decimal TaxRate
        {
            get
            {
                return this.taxRate;
            }
            set
            {
                this.taxRate = value;
            }
        }

        /// <summary>
        /// Whole-percent view of TaxRate: reading it and writing it both work on the same taxRate
        /// field.
        /// </summary>
        public int IntTaxRate
        {
            get
            {
                // Convert.ToInt32 rounds half to even: 0.17 gives 17, and 0.125 gives 12.5, which
                // becomes 12.
                return Convert.ToInt32(this.taxRate * 100M);
            }
            set
            {
                // Divides by 100 and rounds to two places, half away from zero: 17 becomes 0.17
                // and 5 becomes 0.05.
                this.taxRate = Math.Round(value / 100M, 2, MidpointRounding.AwayFromZero);
            }
        }

        public string SupplierCode
        {
            get
            {
                return this.supplierCode;
            }
            set
            {
                this.supplierCode = value;
            }
        }

        /// <summary>
        /// Email, Mobile and ReturnAddress are read as strings in View, so DBNull becomes an empty
        /// string.
        /// </summary>
        public string Email
        {
            get
            {
                return email;
            }
            set
            {
                email = value;
            }
        }

        public string Mobile
        {
            get
            {
                return mobile;
            }
            set
            {
                mobile = value;
            }
        }

        public string ReturnAddress
        {
            get
            {
                return returnAddress;
            }
            set
            {
                returnAddress = value;
            }
        }

        /// <summary>
        /// Sent by Add and Edit; View fills it from storage only when the column is not DBNull.
        /// </summary>
        public int SettlementType
        {
            get { return settlementType; }
            set { settlementType = value; }
        }
    }
}
