/*
 * Customer-service work categories are handled by forwarding each call to one static
 * OrderTaskCategory data object shared by all instances. The only added logic is in Add, which
 * writes the new ID back onto the model it was given.
 */
namespace Selnotec.ERP.BLL.CS
{
    public class CSWorkCategory
    {
        public int Add(Model.CS.CSWorkCategoryInfo cate)
        {
            // The DAL's returned ID is stored in cate.CategoryID and also returned, so the
            // caller's object carries the new ID after the call.
            return cate.CategoryID = dal.Add(cate.CategoryName, cate.Description, cate.ParentID);
        }

        public void Rename(int cateID, string name)
        {
            dal.Rename(cateID, name);
        }

        public void UpdateDescription(int cateID, string description)
        {
            dal.UpdateDescription(cateID, description);
        }

        public void UpdateTemplate(int cateID, string template)
        {
            dal.UpdateTemplate(cateID, template);
        }

        public string GetTemplate(int cateID)
        {
            return dal.GetTemplate(cateID);
        }
        public System.Data.DataTable ListAll()
        {
            return dal.ListAll();
        }
        public string GetDesp(int cateID)
        {
            return dal.GetDesp(cateID);
        }

        public void UpdateParentID(int cateID, int parentID)
        {
            dal.UpdateParentID(cateID, parentID);
        }

        public System.Data.DataTable Search(string keyword)
        {
            return dal.Search(keyword);
        }

        public System.Data.DataTable SearchTree()
        {
            return dal.SearchTree();
        }
        public int Delete(int cateID)
        {
            return dal.Delete(cateID);   
        }
        #region Ref
        /// <summary>
        /// Static, so every CSWorkCategory instance shares this one data object.
        /// </summary>
        private static DAL.CS.OrderTaskCategory dal = new Selnotec.ERP.DAL.CS.OrderTaskCategory();
        #endregion
    }
}
