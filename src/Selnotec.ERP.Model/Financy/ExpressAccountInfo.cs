/*
 * Record of one express company account entry: company ID, order number, amount, remark and the
 * person who entered it.
 */
using System;

namespace Selnotec.ERP.Model.Financy
{
    /// <summary>
    /// 快递公司账目
    /// </summary>
    public class ExpressAccountInfo
    {
        public int ExpressID { get; set; }

        public long FormCode { get; set; }

        public decimal Amount { get; set; }

        public string Remark { get; set; }

        public string InputMan { get; set; }
    }
}
