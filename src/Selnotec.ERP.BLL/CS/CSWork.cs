/*
 * Business-layer work order logic that sits on top of the order-task model and forwards
 * persistence to two static data objects shared by every instance: one for tasks and one for their
 * operation logs. State changes follow the same sequence each time: write to the database, then
 * build a log entry from the operator and comment and insert it, then optionally send a system
 * mail. Each mail helper reloads the task through GetModel to get its title, so calling
 * SetExecutor, Transfer, Reopen, IncLevel or SetBack overwrites this instance's id and loaded
 * fields with the record named by the id argument. GetModel and GetLog need a positive numeric id
 * already set on the instance.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Selnotec.ERP.BLL.CS
{
    /// <summary>
    /// 工单业务类
    /// </summary>
    public class CSWork : Model.CS.CSWorkInfo
    {
        /// <summary>
        /// 数据层对象
        /// </summary>
        protected static DAL.CS.OrderTask dalTask = new DAL.CS.OrderTask();
        /// <summary>
        /// 日志层对象
        /// </summary>
        protected static DAL.CS.OrderTaskLog dalLog = new DAL.CS.OrderTaskLog();
        /// <summary>
        /// 创建工单
        /// </summary>
        public override void Create()
        {
            // The id the data layer returns for the new row is stored on the instance, so GetModel
            // and GetLog can be called on the same object afterwards.
            this.id = dalTask.Insert(this);
        }

        /// <summary>
        /// 编辑工单
        /// </summary>
        public override bool Edit(string oper)
        {
            // Returns the data layer's result directly; the operator string goes down with the
            // update, and no log entry or mail is produced here.
            return dalTask.Update(this, oper);
        }

        /// <summary>
        /// 设置工单的执行者
        /// </summary>
        public override bool SetExecutor(string id, string executor, string deptID, string oper, string comment)
        {
            // long.Parse throws FormatException or OverflowException on a non-numeric or
            // out-of-range id before any database call is made.
            long taskID = long.Parse(id);

            // The data layer receives the arguments in a different order from this method's
            // signature (oper and deptID come before executor).
            bool success = dalTask.UpdateExecutor(taskID, oper, deptID, executor, comment);

            // The distribution mail goes only after a successful update, and only if
            // GetExecutorMail returns a non-empty address for the task.
            if (success)
            {
                SendDistributeMail(id, comment);
            }
            return success;
        }

        /// <summary>
        /// 设置工单的执行者(不记录操作日志)
        /// </summary>
        public bool SetExecutorNotLog(string id, string executor, string deptID, string oper, string comment)
        {

            // This has the same parse and failure behaviour as SetExecutor; IncLevel uses this
            // variant because it writes its own combined log line.
            long taskID = long.Parse(id);

            // This calls the data layer's variant that does not write an operation log; the mail
            // step that follows is the same as in SetExecutor.
            bool success = dalTask.UpdateExecutorNotLog(taskID, oper, deptID, executor, comment);

            if (success)
            {
                SendDistributeMail(id, comment);
            }
            return success;
        }

        /// <summary>
        /// 获取状态列表
        /// </summary>
        /// <returns></returns>
        public DataTable GetStatusTable()
        {
            return dalTask.GetStatusTable();
        }

        /// <summary>
        /// 获得工单状态
        /// </summary>
        /// <param name="id">工单ID(若为空,则为获取新建的工单状态(今后可能根据工单类别的不同)</param>
        /// <returns></returns>
        public override string GetStatus(string id)
        {
            // The loaded status is also stored in the status field, which is why Transfer's later
            // steps can rely on it; a non-numeric id throws here.
            status = dalTask.GetStatus(long.Parse(id));
            return status;
        }


        /// <summary>
        /// 根据工单的id状态转到指定的状态
        /// </summary>
        /// <param name="id"></param>
        /// <param name="targetStatus"></param>
        public override bool Transfer(string id, string targetStatus, string oper, string comment)
        {
            //获得工单当前状态
            string currentStatus = GetStatus(id);

            //工单状态转换范围限定
            Model.CS.CSWorkInfo.TaskStatus curStatus = (Model.CS.CSWorkInfo.TaskStatus)Enum.Parse(typeof(Model.CS.CSWorkInfo.TaskStatus), currentStatus);
            // Both statuses must parse as TaskStatus members, otherwise Enum.Parse throws.
            // targetStatus must be the numeric form, because it is passed to int.Parse below. Only
            // three targets are restricted: Distributed only from New, Executing only from
            // Distributed, and Handled only from Distributed or Executing. Any other target, such
            // as Resolved, is accepted from any status. For example, a current status of New with
            // a target of Executing returns false and writes nothing.
            Model.CS.CSWorkInfo.TaskStatus dstStatus = (Model.CS.CSWorkInfo.TaskStatus)Enum.Parse(typeof(Model.CS.CSWorkInfo.TaskStatus), targetStatus);

            //分配只有从新建状态可以转入
            if (dstStatus == Model.CS.CSWorkInfo.TaskStatus.Distributed && curStatus != Model.CS.CSWorkInfo.TaskStatus.New)
                return false;
            //执行中只有从分配状态可以转入
            if (dstStatus == Model.CS.CSWorkInfo.TaskStatus.Executing && curStatus != Model.CS.CSWorkInfo.TaskStatus.Distributed)
                return false;
            //已处理的状态转换可以为分配和执行中两种
            if (dstStatus == Model.CS.CSWorkInfo.TaskStatus.Handled && (curStatus != Model.CS.CSWorkInfo.TaskStatus.Distributed && curStatus != Model.CS.CSWorkInfo.TaskStatus.Executing))
                return false;
            //更新数据库状态
            dalTask.UpdateStatus(long.Parse(id), int.Parse(targetStatus));

            //记录操作日志
            Model.CS.CSWorkLogInfo log = new Selnotec.ERP.Model.CS.CSWorkLogInfo(id, oper, string.Format("转到\"{0}\"状态", Model.CS.CSWorkInfo.GetStatusName(dstStatus)), comment);
            // The log is written only after the status update has been issued, and its action text
            // names the destination status by its display name.
            WriteLog(log);

            //发送提醒邮件
            if (dstStatus == Model.CS.CSWorkInfo.TaskStatus.Resolved)//已解决工单邮件提示执行者
                SendResolveMail(id);
            else if (dstStatus == Model.CS.CSWorkInfo.TaskStatus.Handled)//已处理工单邮件提示分配者
                SendHandledMail(id);
            // True means the transition passed the checks above; the result of UpdateStatus itself
            // is not examined.
            return true;
        }

        /// <summary>
        /// 重开工单
        /// </summary>
        /// <param name="id"></param>
        /// <param name="oper"></param>
        public void Reopen(string id, string oper, string comment)
        {
            //修改工单状态为分配
            dalTask.UpdateStatus(long.Parse(id), Model.CS.CSWorkInfo.TaskStatus.Distributed.GetHashCode());

            //记录操作日志
            Model.CS.CSWorkLogInfo log = new Selnotec.ERP.Model.CS.CSWorkLogInfo(id, oper, string.Format("继续跟踪", Model.CS.CSWorkInfo.GetStatusName(Model.CS.CSWorkInfo.TaskStatus.Distributed)), comment);
            WriteLog(log);

            SendReopenMail(id);
        }

        /// <summary>
        /// 直接解决(某些类型的工单在创建环节就被直接解决)
        /// </summary>
        /// <param name="id"></param>
        /// <param name="oper"></param>
        public void ResolveDirectly(string id, string oper)
        {
            //修改工单状态为已解决
            dalTask.UpdateStatus(long.Parse(id), Model.CS.CSWorkInfo.TaskStatus.Resolved.GetHashCode());

            //记录操作日志
            Model.CS.CSWorkLogInfo log = new Selnotec.ERP.Model.CS.CSWorkLogInfo(id, oper, "直接转到\"已解决\"状态", "");
            WriteLog(log);


        }

        /// <summary>
        /// 获取工单类，若工单id不存在则将id置空
        /// </summary>
        public override void GetModel()
        {
            // GetTaskID throws if id is missing, non-numeric or below 1, so the reader is never
            // opened for an invalid id.
            long taskId = GetTaskID();
            // The using block disposes the reader, and with it the nested product reader's
            // sequence, once the fields are copied.
            using (IDataReader rd = dalTask.GetModel(taskId))
            {
                // Only the first row is read. When no row exists, the else branch sets id to empty
                // string, so callers can detect a missing task by checking id afterwards.
                if (rd.Read())
                {
                    this.Advice = rd["Advice"].ToString();
                    this.CategoryID = rd["CategoryID"].ToString();
                    this.categoryName = rd["CategoryName"].ToString();
                    // Direct unboxing casts like this require the column to come back as exactly
                    // that CLR type and not DBNull; otherwise they throw InvalidCastException or
                    // NullReferenceException.
                    this.ContactWay = (int)rd["ContactWay"];
                    this.CreateTime = Convert.ToDateTime(rd["CreateTime"]);
                    this.CurrentExecutor = rd["CurrentExecutor"].ToString();
                    // Null distribution and last-handle times become DateTime.MinValue, while a
                    // null OffTime becomes DateTime.MaxValue, so comparisons treat a missing
                    // deadline as never reached.
                    this.DistributeTime = rd["DistributeTime"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(rd["DistributeTime"]);
                    this.OrderType = (int)rd["OrderType"];
                    this.FormCode = (long)rd["FormCode"];
                    this.Creator = rd["InputMan"].ToString();
                    this.creatorName = rd["CreatorName"].ToString();
                    this.UpdateTime = rd["LastHandleTime"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(rd["LastHandleTime"]);
                    this.Level = (int)rd["Level"];
                    this.OffTime = rd["OffTime"] == DBNull.Value ? DateTime.MaxValue : Convert.ToDateTime(rd["OffTime"]);
                    this.Problem = rd["Problem"].ToString();
                    this.Status = rd["TaskStatus"].ToString();
                    this.statusName = rd["StatusName"].ToString();
                    this.Title = rd["Title"].ToString();
                    this.Title1 = rd["Title1"].ToString();
                    this.ToDept = rd["ToDept"].ToString();
                    this.toDeptName = rd["DeptName"].ToString();
                    this.executorName = rd["ExecutorName"].ToString();
                    this.phone = rd["Phone"].ToString();
                    this.UserName = rd["userName"].ToString();
                    this.TrueName = rd["TrueName"].ToString();
                    this.Address = rd["Address"].ToString();
                    // Null SalesType, UpwardType and Sex columns each default to byte 2 instead of
                    // throwing.
                    this.SalesType = rd["SALESTYPE"] == DBNull.Value ? (byte)2 : (byte)rd["SALESTYPE"];
                    this.UpwardType = rd["UpwardType"] == DBNull.Value ? (byte)2 : (byte)rd["UpwardType"];
                    this.Sex = rd["Sex"] == DBNull.Value ? (byte)2 : (byte)rd["Sex"];
                    // Email and CallPhone are trimmed, and null becomes empty string, so callers
                    // can test them with string.IsNullOrEmpty.
                    this.EMail = DBNull.Value == rd["Email"] ? "" : rd["Email"].ToString().Trim();
                    this.CallPhone = DBNull.Value == rd["CallPhone"] ? "" : rd["CallPhone"].ToString().Trim();

                    //订单商品回报
                    using (IDataReader rd1 = dalTask.GetOrderTaskProductSuggest(taskId))
                    {
                        // The list is rebuilt on each load, so product suggestions from an earlier
                        // GetModel call on the same instance do not accumulate.
                        this.ProductSuggests = new List<Model.CS.CsWorkProductSuggest>();
                        while (rd1.Read())
                        {
                            Model.CS.CsWorkProductSuggest model = new Model.CS.CsWorkProductSuggest();
                            if (rd1["ProductCode"] != DBNull.Value)
                            {
                                model.ProductCode = rd1["ProductCode"].ToString();
                            }
                            if (rd1["ProductName"] != DBNull.Value)
                            {
                                model.ProductName = rd1["ProductName"].ToString();
                            }
                            if (rd1["SuitId"] != DBNull.Value)
                            {
                                model.SuitId = rd1["SuitId"].ToString();
                            }
                            if (rd1["SuitName"] != DBNull.Value)
                            {
                                model.SuitName = rd1["SuitName"].ToString();
                            }
                            if (rd1["Size"] != DBNull.Value)
                            {
                                model.Size = rd1["Size"].ToString();
                            }
                            if (rd1["Remark"] != DBNull.Value)
                            {
                                model.Remark = rd1["Remark"].ToString();
                            }

                            // Every row adds one entry, even if all of its columns were null; null
                            // columns simply leave that property at its default.
                            this.ProductSuggests.Add(model);
                        }
                    }
                }
                else
                    this.id = string.Empty;
            }
        }


        /// <summary>
        /// 根据具体的条件进行查询,并且获得工单对应的级别星号
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public override DataTable Query(string sql)
        {
            // The sql text goes to the data layer as is; the table it returns must contain an int
            // Level column for the loop below.
            DataTable tb = dalTask.Query(sql);
            // Columns.Add with only a name creates a string column, which holds the star text that
            // GetLevelStar produces.
            tb.Columns.Add("LevelStar");
            // Each row's LevelStar is filled from its own Level value. An empty result table just
            // gets the new column and no values.
            foreach (DataRow row in tb.Rows)
                row["LevelStar"] = Selnotec.ERP.Model.CS.CSWorkInfo.GetLevelStar((int)row["Level"]);
            return tb;
        }


        /// <summary>
        /// 根据具体的条件进行查询
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public DataTable TaskQueryCSV(string condition)
        {
            return dalTask.TaskQueryCSV(condition);
        }

        /// <summary>
        /// 根据具体的条件进行查询(用于导出呈现表头)
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public DataTable QueryForExport(string sql)
        {
            return dalTask.QueryForExport(sql);
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="log"></param>
        public void WriteLog(Selnotec.ERP.Model.CS.CSWorkLogInfo log)
        {
            // Every state-changing method in this class routes its log entry through here, so this
            // is the single point where operation logs are inserted.
            dalLog.Insert(log);
        }

        /// <summary>
        /// 修改标题
        /// </summary>
        public void UpdateTile(string TaskID, string Title)
        {
            dalLog.UpdateTile(TaskID, Title);
        }

        /// <summary>
        /// 修改回复数
        /// </summary>
        public void UpdateReplyCount(string TaskID)
        {
            dalLog.UpdateReplyCount(TaskID);
        }


        /// <summary>
        /// 获取操作日志
        /// </summary>
        /// <returns></returns>
        public List<Selnotec.ERP.Model.CS.CSWorkLogInfo> GetLog()
        {
            // This throws through GetTaskID when the instance has no valid id, so GetModel or
            // Create must set it first.
            long taskId = GetTaskID();
            return dalLog.ListByTaskID(taskId);
        }

        /// <summary>
        /// 获取工单编码整数类型
        /// </summary>
        /// <returns></returns>
        private long GetTaskID()
        {
            long taskId;

            // TryParse rejects null, empty and non-numeric text, and the bound rejects zero and
            // negatives. For example, "0" and "abc" throw, while "42" returns 42.
            if (!Int64.TryParse(id, out taskId) || taskId < 1)
            {
                throw new Exception("the value of ID is invalid");
            }
            return taskId;
        }

        /// <summary>
        /// 升级工单
        /// </summary>
        /// <param name="taskID"></param>
        /// <param name="upToLevel"></param>
        /// <param name="deliverToId"></param>
        /// <param name="deliverToName"></param>
        public bool IncLevel(long taskID, int upToLevel, string deliverToId, string deliverToName, string deptNo, DateTime expireTime, string oper, string comment)
        {
            // GetModel needs the instance id, and it loads the task's current level so the log can
            // name the level before the upgrade.
            id = taskID.ToString();
            this.GetModel();

            #region 拼操作日志

            string log = string.Empty;
            // An upToLevel of 0 means no level change. For example, upToLevel 3 writes the new
            // level and expiry and starts the log text with the old-to-new level sentence.
            if (upToLevel != 0)
            {
                dalTask.IncLevel(taskID, upToLevel, expireTime);
                log = string.Format("该投诉级别由“{0}”升为“{1}”", GetLevelName(this.level), GetLevelName(upToLevel));
            }

            // A deliverToId of "-1" means no reassignment. Otherwise the executor is set without a
            // separate log. If that fails, the method returns false with any level change already
            // written and no combined log or mail.
            if (deliverToId != "-1")
            {
                //指派给某个人处理
                #region
                if (!SetExecutorNotLog(id, deliverToId, deptNo, oper, comment))
                    return false;
                // A comma joins the two parts only when a level sentence already exists. For a
                // reassignment alone, the log holds just the hand-over sentence.
                if (!string.IsNullOrEmpty(log))
                    log += "，";
                log += string.Format("升级给“{0}”处理", deliverToName);
                #endregion
            }
            #endregion

            //记录日志
            Model.CS.CSWorkLogInfo logInfo = new Selnotec.ERP.Model.CS.CSWorkLogInfo(taskID.ToString(), oper, log, comment);
            // The combined log is written even when log is still empty, which happens when
            // upToLevel is 0 and deliverToId is "-1".
            this.WriteLog(logInfo);
            //发送升级邮件
            SendUpgradeMail(taskID.ToString(), log);
            return true;
        }


        /// <summary>
        /// 置回
        /// </summary>
        /// <param name="taskID"></param>
        /// <param name="oper"></param>
        /// <param name="comment"></param>
        /// <param name="sendMail"></param>
        public void SetBack(long taskID, string oper, string comment, bool sendMail)
        {
            // The comment goes into the data-layer call; mail is optional and goes to the
            // distributor's address, not the executor's.
            dalTask.SetBack(taskID, oper, comment);
            if (sendMail) SendBackMail(taskID.ToString(), comment);
        }

        /// <summary>
        /// 置回
        /// </summary>
        /// <param name="taskID"></param>
        /// <param name="oper"></param>
        /// <param name="comment"></param>
        /// <param name="sendMail"></param>
        public void SetBack1(long taskID, string oper, string comment, bool sendMail)
        {
            dalTask.SetBack1(taskID, oper, comment);
            if (sendMail) SendBackMail(taskID.ToString(), comment);
        }

        /// <summary>
        /// 获得执行者的email地址
        /// </summary>
        /// <param name="taskID"></param>
        /// <returns></returns>
        public string GetExecutorMail(string taskID)
        {
            return dalTask.GetExecutorMail(taskID);
        }

        /// <summary>
        /// 获得分配者的email地址
        /// </summary>
        /// <param name="taskID"></param>
        /// <returns></returns>
        public string GetDistributorMail(string taskID)
        {
            return dalTask.GetDistributorMail(taskID);
        }

        /// <summary>
        /// 获得售后的数据
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public DataTable GetAfterSalesData(DateTime begin, DateTime end)
        {
            return dalTask.GetAfterSalesData(begin, end);
        }

        /// <summary>
        /// 置回邮件提示
        /// </summary>
        /// <param name="taskID"></param>
        /// <param name="remark"></param>
        private void SendBackMail(string taskID, string remark)
        {
            // The distributor receives back-out mails. If no address is found, nothing is loaded
            // and this instance keeps its current state.
            string to = GetDistributorMail(taskID);
            if (string.IsNullOrEmpty(to)) return;
            id = taskID;
            this.GetModel();
            string subject = "[工单]置回：" + taskID + " " + title;
            string msg = "工单编号：" + taskID + "\r\n工单标题：" + title + "\r\n置回原因：" + remark;
            // Mail is sent through the service locator's IMail implementation, with the subject
            // and body built from the freshly loaded title.
            Selnotec.Common.ServiceLocator.GetService<Services.IMail>().SendSystemMail(subject, msg, to);
        }

        /// <summary>
        /// 分配邮件提示
        /// </summary>
        /// <param name="taskID"></param>
        /// <param name="remark"></param>
        private void SendDistributeMail(string taskID, string remark)
        {
            // The executor's address is read after the executor update, so the mail reaches the
            // person who was just assigned.
            string to = GetExecutorMail(taskID);
            if (string.IsNullOrEmpty(to)) return;
            id = taskID;
            this.GetModel();
            string subject = "[工单]分配：" + taskID + " " + title;
            string msg = "工单编号：" + taskID + "\r\n工单标题：" + title + "\r\n分配留言：" + remark;
            Selnotec.Common.ServiceLocator.GetService<Services.IMail>().SendSystemMail(subject, msg, to);
        }


        /// <summary>
        /// 已处理邮件提示
        /// </summary>
        /// <param name="taskID"></param>
        private void SendHandledMail(string taskID)
        {
            // Handled notifications go to the distributor, while resolved, reopened and upgraded
            // notifications go to the executor.
            string to = GetDistributorMail(taskID);
            if (string.IsNullOrEmpty(to)) return;
            id = taskID;
            this.GetModel();
            string subject = "[工单]已处理：" + taskID + " " + title;
            string msg = "工单编号：" + taskID + "\r\n工单标题：" + title + "\r\n"; ;
            Selnotec.Common.ServiceLocator.GetService<Services.IMail>().SendSystemMail(subject, msg, to);
        }

        /// <summary>
        /// 已解决邮件提示
        /// </summary>
        /// <param name="taskID"></param>
        private void SendResolveMail(string taskID)
        {
            string to = GetExecutorMail(taskID);
            if (string.IsNullOrEmpty(to)) return;
            id = taskID;
            this.GetModel();
            string subject = "[工单]已解决：" + taskID + " " + title;
            string msg = "工单编号：" + taskID + "\r\n工单标题：" + title + "\r\n"; ;
            Selnotec.Common.ServiceLocator.GetService<Services.IMail>().SendSystemMail(subject, msg, to);
        }

        /// <summary>
        /// 升级工单邮件提示
        /// </summary>
        /// <param name="taskID"></param>
        /// <param name="log"></param>
        private void SendUpgradeMail(string taskID, string log)
        {
            string to = GetExecutorMail(taskID);
            if (string.IsNullOrEmpty(to)) return;
            string subject = "[工单]升级：" + taskID + " " + title;
            string msg = "工单编号：" + taskID + "\r\n工单标题：" + title + "\r\n" + log;
            Selnotec.Common.ServiceLocator.GetService<Services.IMail>().SendSystemMail(subject, msg, to);
        }


        /// <summary>
        /// 重开邮件提示
        /// </summary>
        /// <param name="taskID"></param>
        private void SendReopenMail(string taskID)
        {
            // Reopen calls this after setting the status back to Distributed, so the executor is
            // told that the task needs more work.
            string to = GetExecutorMail(taskID);
            if (string.IsNullOrEmpty(to)) return;
            id = taskID;
            this.GetModel();
            string subject = "[工单]重开：" + taskID + " " + title;
            string msg = "工单编号：" + taskID + "\r\n工单标题：" + title + "\r\n问题已重开，请继续解决";
            Selnotec.Common.ServiceLocator.GetService<Services.IMail>().SendSystemMail(subject, msg, to);
        }



        /// <summary>
        /// 查询并返回存在的数据
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public DataTable QueryExist(string condition)
        {
            return dalTask.QueryExist(condition);
        }


        /// <summary>
        /// 客诉关闭工单改变订单状态
        /// </summary>
        /// <param name="TaskID"></param>
        /// <param name="TaskStatus"></param>
        public void OrderTaskUpdateStatus(string TaskID, string TaskStatus)
        {
            dalTask.OrderTaskUpdateStatus(TaskID, TaskStatus);
        }
        /// <summary>
        /// 修改任务Trace记录
        /// </summary>
        public void TaskTraceUpdate(int TaskID, int IsTrace, DateTime TraceTime, string TraceComment, string oper)
        {
            dalTask.TaskTraceUpdate(TaskID, IsTrace, TraceTime, TraceComment, oper);
        }
        /// <summary>
        /// 结束Trace任务
        /// </summary>
        public void TaskTraceEnd(int TaskID, string TraceResult, string oper)
        {
            dalTask.TaskTraceEnd(TaskID, TraceResult, oper);
        }
        /// <summary>
        /// 检查是否可以Trace
        /// </summary>
        /// <param name="TaskID"></param>
        public bool CheckTraceSign(string TaskID)
        {
            return dalTask.CheckTraceSign(TaskID);
        }

        /// <summary>
        /// 电话销售投诉回访
        /// </summary>
        public DataTable GetPhoneSaleCallBackData(DateTime begin, DateTime end, string queryString, string phoneSaleEmployees, string complainingEmployees)
        {
            return dalTask.GetPhoneSaleCallBackData(begin, end, queryString, phoneSaleEmployees, complainingEmployees);
        }

        /// <summary>
        /// 在线客服投诉回访 
        /// </summary>
        public DataTable GetFrontServiceCallBackData(DateTime begin, DateTime end, string queryString, string frontServiceEmployees, string complainingEmployees)
        {
            return dalTask.GetFrontServiceCallBackData(begin, end, queryString, frontServiceEmployees, complainingEmployees);
        }

        /// <summary>
        /// 综合客服投诉回访统计
        /// </summary>
        public DataTable GetSyntheticServiceCallBackData(DateTime begin, DateTime end, string queryString, string syntheticServiceEmployees, string complainingEmployees)
        {
            return dalTask.GetSyntheticServiceCallBackData(begin, end, queryString, syntheticServiceEmployees, complainingEmployees);
        }

        /// <summary>
        /// 论坛客服投诉回访
        /// </summary>
        public DataTable GetWebServiceCallBackData(DateTime begin, DateTime end, string queryString, string webServiceEmployees, string complainingEmployees)
        {
            return dalTask.GetWebServiceCallBackData(begin, end, queryString, webServiceEmployees, complainingEmployees);
        }

        /// <summary>
        /// 维权中心回访投诉
        /// </summary>
        public DataTable GetComplainingCallBackData(DateTime begin, DateTime end, string queryString, string complainingEmployees)
        {
            return dalTask.GetComplainingCallBackData(begin, end, queryString, complainingEmployees);
        }

        /// <summary>
        /// 条件查询
        /// </summary>
        public DataTable GetEmployeeNoByGroupNo(string groupNo)
        {
            return dalTask.GetEmployeeNoByGroupNo(groupNo);
        }

        /// <summary>
        /// 查询5个月之内被投诉任务
        /// </summary>
        /// <returns></returns>
        public int GetFiveComplaintTask(string toEmployeeId)
        {
            return dalTask.GetFiveComplaintTask(toEmployeeId);
        }

        /// <summary>
        /// 根据taskIds查询订单评论
        /// </summary>
        /// <param name="taskIds"></param>
        /// <returns></returns>
        public DataTable GetCommentsByTaskIds(string taskIds)
        {
            return dalTask.GetCommentsByTaskIds(taskIds);
        }

        /// <summary>
        /// 根据taskIds查询商品回报
        /// </summary>
        /// <param name="taskIds"></param>
        /// <returns></returns>
        public DataTable GetProductSuggestByTaskIds(string taskIds)
        {
            return dalTask.GetProductSuggestByTaskIds(taskIds);
        }

        /// <summary>
        /// 查询所有组员
        /// </summary>
        /// <returns></returns>
        public DataTable GetAllDeptGroupEmployees()
        {
            return dalTask.GetAllDeptGroupEmployees();
        }

        /// <summary>
        /// 查询所有组
        /// </summary>
        /// <returns></returns>
        public DataTable GetAllDeptGroup()
        {
            return dalTask.GetAllDeptGroup();
        }

        //根据条件查询对应的小组人员信息
        public DataTable GetDeptGroupEmployeesByEmployeeIds(string employeeIds)
        {
            return dalTask.GetDeptGroupEmployeesByEmployeeIds(employeeIds);
        }

        //插入小组人员信息
        public void InsertDeptGroupEmployees(string employeeIds, string groupNo, string creatorId)
        {
            dalTask.InsertDeptGroupEmployees(employeeIds, groupNo, creatorId);
        }

        //修改小组人员信息
        public void UpdateDeptGroupEmployees(string employeeIds, string groupNo, string updatorId)
        {
            dalTask.UpdateDeptGroupEmployees(employeeIds, groupNo, updatorId);
        }

        //删除小组人员信息
        public void DeleteDeptGroupEmployees(string employeeIds, string updatorId)
        {
            dalTask.DeleteDeptGroupEmployees(employeeIds, updatorId);
        }

    }
}
