/*
 * Heads a miscellaneous stock in/out document and owns its detail lines. The detail list is
 * created with the object and exposed without a setter, so callers add lines through Details but
 * cannot replace the list.
 */
using System;
using System.Collections.Generic;

namespace Selnotec.ERP.Model.Stock.Voucher
{
    /// <summary>
    /// 其它出入库单
    /// </summary>
    public class OtherVoucher
    {
        /// <summary>
        /// Never null, because there is no setter; this one list lasts as long as the voucher.
        /// </summary>
        private List<OtherVoucherDetail> mDetails = new List<OtherVoucherDetail>();

        public string OtherCode { get; set; }

        public string HouseCode { get; set; }

        public int TypeID { get; set; }

        public string TypeName { get; set; }

        /// <summary>
        /// 负责人
        /// </summary>
        public string ForOrder { get; set; }

        public string Maker { get; set; }

        public DateTime CreateTime { get; set; }

        public string Auditer { get; set; }

        public string Executer { get; set; }

        public string Remark { get; set; }

        public int Status { get; set; }

        public List<OtherVoucherDetail> Details
        {
            get { return mDetails; }
        }
    }
}
