/*
 * Business object for draw, borrow and return stock forms that holds one form's fields and passes
 * them to the data-access loan form object. To create a form, set HouseCode, Borrower and the
 * other fields, then call AddOut, AddOut2 or AddIn. CashierCheck, Cancel, View and the detail
 * methods then work on FormCode. OutStock, Modify and the list queries take their inputs as
 * parameters and ignore the fields. Some list methods return null when the result set is empty,
 * and others return the first table directly. GetTypeName and LoanType map form type numbers to
 * display names.
 */
using System;
using System.Data;
using Selnotec.ERP.Common.Data;
using System.Data.SqlClient;
using Selnotec.ERP.Common;

namespace Selnotec.ERP.BLL.Stock.Voucher
{
    /// <summary>
    /// 领借用货单业务类
    /// </summary>
    public class LoanForm
    {
        /// <summary>
        /// Every business method forwards to this per-instance data-access object.
        /// </summary>
        private Selnotec.ERP.DAL.LoanForm mLoanFormData = new DAL.LoanForm();

        /// <summary>
        /// Exposed through PageInfo only; no method in this class reads it.
        /// </summary>
        protected PagingInfo mPage = new PagingInfo();

        #region 对象属性
        /// <summary>
        /// 分页操作
        /// </summary>
        public PagingInfo PageInfo
        {
            get
            {
                return mPage;
            }
            set
            {
                mPage = value;
            }
        }

        /// <summary>
        /// 单据编码
        /// </summary>
        public string FormCode
        {
            get
            {
                return mFormCode;
            }
            set
            {
                mFormCode = value;
            }
        }
        /// <summary>
        /// 领借还单类型
        /// </summary>
        public int FormType
        {
            get
            {
                return mFormType;
            }
            set
            {
                mFormType = value;
            }
        }
        /// <summary>
        /// 领借还仓库编码
        /// </summary>
        public string HouseCode
        {
            get
            {
                return mHouseCode;
            }
            set
            {
                mHouseCode = value;
            }
        }
        /// <summary>
        /// 领借还人
        /// </summary>
        public string Borrower
        {
            get
            {
                return mBorrower;
            }
            set
            {
                mBorrower = value;
            }
        }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark
        {
            get
            {
                return mRemark;
            }
            set
            {
                mRemark = value;
            }
        }
        /// <summary>
        /// 制单人
        /// </summary>
        public string Maker
        {
            get
            {
                return mMaker;
            }
            set
            {
                mMaker = value;
            }
        }
        /// <summary>
        /// 制单时间
        /// </summary>
        public DateTime CreateTime
        {
            get
            {
                return mCreateTime;
            }
            set
            {
                mCreateTime = value;
            }
        }
        /// <summary>
        /// 出纳
        /// </summary>
        public string Cashier
        {
            get
            {
                return mCashier;
            }
            set
            {
                mCashier = value;
            }
        }
        /// <summary>
        /// 审核时间
        /// </summary>
        public DateTime PassTime
        {
            get
            {
                return mPassTime;
            }
            set
            {
                mPassTime = value;
            }
        }
        /// <summary>
        /// 仓储管理
        /// </summary>
        public string HouseAdmin
        {
            get
            {
                return mHouseAdmin;
            }
            set
            {
                mHouseAdmin = value;
            }
        }
        /// <summary>
        /// 审计时间
        /// </summary>
        public DateTime AuditTime
        {
            get
            {
                return mAuditTime;
            }
            set
            {
                mAuditTime = value;
            }
        }
        /// <summary>
        /// 领借还单状态（未审核、已审核未出库,已出库未还清,已完成）
        /// </summary>
        public int Status
        {
            get
            {
                return mStatus;
            }
            set
            {
                mStatus = value;
            }
        }
        /// <summary>
        /// 收件人
        /// </summary>
        public string Addressee
        {
            get
            {
                return mAddressee;
            }
            set
            {
                mAddressee = value;
            }
        }
        /// <summary>
        /// 收件人电话
        /// </summary>
        public string AddresseePhone
        {
            get
            {
                return mAddresseePhone;
            }
            set
            {
                mAddresseePhone = value;
            }
        }
        /// <summary>
        /// 收件地址
        /// </summary>
        public string Address
        {
            get
            {
                return mAddress;
            }
            set
            {
                mAddress = value;
            }
        }
        /// <summary>
        /// 邮政编码
        /// </summary>
        public string PostalCode
        {
            get
            {
                return mPostalCode;
            }
            set
            {
                mPostalCode = value;
            }
        }
        /// <summary>
        /// 相关单据编码（还单相关的出库单等）
        /// </summary>
        public string RelFormCode
        {
            get
            {
                return mRelFormCode;
            }
            set
            {
                mRelFormCode = value;
            }
        }
        /// <summary>
        /// 领用部门NO
        /// </summary>
        public string DeptNo
        {
            get
            {
                return mDeptNo;
            }
            set
            {
                mDeptNo = value;
            }
        }
        /// <summary>
        /// 领用部门Name
        /// </summary>
        public string DeptName
        {
            get
            {
                return mDeptName;
            }
            set
            {
                mDeptName = value;
            }
        }
        /// <summary>
        /// 用途NO
        /// </summary>
        public string PurposeNo
        {
            get
            {
                return mPurposeNo;
            }
            set
            {
                mPurposeNo = value;
            }
        }
        /// <summary>
        /// Carried with the object but not sent or read by any method in this class.
        /// </summary>
        public int IsTaskHandled
        {
            get
            {
                return mIsTaskHandled;
            }
            set
            {
                mIsTaskHandled = value;
            }
        }
        /// <summary>
        /// Only AddOut2 sends this to the data layer; AddOut and AddIn ignore it.
        /// </summary>
        public int ProductTypeId
        {
            get
            {
                return mProductTypeId;
            }
            set
            {
                mProductTypeId = value;
            }
        }
        /// <summary>
        /// Like ProductTypeId, this is only passed on by AddOut2.
        /// </summary>
        public int PickStatus
        {
            get
            {
                return mPickStatus;
            }
            set
            {
                mPickStatus = value;
            }
        }
        private string mFormCode;

