using System.Data;

namespace Selnotec.ERP.DAL.Stock.Voucher
{
    /// <summary>
    /// 退换货单明细
    /// </summary>
    public class ReturnsDetail
    {
        public DataSet ListByReturnsCode(string returnsCode)
        {
            return SqlHelper.ExecuteDataSet("select d.*, r.Reason from ReturnsDetail d left join ReturnReason r on r.ReasonID = d.ReasonID where d.ReturnsCode = @ReturnsCode " +
                "order by d.SuitCode, d.SuitRowNo, d.ProductCode", SqlHelper.Param("@ReturnsCode", returnsCode));
        }
    }
}
