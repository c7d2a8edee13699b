/*
 * Gets a voucher number for a prefix and house code from a single static data-layer instance. Each
 * call passes NUMBER_LENGTH, which is 4, as the length argument.
 */
namespace Selnotec.ERP.BLL.Stock.Voucher
{
    /// <summary>
    /// 数据层
    /// </summary>
    public class VoucherSerialNumber
    {
        private static Selnotec.ERP.DAL.Stock.Voucher.VoucherSerialNumber dal = new DAL.Stock.Voucher.VoucherSerialNumber();
        private const int NUMBER_LENGTH = 4;

        /// <summary>
        /// 获取单号
        /// </summary>
        /// <param name="numberPrefix"></param>
        /// <param name="houseCode"></param>
        /// <returns></returns>
        public static string Get(string numberPrefix, string houseCode)
        {
            return dal.Get(numberPrefix, houseCode, NUMBER_LENGTH);
        }
    }
}