        private int mFormType;

        private string mHouseCode;

        private string mBorrower;

        private string mRemark;

        private string mMaker;

        private DateTime mCreateTime;

        private string mCashier;

        private DateTime mPassTime;

        private string mHouseAdmin;

        private DateTime mAuditTime;

        private int mStatus;

        private string mAddressee;

        private string mAddresseePhone;

        private string mAddress;

        private string mPostalCode;

        private string mRelFormCode;

        private string mDeptNo;

        private string mDeptName;

        /// <summary>
        /// This field and the three after it are public, so callers can assign them directly as
        /// well as through their properties. AddOut and AddOut2 both send mPurposeNo.
        /// </summary>
        public string mPurposeNo;

        public int mIsTaskHandled;

        public int mProductTypeId;

        public int mPickStatus;

        #endregion

        /// <summary>
        /// 取得领借还单类别的名称
        /// </summary>
        /// <param name="id">领借还单类别的ID</param>
        /// <returns>名称</returns>
        public static string GetTypeName(int id)
        {
            // The ids match LoanType's implicit values, so 0 gives the draw name, 1 the borrow
            // name and 2 the return name. Any other id gives an empty string.
            switch (id)
            {
                case (int)LoanType.draw: return "领用";
                case (int)LoanType.borrow: return "借用";
                case (int)LoanType.returnBack: return "还回";
                default: return "";
            }
        }

        #region 构造方法与终结方法
        /// <summary>
        /// 构造方法
        /// </summary>
        public LoanForm()
        {

        }
        #endregion


        #region 类业务方法
        /// <summary>
        /// 产生新的出库（领借用）单
        /// </summary>
        public void AddOut()
        {
            // Both checks throw a plain Exception, before any call reaches the data layer.
            if (string.IsNullOrEmpty(mHouseCode))
            {
                throw new Exception("HouseCode can't be null");
            }
            if (string.IsNullOrEmpty(mBorrower))
            {
                throw new Exception("Borrower can't be null");
            }
            // FormCode is replaced by the code the data layer returns, so read FormCode after this
            // call to find the new form. DeptName is not sent.
            mFormCode = mLoanFormData.AddOut(mFormType, mHouseCode, mBorrower, mRemark, mMaker, mAddressee, 
                mAddresseePhone, mAddress, mPostalCode, mDeptNo, mPurposeNo);
        }

