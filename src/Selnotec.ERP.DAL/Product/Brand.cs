/*
 * Reads and writes brands together with their rate and discount. The other methods share one
 * parameter builder. To keep a history of rate and discount, RateOrDiscountChanged has to be
 * called before Modify, because it compares against the stored row. InsertBrandParameters then
 * adds a history row. Create writes the generated key back into the passed object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Selnotec.ERP.Model.Product;

namespace Selnotec.ERP.DAL.Product
{
    public class Brand
    {
        public bool Exist(string brandName)
        {
            // The name match follows the database's own string comparison.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from Brand where Name = @Name", SqlHelper.Param("@Name", brandName))) > 0;
        }

        public void Create(BrandInfo brand)
        {
            // The returning clause hands back the new key, which is stored on the same object so
            // later calls such as InsertBrandParameters can use it.
            brand.BrandID = Convert.ToInt32(SqlHelper.ExecuteScalar(
                "insert into Brand(Name, Rate, Discount) values(@Name, @Rate, @Discount) returning BrandID", Params(brand)));
        }

        public void Modify(BrandInfo brand)
        {
            SqlHelper.ExecuteNonQuery("update Brand set Name = @Name, Rate = @Rate, Discount = @Discount where BrandID = @BrandID", Params(brand));
        }

        /// <summary>
        /// 记录品牌费率和折扣
        /// </summary>
        public void InsertBrandParameters(BrandInfo brand, string recorder)
        {
            // Adds a new history row each time it is called; earlier rows are never updated.
            SqlHelper.ExecuteNonQuery("insert into BrandParameters(BrandID, Rate, Discount, Recorder) values(@BrandID, @Rate, @Discount, @Recorder)",
                SqlHelper.Param("@BrandID", brand.BrandID), SqlHelper.Param("@Rate", brand.Rate), SqlHelper.Param("@Discount", brand.Discount), SqlHelper.Param("@Recorder", recorder));
        }

        public bool RateOrDiscountChanged(BrandInfo brand)
        {
            // True only while the stored rate or discount differs from the object's values. After
            // Modify has written them it returns false, so it must run first.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from Brand where BrandID = @BrandID and (Rate <> @Rate or Discount <> @Discount)", Params(brand))) > 0;
        }

        public IList<BrandInfo> GetAll()
        {
            List<BrandInfo> list = new List<BrandInfo>();
            foreach (DataRow row in SqlHelper.ExecuteDataTable("select BrandID, Name, Rate, Discount from Brand order by BrandID").Rows)
            {
                list.Add(new BrandInfo { BrandID = (int)row["BrandID"], Name = (string)row["Name"], Rate = (decimal)row["Rate"], Discount = (decimal)row["Discount"] });
            }
            return list;
        }

        private static SqlParameter[] Params(BrandInfo brand)
        {
            return new SqlParameter[] { SqlHelper.Param("@BrandID", brand.BrandID), SqlHelper.Param("@Name", brand.Name), SqlHelper.Param("@Rate", brand.Rate), SqlHelper.Param("@Discount", brand.Discount) };
        }
    }
}
