/*
 * Collects what one stock transfer needs: a target warehouse code, a transfer percentage and a
 * growing list of redeploy detail items. Callers set the two values and append details through
 * AddItem, and DetailList exposes that same list.
 */
using System.Collections.Generic;

namespace Selnotec.ERP.BLL.Stock
{
    public class StockRedeploy
    {
        private string targetHouse;//目地仓库
        private decimal percentage;//移库百分比
        /// <summary>
        /// Created together with the object, so DetailList never returns null and AddItem needs no
        /// setup; the getter hands out this instance, so callers can change it directly.
        /// </summary>
        private List<Voucher.RedeployDetail> detailList = new List<Stock.Voucher.RedeployDetail>();

        public string TargetHouse
        {
            get { return targetHouse; }
            set { targetHouse = value; }
        }
        public decimal Percentage
        {
            get { return percentage; }
            set { percentage = value; }
        }

        /// <summary>
        /// 定距移款详细列表
        /// </summary>
        public List<Voucher.RedeployDetail> DetailList
        {
            get { return detailList; }
        }

        /// <summary>
        /// 单据详细添加单据方法
        /// </summary>
        /// <param name="de"></param>
        public void AddItem(Voucher.RedeployDetail de)
        {
            // Appends without checking for null or duplicates, so a detail added twice appears
            // twice.
            detailList.Add(de);
        }

    }
}
