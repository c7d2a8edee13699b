using System;
using System.Data;

namespace Selnotec.ERP.DAL.Order
{
    public class OrderDetail
    {
        /// <summary>
        /// 产品 (或它的单件) 是否已被下单
        /// </summary>
        public bool ExistsProduct(string productCode)
        {
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from OrderDetail where ProductCode like @ProductCode || '%'", SqlHelper.Param("@ProductCode", productCode))) > 0;
        }

        public DataSet ListEveryProducts(long formCode)
        {
            return SqlHelper.ExecuteDataSet("select ProductCode, ProductName, Size, sum(OrderAmount) as OrderAmount from OrderDetail where FormCode::text = @FormCode group by ProductCode, ProductName, Size order by ProductCode, Size",
                SqlHelper.Param("@FormCode", formCode.ToString()));
        }

        /// <summary>
        /// 订单的退换货单应退给客户的现金
        /// </summary>
        public decimal GetReturnCash(string formCode)
        {
            return Convert.ToDecimal(SqlHelper.ExecuteScalar("select coalesce(sum(ReturnMoney), 0) from ReturnsForm where FormCode::text = @FormCode", SqlHelper.Param("@FormCode", formCode)));
        }

        /// <summary>
        /// 退换货打印单: 表0 订单收货信息及应退现金, 表1 退回的商品
        /// </summary>
        public DataSet PrintReturnTableByFormCode(long formCode)
        {
            return SqlHelper.ExecuteDataSet("select o.FormCode, o.Addressee, o.Address, o.Phone, " +
                "(select coalesce(sum(ReturnMoney), 0) from ReturnsForm r where r.FormCode::text = o.FormCode::text) as ReturnMoney from OrderForm o where o.FormCode::text = @FormCode; " +
                "select r.ReturnsCode, d.ProductCode, (select max(ProductName) from OrderDetail od where od.FormCode::text = r.FormCode::text and od.ProductCode = d.ProductCode) as ProductName, rr.Reason " +
                "from ReturnsForm r join ReturnsDetail d on d.ReturnsCode = r.ReturnsCode left join ReturnReason rr on rr.ReasonID = d.ReasonID where r.FormCode::text = @FormCode order by r.ReturnsCode, d.ProductCode",
                SqlHelper.Param("@FormCode", formCode.ToString()));
        }
    }
}
