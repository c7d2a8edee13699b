/*
 * Groups a batch-pick code, a house code and the positions picked, and fetches the printable table
 * for the batch from the DAL BatchPick.
 */
namespace Selnotec.ERP.BLL.Stock.Voucher
{
    using System.Collections.Generic;
    using System.Data;
    using Selnotec.ERP.DAL.Stock.Voucher;

    public class BatchPickInfo
    {
        private string batchPickCode;
        private BatchPick dalBatchPick = new BatchPick();
        private string houseCode;
        /// <summary>
        /// Starts as an empty list, but the setter can replace it with any list, including null.
        /// </summary>
        private List<BatchPickPosition> positions = new List<BatchPickPosition>();

        public DataTable GetPrintTable()
        {
            // Returns null without querying when either code is null or empty, so both must be set
            // first.
            if (string.IsNullOrEmpty(this.batchPickCode) || string.IsNullOrEmpty(this.houseCode))
            {
                return null;
            }
            return this.dalBatchPick.GetPrintTable(this.batchPickCode, this.houseCode);
        }

        public string BatchPickCode
        {
            get
            {
                return this.batchPickCode;
            }
            set
            {
                this.batchPickCode = value;
            }
        }

        public string HouseCode
        {
            get
            {
                return this.houseCode;
            }
            set
            {
                this.houseCode = value;
            }
        }

        public List<BatchPickPosition> Positions
        {
            get
            {
                return this.positions;
            }
            set
            {
                this.positions = value;
            }
        }
    }
}
