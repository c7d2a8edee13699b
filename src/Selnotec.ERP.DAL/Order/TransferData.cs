namespace Selnotec.ERP.DAL.Order
{
    /// <summary>
    /// 清空电话后的变更记录
    /// </summary>
    public class TransferData
    {
        public bool Add(string formCode, string changeType, decimal refundPrice)
        {
            return SqlHelper.ExecuteNonQuery("insert into PhoneClearLog(FormCode, ChangeType, RefundPrice) values(@FormCode, @ChangeType, @RefundPrice)",
                SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@ChangeType", changeType), SqlHelper.Param("@RefundPrice", refundPrice)) > 0;
        }
    }
}
