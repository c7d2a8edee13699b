/*
 * One prepayment movement on a contract, typed by PrePayType.
 */
using System;

namespace Selnotec.ERP.Model.PO
{
    /// <summary>
    /// 预付明细
    /// </summary>
    public class PrePayDetailInfo
    {
        /// <summary>
        /// Leaves every property at its default, for callers that fill fields one at a time.
        /// </summary>
        public PrePayDetailInfo()
        {
        }

        /// <summary>
        /// Sets only the contract, type, amount, operator and serial number. ID, Remarks, Status,
        /// PayInfoId and RecordTime stay at 0, null, 0, 0 and DateTime.MinValue.
        /// </summary>
        public PrePayDetailInfo(ContractInfo contract, PrePayType type, decimal money, string oper, string serialNo)
        {
            Contract = contract;
            TypeEnum = type;
            Money = money;
            Oper = oper;
            SerialNo = serialNo;
        }

        public int ID { get; set; }

        public ContractInfo Contract { get; set; }

        public PrePayType TypeEnum { get; set; }

        public decimal Money { get; set; }

        public string Oper { get; set; }

        public string SerialNo { get; set; }

        public string Remarks { get; set; }

        public int Status { get; set; }

        public int PayInfoId { get; set; }

        public DateTime RecordTime { get; set; }
    }
}
