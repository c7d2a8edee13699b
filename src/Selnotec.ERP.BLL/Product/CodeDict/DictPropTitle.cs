/*
 * Business object for the property titles of a code-dictionary category. The caller sets RootCode,
 * CategoryCode, ParaNo and PropName, then calls Add or Edit, which forward them to a per-instance
 * DAL object. Add checks that ParaNo lies between Para_Begin_No and Prop_Array_Length + 2 (3 to 8)
 * and that PropName is not empty; Edit forwards without checks. The list methods return only the
 * first table of the DAL result.
 */
using System;
using System.Data.SqlClient;

namespace Selnotec.ERP.BLL.Product.CodeDict
{
    public class DictPropTitle
    {
        //第三个属性到属性形成的Array的下标为5属性的值
        //注意第三个属性是从0开始,设置一个Translate方法,将实际第三个属性值的序号转换成本系统的属性相应的数组的下标,反之也可以实现
        //将本系实际的属性映射到数据库的属性
        public const int Prop_Array_Length = 6;
        //参数的起始序号
        public const int Para_Begin_No = 3;

        /// <summary>
        /// Each instance owns its own DAL object.
        /// </summary>
        Selnotec.ERP.DAL.Product.DictData.DictPropTitle mDictPropTitleData = new Selnotec.ERP.DAL.Product.DictData.DictPropTitle();
        private string mRootCode;
        private string mCategoryCode;
        //dept.ParaNo[0]代表CodeDict里的属性4,dept.ParaNo[1],依次类推
        private int mParaNo=0;
        private string mPropName;
        public string RootCode
        {
            get { return mRootCode; }
            set { mRootCode = value; }
        }
        public string CategoryCode
        {
            get { return mCategoryCode; }
            set { mCategoryCode = value; }
        }
        public int ParaNo
        {
            get { return mParaNo; }
            set { mParaNo = value; }
        }
        public string PropName
        {
            get { return mPropName; }
            set { mPropName = value; }
        }

        public void Add()
        {
            // The allowed range is 3 to 6 + 2 = 8 inclusive, so the default ParaNo of 0 is
            // rejected, as is 9, while 3 and 8 pass.
            if (mParaNo < Para_Begin_No || mParaNo > Prop_Array_Length+2)
            {
                throw new Exception("ParaNo must in [3,8]");
            }
            if (string.IsNullOrEmpty(mPropName))
            {
                throw new Exception("PropName cannot be null");
            }
            mDictPropTitleData.Add(mRootCode, mCategoryCode, mParaNo,mPropName);
        }
        public void Edit()
        {
            mDictPropTitleData.Edit(mRootCode, mCategoryCode, mParaNo, mPropName);
        }

        /// <summary>
        /// 列出全部一级类和二级类的属性说明
        /// </summary>
        /// <returns></returns>
        public System.Data.DataTable ListAll()
        {
            return mDictPropTitleData.ListAll().Tables[0];
        }

        /// <summary>
        /// 列出相应类的属性说明
        /// </summary>
        /// <returns></returns>
        public System.Data.DataTable ListByCate()
        {
            // Filters by the current RootCode and CategoryCode.
            return mDictPropTitleData.ListByCate(mRootCode,mCategoryCode).Tables[0];
        }
    }
}