        /// <summary>
        /// 产生新的出库（领借用）单
        /// </summary>
        public void AddOut2()
        {
            // Same guards as AddOut, so an empty HouseCode or Borrower throws before anything is
            // written.
            if (string.IsNullOrEmpty(mHouseCode))
            {
                throw new Exception("HouseCode can't be null");
            }
            if (string.IsNullOrEmpty(mBorrower))
            {
                throw new Exception("Borrower can't be null");
            }
            // Unlike AddOut, this sends the caller's FormCode, for example one obtained from
            // Generate, and keeps no return value. It also sends ProductTypeId and PickStatus.
            mLoanFormData.AddOut2(mFormCode, mFormType, mHouseCode, mBorrower, mRemark, mMaker, mAddressee,
                mAddresseePhone, mAddress, mPostalCode, mDeptNo, mPurposeNo, mProductTypeId,mPickStatus);
        }

        /// <summary>
        /// 产生新的还回（还回）单
        /// </summary>
        public void AddIn()
        {
            if (string.IsNullOrEmpty(mHouseCode))
            {
                throw new Exception("HouseCode can't be null");
            }
            if (string.IsNullOrEmpty(mBorrower))
            {
                throw new Exception("Borrower can't be null");
            }
            // A return form must name the form it relates to, so RelFormCode is required in
            // addition to HouseCode and Borrower.
            if (string.IsNullOrEmpty(mRelFormCode))
            {
                throw new Exception("RelFormCode can't be null");
            }
            // FormType is not sent here, and HouseAdmin is sent instead of the delivery fields.
            // The data layer's returned code replaces FormCode.
            mFormCode = mLoanFormData.AddIn(mHouseCode, mBorrower, mRemark, mMaker, mHouseAdmin, mRelFormCode);
        }

        /// <summary>
        /// 出纳审核
        /// </summary>
        public void CashierCheck()
        {
            // Uses the FormCode and Cashier fields with no empty checks; the data layer decides
            // whether the form can be checked.
            mLoanFormData.CashierCheck(mFormCode, mCashier);
        }

        /// <summary>
        /// 仓储确认出库
        /// </summary>
        /// <param name="formCode">单据号</param>
        /// <param name="houseAdmin">仓储ID</param>
        /// <param name="errorSKU">货不符SKU</param>
        public void OutStock(string formCode, string houseAdmin, out string errorSKU)
        {
            // Uses the parameters rather than the fields. errorSKU is always assigned, because the
            // data layer must set its own out parameter.
            mLoanFormData.OutStock(formCode, houseAdmin, out errorSKU);
        }

        /// <summary>
        /// 取消单据
        /// </summary>
        /// <param name="oper">操作员姓名</param>
        public void Cancel(string oper)
        {
            // Cancels the form in FormCode and records the operator name passed in.
            mLoanFormData.Cancel(mFormCode, oper);
        }

        /// <summary>
        /// 显示领借还单信息
        /// </summary>
        public void View()
        {
            // Reads the form in FormCode. Values are assigned through the properties, and only the
            // first row is used.
            SqlDataReader _Reader = mLoanFormData.View(mFormCode);
            if (_Reader.Read())
            {
                FormCode = _Reader["FormCode"].ToString();
                FormType = Convert.ToInt32(_Reader["FormType"]);
                HouseCode = _Reader["HouseCode"].ToString();
                Borrower = _Reader["Borrower"].ToString();
                Remark = _Reader["Remark"].ToString();
                Maker = _Reader["Maker"].ToString();
                // CreateTime is converted without a null check, while PassTime and AuditTime map a
                // database null to DateTime.MinValue.
                CreateTime = Convert.ToDateTime(_Reader["CreateTime"]);
                Cashier = _Reader["Cashier"].ToString();
                PassTime = _Reader["PassTime"] != DBNull.Value ? Convert.ToDateTime(_Reader["PassTime"]) : DateTime.MinValue;
                HouseAdmin = _Reader["HouseAdmin"].ToString();
                AuditTime = _Reader["AuditTime"] != DBNull.Value ? Convert.ToDateTime(_Reader["AuditTime"]) : DateTime.MinValue;
                Status = Convert.ToInt32(_Reader["Status"]);
                RelFormCode = _Reader["RelFormCode"].ToString();
                Address = _Reader["Address"].ToString();
                Addressee = _Reader["Addressee"].ToString();
                PostalCode = _Reader["PostalCode"].ToString();
                // DeptNo, DeptName, PurposeNo and the four public-field properties are not loaded.
                // When no row exists, every field keeps its previous value.
                AddresseePhone = _Reader["AddresseePhone"].ToString();
            }
            // The reader is closed and disposed here, after the first row has been read.
            _Reader.Close();
            _Reader.Dispose();
        }

