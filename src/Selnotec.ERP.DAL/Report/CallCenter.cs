/*
 * Summarises sales of orders with FormType 1 posted in an inclusive time range, once per product
 * category and name stem and once per express company.
 */
using System;
using System.Data;

namespace Selnotec.ERP.DAL.Report
{
    /// <summary>
    /// 呼叫中心 (电话单, FormType = 1) 销售统计
    /// </summary>
    public class CallCenter
    {
        public DataTable StatByProductCategory(DateTime begin, DateTime end)
        {
            // Order lines map to Product by their first 7 characters. The grouping drops the last
            // space and the word after it from the product name, so "Shirt Red" and "Shirt Blue"
            // form one "Shirt" group, shown under the smaller full name.
            return SqlHelper.ExecuteDataTable("select p.DirCode as CategoryCode, min(p.ProductName) as ProductName, sum(d.OrderAmount) as Amount, sum(d.OrderAmount * d.SellPrice) as Money " +
                "from OrderDetail d join OrderForm f on f.FormCode = d.FormCode join Product p on p.ProductCode = substr(d.ProductCode, 1, 7) " +
                "where f.FormType = 1 and f.PostTime between @Begin and @End group by p.DirCode, regexp_replace(p.ProductName, ' [^ ]*$', '') order by CategoryCode, ProductName",
                SqlHelper.Param("@Begin", begin), SqlHelper.Param("@End", end));
        }

        public DataTable StatByExpress(DateTime begin, DateTime end)
        {
            // Gives one row per ExpressCompanyID, with the order count and the sum of order Price.
            return SqlHelper.ExecuteDataTable("select f.ExpressCompanyID, count(*) as Orders, sum(f.Price) as Money from OrderForm f " +
                "where f.FormType = 1 and f.PostTime between @Begin and @End group by f.ExpressCompanyID order by f.ExpressCompanyID",
                SqlHelper.Param("@Begin", begin), SqlHelper.Param("@End", end));
        }
    }
}
