/*
 * Reads system settings by key through one static DAL.Config object that every Config instance and
 * every static member shares. Most static properties load their value on first access and keep it
 * in a static field for the life of the process. A sentinel value (-1, 0, DateTime.MaxValue, an
 * empty string, null or an empty list) marks a field as not yet loaded. A few properties, and
 * GetValue, read the store on every access instead. An instance holds one key/value pair, which
 * Add and Edit write through the same DAL object, and the two connection-string properties pass on
 * the values held by DBConn.
 */
using System;
using Selnotec.ERP.DAL;
using Selnotec.ERP.Model; 
using Selnotec.ERP.Common;
using System.Collections.Generic;

namespace Selnotec.ERP.BLL
{
    /// <summary>
    /// 系统配置类
    /// </summary>
    public class Config
    {
        /// <summary>
        /// These are the key and value of the one setting an instance represents. Add and Edit send
        /// exactly these two fields, so set both first, through the two-argument constructor or the
        /// properties.
        /// </summary>
        private string mConfigID;
        private string mConfigValue;

        /// <summary>
        /// This is the single data-access object behind every lookup and write in this class.
        /// Because it is static, it is created once when the type is first used and then shared by
        /// all callers.
        /// </summary>
        private static Selnotec.ERP.DAL.Config mConfigData = new Selnotec.ERP.DAL.Config();

        /// <summary>
        /// 费税率
        /// </summary>
        private static string rateList;

        /// <summary>
        /// 配置对象
        /// </summary>
        public Config(){}

        /// <summary>
        /// Fills both fields in one step, which is the usual way to prepare an object for Add or
        /// Edit.
        /// </summary>
        public Config(string cID, string cValue)
        {
            mConfigID = cID;
            mConfigValue = cValue;
        }
        /// <summary>
        /// 配置项目编号
        /// </summary>
        public string ConfigID
        {
            get
            {
                return mConfigID;
            }
            set
            {
                mConfigID = value;
            }
        }
        /// <summary>
		/// 配置项目值
		/// </summary>
		public string ConfigValue
		{
			get
			{
				return mConfigValue;
			}
			set
			{
				mConfigValue = value;
			}
		}
		/// <summary>
		/// 添加
		/// </summary>
		public void Add()
		{
            mConfigData.Add(mConfigID, mConfigValue);
		}
		/// <summary>
		/// 编辑
		/// </summary>
		public void Edit()
		{
            // Writes only to the store. A static property below that has already cached this key
            // keeps returning its old value in this process, because nothing here resets those
            // caches.
            mConfigData.Edit(mConfigID, mConfigValue);
		}
		/// <summary>
		/// 费税率
		/// </summary>
		public static string[] TaxRate
		{
			get
			{
                // Null means the value is not loaded yet. The raw text has its leading and
                // trailing commas stripped before caching, so ",0.03,0.05," becomes "0.03,0.05".
                if (rateList == null)
                {
                    rateList = mConfigData.View("TaxRate");
                    rateList = rateList.Trim(',');
                }
                // A cached empty string is not null, so an empty setting is not read again. Every
                // later call then returns null rather than an empty array.
                if (string.IsNullOrEmpty(rateList))
                {
                    return null;
                }
                else
                {
                    // Split runs on each access, so each caller gets a new array. "0.03,0.05"
                    // gives two entries, while a doubled comma inside the text, as in
                    // "0.03,,0.05", gives three entries, one of them empty.
                    return rateList.Split(',');
                }
			}
        }
        /// <summary>
        /// 获得指定键配置项
        /// </summary>
        /// <param name="key">配置名称</param>
        /// <returns></returns>
        public string GetValue(string key)
        {
            // Not cached: every call goes to the store, so it sees changes made through Edit,
            // unlike the cached static properties.
            return mConfigData.View(key);
        }

        private static decimal giftPackPrice = -1;

        /// <summary>
        /// 礼品袋费价格
        /// </summary>
        public static decimal GiftPackPrice
        {
            get
            {
                // -1 marks the value as not loaded. If the stored text is not a number,
                // decimal.Parse throws and the field stays at -1, so the next access tries again.
                // A stored value of exactly -1 also leaves the sentinel in place and is fetched on
                // every access.
                if (giftPackPrice == -1)
                {
                    giftPackPrice = decimal.Parse(mConfigData.View("GiftPackPrice"));
                }
                return giftPackPrice;
            }
        }

        
        /// <summary>
        /// 运费
        /// </summary>
        public static decimal ShipPrice = 15;

        /// <summary>
        /// 免运费
        /// </summary>
        private static decimal freeTransfer = -1;

