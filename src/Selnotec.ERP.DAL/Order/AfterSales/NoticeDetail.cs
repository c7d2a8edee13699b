using System.Data;

namespace Selnotec.ERP.DAL.Order.AfterSales
{
    /// <summary>
    /// 退换货通知明细
    /// </summary>
    public class NoticeDetail
    {
        /// <summary>
        /// 订单的退货通知打印数据
        /// </summary>
        public DataSet PrintTableByFormCode(long formCode)
        {
            return SqlHelper.ExecuteDataSet("select NoticeCode, FormCode, ProductCode, ProductName, Size, Amount, SellPrice, Amount * SellPrice as TotalPrice from NoticeDetail where FormCode = @FormCode order by NoticeCode, ProductCode",
                SqlHelper.Param("@FormCode", formCode));
        }
    }
}
