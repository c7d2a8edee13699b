/*
 * Passes refund log models to the data layer and returns the logged rows for one refund ID as the
 * first table of the DataSet.
 */
using System.Data;
using Selnotec.ERP.DAL.Finance;
using Selnotec.ERP.Model.Financy;
using Selnotec.ERP.BLL.Customer;

namespace Selnotec.ERP.BLL.Finance
{
    public class RefundLog
    {
        private Selnotec.ERP.DAL.Finance.RefundLog mRefundLogData = new DAL.Finance.RefundLog();

        public void Add(Selnotec.ERP.Model.Financy.RefundLog modelRefundLog)
        {

            mRefundLogData.Add(modelRefundLog);
        }
        public DataTable QueryByRefundID(int iRefundID)
        {
            // A null DataSet, or one with no tables, makes this throw.
            return mRefundLogData.QueryByRefundID(iRefundID).Tables[0];
        }
    }
}