        /// <summary>
        /// 取待出纳审核的领借单列表
        /// </summary>
        /// <returns></returns>
        public DataTable GetToPass()
        {
            DataSet _Result = mLoanFormData.GetToPass();
            // Returns null rather than an empty table when the data set is judged empty, so
            // callers must test for null.
            return Common.Data.Common.DataSetIsEmpty(_Result) ? null : _Result.Tables[0];
        }

        /// <summary>
        /// 取已审核的领借用还
        /// </summary>
        /// <returns></returns>
        public DataTable GetPassed()
        {
            DataSet _Result = mLoanFormData.GetPassed();
            // Same null-on-empty rule as GetToPass.
            return Common.Data.Common.DataSetIsEmpty(_Result) ? null : _Result.Tables[0];
        }

        /// <summary>
        /// 仓储查询领借用还单
        /// </summary>
        /// <param name="houseCode"></param>
        /// <returns></returns>
        public DataTable GetPassed(string houseCode)
        {
            // Unlike the parameterless overload, this returns Tables[0] without the emptiness
            // check.
            return mLoanFormData.GetPassed(houseCode).Tables[0];
        }

        /// <summary>
        /// 仓储查询礼品领借用还单
        /// </summary>
        /// <param name="houseCode"></param>
        /// <returns></returns>
        public DataTable GetSampleLoan(string houseCode)
        {
            // Returns the first table of the data layer's result for the given warehouse code.
            return mLoanFormData.GetSampleLoanDal(houseCode).Tables[0];
        }

        /// <summary>
        /// 取“出库”类单据列表
        /// </summary>
        /// <param name="houseCode">仓库代码</param>
        /// <param name="beginTime">起始时间</param>
        /// <param name="endTime">截至时间</param>
        /// <param name="checkTime">是否需要过滤时间</param>
        /// <returns>出库单列表</returns>
        public DataTable GetOutStock(string houseCode, DateTime beginTime, DateTime endTime, bool checkTime, string borrower)
        {
            // checkTime decides in the data layer whether the time range filters the result; an
            // empty set yields null here.
            DataSet _Result = mLoanFormData.GetOutStock(houseCode, beginTime, endTime, checkTime, borrower);
            return Common.Data.Common.DataSetIsEmpty(_Result) ? null : _Result.Tables[0];
        }

        /// <summary>
        /// 取“未还回”的领借用单列表
        /// </summary>
        /// <param name="houseCode">仓库编码</param>
        /// <param name="borrower">领用人</param>
        /// <returns>“还回”的领借用单列表</returns>
        public DataTable GetUnback(string houseCode, DateTime beginTime, DateTime endTime, string borrower)
        {
            DataSet _Result = mLoanFormData.GetUnback(houseCode, beginTime, endTime, borrower);
            // Returns the first table directly, with no null-on-empty mapping.
            return _Result.Tables[0];
        }

        /// <summary>
        /// 取领借用还单列表
        /// </summary>
        /// <param name="type">用还回单类型</param>
        /// <param name="houseCode">仓库编码</param>
        /// <param name="beginTime">开始时间</param>
        /// <param name="endTime">截至时间</param>
        /// <param name="productCode">产品代码</param>
        /// <param name="borrower">领用人</param>
        /// <returns>领借用还单列表</returns>
        public DataTable GetVoucher(int type, string houseCode, DateTime beginTime, DateTime endTime, string borrower, 
            string productCode, bool sumVisible)
        {
            // The data layer already returns a DataTable; the parameters go through in the same
            // order.
            return mLoanFormData.GetVoucher(type, houseCode, beginTime, endTime, borrower, productCode, sumVisible);
        }

