/*
 * Data access for work orders in OrderTask, plus their OrderTaskLog history, product suggestions,
 * follow-up visits, exceptional-order tasks and department group membership, all run as SQL
 * through SqlHelper. Many writes pair the OrderTask change with a log insert in one statement
 * through data-modifying CTEs, so those log rows appear only for tasks the change actually
 * touched. Private helpers carry the shared pieces: TaskParams for Insert/Update fields, Assign,
 * Close, SetBack and InsertExceptional for status transitions, and Where, Emps and TaskIds for
 * splicing conditions and comma lists into SQL. The code treats TaskStatus 0 as new, 1 as assigned
 * and 4 as closed, and TypeId 1 and 2 as the two exceptional kinds closed here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Selnotec.ERP.Model.CS;

namespace Selnotec.ERP.DAL.CS
{
    /// <summary>
    /// 工单; 异常订单工单是 TypeId 大于 0 的工单
    /// </summary>
    public class OrderTask
    {
        /// <summary>
        /// Column list returned by Query; changing it changes the table shape every caller of Query
        /// binds to.
        /// </summary>
        private const string ListFields = "TaskID, Title, FormCode, CategoryID, CategoryName, Level, TaskStatus, StatusName, ToDept, DeptName, InputMan, CreatorName, CurrentExecutor, ExecutorName, CreateTime, DistributeTime, LastHandleTime, OffTime, TypeId";

        // 员工列表: 逗号分隔, 可带单引号
        private const string Emps = "string_to_array(replace({0}, '''', ''), ',')";

        #region 工单

        public string Insert(CSWorkInfo task)
        {
            // A null suggestion list becomes empty, giving empty arrays, so unnest produces no
            // suggestion rows and only the task and its log are inserted.
            List<CsWorkProductSuggest> items = task.ProductSuggests ?? new List<CsWorkProductSuggest>();
            List<SqlParameter> parms = TaskParams(task);
            parms.Add(SqlHelper.Param("@InputMan", task.Creator));
            // Six parallel arrays, one element per suggestion at the same index; unnest with
            // several arrays zips them back into rows in this order.
            parms.Add(SqlHelper.Param("@Codes", items.ConvertAll(p => p.ProductCode).ToArray()));
            parms.Add(SqlHelper.Param("@Names", items.ConvertAll(p => p.ProductName).ToArray()));
            parms.Add(SqlHelper.Param("@SuitIds", items.ConvertAll(p => p.SuitId).ToArray()));
            parms.Add(SqlHelper.Param("@SuitNames", items.ConvertAll(p => p.SuitName).ToArray()));
            parms.Add(SqlHelper.Param("@Sizes", items.ConvertAll(p => p.Size).ToArray()));
            parms.Add(SqlHelper.Param("@Remarks", items.ConvertAll(p => p.Remark).ToArray()));
            // In one statement, t inserts the task and returns its new TaskID, s inserts one
            // suggestion row per unnested element, and l writes the creation log. Postgres runs
            // data-modifying CTEs even when the final select does not read them. p.* relies on
            // unnest's column order matching the insert list. An empty CategoryID becomes null
            // through nullif before the integer cast.
            return Convert.ToString(SqlHelper.ExecuteScalar("with t as (insert into OrderTask(CategoryID, Title, Title1, FormCode, Problem, Advice, Level, ToDept, InputMan, OffTime, ContactWay, OrderType, " +
                "UserName, TrueName, Address, Phone, CallPhone, Email, SalesType, UpwardType, Sex) values(cast(nullif(@CategoryID, '') as integer), @Title, @Title1, @FormCode, @Problem, @Advice, " +
                "@Level, @ToDept, @InputMan, @OffTime, @ContactWay, @OrderType, @UserName, @TrueName, @Address, @Phone, @CallPhone, @Email, @SalesType, @UpwardType, @Sex) returning TaskID, InputMan), " +
                "s as (insert into OrderTaskProductSuggest(TaskID, ProductCode, ProductName, SuitId, SuitName, Size, Remark) select t.TaskID, p.* from t, " +
                "unnest(@Codes::text[], @Names::text[], @SuitIds::text[], @SuitNames::text[], @Sizes::text[], @Remarks::text[]) p), " +
                "l as (insert into OrderTaskLog(TaskID, Operator, Action) select TaskID, InputMan, '创建工单' from t) select TaskID from t", parms.ToArray()));
        }

        public bool Update(CSWorkInfo task, string oper)
        {
            List<SqlParameter> parms = TaskParams(task);
            // long.Parse throws on a non-numeric ID before any SQL is sent.
            parms.Add(SqlHelper.Param("@TaskID", long.Parse(task.ID)));
            parms.Add(SqlHelper.Param("@Oper", oper));
            // The log row is inserted only from rows the update returned, and the reported count
            // comes from that outer insert, so the result is false when no task has this TaskID.
            return SqlHelper.ExecuteNonQuery("with u as (update OrderTask set CategoryID = cast(nullif(@CategoryID, '') as integer), Title = @Title, Title1 = @Title1, FormCode = @FormCode, " +
                "Problem = @Problem, Advice = @Advice, Level = @Level, ToDept = @ToDept, OffTime = @OffTime, ContactWay = @ContactWay, OrderType = @OrderType, UserName = @UserName, " +
                "TrueName = @TrueName, Address = @Address, Phone = @Phone, CallPhone = @CallPhone, Email = @Email, SalesType = @SalesType, UpwardType = @UpwardType, Sex = @Sex, " +
                "LastHandleTime = localtimestamp where TaskID = @TaskID returning TaskID) insert into OrderTaskLog(TaskID, Operator, Action) select TaskID, @Oper, '编辑工单' from u", parms.ToArray()) > 0;
        }

        /// <summary>
        /// 分配给执行者: 新建的工单转为已分配, 分配者为操作人
        /// </summary>
        public bool UpdateExecutor(long taskID, string oper, string deptID, string executor, string comment)
        {
            return Assign(taskID, oper, deptID, executor, comment, true);
        }

        /// <summary>
        /// 分配给本部门的执行者
        /// </summary>
        public bool UpdateExecutor(long taskID, string oper, string executor, string comment)
        {
            // A null dept leaves ToDept unchanged through coalesce inside Assign.
            return Assign(taskID, oper, null, executor, comment, true);
        }

        public bool UpdateExecutorNotLog(long taskID, string oper, string deptID, string executor, string comment)
        {
            // Same assignment as the logging overload, but no OrderTaskLog row is written.
            return Assign(taskID, oper, deptID, executor, comment, false);
        }

        public DataTable GetStatusTable()
        {
            return SqlHelper.ExecuteDataTable("select Code, CodeName from StatusCode where CodeType = 'TaskStatus' order by Code");
        }

        public string GetStatus(long taskID)
        {
            // A missing task yields a null scalar, which Convert.ToString turns into an empty
            // string.
            return Convert.ToString(SqlHelper.ExecuteScalar("select TaskStatus from OrderTask where TaskID = @TaskID", SqlHelper.Param("@TaskID", taskID)));
        }

        public void UpdateStatus(long taskID, int status)
        {
            // The case has no else branch, so any status other than 4 resets CloseTime to null,
            // and moving a closed task to another status clears its close time.
            SqlHelper.ExecuteNonQuery("update OrderTask set TaskStatus = @Status, LastHandleTime = localtimestamp, CloseTime = case when @Status = 4 then localtimestamp end where TaskID = @TaskID",
                SqlHelper.Param("@TaskID", taskID), SqlHelper.Param("@Status", status));
        }

        public IDataReader GetModel(long taskID)
        {
            // The rows are loaded into a DataTable first, and the returned reader walks that
            // in-memory table.
            return SqlHelper.ExecuteDataTable("select * from vOrderTask where TaskID = @TaskID", SqlHelper.Param("@TaskID", taskID)).CreateDataReader();
        }

        public IDataReader GetOrderTaskProductSuggest(long taskID)
        {
            // Ordering by ID returns suggestions in the order they were inserted by Insert.
            return SqlHelper.ExecuteDataTable("select ProductCode, ProductName, SuitId, SuitName, Size, Remark from OrderTaskProductSuggest where TaskID = @TaskID order by ID",
                SqlHelper.Param("@TaskID", taskID)).CreateDataReader();
        }

        public DataTable Query(string sql)
        {
            // The argument is a raw SQL condition appended after "where"; null or empty means no
            // filter. Newest tasks come first.
            return SqlHelper.ExecuteDataTable("select " + ListFields + " from vOrderTask" + Where(sql) + " order by TaskID desc");
        }

        public DataTable TaskQueryCSV(string condition)
        {
            return SqlHelper.ExecuteDataTable("select TaskID, Title, FormCode, CategoryName, StatusName, DeptName, ExecutorName, CreatorName, CreateTime, Problem, Advice from vOrderTask" +
                Where(condition) + " order by TaskID");
        }

        public DataTable QueryForExport(string sql)
        {
            // The Chinese column aliases become the export headers, and rows run in ascending
            // TaskID order, unlike Query.
            return SqlHelper.ExecuteDataTable("select TaskID as 工单号, Title as 标题, FormCode as 订单号, CategoryName as 类别, StatusName as 状态, DeptName as 部门, ExecutorName as 执行人, " +
                "CreateTime as 创建时间 from vOrderTask" + Where(sql) + " order by TaskID");
        }

        public void IncLevel(long taskID, int level, DateTime expireTime)
        {
            // Only level and deadline change: no log row is written and LastHandleTime is left as
            // it was.
            SqlHelper.ExecuteNonQuery("update OrderTask set Level = @Level, OffTime = @OffTime where TaskID = @TaskID",
                SqlHelper.Param("@TaskID", taskID), SqlHelper.Param("@Level", level), SqlHelper.Param("@OffTime", expireTime));
        }

        /// <summary>
        /// 置回分配者: 清除执行者, 转为新建
        /// </summary>
        public void SetBack(long taskID, string oper, string comment)
        {
            // Clearing the executor and distribute time and setting status 0 returns the task to
            // the unassigned state that Assign moves to 1.
            SetBack(taskID, oper, comment, "CurrentExecutor = null, DistributeTime = null, TaskStatus = 0", "置回");
        }

        /// <summary>
        /// 置回执行者: 转为已分配
        /// </summary>
        public void SetBack1(long taskID, string oper, string comment)
        {
            // The executor is kept and only the status goes back to assigned; BackCount still
            // increments in the shared SetBack.
            SetBack(taskID, oper, comment, "TaskStatus = 1", "置回执行者");
        }

        public string GetExecutorMail(string taskID)
        {
            // The ID arrives as text and is cast to bigint in the database, so non-numeric text
            // fails there rather than in C#.
            return Convert.ToString(SqlHelper.ExecuteScalar("select ExecutorMail from vOrderTask where TaskID = cast(@TaskID as bigint)", SqlHelper.Param("@TaskID", taskID)));
        }

        public string GetDistributorMail(string taskID)
        {
            return Convert.ToString(SqlHelper.ExecuteScalar("select DistributorMail from vOrderTask where TaskID = cast(@TaskID as bigint)", SqlHelper.Param("@TaskID", taskID)));
        }

        /// <summary>
        /// 时段内建的工单按类别统计
        /// </summary>
        public DataTable GetAfterSalesData(DateTime begin, DateTime end)
        {
            // The range is half-open, [begin, end). ResolvedCount uses a filter clause to count
            // only status 4 rows within each category group.
            return SqlHelper.ExecuteDataTable("select CategoryID, CategoryName, count(*) as TaskCount, count(*) filter (where TaskStatus = 4) as ResolvedCount from vOrderTask " +
                "where CreateTime >= @Begin and CreateTime < @End group by CategoryID, CategoryName order by CategoryID",
                SqlHelper.Param("@Begin", begin), SqlHelper.Param("@End", end));
        }

        public DataTable QueryExist(string condition)
        {
            // Reads the OrderTask table itself rather than the vOrderTask view, so the condition
            // may use only that table's columns.
            return SqlHelper.ExecuteDataTable("select TaskID, FormCode, TaskStatus, TypeId from OrderTask" + Where(condition) + " order by TaskID");
        }

        /// <summary>
        /// 改工单状态, 订单随之记下工单状态
        /// </summary>
        public void OrderTaskUpdateStatus(string TaskID, string TaskStatus)
        {
            // The task update returns its FormCode, and every OrderForm row with that code gets
            // the same status. Codes are compared as text on both sides. No log row is written
            // here.
            SqlHelper.ExecuteNonQuery("with t as (update OrderTask set TaskStatus = cast(@Status as integer), LastHandleTime = localtimestamp where TaskID = cast(@TaskID as bigint) returning FormCode) " +
                "update OrderForm set TaskStatus = cast(@Status as integer) where cast(FormCode as varchar) in (select cast(FormCode as varchar) from t)",
                SqlHelper.Param("@TaskID", TaskID), SqlHelper.Param("@Status", TaskStatus));
        }

        #endregion

        #region 回访

        public void TaskTraceUpdate(int TaskID, int IsTrace, DateTime TraceTime, string TraceComment, string oper)
        {
            // Two statements in one command: the log insert does not depend on the update matching
            // a row.
            SqlHelper.ExecuteNonQuery("update OrderTask set IsTrace = @IsTrace, TraceTime = @TraceTime, TraceComment = @TraceComment where TaskID = @TaskID; " +
                "insert into OrderTaskLog(TaskID, Operator, Action, Comment) values(@TaskID, @Oper, '回访', @TraceComment)",
                SqlHelper.Param("@TaskID", (long)TaskID), SqlHelper.Param("@IsTrace", IsTrace), SqlHelper.Param("@TraceTime", TraceTime),
                SqlHelper.Param("@TraceComment", TraceComment), SqlHelper.Param("@Oper", oper));
        }

        /// <summary>
        /// 结束回访(IsTrace 为 2)
        /// </summary>
        public void TaskTraceEnd(int TaskID, string TraceResult, string oper)
        {
            // IsTrace 2 is the ended state that CheckTraceSign tests for.
            SqlHelper.ExecuteNonQuery("update OrderTask set IsTrace = 2, TraceResult = @TraceResult where TaskID = @TaskID; " +
                "insert into OrderTaskLog(TaskID, Operator, Action, Comment) values(@TaskID, @Oper, '结束回访', @TraceResult)",
                SqlHelper.Param("@TaskID", (long)TaskID), SqlHelper.Param("@TraceResult", TraceResult), SqlHelper.Param("@Oper", oper));
        }

        /// <summary>
        /// 工单存在且回访未结束时可回访
        /// </summary>
        public bool CheckTraceSign(string TaskID)
        {
            // A task whose IsTrace is null is not counted, because null <> 2 is not true in SQL.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from OrderTask where TaskID = cast(@TaskID as bigint) and IsTrace <> 2", SqlHelper.Param("@TaskID", TaskID))) > 0;
        }

        public DataTable GetPhoneSaleCallBackData(DateTime begin, DateTime end, string queryString, string phoneSaleEmployees, string complainingEmployees)
        {
            // The phone-sale, front, synthetic and web variants all pass their list as creators
            // and the complaining list as executors to the same CallBack query.
            return CallBack(begin, end, queryString, phoneSaleEmployees, complainingEmployees);
        }

        public DataTable GetFrontServiceCallBackData(DateTime begin, DateTime end, string queryString, string frontServiceEmployees, string complainingEmployees)
        {
            return CallBack(begin, end, queryString, frontServiceEmployees, complainingEmployees);
        }

        public DataTable GetSyntheticServiceCallBackData(DateTime begin, DateTime end, string queryString, string syntheticServiceEmployees, string complainingEmployees)
        {
            return CallBack(begin, end, queryString, syntheticServiceEmployees, complainingEmployees);
        }

        public DataTable GetWebServiceCallBackData(DateTime begin, DateTime end, string queryString, string webServiceEmployees, string complainingEmployees)
        {
            return CallBack(begin, end, queryString, webServiceEmployees, complainingEmployees);
        }

        public DataTable GetComplainingCallBackData(DateTime begin, DateTime end, string queryString, string complainingEmployees)
        {
            // Null creators switches off the creator filter, leaving only the executor list.
            return CallBack(begin, end, queryString, null, complainingEmployees);
        }

        /// <summary>
        /// 5 个月内分给该员工的工单数
        /// </summary>
        public int GetFiveComplaintTask(string toEmployeeId)
        {
            // Counts by current executor, not creator, over the five months before the database's
            // current time.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from OrderTask where CurrentExecutor = @EmployeeID and CreateTime >= localtimestamp - interval '5 months'",
                SqlHelper.Param("@EmployeeID", toEmployeeId)));
        }

        /// <summary>
        /// 工单日志里的留言
        /// </summary>
        public DataTable GetCommentsByTaskIds(string taskIds)
        {
            // TaskIds() turns "1, 2,3" into {1,2,3} after removing spaces; a non-numeric element
            // makes the bigint cast fail. Log rows with null or empty comments are excluded.
            return SqlHelper.ExecuteDataTable("select TaskID, Operator, OperTime, Action, Comment from OrderTaskLog where TaskID = any(" + TaskIds() + ") and coalesce(Comment, '') <> '' order by LogID",
                SqlHelper.Param("@TaskIds", taskIds));
        }

        public DataTable GetProductSuggestByTaskIds(string taskIds)
        {
            return SqlHelper.ExecuteDataTable("select TaskID, ProductCode, ProductName, SuitId, SuitName, Size, Remark from OrderTaskProductSuggest where TaskID = any(" + TaskIds() + ") order by ID",
                SqlHelper.Param("@TaskIds", taskIds));
        }

        #endregion

        #region 异常订单工单

        public string ExceptionalOrderInsert(long formcode, int type, string problem)
        {
            // An oper and IP of null are stored in both the task's InputMan and the creation log
            // row.
            return InsertExceptional(formcode, type, problem, null, null);
        }

        public void StockDiffInsert(long formCode, string problem, string oper, string ip)
        {
            // Stock-difference tasks are exceptional type 1; the returned TaskID is discarded.
            InsertExceptional(formCode, 1, problem, oper, ip);
        }

        public bool IsStockDiff(long formCode)
        {
            // Counts type 1 tasks for the order whatever their status, while IsValidDiffByFormCode
            // ignores closed ones.
            return Count("TypeId = 1 and FormCode = @Key", formCode) > 0;
        }

        public bool IsValidDiffByTaskID(long taskID)
        {
            return Count("TypeId = 1 and TaskStatus <> 4 and TaskID = @Key", taskID) > 0;
        }

        public bool IsValidDiffByFormCode(long formCode)
        {
            return Count("TypeId = 1 and TaskStatus <> 4 and FormCode = @Key", formCode) > 0;
        }

        public void CloseStockDiff(long taskID, string oper, string operName, string ip, string remark)
        {
            // Close skips tasks already at status 4, so repeating this call closes and logs
            // nothing.
            Close("TaskID = @Key and TypeId = 1", taskID, oper, "关闭缺货工单(" + operName + ")", remark, ip, false);
        }

        /// <summary>
        /// 关闭物流超时工单, 需要时订单的工单状态随之转为已解决
        /// </summary>
        public void CloseExpressTimeOut(long taskID, string oper, string operName, string ip, bool isUpdateOrderStatus)
        {
            Close("TaskID = @Key and TypeId = 2", taskID, oper, "关闭物流超时工单(" + operName + ")", null, ip, isUpdateOrderStatus);
        }

        /// <summary>
        /// 完结订单该类型未解决的工单, 有完结的返回 true
        /// </summary>
        public bool ExceptionalOrderEnd(long formcode, int type, string oper, string ip)
        {
            // Returns true only when at least one open task of this type for the order was closed
            // by this call.
            return Close("FormCode = @Key and TypeId = " + type, formcode, oper, "完结工单", null, ip, false) > 0;
        }

        public DataSet ListExceptional(string fileds, string condition)
        {
            // The caller's column list goes straight into the select. The condition is wrapped in
            // parentheses so an "or" inside it cannot escape the TypeId > 0 filter.
            return SqlHelper.ExecuteDataSet("select " + fileds + " from vOrderTask where TypeId > 0" + (string.IsNullOrEmpty(condition) ? "" : " and (" + condition + ")") + " order by TaskID desc");
        }

        public DataSet ListExceptionalChanges(string condition)
        {
            // Only log rows of exceptional tasks are listed, in log order, with the same
            // parenthesised condition as ListExceptional.
            return SqlHelper.ExecuteDataSet("select l.LogID, l.TaskID, t.FormCode, t.TypeId, l.Operator, l.OperTime, l.Action, l.Comment, l.IP from OrderTaskLog l join OrderTask t on t.TaskID = l.TaskID " +
                "where t.TypeId > 0" + (string.IsNullOrEmpty(condition) ? "" : " and (" + condition + ")") + " order by l.LogID");
        }

        public void IncCounter(long taskID, string oper, string comment)
        {
            // Each reminder adds one to ExeCount and writes a log row; the insert runs even if no
            // task matched.
            SqlHelper.ExecuteNonQuery("update OrderTask set ExeCount = ExeCount + 1, LastHandleTime = localtimestamp where TaskID = @TaskID; " +
                "insert into OrderTaskLog(TaskID, Operator, Action, Comment) values(@TaskID, @Oper, '催促', @Comment)",
                SqlHelper.Param("@TaskID", taskID), SqlHelper.Param("@Oper", oper), SqlHelper.Param("@Comment", comment));
        }

        /// <summary>
        /// 时段内解决的缺货工单处理时长(小时), dept 为空不限部门
        /// </summary>
        public DataSet StatByTime(DateTime begin, DateTime end, string dept)
        {
            // Empty group pieces give a single summary row over all matching tasks.
            return StockDiffStat("", "", begin, end, dept);
        }

        public DataSet StatPeopleByTime(DateTime begin, DateTime end, string dept)
        {
            // groupFields ends with ", " so it sits before count(*), and groupBy starts with a
            // space so it follows the where clause.
            return StockDiffStat("CurrentExecutor, ExecutorName, ", " group by CurrentExecutor, ExecutorName order by CurrentExecutor", begin, end, dept);
        }

        #endregion

        #region 部门小组

        public DataTable GetEmployeeNoByGroupNo(string groupNo)
        {
            // Soft-deleted members (IsDelete true) are left out.
            return SqlHelper.ExecuteDataTable("select EmployeeNo from CSDeptGroupEmployee where GroupNo = @GroupNo and not IsDelete order by EmployeeNo", SqlHelper.Param("@GroupNo", groupNo));
        }

        public DataTable GetAllDeptGroupEmployees()
        {
            return SqlHelper.ExecuteDataTable(GroupEmployees("not g.IsDelete"));
        }

        public DataTable GetAllDeptGroup()
        {
            // The left join keeps groups with no matching CSDept row, with DeptName null.
            return SqlHelper.ExecuteDataTable("select g.GroupNo, g.GroupName, g.DeptNo, d.DeptName from CSDeptGroup g left join CSDept d on d.DeptNo = g.DeptNo order by g.GroupNo");
        }

        public DataTable GetDeptGroupEmployeesByEmployeeIds(string employeeIds)
        {
            return SqlHelper.ExecuteDataTable(GroupEmployees("not g.IsDelete and g.EmployeeNo = any(" + string.Format(Emps, "@Emps") + ")"), SqlHelper.Param("@Emps", employeeIds));
        }

        /// <summary>
        /// 已删除的组员重新加入
        /// </summary>
        public void InsertDeptGroupEmployees(string employeeIds, string groupNo, string creatorId)
        {
            // The conflict target is EmployeeNo, so each employee has one membership row.
            // Re-adding revives a soft-deleted row and moves it to the new group with a fresh
            // CreateTime. A repeated ID in the list makes Postgres reject the statement, since one
            // row cannot be updated twice.
            SqlHelper.ExecuteNonQuery("insert into CSDeptGroupEmployee(EmployeeNo, GroupNo, CreatorID) select unnest(" + string.Format(Emps, "@Emps") + "), @GroupNo, @CreatorID " +
                "on conflict (EmployeeNo) do update set GroupNo = excluded.GroupNo, CreatorID = excluded.CreatorID, CreateTime = localtimestamp, IsDelete = false",
                SqlHelper.Param("@Emps", employeeIds), SqlHelper.Param("@GroupNo", groupNo), SqlHelper.Param("@CreatorID", creatorId));
        }

        public void UpdateDeptGroupEmployees(string employeeIds, string groupNo, string updatorId)
        {
            // No IsDelete test here, so soft-deleted rows for these employees are moved as well.
            SqlHelper.ExecuteNonQuery("update CSDeptGroupEmployee set GroupNo = @GroupNo, UpdatorID = @UpdatorID, UpdateTime = localtimestamp where EmployeeNo = any(" + string.Format(Emps, "@Emps") + ")",
                SqlHelper.Param("@Emps", employeeIds), SqlHelper.Param("@GroupNo", groupNo), SqlHelper.Param("@UpdatorID", updatorId));
        }

        public void DeleteDeptGroupEmployees(string employeeIds, string updatorId)
        {
            // Soft delete: rows stay in the table, which lets InsertDeptGroupEmployees bring them
            // back through its conflict clause.
            SqlHelper.ExecuteNonQuery("update CSDeptGroupEmployee set IsDelete = true, UpdatorID = @UpdatorID, UpdateTime = localtimestamp where EmployeeNo = any(" + string.Format(Emps, "@Emps") + ")",
                SqlHelper.Param("@Emps", employeeIds), SqlHelper.Param("@UpdatorID", updatorId));
        }

        #endregion

        private static bool Assign(long taskID, string oper, string deptID, string executor, string comment, bool log)
        {
            // Status moves 0 to 1 and leaves any later status alone. ToDept keeps its value when
            // deptID is null. The operator is recorded as Distributor.
            string update = "update OrderTask set CurrentExecutor = @Executor, ToDept = coalesce(@DeptID, ToDept), Distributor = @Oper, DistributeTime = localtimestamp, " +
                "LastHandleTime = localtimestamp, TaskStatus = case when TaskStatus = 0 then 1 else TaskStatus end where TaskID = @TaskID";
            SqlParameter[] parms = { SqlHelper.Param("@TaskID", taskID), SqlHelper.Param("@Oper", oper), SqlHelper.Param("@DeptID", deptID), SqlHelper.Param("@Executor", executor), SqlHelper.Param("@Comment", comment) };
            if (!log)
            {
                return SqlHelper.ExecuteNonQuery(update, parms) > 0;
            }
            // The log text is '分配给' plus the executor's name from CSEmployee, falling back to the
            // raw executor code when no employee matches. The outer insert's count makes the
            // result false when the task does not exist.
            return SqlHelper.ExecuteNonQuery("with u as (" + update + " returning TaskID) insert into OrderTaskLog(TaskID, Operator, Action, Comment) " +
                "select TaskID, @Oper, '分配给' || coalesce((select Name from CSEmployee where EmployeeNo = @Executor), @Executor), @Comment from u", parms) > 0;
        }

        private static string InsertExceptional(long formCode, int type, string problem, string oper, string ip)
        {
            // The task is selected from the matching OrderForm, so if no order has this code
            // nothing is inserted, nothing is logged and the result is an empty string. The title
            // is the type's code name, '：' and the form code. The department comes from the
            // ExceptionalOrderDept config row.
            return Convert.ToString(SqlHelper.ExecuteScalar("with t as (insert into OrderTask(Title, FormCode, Problem, ToDept, TypeId, InputMan, UserName, TrueName, Address, Phone) " +
                "select (select CodeName from StatusCode where CodeType = 'ExceptionalOrderType' and Code = @Type) || '：' || @FormCode, @FormCode, @Problem, " +
                "(select ConfigValue from Config where ConfigID = 'ExceptionalOrderDept'), @Type, @Oper, cast(o.UserID as varchar), o.Addressee, o.Address, o.Phone from OrderForm o where cast(o.FormCode as varchar) = cast(@FormCode as varchar) returning TaskID), " +
                "l as (insert into OrderTaskLog(TaskID, Operator, Action, Comment, IP) select TaskID, @Oper, '创建异常订单工单', @Problem, @IP from t) select TaskID from t",
                SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@Type", type), SqlHelper.Param("@Problem", problem), SqlHelper.Param("@Oper", oper), SqlHelper.Param("@IP", ip)));
        }

        private static int Count(string where, long key)
        {
            // The where fragment must refer to its value as @Key, which is bound to the key
            // argument.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from OrderTask where " + where, SqlHelper.Param("@Key", key)));
        }

        private static int Close(string where, long key, string oper, string action, string remark, string ip, bool updateOrder)
        {
            // Only tasks not yet at status 4 are closed, logged and counted. OrderForm rows with
            // the closed tasks' codes move to 4 only when @UpdateOrder is true. The count of
            // closed tasks is returned, e.g. 0 when every match was already closed.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("with c as (update OrderTask set TaskStatus = 4, CloseTime = localtimestamp, LastHandleTime = localtimestamp where " + where +
                " and TaskStatus <> 4 returning TaskID, FormCode), l as (insert into OrderTaskLog(TaskID, Operator, Action, Comment, IP) select TaskID, @Oper, @Action, @Remark, @IP from c), " +
                "o as (update OrderForm set TaskStatus = 4 where @UpdateOrder and cast(FormCode as varchar) in (select cast(FormCode as varchar) from c)) select count(*) from c",
                SqlHelper.Param("@Key", key), SqlHelper.Param("@Oper", oper), SqlHelper.Param("@Action", action), SqlHelper.Param("@Remark", remark), SqlHelper.Param("@IP", ip),
                SqlHelper.Param("@UpdateOrder", updateOrder)));
        }

        private static DataSet StockDiffStat(string groupFields, string groupBy, DateTime begin, DateTime end, string dept)
        {
            // Durations are closing seconds over 3600, rounded to two places: a task created 08:00
            // and closed 11:30 gives 12600 s, so 3.5 hours. A null or empty dept turns into '' and
            // disables the department test.
            return SqlHelper.ExecuteDataSet("select " + groupFields + "count(*) as TaskCount, round(avg(extract(epoch from CloseTime - CreateTime) / 3600)::numeric, 2) as AvgHours, " +
                "round(max(extract(epoch from CloseTime - CreateTime) / 3600)::numeric, 2) as MaxHours from vOrderTask where TypeId = 1 and TaskStatus = 4 " +
                "and CloseTime >= @Begin and CloseTime < @End and (@Dept = '' or ToDept = @Dept)" + groupBy,
                SqlHelper.Param("@Begin", begin), SqlHelper.Param("@End", end), SqlHelper.Param("@Dept", dept ?? ""));
        }

        private static void SetBack(long taskID, string oper, string comment, string set, string action)
        {
            // The set fragment comes first, then BackCount increments. The log row uses the
            // caller's action text and is inserted even when no task matched.
            SqlHelper.ExecuteNonQuery("update OrderTask set " + set + ", BackCount = BackCount + 1, LastHandleTime = localtimestamp where TaskID = @TaskID; " +
                "insert into OrderTaskLog(TaskID, Operator, Action, Comment) values(@TaskID, @Oper, @Action, @Comment)",
                SqlHelper.Param("@TaskID", taskID), SqlHelper.Param("@Oper", oper), SqlHelper.Param("@Comment", comment), SqlHelper.Param("@Action", action));
        }

        /// <summary>
        /// 时段内解决的工单: 由 creators 建(为空不限), 由 executors 执行, 加上页面给的条件
        /// </summary>
        private static DataTable CallBack(DateTime begin, DateTime end, string queryString, string creators, string executors)
        {
            // Only closed tasks with CloseTime in [begin, end). Null creators skip the creator
            // test through the text cast. Null executors make the executor comparison null, so no
            // rows come back. queryString is added in parentheses after the fixed filters.
            return SqlHelper.ExecuteDataTable("select TaskID, FormCode, Title, CategoryName, InputMan, CreatorName, CurrentExecutor, ExecutorName, CreateTime, CloseTime, IsTrace, TraceComment, TraceResult " +
                "from vOrderTask where TaskStatus = 4 and CloseTime >= @Begin and CloseTime < @End and (cast(@Creators as text) is null or InputMan = any(" + string.Format(Emps, "@Creators") + ")) " +
                "and CurrentExecutor = any(" + string.Format(Emps, "@Executors") + ")" + (string.IsNullOrEmpty(queryString) ? "" : " and (" + queryString + ")") + " order by TaskID",
                SqlHelper.Param("@Begin", begin), SqlHelper.Param("@End", end), SqlHelper.Param("@Creators", creators), SqlHelper.Param("@Executors", executors));
        }

        private static string GroupEmployees(string where)
        {
            // The where fragment must use these aliases: g for members, e for employees and p for
            // groups. The inner joins drop members lacking an employee or group row.
            return "select g.EmployeeNo, e.Name, g.GroupNo, p.GroupName, e.DeptNo from CSDeptGroupEmployee g join CSEmployee e on e.EmployeeNo = g.EmployeeNo " +
                "join CSDeptGroup p on p.GroupNo = g.GroupNo where " + where + " order by g.GroupNo, g.EmployeeNo";
        }

        private static string TaskIds()
        {
            // Used with a @TaskIds parameter holding a comma list; whitespace is removed before
            // splitting and casting.
            return "cast(string_to_array(replace(@TaskIds, ' ', ''), ',') as bigint[])";
        }

        private static string Where(string condition)
        {
            // Null or empty gives no where clause at all, so the caller's query returns every row.
            return string.IsNullOrEmpty(condition) ? "" : " where " + condition;
        }

        private static List<SqlParameter> TaskParams(CSWorkInfo task)
        {
            // DateTime.MinValue and MaxValue both mean "no deadline" and are sent as null.
            // SalesType, UpwardType and Sex are passed as short.
            return new List<SqlParameter> { SqlHelper.Param("@CategoryID", task.CategoryID), SqlHelper.Param("@Title", task.Title), SqlHelper.Param("@Title1", task.Title1),
                SqlHelper.Param("@FormCode", task.FormCode), SqlHelper.Param("@Problem", task.Problem), SqlHelper.Param("@Advice", task.Advice), SqlHelper.Param("@Level", task.Level),
                SqlHelper.Param("@ToDept", task.ToDept), SqlHelper.Param("@OffTime", task.OffTime == DateTime.MinValue || task.OffTime == DateTime.MaxValue ? (object)null : task.OffTime),
                SqlHelper.Param("@ContactWay", task.ContactWay), SqlHelper.Param("@OrderType", task.OrderType), SqlHelper.Param("@UserName", task.UserName),
                SqlHelper.Param("@TrueName", task.TrueName), SqlHelper.Param("@Address", task.Address), SqlHelper.Param("@Phone", task.Phone), SqlHelper.Param("@CallPhone", task.CallPhone),
                SqlHelper.Param("@Email", task.EMail), SqlHelper.Param("@SalesType", (short)task.SalesType), SqlHelper.Param("@UpwardType", (short)task.UpwardType), SqlHelper.Param("@Sex", (short)task.Sex) };
        }
    }
}
