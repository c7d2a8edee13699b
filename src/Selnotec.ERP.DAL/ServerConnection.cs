/*
 * Holds one site name for the whole process, starting as the text of Sites.Selnotec; any caller
 * can read or replace it through CurrentServer.
 */
using Selnotec.ERP.Common;

namespace Selnotec.ERP.DAL
{
    /// <summary>
    /// 当前服务器(站点名)
    /// </summary>
    public static class ServerConnection
    {
        private static string mCurrentServer = Sites.Selnotec.ToString();

        public static string CurrentServer
        {
            get { return mCurrentServer; }
            set { mCurrentServer = value; }
        }
    }
}