        /// <summary>
        /// 免运费价格
        /// </summary>
        public static decimal FreeTransfer
        {
            get
            {
                if (freeTransfer == -1)
                {
                    // Uses the same lazy -1 pattern as GiftPackPrice, with the key "FreeTransfer".
                    freeTransfer = decimal.Parse(mConfigData.View("FreeTransfer"));
                }
                return freeTransfer;
            }
        }

        /// <summary>
        /// 拆分订单价格2010-05-17
        /// </summary>
        private static decimal splitPrice = -1;

        /// <summary>
        /// 拆分订单价格
        /// </summary>
        public static decimal SplitPrice
        {
            get
            {
                if (splitPrice == -1)
                {
                    // Same lazy -1 pattern with the key "SplitPrice". The return on the next lines
                    // reads the same static field through the class name.
                    splitPrice = Decimal.Parse(mConfigData.View("SplitPrice"));
                }
                return Config.splitPrice;
            }
        }

        /// <summary>
        /// 低分金额
        /// </summary>
        private static decimal belowSplitOwe = 0;

        /// <summary>
        /// 低分金额
        /// </summary>
        public static decimal BelowSplitOwe
        {
            get
            {
                // Here 0 is the sentinel instead of -1, so a configured 0 is fetched and parsed
                // again on every access. AboveSplitOwePercent, OrderMaxOwe and UserMaxOwe below
                // follow the same 0-sentinel rule.
                if (belowSplitOwe == 0)
                {
                    belowSplitOwe = decimal.Parse(mConfigData.View("BelowSplitOwe"));
                }
                return Config.belowSplitOwe;
            }
        }

        /// <summary>
        /// 高分金额 
        /// </summary>
        private static decimal aboveSplitOwePercent = 0;

        /// <summary>
        /// 高分金额 
        /// </summary>
        public static decimal AboveSplitOwePercent
        {
            get
            {
                if (aboveSplitOwePercent == 0)
                {
                    aboveSplitOwePercent = decimal.Parse(mConfigData.View("AboveSplitOwePercent"));
                }
                return Config.aboveSplitOwePercent;
            }
        }

        /// <summary>
        /// 单笔订单上限
        /// </summary>
        private static decimal orderMaxOwe = 0;

        /// <summary>
        /// 单笔订单上限
        /// </summary>
        public static decimal OrderMaxOwe
        {
            get
            {
                if (orderMaxOwe == 0)
                {
                    orderMaxOwe = decimal.Parse(mConfigData.View("OrderMaxOwe"));
                }
                return orderMaxOwe;
            }
        }

        /// <summary>
        /// 单月会员消费上限
        /// </summary>
        private static decimal userMaxOwe = 0;

        /// <summary>
        /// 单月会员消费上限
        /// </summary>
        public static decimal UserMaxOwe
        {
            get
            {
                if (userMaxOwe == 0)
                {
                    userMaxOwe = decimal.Parse(mConfigData.View("UserMaxOwe"));
                }
                return userMaxOwe;
            }
        }

        /// <summary>
        /// 促销开始时间
        /// </summary>
        private static DateTime mPromotBegin = DateTime.MaxValue;

        /// <summary>
        /// 促销开始时间
        /// </summary>
        public static DateTime PromotBegin
        {
            get
            {
                // DateTime.MaxValue marks the value as not loaded. Convert.ToDateTime parses with
                // the current culture and throws FormatException on text it cannot read, which
                // leaves the sentinel for a retry. PromotEnd, Dec60Begin and Dec60End repeat this
                // pattern with their own keys.
                if (mPromotBegin == DateTime.MaxValue)
                {
                    mPromotBegin = Convert.ToDateTime(mConfigData.View("PromotBegin"));
                }
                return mPromotBegin;
            }
        }

                /// <summary>
        /// 促销结束时间
        /// </summary>
        private static DateTime mPromotEnd = DateTime.MaxValue;

        /// <summary>
        /// 促销结束时间
        /// </summary>
        public static DateTime PromotEnd
        {
            get
            {
                if (mPromotEnd == DateTime.MaxValue)
                {
                    mPromotEnd = Convert.ToDateTime(mConfigData.View("PromotEnd"));
                }
                return mPromotEnd;
            }
        }

        /// <summary>
        /// 12.06晚散户促销开始时间
        /// </summary>
        private static DateTime mDec60Begin = DateTime.MaxValue;

        /// <summary>
        /// 12.06晚散户促销开始时间
        /// </summary>
        public static DateTime Dec60Begin
        {
            get
            {
                if (mDec60Begin == DateTime.MaxValue)
                {
                    mDec60Begin = Convert.ToDateTime(mConfigData.View("Dec60Begin"));
                }
                return mDec60Begin;
            }
        }

