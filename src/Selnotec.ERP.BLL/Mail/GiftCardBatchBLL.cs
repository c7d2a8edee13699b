using Selnotec.ERP.DAL.Mail;
using Selnotec.ERP.Model.Mail;
using System.Data;


namespace Selnotec.ERP.BLL.Mail
{
    /// <summary>
    /// Thin pass-through to GiftCardBatchDAL. No argument is checked or converted here, so any
    /// validation must happen in the caller or the data layer.
    /// </summary>
    public class GiftCardBatchBLL
    {
        /// <summary>
        /// Static, so one data-access object is shared by every instance and every thread using
        /// this class.
        /// </summary>
        private static GiftCardBatchDAL giftCardBatchDAL = new GiftCardBatchDAL();

        /// <summary>
        /// 导入卡批次
        /// </summary>
        /// <param name="BatchID">卡批次编号</param>
        /// <param name="CardBatchID">卡批次名称</param>
        /// <param name="CardSum">面值</param>
        /// <param name="CardNumber">卡数量</param>
        /// <param name="BeginTime">有效起始时间</param>
        /// <param name="EndTime">有效结束时间</param>
        /// <param name="NeedSum">提成金额</param>
        /// <param name="UserType">适用会员类型</param>
        /// <param name="IsMulti">适用交易类型</param>
        /// <param name="AllowExp">是否允许过期使用</param>
        /// <param name="AllowSpe">是否限定使用范围</param>
        /// <param name="AllowTrans">允许转赠</param>
        /// <param name="DeptNO">申请部门</param>
        /// <param name="Applicant">申请人</param>
        /// <param name="Remarks">备注</param>
        /// <param name="CreatePerson">创建人</param>
        public int ImportGiftCardBatch(int BatchID, string CardBatchID, decimal CardSum, int CardNumber, string BeginTime, string EndTime, decimal NeedSum, int UserType, string IsMulti, string AllowExp, string AllowSpe, string AllowTrans, string DeptNO, string Applicant, string Remarks, string CreatePerson)
        {
            // Unlike AddGiftCardBatch, UserType is an int here, and there is no CardType,
            // Accounting, NeedCommission or Memo. BeginTime and EndTime stay strings, so their
            // format is not checked at this level.
            return giftCardBatchDAL.ImportGiftCardBatch(BatchID, CardBatchID, CardSum, CardNumber, BeginTime, EndTime, NeedSum, UserType, IsMulti, AllowExp, AllowSpe, AllowTrans, DeptNO, Applicant, Remarks, CreatePerson);
        }

        /// <summary>
        /// 添加卡批次
        /// </summary>
        /// <param name="BatchID">礼品卡编号</param>
        /// <param name="CardBatchID">卡批次编号</param>
        /// <param name="CardSum">面值</param>
        /// <param name="CardType">卡类型</param>
        /// <param name="CardNumber">卡数量</param>
        /// <param name="BeginTime">有效起始时间</param>
        /// <param name="EndTime">有效终止时间</param>
        /// <param name="NeedSum">提成金额</param>
        /// <param name="UserType">适用会员类型</param>
        /// <param name="IsMulti">适用交易方式</param>
        /// <param name="AllowExp">是否允许过期使用</param>
        /// <param name="AllowSpe">是否允许限定范围</param>
        /// <param name="AllowTrans">是否允许转赠</param>
        /// <param name="Accounting">核算方式</param>
        /// <param name="DeptNO">部门编号</param>
        /// <param name="NeedCommission">是否需提成</param>
        /// <param name="Applicant">申请人</param>
        /// <param name="Remarks">备注</param>
        /// <param name="CreatePerson">创建人</param>
        /// <param name="Memo">说明</param>
        public int AddGiftCardBatch(
            int BatchID,
            string CardBatchID,
            decimal CardSum,
            string CardType,
            int CardNumber,
            string BeginTime,
            string EndTime,
            decimal NeedSum,
            string UserType,
            string IsMulti,
            string AllowExp,
            string AllowSpe,
            string AllowTrans,
            int Accounting,
            string DeptNO,
            string NeedCommission,
            string Applicant,
            string Remarks,
            string CreatePerson,
            string Memo)
        {
            // Arguments are positional and many neighbouring ones are strings, so a swapped pair
            // such as AllowExp and AllowSpe still compiles; keep this order identical to the
            // data-layer signature.
            return giftCardBatchDAL.AddGiftCardBatch(
              BatchID,
              CardBatchID,
              CardSum,
              CardType,
              CardNumber,
              BeginTime,
              EndTime,
              NeedSum,
              UserType,
              IsMulti,
              AllowExp,
              AllowSpe,
              AllowTrans,
              Accounting,
              DeptNO,
              NeedCommission,
              Applicant,
              Remarks,
              CreatePerson,
              Memo);
        }

