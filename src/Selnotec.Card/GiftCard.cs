/*
 * Checks a gift card against its stored record and pays with it. Validate loads the card row and
 * its must-buy list into this instance and returns the first failing check. Use calls Validate,
 * adds the order-sum and goods-type checks, then has the data layer deduct and log the amount, and
 * finally updates Balance and Status in memory. GetPayType works on its own and maps a card type
 * to a payment code.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Selnotec.ERP.DAL.GiftCard;
using Selnotec.ERP.Model.Order;

namespace Selnotec.Card
{
    /// <summary>
    /// 礼品卡
    /// </summary>
    public class GiftCard
    {
        /// <summary>
        /// Only sucess means the card passed. Use also lets notAllowGoods from Validate through.
        /// </summary>
        public enum EnumResult
        {
            sucess = 0,
            notExist = 1,
            wrongPass = 2,
            expired = 3,
            disabled = 4,
            noBalance = 5,
            notEnoughSum = 6,
            notAllowGoods = 7
        }

        public enum EnumStatus
        {
            Unused = 0,
            Used = 1,
            Disabled = 2
        }

        private GiftCardData mData = new GiftCardData();
        private List<string> mMustBuyProductList = new List<string>();

        public string CardID { get; set; }

        public string CardPass { get; set; }

        /// <summary>
        /// 卡类型 A/B/B2/C
        /// </summary>
        public string CardType { get; set; }

        public decimal Balance { get; set; }

        /// <summary>
        /// 使用需达到的购物金额
        /// </summary>
        public decimal NeedSum { get; set; }

        public EnumStatus Status { get; set; }

        /// <summary>
        /// 可否用于特价商品
        /// </summary>
        public bool AllowSpe { get; set; }

        /// <summary>
        /// 可否用于体验商品
        /// </summary>
        public bool AllowExp { get; set; }

        /// <summary>
        /// 可否支付运费
        /// </summary>
        public bool AllowTrans { get; set; }

        /// <summary>
        /// 须购买的商品(或销售分类)
        /// </summary>
        public List<string> MustBuyProductList
        {
            get { return mMustBuyProductList; }
        }

        /// <summary>
        /// 校验卡并加载卡信息; usablePay 为订单中须购商品的金额
        /// </summary>
        public EnumResult Validate(string cardId, string cardPass, List<ProductOrPCIDDTO> products, out decimal usablePay)
        {
            usablePay = 0;
            DateTime endTime;
            using (SqlDataReader dr = mData.View(cardId))
            {
                // A missing row or a password mismatch returns before any property is set, so the
                // instance keeps its earlier values.
                if (!dr.Read()) return EnumResult.notExist;
                if (dr["CardPass"].ToString() != cardPass) return EnumResult.wrongPass;
                CardID = cardId;
                CardPass = cardPass;
                CardType = dr["CardType"].ToString();
                Balance = Convert.ToDecimal(dr["Balance"]);
                NeedSum = Convert.ToDecimal(dr["NeedSum"]);
                Status = (EnumStatus)Convert.ToInt32(dr["Status"]);
                AllowSpe = Convert.ToBoolean(dr["AllowSpe"]);
                AllowExp = Convert.ToBoolean(dr["AllowExp"]);
                AllowTrans = Convert.ToBoolean(dr["AllowTrans"]);
                endTime = Convert.ToDateTime(dr["EndTime"]);
            }
            // This assigns a new list object, so MustBuyProductList returns it after this call.
            // The reader is already closed at this point.
            mMustBuyProductList = mData.ListMustBuyProducts(cardId);
            // The checks run in this order, so a disabled card reports disabled even if it is also
            // expired or empty. A card in Used status still passes while it has balance.
            if (Status == EnumStatus.Disabled) return EnumResult.disabled;
            if (endTime < DateTime.Now) return EnumResult.expired;
            if (Balance <= 0) return EnumResult.noBalance;
            // With no must-buy list the card is usable and usablePay stays 0.
            if (mMustBuyProductList.Count == 0) return EnumResult.sucess;
            foreach (ProductOrPCIDDTO p in products)
            {
                // A product counts if its id or any of its PCIDs is in the list. For example, with
                // list {P1, C9}, P1 (Sum 100), P2 with PCIDs [C9] (Sum 50) and P3 (Sum 30) give
                // usablePay 150.
                if (mMustBuyProductList.Contains(p.ProductId) || (p.PCIDs != null && p.PCIDs.Exists(mMustBuyProductList.Contains)))
                    usablePay += p.Sum;
            }
            return usablePay > 0 ? EnumResult.sucess : EnumResult.notAllowGoods;
        }

        /// <summary>
        /// 用卡支付 log.Amount, 扣减余额并记录卡日志
        /// </summary>
        public EnumResult Use(string cardId, string cardPass, decimal goodsSum, GiftCardLogInfo log, bool hasExperienceGoods, bool hasSpecialGoods)
        {
            decimal usablePay;
            // The empty product list leaves usablePay at 0, so a card with a must-buy list comes
            // back as notAllowGoods, which the next line accepts.
            EnumResult result = Validate(cardId, cardPass, new List<ProductOrPCIDDTO>(), out usablePay);
            if (result != EnumResult.sucess && result != EnumResult.notAllowGoods) return result;
            // For example, goodsSum 80 against NeedSum 100 returns notEnoughSum. AllowTrans is not
            // checked here.
            if (goodsSum < NeedSum) return EnumResult.notEnoughSum;
            if ((hasExperienceGoods && !AllowExp) || (hasSpecialGoods && !AllowSpe)) return EnumResult.notAllowGoods;
            // A false result from the data layer is reported as noBalance. Balance and Status
            // change in memory only after the data layer succeeds.
            if (!mData.Use(cardId, log.UserID, log.FormCode, log.Amount, log.Operater, log.IP, log.Remark)) return EnumResult.noBalance;
            Balance -= log.Amount;
            Status = EnumStatus.Used;
            return EnumResult.sucess;
        }

        /// <summary>
        /// 卡类型对应的支付方式编码
        /// </summary>
        public static string GetPayType(string cardType)
        {
            // B and B2 share one code. Every other value, including null, falls to the default.
            switch (cardType)
            {
                case "B":
                case "B2":
                    return "08";
                case "C":
                    return "10";
                default:
                    return "05";
            }
        }
    }
}