        /// <summary>
        /// 12.06晚散户促销结束时间
        /// </summary>
        private static DateTime mDec60End = DateTime.MaxValue;

        /// <summary>
        /// 12.06晚散户促销结束时间
        /// </summary>
        public static DateTime Dec60End
        {
            get
            {
                if (mDec60End == DateTime.MaxValue)
                {
                    mDec60End = Convert.ToDateTime(mConfigData.View("Dec60End"));
                }
                return mDec60End;
            }
        }
        /// <summary>
        /// 打印行数
        /// </summary>
        private static int mPrintPageSize =0;

        /// <summary>
        /// 打印行数
        /// </summary>
        public static int PrintPageSize
        {
            get
            {
                if (mPrintPageSize == 0)
                {
                    // Convert.ToInt32 turns a null string into 0, which keeps the 0 sentinel. So a
                    // missing or zero page size causes a lookup on every access, and non-numeric
                    // text throws FormatException. OrderPageSize, SearchPageSize and
                    // ProductPageSize below work the same way.
                    mPrintPageSize = Convert.ToInt32(mConfigData.View("PrintPageSize"));
                }
                return mPrintPageSize;
            }
        }

        /// <summary>
        /// 数据库连接字符串
        /// </summary>
        public static string ConnString
        {
            get
            {
                // This value does not come from the settings store and is not cached here; it is
                // read from DBConn on each access.
                return DBConn.ConnString;
            }
        }

        /// <summary>
        /// 数据库连接字符串(只读)
        /// </summary>
        public static string ReadOnlyConnString
        {
            get
            {
                // Same as ConnString, but for the read-only connection.
                return DBConn.ReadOnlyConnString;
            }
        }

        /// <summary>
        /// 订单操作分页数量
        /// </summary>
        private static int mOrderPageSize = 0;

        /// <summary>
        /// 订单操作分页数量
        /// </summary>
        public static int OrderPageSize
        {
            get
            {
                if (mOrderPageSize == 0)
                {
                    mOrderPageSize = Convert.ToInt32(mConfigData.View("OrderPageSize"));
                }
                return mOrderPageSize;
            }
        }

        /// <summary>
        /// 订单查询分页数量
        /// </summary>
        private static int mSearchPageSize = 0;

        /// <summary>
        /// 订单查询分页数量
        /// </summary>
        public static int SearchPageSize
        {
            get
            {
                if (mSearchPageSize == 0)
                {
                    mSearchPageSize = Convert.ToInt32(mConfigData.View("SearchPageSize"));
                }
                return mSearchPageSize;
            }
        }

        /// <summary>
        /// 商品大厅分页数量
        /// </summary>
        private static int mProductPageSize = 0;

        /// <summary>
        /// 商品大厅分页数量
        /// </summary>
        public static int ProductPageSize
        {
            get
            {
                if (mProductPageSize == 0)
                {
                    mProductPageSize = Convert.ToInt32(mConfigData.View("ProductPageSize"));
                }
                return mProductPageSize;
            }
        }


        /// <summary>
        /// 迅雷活动代码
        /// </summary>
        private static string mXunleiCode = string.Empty;

        /// <summary>
        /// 迅雷活动代码
        /// </summary>
        public static string XunleiCode
        {
            get
            {
                // The empty string is both the starting value and the sentinel, so an empty or
                // null setting is looked up again on every access. DeliverInfoMsg works the same
                // way.
                if (string.IsNullOrEmpty(mXunleiCode))
                {
                    mXunleiCode = mConfigData.View("XunleiCode");
                }
                return mXunleiCode;
            }
        }

        /// <summary>
        /// 迅雷活动价格
        /// </summary>
        private static decimal mXunleiPrice = -1;

        /// <summary>
        /// 迅雷活动价格
        /// </summary>
        public static decimal XunleiPrice
        {
            get
            {
                if (mXunleiPrice == -1)
                {
                    // Uses the same lazy -1 decimal pattern as GiftPackPrice. XunleiDec,
                    // AugustPrice, AugustDec, PhoneCmbChinaPrice, PhoneCmbChinaDec and
                    // TenPayDiscount repeat it with their own keys.
                    mXunleiPrice = decimal.Parse(mConfigData.View("XunleiPrice"));
                }
                return mXunleiPrice;
            }
        }

        /// <summary>
        /// 迅雷活动分摊订金价
        /// </summary>
        private static decimal mXunleiDec = -1;