        /// <summary>
        /// 修改礼品卡
        /// </summary>
        /// <param name="BatchID">礼品卡编号</param>
        /// <param name="CardBatchID">卡批次编号</param>
        /// <param name="CardSum">面值</param>
        /// <param name="CardType">卡类型</param>
        /// <param name="CardNumber">卡数量</param>
        /// <param name="BeginTime">有效起始时间</param>
        /// <param name="EndTime">有效终止时间</param>
        /// <param name="NeedSum">提成金额</param>
        /// <param name="UserType">适用会员类型</param>
        /// <param name="IsMulti">适用交易类型</param>
        /// <param name="AllowExp">是否允许过期使用</param>
        /// <param name="AllowSpe">是否允许限定使用范围</param>
        /// <param name="AllowTrans">是否允许转赠</param>
        /// <param name="Accounting">核算方式</param>
        /// <param name="DeptNO">部门编号</param>
        /// <param name="NeedCommission">是否需提成</param>
        /// <param name="Applicant">申请人</param>
        /// <param name="Remarks">备注</param>
        /// <param name="Memo">说明</param>
        public void UpdateGiftCardBatch(
            int BatchID,
            string CardBatchID,
            decimal CardSum,
            string CardType,
            int CardNumber,
            string BeginTime,
            string EndTime,
            decimal NeedSum,
            string UserType,
            string IsMulti,
            string AllowExp,
            string AllowSpe,
            string AllowTrans,
            int Accounting,
            string DeptNO,
            string NeedCommission,
            string Applicant,
            string Remarks,
            string Memo)
        {
            // Same order as Add but without CreatePerson. Returns nothing, so a failed update can
            // only surface as an exception.
            giftCardBatchDAL.UpdateGiftCardBatch(
              BatchID,
              CardBatchID,
              CardSum,
              CardType,
              CardNumber,
              BeginTime,
              EndTime,
              NeedSum,
              UserType,
              IsMulti,
              AllowExp,
              AllowSpe,
              AllowTrans,
              Accounting,
              DeptNO,
              NeedCommission,
              Applicant,
              Remarks,
              Memo);
        }

        /// <summary>
        /// 删除礼品卡
        /// </summary>
        /// <param name="BatchID">礼品卡编号</param>
        public void DeleteGiftCardBatch(int BatchID)
        {
            // No result is returned, so callers cannot tell whether any batch matched BatchID.
            giftCardBatchDAL.DeleteGiftCardBatch(BatchID);
        }

        /// <summary>
        /// 根据ID获取礼品卡详细信息
        /// </summary>
        /// <param name="BatchID">礼品卡编号</param>
        /// <returns></returns>
        public GiftCardBatch GetGiftCardBatchModel(int BatchID)
        {
            // Whether an unknown BatchID gives null or throws depends on the data layer.
            return giftCardBatchDAL.GetGiftCardBatchModel(BatchID);
        }

        /// <summary>
        /// 查询符合条件的礼品卡
        /// </summary>
        /// <param name="CardBatchID">礼品卡名称</param>
        /// <param name="DeptNo">部门编号</param>
        /// <returns></returns>
        public DataTable SearchGiftCardBatch(string CardBatchID, string DeptNo)
        {
            // Both filters are forwarded as given; how null or empty values are treated is up to
            // the data layer.
            return giftCardBatchDAL.SearchGiftCardBatch(CardBatchID, DeptNo);
        }

        /// <summary>
        /// 检验卡批次是否可用
        /// </summary>
        /// <param name="CardBatchID">卡批次名称</param>
        /// <returns></returns>
        public bool CheckCardBatchIDExist(string CardBatchID)
        {
            // The summary says usable while the name says exists; what true means is decided by
            // the data layer.
            return giftCardBatchDAL.CheckCardBatchIDExist(CardBatchID);
        }

        /// <summary>
        /// 根据礼品卡号，获取礼品卡备注
        /// </summary>
        /// <param name="CardID">礼品卡ID</param>
        /// <returns></returns>
        public string GetGiftCardMemo(string CardID)
        {
            return giftCardBatchDAL.GetGiftCardMemo(CardID);
        }

        /// <summary>
        /// Takes the batch id as a string, while the other methods take BatchID as an int.
        /// </summary>
        public string GetGiftCardIdByBatchId(string batchId)
        {
            return giftCardBatchDAL.GetGiftCardIdByBatchId(batchId);
        }

    }
}
