/*
 * Forwards promotion checks and promotion product lookups to one static DAL SalesPromotion
 * instance shared by all objects of this class. The 0825 code checks keep their code strings in
 * static fields filled on first use. Promotion0621 reads a single rule row from a data reader into
 * its ref arguments.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Selnotec.ERP.DAL.Order;

namespace Selnotec.ERP.BLL.Order
{
    public class SalesPromotion
    {
        private static Selnotec.ERP.DAL.Order.SalesPromotion dal = new Selnotec.ERP.DAL.Order.SalesPromotion();
        public bool IsHDOver(DateTime time)
        {
            return true;
        }

        public bool IsPoloOver(DateTime time)
        {
            return dal.IsPoloOver(time);
        }

        /// <summary>
        /// 单耳帽搭赠圆领衫促销判断-Polo
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public bool Is0806Over(DateTime time)
        {
            return dal.Is0806Over(time);
        }
        /// <summary>
        /// 指定醒目单品搭赠醒目包促销判断-包
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public bool Is0808Over(DateTime time)
        {
            return dal.Is0808Over(time);
        }
        /// <summary>
        /// Home老纯棉0件时，再买1元换购
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public bool Is199Add1Over(DateTime time)
        {
            return dal.Is199Add1Over(time);
        }
        /// <summary>
        /// 0825促销活动(POLO)，滞销商品换购智选商品
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public bool Is0825Over(DateTime time)
        {
            return dal.Is0825Over(time);
        }

        /// <summary>
        /// Only 7-character codes can match. Null, empty or other lengths return false before the
        /// cache is loaded. The match is a substring test on the whole cached string, not a lookup
        /// in a parsed list.
        /// </summary>
        public bool Is0825Code1(string productCode)
        {
            if (string.IsNullOrEmpty(productCode))
                return false;
            if (productCode.Length != 7)
                return false;
            // Loaded once per process into a static field and never refreshed. An empty DAL result
            // leaves the field empty, so the next call queries again.
            if (string.IsNullOrEmpty(codes1_0825))
                codes1_0825 = dal.GetCodes1_0825();
            return codes1_0825.Contains(productCode);
        }

        /// <summary>
        /// Caches for the two 0825 code sets, filled on first use by Is0825Code1 and Is0825Code2
        /// and shared by every instance.
        /// </summary>
        private static string codes1_0825;
        private static string codes2_0825;

        /// <summary>
        /// Follows the same rules as Is0825Code1, but against the second code set.
        /// </summary>
        public bool Is0825Code2(string productCode)
        {
            if (string.IsNullOrEmpty(productCode))
                return false;
            if (productCode.Length != 7)
                return false;
            if (string.IsNullOrEmpty(codes2_0825))
                codes2_0825 = dal.GetCodes2_0825();
            return codes2_0825.Contains(productCode);
        }

        //获取财付通塔配商品
        public string[] GetTenpayProducts()
        {
            return dal.GetTenpayProducts();
        }

        //获取往lovelove上66上66五折的商品
        public DataTable GetChoice()
        {
            return dal.GetChoice();
        }

        //获取04.08促销商品
        public DataTable GetCodes_0408(DateTime time)
        {
            return dal.GetCodes_0408(time);
        }
        //获取05.06促销商品
        public DataTable GetCodes_0506(DateTime time)
        {
            return dal.GetCodes_0506(time);
        }
        public DataSet GetCodes_0727(DateTime time)
        {
            return dal.GetCodes_0727(time);
        }

        /// <summary>
        /// decPrice is reset to 0 on entry, while ruleId and ruleName keep the caller's values when
        /// no row comes back. Only the first row is read, and true means a rule was found.
        /// </summary>
        public bool Promotion0621(long formCode, decimal price, ref int ruleId, ref string ruleName, ref decimal decPrice)
        {
            decPrice = 0;
            bool result = false;

            // using disposes the reader after the single read. A DBNull in ruleID or decPrice
            // makes Convert throw InvalidCastException.
            using (SqlDataReader sdr = dal.Promotion0621(formCode, price))
            {
                if (sdr.Read())
                {
                    ruleId = Convert.ToInt32(sdr["ruleID"]);
                    ruleName = sdr["ruleName"].ToString();
                    decPrice = Convert.ToDecimal(sdr["decPrice"]);
                    result = true;
                }
            }
            return result;
        }

        public bool IsClothesInWebCategory(string clothesCode, int categoryId)
        {
            return dal.IsClothesInWebCategory(clothesCode, categoryId);
        }
    }
}
