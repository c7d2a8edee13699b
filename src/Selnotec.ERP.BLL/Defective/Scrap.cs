/*
 * Represents one scrap form header and moves it between this object and the ScrapData layer. View
 * reads a row through a SqlDataReader and DrToObj copies it into the properties. Make gets a
 * serial number, inserts the header, then reloads it. Both Save overloads build a comma-led SET
 * fragment from the fields that are filled, send it with the key, reload, and report success only
 * if UpdateTime changed. The query methods build " and ..." WHERE fragments for the data layer and
 * turn the stored status codes into display text. Setting Status always refreshes StatusName, and
 * Save reads StatusName to decide whether to write Status.
 */
using System;
using System.Collections.Generic;
using Selnotec.ERP.DAL.Defective;
using System.Data;
using System.Data.SqlClient;
namespace Selnotec.ERP.BLL.Defective
{
    /// <summary>
    /// 报废表
    /// </summary>
    public class Scrap
    {
        /// <summary>
        /// 报废查询时间类型
        /// </summary>
        public enum ScrapQueryTimeType
        {
            /// <summary>
            /// 取消时间
            /// </summary>
            CancelTime = -1,
            /// <summary>
            /// 最后更新时间
            /// </summary>
            UpdateTime, 
            /// <summary>
            /// 制单时间
            /// </summary>
            MakeTime, 
            /// <summary>
            /// 质检时间
            /// </summary>
            ConfirmTime, 
            /// <summary>
            /// 财务时间
            /// </summary>
            AuditTime,
            /// <summary>
            /// 出库时间
            /// </summary>
            OutStockTime 
        }
        /// <summary>
        /// 状态标识
        /// </summary>
        public enum ScrapStatusEnum
        {
            /// <summary>
            /// 未确定的
            /// </summary>
            UnKonwn =-9,
            /// <summary>
            /// 已取消（作废）
            /// </summary>
            Cancelled = -3,
            /// <summary>
            /// 财务驳回
            /// </summary>
            AuditFail = -2,
            /// <summary>
            /// 质检驳回
            /// </summary>
            ConfirmFail = -1,
            /// <summary>
            /// 制单
            /// </summary>
            Make = 0,
            /// <summary>
            /// 质检确认
            /// </summary>
            Confirm = 1,
            /// <summary>
            /// 财务审核
            /// </summary>
            Audit = 2,
            /// <summary>
            /// 出库
            /// </summary>
            OutStock = 3
        }
        /// <summary>
        /// 控制类型
        /// </summary>
        public enum ScrapControlType 
        {
            /// <summary>
            /// 取消
            /// </summary>
            Cancel = -1,
            /// <summary>
            /// 质检确认
            /// </summary>
            Confirm = 1,
            /// <summary>
            /// 财务确认
            /// </summary>
            Audit = 2,
            /// <summary>
            /// 出库
            /// </summary>
            OutStock=3
        }
        /// <summary>
        /// Passed with HouseCode to GetSerialNumber in Make as the serial-number type and length
        /// arguments.
        /// </summary>
        private const string NO_TYPE = "FP";
        private const int NUMBER_LENGTH = 4;
        /// <summary>
        /// Each instance has its own data-access object; GetScrapByConditions creates a new Scrap
        /// per row, so every loaded form uses a separate one.
        /// </summary>
        private ScrapData _scrapData = new ScrapData();
        private string _scrapNo;
        public string ScrapNo
        {
            get { return _scrapNo; }
            set { _scrapNo = value; }
        }
        private string _houseCode;
        public string HouseCode
        {
            get { return _houseCode; }
            set { _houseCode = value; }
        }
        /// <summary>
        /// Backing field of Status; it is written only through the setter below, so StatusName
        /// never lags behind it.
        /// </summary>
        private ScrapStatusEnum _status;
        public ScrapStatusEnum Status
        {
            get { return _status; }
            set
            {
                // Storing the enum first and then deriving the text keeps the pair consistent;
                // StatusShow never returns null, so any assignment makes StatusName non-null.
                _status = value;
                _statusName = StatusShow(_status);
            }
        }
        /// <summary>
        /// Stays null until Status is assigned (or set directly); both Save overloads treat a
        /// non-null value as the sign that Status should be written.
        /// </summary>
        private string _statusName;
        public string StatusName
        {
            get { return _statusName; }
            set { _statusName = value; }
        }
        /// <summary>
        /// Save writes this only when it is greater than zero, so a value of zero or less never
        /// reaches the table through Save.
        /// </summary>
        private Int32 _qualitySum;
        public Int32 QualitySum
        {
            get { return _qualitySum; }
            set { _qualitySum = value; }
        }
        private string _makeBy;
        public string MakeBy
        {
            get { return _makeBy; }
            set { _makeBy = value; }
        }
        /// <summary>
        /// The DateTime fields start as DateTime.MinValue and DrToObj keeps the previous value when
        /// the matching "By" column is empty.
        /// </summary>
        private DateTime _makeTime;
        public DateTime MakeTime
        {
            get { return _makeTime; }
            set { _makeTime = value; }
        }
        private string _confirmBy;
        public string ConfirmBy
        {
            get { return _confirmBy; }
            set { _confirmBy = value; }
        }
        private DateTime _confirmTime;
        public DateTime ConfirmTime
        {
            get { return _confirmTime; }
            set { _confirmTime = value; }
        }
        private string _auditBy;
        public string AuditBy
        {
            get { return _auditBy; }
            set { _auditBy = value; }
        }
        private DateTime _auditTime;
        public DateTime AuditTime
        {
            get { return _auditTime; }
            set { _auditTime = value; }
        }
        private string _outStockBy;
        public string OutStockBy
        {
            get { return _outStockBy; }
            set { _outStockBy = value; }
        }
        private DateTime _outStockTime;
        public DateTime OutStockTime
        {
            get { return _outStockTime; }
            set { _outStockTime = value; }
        }
        private string _remarkMake;
        public string RemarkMake
        {
            get { return _remarkMake; }
            set { _remarkMake = value; }
        }
        private string _remarkConfirm;
        public string RemarkConfirm
        {
            get { return _remarkConfirm; }
            set { _remarkConfirm = value; }
        }
        private string _remarkAudit;
        public string RemarkAudit
        {
            get { return _remarkAudit; }
            set { _remarkAudit = value; }
        }
        private string _updateBy;
        public string UpdateBy
        {
            get { return _updateBy; }
            set { _updateBy = value; }
        }
        private DateTime _updateTime;
        public DateTime UpdateTime
        {
            get { return _updateTime; }
            set { _updateTime = value; }
        }
        private string _remarkCancel;

