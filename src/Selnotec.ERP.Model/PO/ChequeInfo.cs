/*
 * Records one payment against a purchase contract: the real and prepaid amounts, who recorded it
 * and when.
 */
using System;

namespace Selnotec.ERP.Model.PO
{
    /// <summary>
    /// 合同付款记录
    /// </summary>
    public class ChequeInfo
    {
        public string SerialNo { get; set; }

        public ContractInfo Contract { get; set; }

        public decimal RealMoney { get; set; }

        public decimal PrepayMoney { get; set; }

        public string Recorder { get; set; }

        public DateTime PayTime { get; set; }
    }
}
