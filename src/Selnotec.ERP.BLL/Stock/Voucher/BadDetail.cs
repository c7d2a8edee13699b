/*
 * Represents one line of a bad-goods voucher and forwards it to the DAL BadDetail for insert and
 * lookup. Callers set BadID and the product fields, either through the seven-argument constructor
 * or the properties, and then call Add or AddByUnit. The lookups either take a voucher ID or use
 * the BadID field. Each query returns the first table of the DAL's DataSet.
 */
namespace Selnotec.ERP.BLL.Stock.Voucher
{
    using System.Data;
    using Selnotec.ERP.DAL.Stock.Voucher;

    public class BadDetail
    {
        private int mAmount;
        private string mBadID;
        private Selnotec.ERP.DAL.Stock.Voucher.BadDetail mBadDetailData = new Selnotec.ERP.DAL.Stock.Voucher.BadDetail();
        private string mBadType;
        private string mBadTypeName;
        private string mProductCode;
        private string mProductName;
        private string mSize;
        private int mTypeNo;
        private string mUnit;

        public BadDetail()
        {
        }

        /// <summary>
        /// Sets every field except TypeNo and BadType, which stay 0 and null until assigned through
        /// their properties.
        /// </summary>
        public BadDetail(string pBadID, string pProductCode, string pProductName, string pUnit, int pAmount, string pSize, string pBadTypeName)
        {
            this.mBadID = pBadID;
            this.mProductCode = pProductCode;
            this.mProductName = pProductName;
            this.mUnit = pUnit;
            this.mAmount = pAmount;
            this.mSize = pSize;
            this.mBadTypeName = pBadTypeName;
        }

        public void Add()
        {
            // Sends BadTypeName, not BadType or TypeNo, along with the product fields.
            this.mBadDetailData.Add(this.mBadID, this.mProductCode, this.mProductName, this.mUnit, this.mAmount, this.mSize, this.mBadTypeName);
        }

        public int AddByUnit()
        {
            // Sends only the voucher ID, product code, amount and type name, and returns the DAL's
            // integer result unchanged.
            return this.mBadDetailData.AddByUnit(this.mBadID, this.mProductCode, this.mAmount, this.mBadTypeName);
        }

        public DataTable GetDetailOrderByProductCode(string pBadID)
        {
            return this.mBadDetailData.GetDetailOrderByProductCode(pBadID).Tables[0];
        }

        public DataTable GetDetailOrderByQualityPos(string pBadID)
        {
            return this.mBadDetailData.GetDetailOrderByQualityPos(pBadID).Tables[0];
        }

        /// <summary>
        /// Uses the BadID field rather than an argument, so BadID must be set first.
        /// </summary>
        public DataTable GetDetails()
        {
            return this.mBadDetailData.GetDetailbyBadID(this.mBadID).Tables[0];
        }

        public string BadID
        {
            get
            {
                return this.mBadID;
            }
            set
            {
                this.mBadID = value;
            }
        }

        public string ProductCode
        {
            get
            {
                return this.mProductCode;
            }
            set
            {
                this.mProductCode = value;
            }
        }

        public string ProductName
        {
            get
            {
                return this.mProductName;
            }
            set
            {
                this.mProductName = value;
            }
        }

        public string Unit
        {
            get
            {
                return this.mUnit;
            }
            set
            {
                this.mUnit = value;
            }
        }

        public int Amount
        {
            get
            {
                return this.mAmount;
            }
            set
            {
                this.mAmount = value;
            }
        }

        public string Size
        {
            get
            {
                return this.mSize;
            }
            set
            {
                this.mSize = value;
            }
        }

        /// <summary>
        /// Neither Add nor AddByUnit passes TypeNo or BadType to the DAL.
        /// </summary>
        public int TypeNo
        {
            get
            {
                return this.mTypeNo;
            }
            set
            {
                this.mTypeNo = value;
            }
        }

        public string BadType
        {
            get
            {
                return this.mBadType;
            }
            set
            {
                this.mBadType = value;
            }
        }

        public string BadTypeName
        {
            get
            {
                return this.mBadTypeName;
            }
            set
            {
                this.mBadTypeName = value;
            }
        }
    }
}
