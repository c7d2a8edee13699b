/*
 * Customer-service operator as a number-and-name pair.
 */
namespace Selnotec.ERP.Model.Order
{
    /// <summary>
    /// 操作客服
    /// </summary>
    public class OperatorInfo
    {
        public string CsNo { get; set; }

        public string CsName { get; set; }
    }
}
