namespace Selnotec.ERP.Model.Stock.Voucher
{
    /// <summary>
    /// 退换批次 (退换总单) 抬头
    /// </summary>
    public class ReturnBatchHead
    {
        public string BatchNo { get; set; }

        public string HouseCode { get; set; }

        public int ParcelCount { get; set; }

        /// <summary>
        /// 0 收货中 1 已入库
        /// </summary>
        public int Status { get; set; }

        public string Remark { get; set; }
    }
}
