/*
 * Manages a product dictionary category and its property titles. Callers set CategoryCode,
 * ProductCode, CategoryName and optionally PropTitle, then call Add, Edit or EditPropTitle. Add
 * inserts the category and, only if that succeeds, adds one title row per non-empty PropTitle
 * entry through a single reused DictPropTitle object.
 */
using System.Data;

namespace Selnotec.ERP.BLL.Product.CodeDict
{
    public class DictCategory : ICodeDict
    {
        private Selnotec.ERP.DAL.Product.DictData.DictCategory mDictCategoryData =
            new Selnotec.ERP.DAL.Product.DictData.DictCategory();
        private DictPropTitle dictTitle = new DictPropTitle();

        private string mCategoryCode;
        private string mProductCode;
        private string mCategoryName;

        public string CategoryCode
        {
            get { return mCategoryCode; }
            set
            {
                mCategoryCode = value;
            }
        }
        public string ProductCode
        {
            get { return mProductCode; }
            set
            {
                mProductCode = value;
            }
        }
        public string CategoryName
        {
            get { return mCategoryName; }
            set { mCategoryName = value; }
        }

        private string[] propTitle;
        public string[] PropTitle
        {
            set
            {
                // Copies the elements into a new array, so later changes to the caller's array do
                // not affect the titles. A null value throws.
                propTitle = new string[value.Length];
                for (int i = 0; i < propTitle.Length; i++)
                {
                    propTitle[i] = value[i];
                }
            }
        }

        public bool Add()
        {
            bool ok = mDictCategoryData.Add(mCategoryCode, mProductCode, mCategoryName);

            if (ok)
            {
                AddPropTitles();
            }
            return ok;
        }

        private void AddPropTitles()
        {
            if (propTitle != null)
            {
                // ParaNo is the array index plus 3. For example, {"Color", "", "Size"} adds
                // "Color" with ParaNo 3, skips the empty entry, and adds "Size" with ParaNo 5.
                for (int i = 0; i < propTitle.Length; i++)
                {
                    if (propTitle[i].Length > 0)
                    {
                        dictTitle.RootCode = mProductCode;
                        dictTitle.CategoryCode = mCategoryCode;
                        dictTitle.ParaNo = i + 3;
                        dictTitle.PropName = propTitle[i];

                        dictTitle.Add();
                    }
                }
            }
        }

        public void Edit()
        {
            mDictCategoryData.Edit(mCategoryCode, mProductCode, mCategoryName);
        }

        /// <summary>
        /// Writes to the same shared dictTitle object that Add uses, with the current ProductCode
        /// and CategoryCode.
        /// </summary>
        public void EditPropTitle(int paraNo, string title)
        {
            dictTitle.RootCode = mProductCode;
            dictTitle.CategoryCode = mCategoryCode;
            dictTitle.ParaNo = paraNo;
            dictTitle.PropName = title;

            dictTitle.Edit();
        }

        public DataTable ListAll()
        {
            return mDictCategoryData.ListAll().Tables[0];
        }

        public DataTable ListByProductCode()
        {
            return mDictCategoryData.ListByProductCode(mProductCode).Tables[0];
        }
        /// <summary>
        /// Uses its arguments rather than the stored codes.
        /// </summary>
        public bool Delete(string categoryCode,string rootCode)
        {
           return mDictCategoryData.Delete(categoryCode, rootCode);

        }


        /// <summary>
        /// EditCode, EditName and RootCode are write-only aliases for the CategoryCode,
        /// CategoryName and ProductCode fields.
        /// </summary>
        public string EditCode
        {
            set { this.mCategoryCode = value; }
        }

        public string EditName
        {
            set { this.mCategoryName = value; }
        }

        public string RootCode
        {
            set { this.mProductCode = value; }
        }

    }
}
