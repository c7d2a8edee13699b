/*
 * Gathers a pre-processed return or exchange: its number, remark, refund method, type id, and two
 * product lists, one for items sent back and one for items sent out. Both lists start empty rather
 * than null.
 */
using System.Collections.Generic;

namespace Selnotec.Services.AfterSales.DTO
{
    /// <summary>
    /// 退换货预处理信息
    /// </summary>
    public class ReturnReplacementInfoDTO
    {
        /// <summary>
        /// Created here so a fresh DTO can be filled with Add straight away. The public setters can
        /// still replace either list, including with null.
        /// </summary>
        private IList<PretreatmentProductInfoDTO> mReturnsProduct = new List<PretreatmentProductInfoDTO>();
        private IList<PretreatmentProductInfoDTO> mReplaceProduct = new List<PretreatmentProductInfoDTO>();

        /// <summary>
        /// 退换货单号
        /// </summary>
        public string ReturnsId { get; set; }

        public string Remark { get; set; }

        /// <summary>
        /// 退款方式
        /// </summary>
        public string Refundment { get; set; }

        public int ReturnsTypeId { get; set; }

        /// <summary>
        /// 退回的商品
        /// </summary>
        public IList<PretreatmentProductInfoDTO> ReturnsProduct
        {
            get { return mReturnsProduct; }
            set { mReturnsProduct = value; }
        }

        /// <summary>
        /// 换出的商品
        /// </summary>
        public IList<PretreatmentProductInfoDTO> ReplaceProduct
        {
            get { return mReplaceProduct; }
            set { mReplaceProduct = value; }
        }
    }
}
