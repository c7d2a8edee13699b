/*
 * Manages the price and tax rate a supplier charges for a product, keyed by SupplierID and
 * ProductCode. Set those two fields before Add, Edit or Delete. The listing methods read only one
 * of them, and GetMaxTaxRate takes the supplier as an argument.
 */
namespace Selnotec.ERP.BLL.Supplier
{
    using System;
    using System.Data;
    using Selnotec.ERP.DAL;

    public class SupplierProduct
    {
        private DAL.SupplierProduct mSupplierProductData = new DAL.SupplierProduct();
       
        private int mSupplierID;
        private string mSupplierName;
        private string mProductCode;
        private string mProductName;
        private decimal mUnitPrice;
        /// <summary>
        /// Whole-number rate on the scale that Supplier.IntTaxRate produces, for example 17 for a
        /// fraction of 0.17.
        /// </summary>
        private int mTaxRate;
        /// <summary>
        /// Set once when the instance is built and never changed here; Add and Edit do not send it.
        /// </summary>
        private DateTime mUpdateTime = DateTime.Now;

        public void Add()
        {
            this.mSupplierProductData.Add(this.mSupplierID, this.mProductCode, this.mUnitPrice, this.mTaxRate);
        }

        public bool Delete()
        {
            // Returns the data layer's result for the pair; UnitPrice and TaxRate are ignored.
            return this.mSupplierProductData.Delete(this.mSupplierID, this.mProductCode);
        }

        public void Edit()
        {
            this.mSupplierProductData.Edit(this.mSupplierID, this.mProductCode, this.mUnitPrice, this.mTaxRate);
        }

        public DataSet GetSuppliersOfProduct()
        {
            // Looks up by ProductCode alone; SupplierID is not used.
            return this.mSupplierProductData.ListSuppliersByProductCode(this.mProductCode);
        }

        public DataTable ListPurchaseProducts()
        {
            // Only SupplierID is used, and the call throws if the result holds no table.
            return this.mSupplierProductData.ListPurchaseProducts(this.mSupplierID).Tables[0];
        }

        public DataTable GetStorageOfSupplier(string houseCode)
        {
            // Narrows by both the given house code and the instance's SupplierID.
            return this.mSupplierProductData.GetStorageBySupplier(houseCode, this.mSupplierID).Tables[0];
        }
        /// <summary>
        /// 取得最新单价
        /// </summary>
        /// <returns></returns>
        public decimal GetLatelyUnitPrice()
        {
            // Looked up by product code only; the current SupplierID is not passed.
            return mSupplierProductData.GetLatelyUnitPrice(mProductCode);
        }

         /// <summary>
        /// 获取供应商下产品列表
        /// </summary>
        /// <returns></returns>
        public DataSet GetProductBySupplier()
        {
            return mSupplierProductData.GetProductBySupplier(mSupplierID);
        }

        /// <summary>
         /// 获取供应商最高税率
        /// </summary>
         /// <param name="supplierId"></param>
         /// <returns></returns>
        public int GetMaxTaxRate(int supplierId)
        {
            // Uses the argument rather than the SupplierID field, so it works on an instance with
            // nothing set.
            return mSupplierProductData.GetMaxTaxRate(supplierId);
        }

        public int SupplierID
        {
            get
            {
                return this.mSupplierID;
            }
            set
            {
                this.mSupplierID = value;
            }
        }

        public string SupplierName
        {
            get
            {
                return this.mSupplierName;
            }
            set
            {
                this.mSupplierName = value;
            }
        }

        public string ProductCode
        {
            get
            {
                return this.mProductCode;
            }
            set
            {
                this.mProductCode = value;
            }
        }

        public string ProductName
        {
            get
            {
                return this.mProductName;
            }
            set
            {
                this.mProductName = value;
            }
        }

        public decimal UnitPrice
        {
            get
            {
                return this.mUnitPrice;
            }
            set
            {
                this.mUnitPrice = value;
            }
        }

        public int TaxRate
        {
            get
            {
                return this.mTaxRate;
            }
            set
            {
                this.mTaxRate = value;
            }
        }

        public DateTime UpdateTime
        {
            get
            {
                return this.mUpdateTime;
            }
        }
    }
}
