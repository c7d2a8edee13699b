/*
 * Manages which customer-service employee is the manager of each CSDept department, storing the
 * employee number in the department's Manager column.
 */
using System;
using System.Data;

namespace Selnotec.ERP.DAL.CS
{
    /// <summary>
    /// 客服部门经理(工单分工)
    /// </summary>
    public class OrderTaskManager
    {
        public DataTable ListAll()
        {
            // Lists only departments that have a manager set. The left join keeps a department
            // whose manager is off the job or unknown, with ManagerName null.
            return SqlHelper.ExecuteDataTable("select d.DeptNo, d.DeptName, d.Manager, e.Name as ManagerName from CSDept d left join CSEmployee e on e.EmployeeNo = d.Manager and e.OnJob " +
                "where d.Manager is not null order by d.DeptNo");
        }

        public void EditDeptManager(string deptNO, string employeeNO)
        {
            SqlHelper.ExecuteNonQuery("update CSDept set Manager = @Manager where DeptNo = @DeptNo", SqlHelper.Param("@DeptNo", deptNO), SqlHelper.Param("@Manager", employeeNO));
        }

        public string GetDeptManager(string deptNO)
        {
            // Returns an empty string when the department is missing or has no manager.
            return Convert.ToString(SqlHelper.ExecuteScalar("select Manager from CSDept where DeptNo = @DeptNo", SqlHelper.Param("@DeptNo", deptNO)));
        }
    }
}
