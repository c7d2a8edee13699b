namespace Selnotec.Services.Marketing
{
    /// <summary>
    /// VIP 会员专区: 积分抵运费
    /// </summary>
    public interface IVipMemberAreaService
    {
        /// <summary>
        /// 将用户未归属订单的积分抵运费记录转到订单上并扣减用户积分
        /// </summary>
        void SetPointToTranFormCodeAndDecUserPoint(int userId, long formCode);

        /// <summary>
        /// 订单参与积分抵运费的积分
        /// </summary>
        int GetPointsOfJoinPointToTran(long formCode);

        /// <summary>
        /// 取消订单的积分抵运费并退还用户积分
        /// </summary>
        void CancelPointToTranAndReturnBackUserPoint(int userId, long formCode);
    }
}
