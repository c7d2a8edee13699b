namespace Selnotec.ERP.Model.Product
{
    /// <summary>
    /// 品牌
    /// </summary>
    public class BrandInfo
    {
        public int BrandID { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// 费率
        /// </summary>
        public decimal Rate { get; set; }

        /// <summary>
        /// 折扣
        /// </summary>
        public decimal Discount { get; set; }
    }
}
