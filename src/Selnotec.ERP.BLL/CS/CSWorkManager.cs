using System.Data;
using Selnotec.ERP.DAL.CS;

namespace Selnotec.ERP.BLL.CS
{
    /// <summary>
    /// 客服分工间管理
    /// </summary>
    public class CSWorkManager
    {
        /// <summary>
        /// A single static DAL instance is shared by every CSWorkManager. All three methods forward
        /// their arguments unchanged, and nothing is checked here.
        /// </summary>
        private static OrderTaskManager dal = new OrderTaskManager();

        /// <summary>
        /// 获得所有在职客服分工管理人员
        /// </summary>
        /// <returns></returns>
        public DataTable ListAll()
        {
            return dal.ListAll();
        }

        /// <summary>
        /// 修改部门经理
        /// </summary>
        /// <param name="deptNO"></param>
        /// <param name="employeeNO"></param>
        public void EditDeptManager(string deptNO,string employeeNO)
        {
            dal.EditDeptManager(deptNO,employeeNO);
        }

        /// <summary>
        ///获得客服部门当前部门经理
        /// </summary>
        /// <returns></returns>
        public string GetDeptManager(string deptNO)
        {
            return dal.GetDeptManager(deptNO);
        }


    }
}
