/*
 * Pairs a product id, or a list of PCIDs, with an amount; PCIDs is null until it is assigned.
 */
using System.Collections.Generic;

namespace Selnotec.ERP.Model.Order
{
    /// <summary>
    /// 礼品卡校验用: 商品(或销售分类)与其金额
    /// </summary>
    public class ProductOrPCIDDTO
    {
        public string ProductId { get; set; }

        public List<string> PCIDs { get; set; }

        public decimal Sum { get; set; }
    }
}
