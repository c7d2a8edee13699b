namespace Selnotec.ERP.Common
{
    /// <summary>
    /// 站点, 由 ServerConnection.CurrentServer 解析而来
    /// </summary>
    public enum Sites
    {
        Selnotec,
        Mama
    }
}
