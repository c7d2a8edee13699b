/*
 * Abstract base for work orders. It holds the shared fields, declares the operations each kind of
 * work order must implement (create, edit, assign, transfer, load and query), and supplies static
 * helpers that turn a status or level into display text. The display names for category, creator,
 * status, department and executor have only getters over protected fields, so only derived classes
 * can fill them.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Selnotec.ERP.Model.CS
{
    /// <summary>
    /// 工单基类
    /// </summary>
    public abstract class CSWorkInfo
    {
        /// <summary>
        /// 工单状态
        /// </summary>
        public enum TaskStatus
        {
            /// <summary>
            /// Values are set explicitly from 0 to 4; GetStatusName maps them to labels and sends
            /// anything past 3 to the last label.
            /// </summary>
            New = 0,
            Distributed = 1,
            Executing = 2,
            Handled = 3,
            Resolved = 4
        }

        /// <summary>
        /// categoryName, creatorName, statusName, toDeptName and executorName back getter-only
        /// properties, so derived classes are their only writers.
        /// </summary>
        protected string id;
        protected string status;
        protected string title;
        protected int level;
        protected string categoryName;
        protected string creatorName;
        protected string statusName;
        protected string toDeptName;
        protected string executorName;
        protected string phone;

        public string ID
        {
            get { return id; }
            set { id = value; }
        }

        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        public int Level
        {
            get { return level; }
            set { level = value; }
        }

        public string Status
        {
            get { return status; }
            set { status = value; }
        }

        public string Phone
        {
            get { return phone; }
            set { phone = value; }
        }

        public string CategoryName
        {
            get { return categoryName; }
        }

        public string CreatorName
        {
            get { return creatorName; }
        }

        public string StatusName
        {
            get { return statusName; }
        }

        public string ToDeptName
        {
            get { return toDeptName; }
        }

        public string ExecutorName
        {
            get { return executorName; }
        }

        public string Title1 { get; set; }
        /// <summary>
        /// CategoryID is a string here, while CSWorkCategoryInfo uses an int.
        /// </summary>
        public string CategoryID { get; set; }
        public long FormCode { get; set; }
        public string Problem { get; set; }
        public string Advice { get; set; }
        public string ToDept { get; set; }
        public string Creator { get; set; }
        public string CurrentExecutor { get; set; }
        public int ContactWay { get; set; }
        public int OrderType { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime DistributeTime { get; set; }
        public DateTime UpdateTime { get; set; }
        public DateTime OffTime { get; set; }
        public string UserName { get; set; }
        public string TrueName { get; set; }
        public string Address { get; set; }
        public string EMail { get; set; }
        public string CallPhone { get; set; }
        public byte SalesType { get; set; }
        public byte UpwardType { get; set; }
        public byte Sex { get; set; }
        public List<CsWorkProductSuggest> ProductSuggests { get; set; }

        public abstract void Create();

        public abstract bool Edit(string oper);

        /// <summary>
        /// deptID carries the target department; implementations must accept null, because the
        /// four-argument overload passes null to keep the current department.
        /// </summary>
        public abstract bool SetExecutor(string id, string executor, string deptID, string oper, string comment);

        /// <summary>
        /// 设置执行者, 工单留在当前的部门(部门为 null)
        /// </summary>
        public virtual bool SetExecutor(string id, string executor, string oper, string comment)
        {
            return SetExecutor(id, executor, null, oper, comment);
        }

        public abstract string GetStatus(string id);

        public abstract bool Transfer(string id, string targetStatus, string oper, string comment);

        public abstract void GetModel();

        public abstract DataTable Query(string sql);

        public static string GetStatusName(TaskStatus status)
        {
            // Any value past Handled, including a cast number outside the enum, returns the
            // resolved label.
            switch (status)
            {
                case TaskStatus.New: return "新建";
                case TaskStatus.Distributed: return "已分配";
                case TaskStatus.Executing: return "执行中";
                case TaskStatus.Handled: return "已处理";
                default: return "已解决";
            }
        }

        /// <summary>
        /// 级别对应的星号
        /// </summary>
        public static string GetLevelStar(int level)
        {
            // Math.Max keeps the count at zero or more, because a negative count makes the string
            // constructor throw; level 3 gives three stars and -1 gives an empty string.
            return new string('★', Math.Max(level, 0));
        }

        public static string GetLevelName(int level)
        {
            // Only 1, 2 and 3 have their own labels; 0, negatives and anything above 3 all get the
            // most urgent label, so GetLevelName(0) equals GetLevelName(4).
            switch (level)
            {
                case 1: return "一般";
                case 2: return "紧急";
                case 3: return "严重";
                default: return "特急";
            }
        }
    }
}
