/*
 * Holds the fields of one third-party express log entry and reads log rows through a static
 * express data object that all instances share. ListByFormCode reads the FormCode property, so
 * that property must be set before calling it. The other properties are simple stored values that
 * this method does not use.
 */
using System;
using System.Data;
using Selnotec.ERP.DAL;
using Selnotec.ERP.Common;

namespace Selnotec.ERP.BLL.ThirdExpress
{
    /// <summary>
    /// 日志操作类
    /// </summary>
    public class OrderThirdPartylog
    {
        /// <summary>
        /// 声明DAL层中的对象
        /// </summary>
        private static readonly DAL.ThirdExpress.OrderExpress oeData = new DAL.ThirdExpress.OrderExpress();

        #region 构造函数
        /// <summary>
        /// 无参的构造函数
        /// </summary>
        public OrderThirdPartylog()
        {
        }
        #endregion
        private int logID;

        public int LogID
        {
            get { return logID; }
            set { logID = value; }
        }
        private long formCode;

        public long FormCode
        {
            get { return formCode; }
            set { formCode = value; }
        }
        private string operater;

        public string Operater
        {
            get { return operater; }
            set { operater = value; }
        }
        private string ip;

        public string Ip
        {
            get { return ip; }
            set { ip = value; }
        }
        private string logTxt;

        public string LogTxt
        {
            get { return logTxt; }
            set { logTxt = value; }
        }
        private DateTime logTime;

        public DateTime LogTime
        {
            get { return logTime; }
            set { logTime = value; }
        }
        private string statusId;

        public string StatusId
        {
            get { return statusId; }
            set { statusId = value; }
        }
        private DateTime status;

        public DateTime Status
        {
            get { return status; }
            set { status = value; }
        }

        /// <summary>
        /// 根据formCode查询所有的日志信息
        /// </summary>
        /// <returns></returns>
        internal System.Data.DataTable ListByFormCode()
        {
            // The instance's FormCode is passed to the data layer; if it was never set, the query
            // runs with the default 0.
            return oeData.ListByFormCode(FormCode);
        }
    }
}
