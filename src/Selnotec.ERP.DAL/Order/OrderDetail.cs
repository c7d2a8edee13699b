using System;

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
    }
}