        /// <summary>
        /// 迅雷活动分摊订金价
        /// </summary>
        public static decimal XunleiDec
        {
            get
            {
                if (mXunleiDec == -1)
                {
                    mXunleiDec = decimal.Parse(mConfigData.View("XunleiDec"));
                }
                return mXunleiDec;
            }
        }

        /// <summary>
        /// 八月份少数民族活动价格
        /// </summary>
        private static decimal mAugustPrice = -1;

        /// <summary>
        /// 八月份少数民族活动价格
        /// </summary>
        public static decimal AugustPrice
        {
            get
            {
                if (mAugustPrice == -1)
                {
                    mAugustPrice = decimal.Parse(mConfigData.View("AugustPrice"));
                }
                return mAugustPrice;
            }
        }

        /// <summary>
        /// 八月份少数民族活动分摊订金价
        /// </summary>
        private static decimal mAugustDec = -1;

        /// <summary>
        /// 八月份少数民族活动分摊订金价
        /// </summary>
        public static decimal AugustDec
        {
            get
            {
                if (mAugustDec == -1)
                {
                    mAugustDec = decimal.Parse(mConfigData.View("AugustDec"));
                }
                return mAugustDec;
            }
        }

        /// <summary>
        /// 配送搜索支付宝充值话术
        /// </summary>
        private static string mDeliverInfoMsg = string.Empty;

        /// <summary>
        /// 配送搜索支付宝充值话术
        /// </summary>
        public static string DeliverInfoMsg
        {
            get
            {
                if (string.IsNullOrEmpty(mDeliverInfoMsg))
                {
                    mDeliverInfoMsg = mConfigData.View("DeliverInfoMsg");
                }
                return mDeliverInfoMsg;
            }
        }

        /// <summary>
        /// 招行订购的国内话机价格 
        /// </summary>
        private static decimal mPhoneCmbChinaPrice = -1;

        /// <summary>
        /// 招行订购的国内话机价格 
        /// </summary>
        public static decimal PhoneCmbChinaPrice
        {
            get
            {
                if (mPhoneCmbChinaPrice == -1)
                {
                    mPhoneCmbChinaPrice = decimal.Parse(mConfigData.View("PhoneCmbChinaPrice"));
                }
                return mPhoneCmbChinaPrice;
            }
        }

        /// <summary>
        /// 招行分摊订金价
        /// </summary>
        private static decimal mPhoneCmbChinaDec = -1;

        /// <summary>
        /// 招行分摊订金价
        /// </summary>
        public static decimal PhoneCmbChinaDec
        {
            get
            {
                if (mPhoneCmbChinaDec == -1)
                {
                    mPhoneCmbChinaDec = decimal.Parse(mConfigData.View("PhoneCmbChinaDec"));
                }
                return mPhoneCmbChinaDec;
            }
        }

        /// <summary>
        /// 招行品牌3818 14三款品号
        /// </summary>
        public static string CmbChinaSuits
        {
            get
            {
                // Not cached: each access queries the store.
                return mConfigData.View("CmbChinaSuits");
            }
        }

        /// <summary>
        /// 招行装机包AUTOIDs
        /// </summary>
        private static string cmbChinaPhoneAutoID = string.Empty;

        /// <summary>
        /// 招行装机包AUTOIDs
        /// </summary>
        public static string CmbChinaPhoneAutoID
        {
            get
            {
                // Length <= 0 acts as the empty check. The string.Empty start value makes sure the
                // first access can read Length. CmbChinaPhonePayID, TenPaySourceName,
                // InDustrailSouceName and InDustrailPromotionID use the same empty-string
                // sentinel.
                if (cmbChinaPhoneAutoID .Length <= 0)
                {
                    cmbChinaPhoneAutoID = mConfigData.View("CmbChinaPhoneAutoID");
                }
                return cmbChinaPhoneAutoID;
            }
        }

        /// <summary>
        /// 招医保
        /// </summary>
        private static string cmbChinaPhonePayID = string.Empty;

        /// <summary>
        ///  招医保
        /// </summary>
        public static string CmbChinaPhonePayID
        {
            get
            {
                if (cmbChinaPhonePayID.Length <= 0)
                {
                    cmbChinaPhonePayID = mConfigData.View("CmbChinaPhonePayID");
                }
                return cmbChinaPhonePayID;
            }
        }

        /// <summary>
        /// ERP代码预加载
        /// </summary>
        public static void WarmUp()
        {
            //加载"快速搜索Web方法待发货订单"产生的Sp
            Selnotec.ERP.DAL.Common.ActiveSpCache();
        }

