/*
 * Passes after-sales application requests to one ApplicationDAL instance with little change. The
 * detail queries take the first table of the DataSet they get back, and paging returns null when
 * no table comes back. Automatic cancellation checks its text code before it reaches the data
 * layer.
 */
using System.Data;

namespace Selnotec.ERP.BLL.AfterSales
{
    public class ApplicationBLL
    {
        private Selnotec.ERP.DAL.AfterSales.ApplicationDAL dal = new Selnotec.ERP.DAL.AfterSales.ApplicationDAL();
        /// <summary>
        /// 通过SP检索出orderDetail中需要退换的散件的详细信息，包含故障信息。
        /// 供打印出库单使用。
        /// </summary>
        /// <param name="acceptCode"></param>
        /// <returns></returns>
        public DataTable GetDetailWithForOrder(long acceptCode)
        {
            // Tables[0] is read without a count check, so a DataSet with no tables makes this
            // throw. The two detail methods below unwrap their results the same way.
            return dal.GetDetailWithForOrder(acceptCode).Tables[0];
        }

        public DataTable GetDetailWithForOrder1(long acceptCode)
        {
            return dal.GetDetailWithForOrder1(acceptCode).Tables[0];
        }

        public DataTable GetSuitDetailFromOrderDetail(long acceptCode)
        {
            return dal.GetSuitDetailFromOrderDetail(acceptCode).Tables[0];
        }

        /// <summary>
        /// 根据条件得到订单
        /// </summary>
        /// <param name="pCondition">如果单号不为空,则用单号为查询条件;如果单号为空,则用状态,法人ID 为条件</param>
        /// <param name="pageSize">页大小</param>
        /// <param name="pageNo">页起始位置</param>
        /// <param name="records">总记录条数</param>
        /// <param name="pages">总页数</param>
        /// <returns></returns>
        public System.Data.DataTable PagingByCondition(string pCondition, int pageSize, int pageNo, out int records, out int pages)
        {
            // The DAL fills records and pages. An empty DataSet gives null here instead of an
            // exception, so callers must check for null.
            DataSet backData = dal.PagingByCondition(pCondition, pageSize, pageNo, out records, out pages);
            return backData.Tables.Count > 0 ? backData.Tables[0] : null;
        }

        /// <summary>
        /// 改变状态
        /// </summary>
        /// <param name="formCode"></param>
        /// <param name="stationID"></param>
        /// <param name="oper"></param>
        /// <returns></returns>
        public bool SetStation(long formCode, int stationID, string oper, string ip)
        {
            return dal.SetStation(formCode, stationID, oper, ip);
        }

        /// <summary>
        /// 根据订单申请Id打印单据
        /// </summary>
        /// <param name="applicationId"></param>
        /// <returns></returns>
        public DataTable GetApplicationByIdForPrint(string applicationId)
        {
            return dal.GetApplicationByIdForPrint(applicationId);
        }

        /// <summary>
        /// 取自动取消订单的id
        /// </summary>
        /// <returns></returns>
        public DataSet AutoCancelList()
        {
            return dal.AutoCancelList();
        }
        /// <summary>
        /// 自动拒绝退货
        /// </summary>
        /// <param name="acceptCode"></param>
        /// <returns></returns>
        public bool AutoCancel(string acceptCode)
        {
            // Bad codes return false before any DAL call: null, empty, non-numeric text such as
            // "12a", or a value past the long range. "1024" goes on as dal.AutoCancel(1024).
            // TryParse with default styles also accepts spaces around the digits and a leading
            // sign.
            if (string.IsNullOrEmpty(acceptCode))
                return false;
            long code;
            if (!long.TryParse(acceptCode, out code))
                return false;
            return dal.AutoCancel(code);
        }
    }
}
