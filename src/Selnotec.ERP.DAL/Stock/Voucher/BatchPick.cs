/*
 * Reads the print list for one batch pick in one house: each line of every send form in that batch
 * with status zero or above, plus the form's pick position, codes and addressee.
 */
using System.Data;

namespace Selnotec.ERP.DAL.Stock.Voucher
{
    /// <summary>
    /// 批量拣货单
    /// </summary>
    public class BatchPick
    {
        /// <summary>
        /// 打印表: 拣货批次中各发货单的商品, 按商品 (拣货路线) 和拣货位置排列
        /// </summary>
        public DataTable GetPrintTable(string batchPickCode, string houseCode)
        {
            // Lines of one product and size stay together and follow batch pick position; AutoID
            // breaks any remaining ties.
            return SqlHelper.ExecuteDataTable("select d.ProductCode, d.ProductName, d.Size, d.Amount, s.BatchPickPosition, s.SendCode, s.FormCode, s.Addressee"
                + " from SendForm s inner join SendDetail d on d.SendCode = s.SendCode where s.BatchPickCode = @Code and s.HouseCode = @HouseCode and s.Status >= 0"
                + " order by d.ProductCode, d.Size, s.BatchPickPosition, d.AutoID",
                SqlHelper.Param("@Code", batchPickCode), SqlHelper.Param("@HouseCode", houseCode));
        }
    }
}
