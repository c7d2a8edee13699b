/*
 * Creates a brand with a timestamped name, lists every brand with its rate and discount, and
 * prints the FreeTransfer configuration value.
 */
using System;
using Selnotec.ERP.BLL.Product;
using Selnotec.ERP.Model.Product;

namespace Selnotec.ERP.Example
{
    /// <summary>
    /// 一个调用者: 新建品牌, 列出品牌, 打印一项配置
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            Brand brands = new Brand();
            // The yyyyMMddHHmmss suffix gives each run its own brand name. Rate is 0.05 and
            // Discount is 0.95.
            BrandInfo brand = new BrandInfo { Name = "示例品牌 " + DateTime.Now.ToString("yyyyMMddHHmmss"), Rate = 0.05m, Discount = 0.95m };
            brands.Create(brand, "example");
            Console.WriteLine("created brand " + brand.BrandID + ": " + brand.Name);
            foreach (BrandInfo item in brands.GetAll())
            {
                Console.WriteLine("  " + item.BrandID + "  " + item.Name + "  rate " + item.Rate + "  discount " + item.Discount);
            }
            Console.WriteLine("FreeTransfer = " + Selnotec.ERP.BLL.Config.FreeTransfer);
        }
    }
}