        /// <summary>
        /// 财付通渠道号
        /// </summary>
        private static string tenPaySourceName = string.Empty;

        /// <summary>
        /// 财付通渠道号
        /// </summary>
        public static string TenPaySourceName
        {
            get
            {
                if (tenPaySourceName.Length == 0)
                {
                    // The key is "TenPaySourceId", which does not match the property name. The key
                    // text must match what the store holds, not the property name.
                    tenPaySourceName = mConfigData.View("TenPaySourceId");
                }
                return tenPaySourceName;
            }
        }

        private static string inDustrailSouceName = string.Empty;

        /// <summary>
        /// Lazily cached like TenPaySourceName, using the key "InDustrailSouceID".
        /// </summary>
        public static string InDustrailSouceName
        {
            get
            {
                if (inDustrailSouceName.Length == 0)
                {
                    inDustrailSouceName = mConfigData.View("InDustrailSouceID");
                }
                return inDustrailSouceName;
            }
        }


        /// <summary>
        /// 工行的促销ID
        /// </summary>
        private static string inDustrailPromotionID = string.Empty;

        /// <summary>
        /// 工行的促销ID
        /// </summary>
        public static string InDustrailPromotionID
        {
            get
            {
                if (inDustrailPromotionID.Length == 0)
                {
                    // The store key is the shorter "InDPromotionID", not the property name.
                    inDustrailPromotionID = mConfigData.View("InDPromotionID");
                }
                return inDustrailPromotionID;
            }
        }

        /// <summary>
        /// 财付通优惠在ERP的折扣
        /// </summary>
        private static decimal tenPayDiscount = -1;

        /// <summary>
        /// 财付通优惠在ERP的折扣
        /// </summary>
        public static decimal TenPayDiscount
        {
            get
            {
                if (tenPayDiscount == -1)
                {
                    tenPayDiscount = decimal.Parse(mConfigData.View("TenPayDiscount"));
                }
                return tenPayDiscount;
            }
        }
                

        /// <summary>
        /// 财付通的支付渠道号
        /// </summary>
        private static List<string> tenPayPayments = new List<string>();
        /// <summary>
        /// 财付通的支付渠道号
        /// </summary>
        public static List<string> TenPayPayments
        {
            get
            {
                // An empty list means the value is not loaded. The stored text is split on commas
                // without trimming, so "a, b" gives "a" and " b". An empty setting gives one empty
                // entry, which sets Count to 1 and stops any further reloads.
                if (tenPayPayments.Count == 0)
                {
                    string sPayments = mConfigData.View("TenPayPayments");
                    string[] sContent = sPayments.Split(',');
                    List<string> payments = new List<string>();
                    foreach (string sId in sContent)
                    {
                        payments.Add(sId);
                    }
                    // The new list replaces the field, and that same instance is returned to every
                    // caller. If a caller adds to it or clears it, later callers see the change,
                    // and clearing it makes the next access reload from the store.
                    tenPayPayments = payments;
                    return tenPayPayments;
                }
                else
                    return tenPayPayments;
            }
        }

        /// <summary>
        /// 特制款商品标记
        /// </summary>
        public static decimal SpecialProduct
        {
            get
            {
                // Not cached. Convert.ToDecimal maps a null string to 0 and throws FormatException
                // on non-numeric text. CustomerSuit below behaves the same way.
                return Convert.ToDecimal(mConfigData.View("SpecialProduct"));
            }
        }
        /// <summary>
        /// 自选款商品标记
        /// </summary>
        public static decimal CustomerSuit
        {
            get
            {
                return Convert.ToDecimal(mConfigData.View("CustomerSuit"));
            }
        }

        /// <summary>
        /// 是否开启积分等于运费促销
        /// </summary>
        public static bool IsPointequalFreight
        {
            get
            {
                string isOpen = mConfigData.View("PointequalFreight");
                // Read on every access, so a change to this setting takes effect on the next read.
                // Only the exact text "1" turns it on; "true", " 1" and an empty setting all give
                // false.
                if (string.IsNullOrEmpty(isOpen))
                    return false;
                else
                    return isOpen == "1" ? true : false;
            }
        }

        /// <summary>
        /// 是否开启积分等于运费促销积分
        /// </summary>
        public static int PointequalFreightValue
        {
            get
            {
                string val = mConfigData.View("PointequalFreightVal");
                // A missing or empty setting falls back to 200. Any other text must be an integer,
                // or Convert.ToInt32 throws FormatException.
                if (string.IsNullOrEmpty(val))
                    return 200;
                else
                    return Convert.ToInt32(val);
            }
        }
    }
}
