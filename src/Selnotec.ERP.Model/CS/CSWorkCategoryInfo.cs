/*
 * Data holder for a work-order category: ID, name, description and parent ID.
 */
namespace Selnotec.ERP.Model.CS
{
    /// <summary>
    /// 工单类别
    /// </summary>
    public class CSWorkCategoryInfo
    {
        public int CategoryID { get; set; }
        public string CategoryName { get; set; }
        public string Description { get; set; }
        public int ParentID { get; set; }
    }
}
