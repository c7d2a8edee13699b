using System.Data;

namespace Selnotec.ERP.DAL.ThirdExpress
{
    /// <summary>
    /// 第三方配送
    /// </summary>
    public class OrderExpress
    {
        /// <summary>
        /// 订单的第三方配送日志
        /// </summary>
        public DataTable ListByFormCode(long formCode)
        {
            return SqlHelper.ExecuteDataTable("select l.LogID, l.FormCode, l.Operater, l.IP, l.LogTxt, l.LogTime, l.StatusID, s.CodeName as StatusName from OrderThirdPartyLog l "
                + "left join StatusCode s on s.CodeType = 'OrderThirdParty' and s.Code = l.StatusID where l.FormCode = @FormCode order by l.LogTime, l.LogID",
                SqlHelper.Param("@FormCode", formCode));
        }
    }
}
