/*
 * Describes one product line of a redeploy voucher. Callers set RedeployCode, ProductCode and the
 * other properties, then call Add or AddByIunitWork. Both pass the stored fields to the DAL and
 * return its result, with the current quality and broken counts through the out parameters.
 * Delete, ListByRedeployCode and ListByRedeployCodeWithStorage also read the stored codes, while
 * UpdateQuality and UpdateBroken take explicit codes and ignore the stored fields.
 */
using System.Data;

namespace Selnotec.ERP.BLL.Stock.Voucher
{
    public class RedeployDetail
    {
        private Selnotec.ERP.DAL.Stock.Voucher.RedeployDetail mRedeployDetailData = new Selnotec.ERP.DAL.Stock.Voucher.RedeployDetail();
        private string mRedeployCode;
        public string RedeployCode
        {
            set { mRedeployCode = value; }
            get { return mRedeployCode; }
        }
        private string mProductCode;
        public string ProductCode
        {
            set { mProductCode = value; }
            get { return mProductCode; }
        }
        private string mProductName;
        public string ProductName
        {
            set { mProductName = value; }
            get { return mProductName; }
        }
        private string mUnit;
        public string Unit
        {
            set { mUnit = value; }
            get { return mUnit; }
        }
        private string mSize;
        public string Size
        {
            set { mSize = value; }
            get { return mSize; }
        }
        private int mQuality;
        public int Quality
        {
            set { mQuality = value; }
            get { return mQuality; }
        }
        private int mBroken;
        public int Broken
        {
            set { mBroken = value; }
            get { return mBroken; }
        }
        private decimal mInPrice;
        public decimal InPrice
        {
            set { mInPrice = value; }
            get { return mInPrice; }
        }

        public int Add(out int curQuality, out int curBroken)
        {
            return this.mRedeployDetailData.Add(this.mRedeployCode, this.mProductCode, this.mProductName, this.mUnit, this.mSize, this.mQuality, this.mBroken, out curQuality, out curBroken);
        }

        public int AddByIunitWork(out int curQuality, out int curBroken)
        {
            return this.mRedeployDetailData.AddByIunitWork(this.mRedeployCode, this.mProductCode, this.mProductName, this.mUnit, this.mSize, this.mQuality, this.mBroken, out curQuality, out curBroken);
        }

        /// <summary>
        /// Identifies the line by RedeployCode and ProductCode, so both must be set.
        /// </summary>
        public void Delete()
        {
            this.mRedeployDetailData.Delete(this.mRedeployCode, this.mProductCode);
        }

        public System.Data.DataSet ListByRedeployCode()
        {
            return this.mRedeployDetailData.ListByRedeployCode(this.mRedeployCode);
        }

        /// <summary>
        /// Sends amount and the given codes to the DAL, and returns the resulting quantity through
        /// curAmount. UpdateBroken does the same for the broken count.
        /// </summary>
        public int UpdateQuality(string pRedeployCode, string pProductCode, int amount, out int curAmount)
        {
            return this.mRedeployDetailData.UpdateQuality(pRedeployCode, pProductCode, amount, out curAmount);
        }

        public int UpdateBroken(string pRedeployCode, string pProductCode, int amount, out int curAmount)
        {
            return this.mRedeployDetailData.UpdateBroken(pRedeployCode, pProductCode, amount, out curAmount);
        }

        /// <summary>
        /// Returns only the first table, so the DAL result must contain one.
        /// </summary>
        public DataTable ListByRedeployCodeWithStorage()
        {
            return this.mRedeployDetailData.ListByRedeployCodeWithStorage(this.mRedeployCode).Tables[0];
        }

    }
}
