/*
 * Holds the data for one line of a backtrack voucher: product identity, unit and price, counts
 * under Quality, Broken and Unrepaired, and a tax rate. It makes no DAL calls. Its only logic is
 * in the TaxRate setter, which turns a percentage into a fraction.
 */
namespace Selnotec.ERP.BLL.Stock.Voucher
{
    using System;
    using System.Runtime.CompilerServices;

    public class BacktrackDetail
    {
        private string mBacktrackCode;
        private int mBroken;
        private string mProductCode;
        private string mProductName;
        private int mQuality;
        private string mSize;
        private int mUnrepaired;
        private string mUnit;
        private decimal mUnitPrice;
        private decimal taxRate;

        public string BacktrackCode
        {
            get
            {
                return this.mBacktrackCode;
            }
            set
            {
                this.mBacktrackCode = value;
            }
        }

        public int Broken
        {
            get
            {
                return this.mBroken;
            }
            set
            {
                this.mBroken = value;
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

        public int Quality
        {
            get
            {
                return this.mQuality;
            }
            set
            {
                this.mQuality = value;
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

        public int Unrepaired
        {
            get
            {
                return this.mUnrepaired;
            }
            set
            {
                this.mUnrepaired = value;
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

        public decimal UnitPrice
        {
            get
            {
                return this.mUnitPrice;
            }
            set
            {
                this.mUnitPrice = value;
            }
        }

        public decimal TaxRate
        {
            get
            {
                return this.taxRate;
            }
            set
            {
                this.taxRate = value;
                // A value above 1 is read as a percentage and divided by 100, then rounded to two
                // decimals with midpoints away from zero. So 17 becomes 0.17, and 13.5 becomes
                // 0.14 because 0.135 rounds up. Exactly 1 stays 1, and values at or below 1, such
                // as 0.17 or negatives, pass unchanged.
                if (this.taxRate > 1M)
                {
                    this.taxRate = Math.Round(this.taxRate / 100M, 2, MidpointRounding.AwayFromZero);
                }
            }
        }
    }
}
