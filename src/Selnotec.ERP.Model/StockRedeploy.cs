/*
 * Holds a percentage and a set of transfer lines. AddItem appends to the same list that DetailList
 * returns, and that list is created once and has no setter.
 */
using System.Collections.Generic;

namespace Selnotec.ERP.Model
{
    /// <summary>
    /// 按进货单新建的转仓单
    /// </summary>
    public class StockRedeploy
    {
        private List<RedeployDetail> mDetailList = new List<RedeployDetail>();

        public decimal Percentage { get; set; }

        public List<RedeployDetail> DetailList
        {
            get { return mDetailList; }
        }

        public void AddItem(RedeployDetail detail)
        {
            mDetailList.Add(detail);
        }
    }
}
