/*
 * Checks a cost-rate range and passes a valid one, with the bill and product codes, to the data
 * layer's lookup of product ids; an invalid range returns an empty list without touching the data
 * layer.
 */
using System.Collections.Generic;
using Selnotec.ERP.DAL.Product;

namespace Selnotec.ERP.BLL.Product
{
    public class FloatRateProductList
    {
        public List<string> GetProductIdListByCostRateRange(string BillCode, string ProductCode, decimal LowRate, decimal HightRate)
        {
            // This empty list is what a failed range check returns. For example, LowRate 0.3 with
            // HightRate 0.3 fails, as does any negative LowRate, so in those cases the caller gets
            // an empty list rather than null.
            List<string> ProductIdList = new List<string>();
            //HightRate<=LowRate,同时，毛利率低于0，均不合理，返回空
            if (HightRate <= LowRate || LowRate<0)
                return ProductIdList;

            Selnotec.ERP.DAL.Product.FloatRateProductList DalFloatRateProductList=new Selnotec.ERP.DAL.Product.FloatRateProductList();
            ProductIdList=DalFloatRateProductList.GetProductIdListByCostRateRange(BillCode, ProductCode, LowRate, HightRate);
            return ProductIdList;
        }
    }
}