        public string RemarkCancel
        {
            get { return _remarkCancel; }
            set { _remarkCancel = value; }
        }
        private string _cancelBy;

        public string CancelBy
        {
            get { return _cancelBy; }
            set { _cancelBy = value; }
        }
        private DateTime _cancelTime;

        public DateTime CancelTime
        {
            get { return _cancelTime; }
            set { _cancelTime = value; }
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Doubles each single quote so a value can sit inside a quoted SQL literal, e.g.
            // O'Neil becomes O''Neil; null passes through as null.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 转换名字
        /// </summary>
        public string ConvertTimeTypeToDbName(ScrapQueryTimeType type)
        {
            // Returns the column name placed after "s." in the time filter; a value outside the
            // enum leaves the empty string.
            string dbName = "";
            switch (type)
            {
                case ScrapQueryTimeType.CancelTime:
                    dbName = "CancelTime";
                    break;
                case ScrapQueryTimeType.UpdateTime:
                    dbName = "UpdateTime";
                    break;
                case ScrapQueryTimeType.MakeTime:
                    dbName = "MakeTime";
                    break;
                case ScrapQueryTimeType.ConfirmTime:
                    dbName = "ConfirmTime";
                    break;
                case ScrapQueryTimeType.AuditTime:
                    dbName = "AuditTime";
                    break;
                case ScrapQueryTimeType.OutStockTime:
                    dbName = "OutStockTime";
                    break;
            }
            return dbName;
        }
        /// <summary>
        /// 转换名字
        /// </summary>
        public string ConvertTimeTypeToName(ScrapQueryTimeType type)
        {
            // Display labels for the same time types; a value outside the enum returns the empty
            // string.
            string name = "";
            switch (type)
            {
                case ScrapQueryTimeType.UpdateTime:
                    name = "最后更新时间";
                    break;
                case ScrapQueryTimeType.MakeTime:
                    name = "库房制单时间";
                    break;
                case ScrapQueryTimeType.ConfirmTime:
                    name = "质检确认时间";
                    break;
                case ScrapQueryTimeType.AuditTime:
                    name = "财务审核时间";
                    break;
                case ScrapQueryTimeType.OutStockTime:
                    name = "库房出库时间";
                    break;
                case ScrapQueryTimeType.CancelTime:
                    name = "库房取消时间";
                    break;
            }
            return name;
        }
        /// <summary>
        /// 查询，以主键
        /// </summary>
        public void View(string scrapNo)
        {
            // A null or empty key returns at once and leaves every field as it was.
            if (string.IsNullOrEmpty(scrapNo)) return;
            SqlDataReader dr = _scrapData.View(scrapNo);
            if (dr.Read())
            {
                DrToObj(dr);
            }
            else
            {
                // A missing row clears only ScrapNo; other fields keep their previous values, and
                // callers test ScrapNo to learn whether the load found a row.
                this.ScrapNo = null;
            }
            dr.Close(); dr.Dispose();
        }

        /// <summary>
        /// 查询，以ScrapNo为主键
        /// </summary>
        public void View()
        {
            // Same as View(string) but uses the current ScrapNo; Make, both Save overloads and
            // GetScrapByConditions rely on it to refresh the object after a write or to load by
            // key.
            if (string.IsNullOrEmpty(this.ScrapNo)) return;
            SqlDataReader dr = _scrapData.View(this.ScrapNo);
            if (dr.Read())
            {
                DrToObj(dr);
            }
            else
            {
                this.ScrapNo = null;
            }
            dr.Close(); dr.Dispose();
        }
        /// <summary>
        /// dr To Obj
        /// </summary>
        private void DrToObj(SqlDataReader dr)
        {
            ScrapNo = dr["ScrapNo"].ToString();
            HouseCode = dr["HouseCode"].ToString();
            // Enum.Parse accepts a numeric string, so a stored "2" becomes Audit; a number with no
            // enum member still parses and StatusShow then gives "未知状态". Assigning through the
            // property also sets StatusName.
            Status = (ScrapStatusEnum)Enum.Parse(typeof(ScrapStatusEnum), dr["Status"].ToString());
            // Convert.ToInt32 is called without a DBNull check, so the row is expected to hold a
            // value here and in MakeTime.
            QualitySum = Convert.ToInt32(dr["QualitySum"]);
            MakeBy = dr["MakeBy"].ToString();
            MakeTime = Convert.ToDateTime(dr["MakeTime"]);
            ConfirmBy = dr["ConfirmBy"].ToString();
            // A NULL ConfirmBy reads as "" (DBNull.ToString), so ConfirmTime is only converted
            // when a confirmer exists; otherwise the old value, MinValue on a fresh object, is
            // kept instead of converting DBNull.
            ConfirmTime = string.IsNullOrEmpty(ConfirmBy) ? ConfirmTime : Convert.ToDateTime(dr["ConfirmTime"]);
            AuditBy = dr["AuditBy"].ToString();
            AuditTime = string.IsNullOrEmpty(AuditBy) ? AuditTime : Convert.ToDateTime(dr["AuditTime"]);
            OutStockBy = dr["OutStockBy"].ToString();
            OutStockTime = string.IsNullOrEmpty(OutStockBy) ? OutStockTime : Convert.ToDateTime(dr["OutStockTime"]);
            RemarkMake = dr["RemarkMake"].ToString();
            RemarkConfirm = dr["RemarkConfirm"].ToString();
            RemarkAudit = dr["RemarkAudit"].ToString();
            UpdateBy = dr["UpdateBy"].ToString();
            // UpdateTime follows the same rule; if UpdateBy is empty the time is not reloaded, and
            // the Save overloads will then report false.
            UpdateTime = string.IsNullOrEmpty(UpdateBy) ? UpdateTime : Convert.ToDateTime(dr["UpdateTime"]);
            RemarkCancel = dr["RemarkCancel"].ToString();
            CancelBy = dr["CancelBy"].ToString();
            CancelTime = string.IsNullOrEmpty(CancelBy) ? CancelTime : Convert.ToDateTime(dr["CancelTime"]);
        }
        /// <summary>
        /// 状态标识转换
        /// </summary>
        public string StatusShow(ScrapStatusEnum statusEnum)
        {
            // UnKonwn and any value without a case fall to the default text.
            string status;
            switch (statusEnum)
            {
                case Scrap.ScrapStatusEnum.AuditFail:
                    status = "财务驳回";
                    break;
                case Scrap.ScrapStatusEnum.ConfirmFail:
                    status = "质检驳回";
                    break;
                case Scrap.ScrapStatusEnum.Make:
                    status = "已制单未确认";
                    break;
                case Scrap.ScrapStatusEnum.Confirm:
                    status = "已确认未审核";
                    break;
                case Scrap.ScrapStatusEnum.Audit:
                    status = "已审核未出库";
                    break;
                case Scrap.ScrapStatusEnum.OutStock:
                    status = "已出库";
                    break;
                case Scrap.ScrapStatusEnum.Cancelled:
                    status = "已取消";
                    break;
                default:
                    status = "未知状态";
                    break;
            }
            return status;
        }

        /// <summary>
        /// 找出当前状态有效状态
        /// </summary>
        public bool ValidStatus()
        {
            // Only Make, Confirm and Audit count as valid: the form is still in progress.
            // Rejected, cancelled and out-of-stock forms are not valid.
            bool valid = false;
            switch (this.Status)
            {
                case ScrapStatusEnum.Make:
                case ScrapStatusEnum.Confirm:
                case ScrapStatusEnum.Audit:
                    valid = true;
                    break;
                default:
                    break;
            }
            return valid;
        }
        /// <summary>
        /// 找出任意状态是否有效
        /// </summary>
        public bool ValidStatus(ScrapStatusEnum statusEnum)
        {
            // Same rule applied to any given value; ValidStatusToDB calls this for each enum
            // member.
            bool valid = false;
            switch (statusEnum)
            {
                case ScrapStatusEnum.Make:
                case ScrapStatusEnum.Confirm:
                case ScrapStatusEnum.Audit:
                    valid = true;
                    break;
                default:
                    break;
            }
            return valid;
        }

        /// <summary>
        /// 制单
        /// </summary>
        public void Make()
        {
            // The serial number depends on the prefix, HouseCode and length; a null, empty or "0"
            // result is treated as failure before anything is inserted.
            string scrapNo = _scrapData.GetSerialNumber(NO_TYPE, this.HouseCode, NUMBER_LENGTH);
            if (string.IsNullOrEmpty(scrapNo)) throw new Exception("无法生成报废单号");
            if (scrapNo.ToUpper().Trim() == "0") throw new Exception("无法生成报废单号");
            // Only HouseCode, QualitySum, MakeBy, RemarkMake and UpdateBy are passed, so Status
            // and the other fields come back from the stored row.
            if (!_scrapData.MakeScrapFormHead(scrapNo, HouseCode, QualitySum, MakeBy, RemarkMake, UpdateBy)) throw new Exception("插入报废单表头失败");
            // ScrapNo is assigned only after a successful insert, then View reloads the stored row
            // into this object.
            this.ScrapNo = scrapNo;
            this.View();
        }
        /// <summary>
        /// 保存，注意如果为空则不会更新该字段
        /// </summary>
        public bool Save()
        {
            // Each present field adds ",Column=value" with a leading comma; the whole string goes
            // to SaveScrap with the key. Null or empty fields are skipped, so Save cannot clear a
            // column to empty.
            string strSql = "";
            if (!string.IsNullOrEmpty(this.HouseCode)) strSql += ",HouseCode='" + EscapeSql(this.HouseCode) + "'";
            // Status is written as a quoted integer, e.g. Audit gives ",Status='2'".
            if (StatusName!=null) strSql += ",Status='" + (int)Status + "'";
            if (QualitySum > 0) strSql += ",QualitySum=" + QualitySum;
            // Each "By" name is written together with its time from the object, formatted
            // "yyyy-MM-dd HH:mm:ss.fff"; the time is never written alone.
            if (!string.IsNullOrEmpty(MakeBy)) strSql += ",MakeBy='" + EscapeSql(MakeBy) + "',MakeTime='" + MakeTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";
            if (!string.IsNullOrEmpty(ConfirmBy)) strSql += ",ConfirmBy='" + EscapeSql(ConfirmBy) + "',ConfirmTime='" + ConfirmTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";
            if (!string.IsNullOrEmpty(AuditBy)) strSql += ",AuditBy='" + EscapeSql(AuditBy) + "',AuditTime='" + AuditTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";
            if (!string.IsNullOrEmpty(OutStockBy)) strSql += ",OutStockBy='" + EscapeSql(OutStockBy) + "',OutStockTime='" + OutStockTime.ToString("yyyy-MM-dd HH:mm:ss.fff")+ "'";
            if (!string.IsNullOrEmpty(RemarkMake)) strSql += ",RemarkMake='" + EscapeSql(RemarkMake) + "'";
            if (!string.IsNullOrEmpty(RemarkConfirm)) strSql += ",RemarkConfirm='" + EscapeSql(RemarkConfirm) + "'";
            if (!string.IsNullOrEmpty(RemarkAudit)) strSql += ",RemarkAudit='" + EscapeSql(RemarkAudit) + "'";
            if (!string.IsNullOrEmpty(UpdateBy)) strSql += ",UpdateBy='" + EscapeSql(UpdateBy) + "'";
            if (!string.IsNullOrEmpty(RemarkCancel)) strSql += ",RemarkCancel='" + EscapeSql(RemarkCancel) + "'";
            if (!string.IsNullOrEmpty(CancelBy)) strSql += ",CancelBy='" + EscapeSql(CancelBy) + "',CancelTime='" + CancelTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";
            // UpdateTime is captured before the write; View then reloads it. The result is false
            // when the row is gone (ScrapNo cleared) or UpdateTime is unchanged, and true only
            // when the reload shows a new UpdateTime.
            DateTime dt = UpdateTime;
            _scrapData.SaveScrap(strSql, _scrapNo);
            View();
            if (string.IsNullOrEmpty(_scrapNo)) return false;
            else if (dt.CompareTo(UpdateTime) == 0) return false;
            else return true;
        }
        /// <summary>
        /// 保存，状态会依据当前状态和传入状态而更新其他关联状态
        /// </summary>
        public bool Save(ScrapStatusEnum toStatus)
        {
            // Unlike Save(), no "By"/time pair is written from the object's times; only the pair
            // chosen by toStatus is added, stamped with the server clock via getdate(). The Status
            // column itself still comes from the Status property, not from toStatus.
            string strSql = "";
            if (!string.IsNullOrEmpty(this.HouseCode)) strSql += ",HouseCode='" + EscapeSql(this.HouseCode) + "'";
            if (StatusName != null) strSql += ",Status='" + (int)Status + "'";
            if (QualitySum > 0) strSql += ",QualitySum=" + QualitySum;
            if (!string.IsNullOrEmpty(RemarkMake)) strSql += ",RemarkMake='" + EscapeSql(RemarkMake) + "'";
            if (!string.IsNullOrEmpty(RemarkConfirm)) strSql += ",RemarkConfirm='" + EscapeSql(RemarkConfirm) + "'";
            if (!string.IsNullOrEmpty(RemarkAudit)) strSql += ",RemarkAudit='" + EscapeSql(RemarkAudit) + "'";
            if (!string.IsNullOrEmpty(UpdateBy)) strSql += ",UpdateBy='" + EscapeSql(UpdateBy) + "'";
            if (!string.IsNullOrEmpty(RemarkCancel)) strSql += ",RemarkCancel='" + EscapeSql(RemarkCancel) + "'";
            // Example: toStatus ConfirmFail with ConfirmBy set adds
            // ",ConfirmBy='name',ConfirmTime=getdate()"; an empty name or UnKonwn adds no stamp.
            switch (toStatus)
            {

                case ScrapStatusEnum.Make:
                    if (!string.IsNullOrEmpty(MakeBy)) strSql += ",MakeBy='" + EscapeSql(MakeBy) + "',MakeTime=getdate()";
                    break;
                case ScrapStatusEnum.AuditFail:
                // A financial rejection and an approval both stamp the audit columns; the Status
                // property tells the two apart.
                case ScrapStatusEnum.Audit:
                    if (!string.IsNullOrEmpty(AuditBy)) strSql += ",AuditBy='" + EscapeSql(AuditBy) + "',AuditTime=getdate()";
                    break;
                case ScrapStatusEnum.ConfirmFail:
                case ScrapStatusEnum.Confirm:
                    if (!string.IsNullOrEmpty(ConfirmBy)) strSql += ",ConfirmBy='" + EscapeSql(ConfirmBy) + "',ConfirmTime=getdate()";
                    break;
                case ScrapStatusEnum.OutStock:
                    if (!string.IsNullOrEmpty(OutStockBy)) strSql += ",OutStockBy='" + EscapeSql(OutStockBy) + "',OutStockTime=getdate()";
                    break;
                case ScrapStatusEnum.Cancelled:
                    if (!string.IsNullOrEmpty(CancelBy)) strSql += ",CancelBy='" + EscapeSql(CancelBy) + "',CancelTime=getdate()";
                    break;
            }
            // Same success test as Save(): the reloaded UpdateTime must differ from the one
            // captured here.
            DateTime dt = UpdateTime;
            _scrapData.SaveScrap(strSql, _scrapNo);
            View();
            if (string.IsNullOrEmpty(_scrapNo)) return false;
            else if (dt.CompareTo(UpdateTime) == 0) return false;
            else return true;
        }

        /// <summary>
        /// 给数据查询用的，将有效的状态转换成字符串放进SQL
        /// </summary>
        public string ValidStatusToDB()
        {
            // Builds a filter from every enum member that ValidStatus accepts, so changing
            // ValidStatus changes the query filter too.
            string status = "";
            Array statuss=Enum.GetValues(typeof(ScrapStatusEnum));
            for(int i=0;i<statuss.Length;i++)
            {
                // Values are joined with no separator, e.g. "'0''1''2'".
                if (ValidStatus((ScrapStatusEnum)statuss.GetValue(i)))
                    status += "'" + (int)statuss.GetValue(i) + "'";
            }
                
            // Replacing each "''" with "','" turns "'0''1''2'" into "'0','1','2'", giving " and
            // s.status in('0','1','2')"; no valid member leaves an empty string.
            if (!string.IsNullOrEmpty(status)) status = " and s.status in(" + status.Replace("''", "','") + ")";
            return status;
        }
        /// <summary>
        /// 根据条件查询报废单
        /// </summary>
        public IList<Scrap> GetScrapByConditions(DateTime startTime, DateTime endTime,bool isByTimeQuery, ScrapQueryTimeType timeType, string houseCode, string productCode, bool isByStatus, ScrapStatusEnum statusEnum,bool onlyShowValid)
        {
            string strSql = "";
            // Every condition begins with " and ", so the data layer can append the string after
            // its own WHERE clause; s and sd are the table aliases that layer uses.
            if (isByTimeQuery) strSql += " and s." + ConvertTimeTypeToDbName(timeType) + " between '" + startTime + "' and '" + endTime + "'";
            if (!string.IsNullOrEmpty(houseCode)) strSql += " and s.HouseCode='" + EscapeSql(houseCode) + "'";
            if (!string.IsNullOrEmpty(productCode)) strSql += " and sd.productCode='" + EscapeSql(productCode) + "'";
            // The status and valid-only filters combine with AND, so asking for Cancelled with
            // onlyShowValid set matches no rows.
            if (isByStatus) strSql += " and s.status='" + (int)statusEnum + "'";
            if (onlyShowValid) strSql += ValidStatusToDB();
            DataSet ds=_scrapData.GetScrapByConditions(strSql);
            // A null DataSet, no tables or no rows all return null rather than an empty list, so
            // callers must check for null.
            if (ds == null) return null;
            else if (ds.Tables.Count == 0) return null;
            else if (ds.Tables[0].Rows.Count == 0) return null;
            IList<Scrap> _scrapList = new List<Scrap>();
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                // Each row only supplies a key; View reloads the full form, one query per row, and
                // rows whose reload finds nothing are dropped.
                Scrap scrap = new Scrap();
                // The field is set directly so that View() on the new object loads by this key.
                scrap._scrapNo = dr["ScrapNo"].ToString();
                scrap.View();
                if (!string.IsNullOrEmpty(scrap._scrapNo))
                {
                    _scrapList.Add(scrap);
                }
            }
            return _scrapList;
        }
        /// <summary>
        /// 获取Excel导出的数据表
        /// </summary>
        public DataTable GetScrapDetailForExcelOutput(DateTime startTime, DateTime endTime, bool isByTimeQuery, ScrapQueryTimeType timeType, string houseCode, string productCode, bool isByStatus, ScrapStatusEnum statusEnum,bool showValid)
        {
            string strSql = "";
            if (isByTimeQuery) strSql += " and s." + ConvertTimeTypeToDbName(timeType) + " between '" + startTime + "' and '" + endTime + "'";
            if (!string.IsNullOrEmpty(houseCode)) strSql += " and s.HouseCode='" + EscapeSql(houseCode) + "'";
            if (!string.IsNullOrEmpty(productCode)) strSql += " and sd.productCode='" + EscapeSql(productCode) + "'";
            if (isByStatus) strSql += " and s.status='" + (int)statusEnum + "'";
            if (showValid) strSql += ValidStatusToDB();
            // Same filters as GetScrapByConditions, but the data layer returns detail rows for
            // export instead of keys.
            DataSet ds = _scrapData.GetScrapDetailForExcelOutput(strSql);
            if (ds == null) return null;
            else if (ds.Tables.Count == 0) return null;
            else if (ds.Tables[0].Rows.Count == 0) return null;
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                // The status column arrives as a stored code and is replaced in place with its
                // display text, so the column has to accept text.
                dr["报废单状态"] = StatusShow((ScrapStatusEnum)Enum.Parse(typeof(ScrapStatusEnum), dr["报废单状态"].ToString()));
            }
            return ds.Tables[0];
        }
        /// <summary>
        /// 获取单独一个报废单的Excel信息
        /// </summary>
        public DataTable GetScrapDetailForExcelOutput(string scrapNo)
        {
            string strSql = "";
            // With a null or empty scrapNo no filter is added, so the export covers whatever the
            // data layer returns unfiltered.
            if (!string.IsNullOrEmpty(scrapNo)) strSql += " and s.scrapNo='" + EscapeSql(scrapNo) + "'";
            DataSet ds = _scrapData.GetScrapDetailForExcelOutput(strSql);
            if (ds == null) return null;
            else if (ds.Tables.Count == 0) return null;
            else if (ds.Tables[0].Rows.Count == 0) return null;
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                // Same in-place conversion of the status code to display text as the filtered
                // export.
                dr["报废单状态"] = StatusShow((ScrapStatusEnum)Enum.Parse(typeof(ScrapStatusEnum), dr["报废单状态"].ToString()));
            }
            return ds.Tables[0];
        }
    }
}
