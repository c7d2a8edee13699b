/*
 * Creates, modifies and lists brands. Each write runs inside a unit of work taken from the service
 * locator, so the brand row and its parameter record share one unit that is completed only after
 * both calls return.
 */
using System;
using System.Collections.Generic;
using Selnotec.Common;
using Selnotec.ERP.Common;
using Selnotec.ERP.DAL.Product;
using Selnotec.ERP.Model.Product;
using Selnotec.Domain.Repository;
namespace Selnotec.ERP.BLL.Product
{
    public class Brand
    {
        private static readonly DAL.Product.Brand Dal = new DAL.Product.Brand();

        public bool Exists(string brandName)
        {
            return Dal.Exist(brandName);
        }

        public void Create(BrandInfo brand, string recorder)
        {
            // The name check runs before the unit of work opens, and a duplicate name throws
            // instead of returning a flag.
            if (Exists(brand.Name))
                throw new Exception("品牌已存在");
            else
            {
                using(IUnitOfWork work=ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition))
                {
                    Dal.Create(brand);
                    Dal.InsertBrandParameters(brand, recorder);
                    work.Complete();
                }
            }
        }

        public void Modify(BrandInfo brand, string recorder)
        {
            using (IUnitOfWork work = ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                // The change check runs before Modify, so it sees the data as it stood before this
                // update. Parameters are recorded only when it reports a change.
                bool isChanged = Dal.RateOrDiscountChanged(brand);
                Dal.Modify(brand);
                if (isChanged)
                {
                    Dal.InsertBrandParameters(brand, recorder);
                }
                work.Complete();
            }
           
        }

        public IList<BrandInfo> GetAll()
        {
            return Dal.GetAll();
        }
    }
}