        /// <summary>
        /// 取所有领借用单列表
        /// </summary>
        /// <param name="type">用还回单类型</param>
        /// <param name="houseCode">仓库编码</param>
        /// <param name="beginTime">开始时间</param>
        /// <param name="endTime">截至时间</param>
        /// <param name="productCode">产品代码</param>
        /// <param name="borrower">领用人</param>
        /// <returns>领借用还单列表</returns>
        public DataTable GetVoucherWithDetail(int type, string houseCode, DateTime beginTime, DateTime endTime, 
            string borrower, string productCode, bool sumVisible)
        {
            // Same parameters as GetVoucher, but the call goes to the data layer's detail variant.
            return mLoanFormData.GetVoucherWithDetail(type, houseCode, beginTime, endTime, borrower, productCode, sumVisible);
        }

        /// <summary>
        /// 按单据列出明细
        /// </summary>
        /// <param name="formCode">单据号</param>
        /// <param name="sumVisible">带和值行</param>
        /// <returns></returns>
        public DataTable GetDetailByVoucher(string formCode,bool sumVisible)
        {
            // sumVisible is passed through; the data layer decides what the sum row holds.
            return mLoanFormData.GetDetailByVoucher(formCode, sumVisible);
        }

        /// <summary>
        /// 报表
        /// </summary>
        /// <param name="type"></param>
        /// <param name="houseCode"></param>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <param name="borrower"></param>
        /// <param name="productCode"></param>
        /// <returns></returns>
        public DataTable GetDetailSum(int type, string houseCode, DateTime beginTime, DateTime endTime, string borrower, string productCode)
        {
            return mLoanFormData.GetDetailSum(type, houseCode, beginTime, endTime, borrower, productCode);
        }

        /// <summary>
        /// 取领借用还单中清单列表，带货位
        /// </summary>
        /// <returns></returns>
        public DataTable GetDetailWithPos()
        {
            // Lists detail rows of the form in FormCode, so set or load FormCode first.
            return mLoanFormData.GetDetailWithPos(mFormCode).Tables[0];
        }

        /// <summary>
        /// 取未还回清单列表，带货位
        /// </summary>
        /// <returns></returns>
        public DataTable GetUnbackDetailWithPos()
        {
            // Uses FormCode like GetDetailWithPos but returns the data layer's table directly.
            return mLoanFormData.GetUnbackDetailWithPos(mFormCode);
        }

        /// <summary>
        /// 按需要修改领借用单信息
        /// </summary>
        /// <param name="borrower"></param>
        /// <param name="addressee"></param>
        /// <param name="addresseePhone"></param>
        /// <param name="address"></param>
        /// <param name="postalCode"></param>
        /// <param name="code"></param>
        /// <param name="remark"></param>
        public void Modify(string borrower, string addressee, string addresseePhone, string address, string postalCode, string code, string remark)
        {
            // The form to change is identified by code, not by FormCode, and the object's fields
            // are neither read nor updated. The call goes to the data layer method spelled Modfiy.
            mLoanFormData.Modfiy(borrower, addressee, addresseePhone, address, postalCode, code, remark);
        }

        /// <summary>
        /// 获取领用单或还单的详细信息
        /// </summary>
        /// <param name="strCondition">领用单号或还单号</param>
        /// <returns></returns>
        public DataTable GetLoanInfo(string strCondition, string houseCode)
        {
            // Returns the first table for the given form number and warehouse.
            return mLoanFormData.GetLoanInfo(strCondition, houseCode).Tables[0];
        }
        /// <summary>
        /// 生成领借还单据号
        /// </summary>
        /// <param name="noType">单号类型:1为领用或借己 3为还单类</param>
        /// <param name="warehouseId">库房ID</param>
        /// <param name="serialNumberLength">产生单号的长度</param>
        /// <returns>生成后的单据号</returns>
        public string Generate(string noType, string warehouseId, int serialNumberLength)
        {
            // Only returns the new number; it does not assign FormCode. AddOut2 is the creation
            // method that takes FormCode from the caller.
            return mLoanFormData.Generate(noType, warehouseId, serialNumberLength);
        }

        /// <summary>
        /// 领借用还单枚举类型
        /// </summary>
        public enum LoanType
        {
            /// <summary>
            /// Members take the implicit values 0, 1 and 2 in declaration order, which GetTypeName
            /// compares against.
            /// </summary>
            draw,
            borrow,
            returnBack
        }
        #endregion
    }
}
