/*
 * Passes purchase balance detail records through to a data-access object: Create hands it a list
 * of details, and the three GetToNotice methods fetch detail lists filtered by contract code,
 * supplier id or pay info id.
 */
using System.Collections.Generic;
using Selnotec.ERP.Model.PO;

namespace Selnotec.ERP.BLL.PO
{
    public class PurchaseBalance
    {
        /// <summary>
        /// One data-access instance is shared by every PurchaseBalance object.
        /// </summary>
        private readonly static Selnotec.ERP.DAL.PO.PurchaseBalance dal = new Selnotec.ERP.DAL.PO.PurchaseBalance();

        public void Create(List<PurchaseBalanceDetailInfo> details)
        {
            dal.Create(details);
        }

        public IList<PurchaseBalanceDetailInfo> GetToNotice(string contractCode)
        {
            return dal.GetToNotice(contractCode);
        }

        public IList<PurchaseBalanceDetailInfo> GetToNoticeBySupplier(int supplierId)
        {
            return dal.GetToNoticeBySupplier(supplierId);
        }

        public IList<PurchaseBalanceDetailInfo> GetToNoticeByPayInfoId(int payInfoId)
        {
            return dal.GetToNoticeByPayInfoId(payInfoId);
        }
    }
}
