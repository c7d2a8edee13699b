/*
 * Reads and writes product-code dictionary properties, each addressed by root code, category code
 * and parameter number. Callers set RootCode, CategoryCode and usually ParaNo before calling. Add
 * and Edit also send PropCode and PropName. GetSizeList is a shortcut that sets ParaNo to the size
 * parameter and reuses GetPropByParaNo.
 */
namespace Selnotec.ERP.BLL.Product.CodeDict
{
    using System;
    using System.Data;
    using Selnotec.ERP.Common;
    using Selnotec.ERP.DAL.Product.DictData;

    public class DictProp
    {
        private Selnotec.ERP.DAL.Product.DictData.DictProp mDictPropData = new Selnotec.ERP.DAL.Product.DictData.DictProp();
        private string mRootCode;
        private string mCategoryCode;
        private int mParaNo;
        private string mPropCode;
        private string mPropName;

        public bool Add()
        {
            // The returned flag comes from the data layer; Add and Edit send the same five fields.
            return this.mDictPropData.Add(this.mRootCode, this.mCategoryCode, this.mParaNo, this.mPropCode, this.mPropName);
        }

        public void Edit()
        {
            this.mDictPropData.Edit(this.mRootCode, this.mCategoryCode, this.mParaNo, this.mPropCode, this.mPropName);
        }

        public DataTable GetPropByParaNo()
        {
            // Throws if the DataSet is null or has no tables.
            return this.mDictPropData.GetPropByParaNo(this.mRootCode, this.mCategoryCode, this.mParaNo).Tables[0];
        }
        public DataSet GetPropAllPara()
        {
            return this.mDictPropData.GetPropAllPara(this.mRootCode, this.mCategoryCode);
        }
        /// <summary>
        /// 取得尺码信息
        /// </summary>
        /// <returns></returns>
        public DataTable GetSizeList()
        {
            // This assignment stays on the instance, so later GetPropByParaNo or Add calls use the
            // size parameter number until ParaNo is set again.
            mParaNo = (int)ProductCodeMethod.ClothesParms.size;
            return this.GetPropByParaNo();
        }
        /// <summary>
        /// 取得产品中文值
        /// </summary>
        /// <param name="arrCode">产品参数属性编码字符串数组</param>
        /// <returns></returns>
        public string[] GetProductPropName(string[] arrCode)
        {
            // Both codes are checked here, unlike in the other methods, which pass them through
            // even when they are empty.
            if (string.IsNullOrEmpty(mRootCode) || string.IsNullOrEmpty(mCategoryCode))
            {
                throw new Exception("RootCode and CategoryCode cannot be null");
            }
            return this.mDictPropData.SelectProductPropName(mRootCode, mCategoryCode, arrCode);
        }

        public string RootCode
        {
            get
            {
                return this.mRootCode;
            }
            set
            {
                this.mRootCode = value;
            }
        }

        public string CategoryCode
        {
            get
            {
                return this.mCategoryCode;
            }
            set
            {
                this.mCategoryCode = value;
            }
        }

        public int ParaNo
        {
            get
            {
                return this.mParaNo;
            }
            set
            {
                this.mParaNo = value;
            }
        }

        public string PropCode
        {
            get
            {
                return this.mPropCode;
            }
            set
            {
                // The value is upper-cased before StringHelper.ToDBC runs, so a null value throws
                // at ToUpper, and input "m" reaches ToDBC as "M".
                this.mPropCode = StringHelper.ToDBC(value.ToUpper());
            }
        }

        public string PropName
        {
            get
            {
                return this.mPropName;
            }
            set
            {
                this.mPropName = value;
            }
        }
    }
}
