/*
 * Gift card operations, each creating a new DAL GiftCardInfomation object for the call.
 */
using System.Collections.Generic;
using Selnotec.ERP.DAL.GiftCard;
using Selnotec.ERP.Model.GiftCard;

namespace Selnotec.ERP.BLL.GiftCard
{
    public class GiftCardInfo
    {
        public IList<GiftCardInfoModel> GetGiftCardInfoList(int userId)
        {
            GiftCardInfomation carInfoOperate = new GiftCardInfomation();
            return carInfoOperate.GetGiftCardInfo(userId);
        }

        /// <summary>
        /// 礼品卡退回
        /// </summary>
        /// <param name="cardId"></param>
        /// <param name="returnSum"></param>
        /// <param name="oper"></param>
        /// <param name="ip"></param>
        /// <param name="remark"></param>
        /// <returns></returns>
        public bool ReturnBack(string cardId, decimal returnSum, string oper, string ip, string remark)
        {
            // A null or empty card ID, or a returnSum of zero or less such as 0 or -5, returns
            // false without calling the DAL.
            if (string.IsNullOrEmpty(cardId))
                return false;
            if (returnSum <= 0)
                return false;
            GiftCardInfomation carInfoOperate = new GiftCardInfomation();
            return carInfoOperate.ReturnBack(cardId, returnSum, oper, ip, remark);
        }

    }
}
