/*
 * Holds a user source code and the customer-service permissions tied to it, all as plain
 * read/write properties with no validation or logic. IsNet, ValidAfterCheck and every Allow flag
 * start as true, so a new instance permits every action until a caller clears the flags. Source
 * starts at 0, SourceText at null and UserId at 0.
 */
namespace Selnotec.ERP.BLL.Customer
{
    /// <summary>
    /// 用户来源类型
    /// </summary>
    public class UserSourceType
    {
        /// <summary>
        /// Defaults to true, so an instance counts as a network user unless this is set to false.
        /// </summary>
        private bool isNet = true;
        /// <summary>
        /// 是否是网络用户
        /// </summary>
        public bool IsNet
        {
            get { return isNet; }
            set { isNet = value; }
        }

        /// <summary>
        /// Stored as a byte, so only source codes from 0 to 255 fit.
        /// </summary>
        private byte source;
        /// <summary>
        /// 用户来源
        /// </summary>
        public byte Source
        {
            get { return source; }
            set { source = value; }
        }

        private string sourceText;
        /// <summary>
        /// 用户来源说明
        /// </summary>
        public string SourceText
        {
            get { return sourceText; }
            set { sourceText = value; }
        }

        /// <summary>
        /// Defaults to true like the other Allow flags. A caller describing a restricted source
        /// must set each flag to false explicitly.
        /// </summary>
        private bool allowCsOrder=true;
        /// <summary>
        /// 客服是否允许下单
        /// </summary>
        public bool AllowCsOrder
        {
            get { return allowCsOrder; }
            set { allowCsOrder = value; }
        }
        private bool allowChange = true;
        /// <summary>
        /// 客服是否允许订单修改
        /// </summary>
        public bool AllowChange
        {
            get { return allowChange; }
            set { allowChange = value; }
        }

        private bool allowReturn = true;
        /// <summary>
        /// 客服是否允许订单拒收、退货
        /// </summary>
        public bool AllowReturn
        {
            get { return allowReturn; }
            set { allowReturn = value; }
        }

        private bool allowGiftPoint = true;
        /// <summary>
        /// 客服是否允许赠送积分
        /// </summary>
        public bool AllowGiftPoint
        {
            get { return allowGiftPoint; }
            set { allowGiftPoint = value; }
        }
        private bool allowVip = true;
        /// <summary>
        /// 客服是否允许客户变更为VIP
        /// </summary>
        public bool AllowVip
        {
            get { return allowVip; }
            set { allowVip = value; }
        }
        private bool allowProtectivePrice = true;
        /// <summary>
        /// 客服是否允许赠送保价
        /// </summary>
        public bool AllowProtectivePrice
        {
            get { return allowProtectivePrice; }
            set { allowProtectivePrice = value; }
        }

        private bool allowRefund = true;
        /// <summary>
        /// 是否允许退款
        /// </summary>
        public bool AllowRefund
        {
            get { return allowRefund; }
            set { allowRefund = value; }
        }

        /// <summary>
        /// Stays 0 until set. Nothing in this class ties it to Source.
        /// </summary>
        private int userId;
        /// <summary>
        /// 用户编号
        /// </summary>
        public int UserId
        {
            get { return userId; }
            set { userId = value; }
        }
        /// <summary>
        /// Defaults to true, as the permission flags do.
        /// </summary>
        private bool validAfterCheck = true;
        /// <summary>
        /// 审核订单后是否有效
        /// </summary>
        public bool ValidAfterCheck
        {
            get { return validAfterCheck; }
            set { validAfterCheck = value; }
        }

        private bool allowSendMsg = true;
        /// <summary>
        /// 是否允许发送短信
        /// </summary>
        public bool AllowSendMsg
        {
            get { return allowSendMsg; }
            set { allowSendMsg = value; }
        }
        private bool allowChangePassword = true;
        /// <summary>
        /// 允许变更用户登录密码
        /// </summary>
        public bool AllowChangePassword
        {
            get { return allowChangePassword; }
            set { allowChangePassword = value; }
        }

        private bool allowPrintPrice = true;
        /// <summary>
        /// 允许打印价格
        /// </summary>
        public bool AllowPrintPrice
        {
            get { return allowPrintPrice; }
            set { allowPrintPrice = value; }
        }
    }
}
