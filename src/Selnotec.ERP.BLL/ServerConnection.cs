/*
 * Exposes the server name stored as static state in the DAL, so a change here is seen by all code
 * in the process. CurrentSite parses that name into Sites with a case-sensitive Enum.Parse, which
 * throws if the name is null or matches no member.
 */
using System;
using Selnotec.ERP.Common;

namespace Selnotec.ERP.BLL
{
    public static class ServerConnection
    {
        public static string CurrentServer
        {
            get
            {
                return DAL.ServerConnection.CurrentServer;
            }
            set
            {
                DAL.ServerConnection.CurrentServer = value;
            }
        }
        public static Sites CurrentSite
        {
            get
            {
                return (Sites)Enum.Parse(typeof(Sites), CurrentServer);
            }
        }
    }
}
