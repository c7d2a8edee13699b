/*
 * Builds the filter for queries over OrderThirdParty joined to express company, status code and
 * delivery man. Each chainable method appends an ' and ...' fragment to a where string that starts
 * as '1 = 1', and when it binds a value it also adds a SqlParameter to a shared list. Query and
 * Paging then run the select with Fields, From, the accumulated where and those parameters. Most
 * filters skip themselves on empty or out-of-range input and leave the condition unchanged. The
 * static helpers map index codes to columns, split code lists, run batch updates that log each
 * updated order, and write single log rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL.DMS
{
    /// <summary>
    /// 第三方配送订单的查询条件: 逐项拼成 where 子句和参数
    /// </summary>
    internal class OrderThirdPartyCondition
    {
        public const string Fields = "o.*, e.CompanyName, s.CodeName as StatusName, d.DeliveryManName";
        /// <summary>
        /// All three joins are left joins, so orders with no company, status name or delivery man
        /// still appear, with null names.
        /// </summary>
        public const string From = "OrderThirdParty o left join ExpressCompany e on e.ExpressCompanyID = o.ExpressCompanyID " +
            "left join StatusCode s on s.CodeType = 'OrderThirdParty' and s.Code = o.Status left join DeliveryMan d on d.DeliveryManID = o.DeliveryManID";

        // 单号类型: 0 前台运单号 1 后台运单号 2 子订单号 3 原订单号
        private static readonly string[] FormColumns = { "o.DispatchNo", "o.DispatchNo", "o.FormCode", "o.OrigFormCode" };
        // 时间类型: 0 出库 1 接收 2 领货(分配) 3 妥投 4 返回(预收货)
        private static readonly string[] TimeColumns = { "SendTime", "AcceptTime", "AssignTime", "DeliverTime", "ReturnTime" };

        /// <summary>
        /// Starting with a tautology lets every fragment begin with ' and '.
        /// </summary>
        private string mWhere = "1 = 1";
        private readonly List<SqlParameter> mParams = new List<SqlParameter>();

        public string Where
        {
            get { return mWhere; }
        }

        public SqlParameter[] Params
        {
            // A new array on each read, so Query and Paging see every parameter added up to that
            // moment.
            get { return mParams.ToArray(); }
        }

        public static string FormColumn(int index)
        {
            // For example, index 3 gives o.OrigFormCode, and -1 or 7 gives o.FormCode.
            return index >= 0 && index < FormColumns.Length ? FormColumns[index] : "o.FormCode";
        }

        public static string TimeColumn(string timeType)
        {
            int i;
            // Accepts a numeric code or a column name in any case. Both '3' and 'delivertime' give
            // o.DeliverTime, while null, '9' or an unknown name give o.CreateTime.
            if (int.TryParse(timeType, out i) && i >= 0 && i < TimeColumns.Length)
            {
                return "o." + TimeColumns[i];
            }
            foreach (string column in TimeColumns)
            {
                if (string.Equals(column, timeType, StringComparison.OrdinalIgnoreCase))
                {
                    return "o." + column;
                }
            }
            return "o.CreateTime";
        }

        /// <summary>
        /// 单号列表(逗号、分号或空白分隔)
        /// </summary>
        public static string[] SplitList(string list)
        {
            // Includes the full-width comma so lists typed with it also split. RemoveEmptyEntries
            // drops runs of separators, so 'A, B;;C' gives A, B, C, and null gives an empty array.
            return (list ?? "").Split(new char[] { ',', ';', ' ', '\r', '\n', '\t', '，' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// 状态列表转为 in 条件中的整数列表
        /// </summary>
        public static string IntList(string list)
        {
            List<string> items = new List<string>();
            foreach (string item in SplitList(list))
            {
                // Each item is re-rendered through int.Parse, so '1, 02' becomes '1,2'. A
                // non-numeric item throws FormatException, and empty input gives ''.
                items.Add(int.Parse(item).ToString());
            }
            return string.Join(",", items.ToArray());
        }

        public OrderThirdPartyCondition Station(int expressCompanyID)
        {
            // Zero or a negative ID means no station filter.
            return expressCompanyID > 0 ? Add(" and o.ExpressCompanyID = @ExpressCompanyID", "@ExpressCompanyID", expressCompanyID) : this;
        }

        public OrderThirdPartyCondition Status(string status)
        {
            string codes = IntList(status);
            // An empty or blank list adds nothing, so every status matches.
            return codes.Length > 0 ? Add(" and o.Status in (" + codes + ")") : this;
        }

        public OrderThirdPartyCondition Form(int index, string orderForm)
        {
            if (string.IsNullOrEmpty(orderForm))
            {
                return this;
            }
            // Compares the column cast to text with the trimmed input. An empty orderForm skips
            // the filter, but whitespace-only input trims to '' and adds a filter that matches
            // only empty text.
            return Add(" and " + FormColumn(index) + "::text = @OrderForm", "@OrderForm", orderForm.Trim());
        }

        public OrderThirdPartyCondition Time(string column, DateTime timeBegin, DateTime timeEnd)
        {
            // DateTime.MinValue means no bound, so either end can stay open; both bounds are
            // inclusive.
            if (timeBegin > DateTime.MinValue)
            {
                Add(" and " + column + " >= @TimeBegin", "@TimeBegin", timeBegin);
            }
            if (timeEnd > DateTime.MinValue)
            {
                Add(" and " + column + " <= @TimeEnd", "@TimeEnd", timeEnd);
            }
            return this;
        }

        public OrderThirdPartyCondition ReplaceType(int replaceType)
        {
            // Negative means no filter; 0 is a real value to match.
            return replaceType >= 0 ? Add(" and o.ReplaceType = @ReplaceType", "@ReplaceType", replaceType) : this;
        }

        public OrderThirdPartyCondition ReplaceType(string replaceType)
        {
            // Empty text means no filter; any other text must parse as an integer or int.Parse
            // throws.
            return string.IsNullOrEmpty(replaceType) ? this : ReplaceType(int.Parse(replaceType));
        }

        /// <summary>
        /// 值不为空时: column = value
        /// </summary>
        public OrderThirdPartyCondition Equal(string column, string value)
        {
            // The parameter name is the column without its alias, so 'o.Province' gives @Province.
            // A column with no dot keeps its whole name because IndexOf returns -1.
            string name = "@" + column.Substring(column.IndexOf('.') + 1);
            return string.IsNullOrEmpty(value) ? this : Add(" and " + column + " = " + name, name, value);
        }

        public OrderThirdPartyCondition Add(string sql)
        {
            // Appended as given, so each fragment has to carry its own leading ' and '.
            mWhere += sql;
            return this;
        }

        public OrderThirdPartyCondition Add(string sql, string name, object value)
        {
            mParams.Add(SqlHelper.Param(name, value));
            return Add(sql);
        }

        public DataSet Query(string orderBy)
        {
            // orderBy is spliced in as given and must include the words 'order by'.
            return SqlHelper.ExecuteDataSet("select " + Fields + " from " + From + " where " + mWhere + " " + orderBy, Params);
        }

        public DataSet Paging(string orderBy, int pageSize, int pageNo, out int records, out int pages)
        {
            return SqlHelper.Paging(Fields, From, mWhere, orderBy, pageSize, pageNo, out records, out pages, Params);
        }

        /// <summary>
        /// 按单号列表批量更新并逐单记日志; 返回已更新的单号, 未更新的单号由 notDone 带回
        /// </summary>
        public static IList<string> Batch(int index, string formCodeList, string set, string where, string logTxt, string oper, string ip, out string notDone, params SqlParameter[] parms)
        {
            // One statement does the whole batch. The CTE u updates every row whose chosen column,
            // as text, is in the list and that meets the extra where text, which must start with '
            // and '. u returns each row's code. The CTE l writes one log row per updated row,
            // using that row's new status. The final select returns the codes.
            string[] codes = SplitList(formCodeList);
            // Caller parameters come first; their names must not clash with @List, @LogTxt, @Oper
            // or @Ip, which are added here.
            List<SqlParameter> all = new List<SqlParameter>(parms);
            all.Add(SqlHelper.Param("@List", codes));
            all.Add(SqlHelper.Param("@LogTxt", logTxt));
            all.Add(SqlHelper.Param("@Oper", oper));
            all.Add(SqlHelper.Param("@Ip", ip));
            DataTable done = SqlHelper.ExecuteDataTable("with u as (update OrderThirdParty o set " + set + " where " + FormColumn(index) + "::text = any(@List)" + where +
                " returning o.FormCode, " + FormColumn(index) + "::text as Code, o.ExpressCompanyID, o.Status), " +
                "l as (insert into OrderThirdPartyLog(FormCode, ExpressCompanyID, StatusID, LogTxt, Operater, IP) select FormCode, ExpressCompanyID, Status, @LogTxt, @Oper, @Ip from u) select Code from u", all.ToArray());
            List<string> updated = new List<string>();
            foreach (DataRow row in done.Rows)
            {
                updated.Add((string)row["Code"]);
            }
            // For example, list 'A,B,C' where only A and C update gives updated [A, C] and notDone
            // 'B'. A code that matches several rows appears that many times in updated.
            List<string> rest = new List<string>();
            foreach (string code in codes)
            {
                if (!updated.Contains(code))
                {
                    rest.Add(code);
                }
            }
            notDone = string.Join(",", rest.ToArray());
            return updated;
        }

        /// <summary>
        /// 记一条日志; 无此配送订单时不记, 返回 false
        /// </summary>
        public static bool Log(long formCode, string logTxt, string oper, string ip)
        {
            // When several rows share the FormCode, only the one with the highest ID is copied
            // into the log, so the count is 1 or 0.
            return SqlHelper.ExecuteNonQuery("insert into OrderThirdPartyLog(FormCode, ExpressCompanyID, StatusID, LogTxt, Operater, IP) select FormCode, ExpressCompanyID, Status, @LogTxt, @Oper, @Ip from OrderThirdParty where FormCode = @FormCode order by ID desc limit 1",
                SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@LogTxt", logTxt), SqlHelper.Param("@Oper", oper), SqlHelper.Param("@Ip", ip)) > 0;
        }
    }
}
