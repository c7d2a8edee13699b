namespace Selnotec.ERP.Model.Order
{
    /// <summary>
    /// 订单日志类型
    /// </summary>
    public enum OrderLogType
    {
        /// <summary>
        /// 修改收件人
        /// </summary>
        XGSHJR = 1,
        /// <summary>
        /// 修改地址
        /// </summary>
        XGDZ = 2,
        /// <summary>
        /// 修改邮编
        /// </summary>
        XGYB = 3,
        /// <summary>
        /// 修改支付方式
        /// </summary>
        XGZFFS = 4,
        /// <summary>
        /// 修改运送方式
        /// </summary>
        XGYSFS = 5,
        /// <summary>
        /// 修改库房
        /// </summary>
        XGKF = 6,
        /// <summary>
        /// 修改联系方式
        /// </summary>
        XGLXFS = 7,
        /// <summary>
        /// 修改发票
        /// </summary>
        XGFP = 8,
        /// <summary>
        /// 修改备注
        /// </summary>
        XGBZ = 9,
        /// <summary>
        /// 物流作废重新生成
        /// </summary>
        WLZZCZ = 10
    }
}
