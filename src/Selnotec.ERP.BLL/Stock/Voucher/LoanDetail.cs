/*
 * Carries one loan voucher detail line in fields and forwards adds, deletes and listings to a
 * data-access object. AddOut and AddIn send the same nine field values, and AddOut also returns an
 * int and two out counts produced by the data layer. Set FormCode, and ProductCode where it is
 * used, before calling; UpdateLoanDetailReturnBroken is the exception and takes its keys as
 * parameters.
 */
using System.Data;
using Selnotec.ERP.DAL.Stock.Voucher;

namespace Selnotec.ERP.BLL.Stock.Voucher
{
    /// <summary>
    /// 借货明细
    /// </summary>
    public class LoanDetail
    {
        private string mFormCode;       //单据编号
        private string mProductCode;    //货品编号
        private string mProductName;    //货品名称
        private string mUnit;           //单位
        private int mAmount;            //数量
        private int mBroken;            //破损数量
        private string mSize;           //Size
        private string mRemark;         //备注
        private decimal mPrice;         //单价

        private global::Selnotec.ERP.DAL.Stock.Voucher.LoanDetail mLoanDetailData = new global::Selnotec.ERP.DAL.Stock.Voucher.LoanDetail();

        public LoanDetail()
        {
        }

        #region 属性
        public string FormCode
        {
            get { return mFormCode; }
            set { mFormCode = value; }
        }

        public string ProductCode
        {
            get { return mProductCode; }
            set { mProductCode = value; }
        }

        public string ProductName
        {
            get { return mProductName; }
            set { mProductName = value; }
        }

        public string Unit
        {
            get { return mUnit; }
            set { mUnit = value; }
        }

        public int Amount
        {
            get { return mAmount; }
            set { mAmount = value; }
        }

        public int Broken
        {
            get { return mBroken; }
            set { mBroken = value; }
        }

        public string Size
        {
            get { return mSize; }
            set { mSize = value; }
        }

        public string Remark
        {
            get { return mRemark; }
            set { mRemark = value; }
        }

        public decimal Price
        {
            get { return mPrice; }
            set { mPrice = value; }
        }
        #endregion

        /// <summary>
        /// 工作者角色-添加借出单明细
        /// </summary>
        /// <returns></returns>
        public int AddOut(out int curForOrder, out int curBroken)
        {
            // The return value and both out counts come from the data layer unchanged.
            return mLoanDetailData.AddOut(mFormCode, mProductCode, mProductName, mUnit, mAmount, mBroken, mSize, mRemark, mPrice, out curForOrder, out curBroken);
        }

        /// <summary>
        /// 更新借出单的破损量
        /// </summary>
        /// <param name="formCode"></param>
        /// <param name="productCode"></param>
        public void UpdateLoanDetailReturnBroken(string formCode, string productCode)
        {
            // Ignores the object's fields and works only on the given form and product codes.
            mLoanDetailData.UpdateLoanDetailReturnBroken(formCode, productCode);
        }

        /// <summary>
        /// 工作者角色-添加借入单明细
        /// </summary>
        public void AddIn()
        {
            mLoanDetailData.AddIn(mFormCode,mProductCode,mProductName,mUnit,mAmount,mBroken,mSize,mRemark,mPrice);
        }

        /// <summary>
        /// 工作者角色-清空借出单明细
        /// </summary>
        public void DelOutDetail()
        {
            // Keyed by form code and product code only, so it targets one product line of the
            // form.
            mLoanDetailData.DelOutDetail(mFormCode,mProductCode);
        }

        /// <summary>
        /// 指定单据编号的所有明细
        /// </summary>
        /// <returns></returns>
        public DataTable ListByFormCode()
        {
            // Tables[0] is read directly, so a data set without tables throws.
            return mLoanDetailData.ListByFormCode(mFormCode).Tables[0];
        }
    }
}
