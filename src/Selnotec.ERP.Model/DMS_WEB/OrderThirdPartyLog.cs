/*
 * Record of one logistics action on an order: order number, express company, type and status
 * codes, text, operator and time.
 */
using System;

namespace Selnotec.ERP.Model.DMS_WEB
{
    /// <summary>
    /// 物流动作日志
    /// </summary>
    public class OrderThirdPartyLog
    {
        public long FormCode { get; set; }

        public int ExpressCompanyId { get; set; }

        public int Type { get; set; }

        public int Status { get; set; }

        public string LogTxt { get; set; }

        public string Operater { get; set; }

        public DateTime LogTime { get; set; }
    }
}
