/*
 * Loads education level records from the data layer in one of two forms: a typed
 * EduLevelCollection built row by row from a data reader, or a raw DataTable. GetStaticData keeps
 * the first DataTable it loads in a static field and returns that same table on every later call,
 * so it does not see database changes made after the first load. Instances also serve as the row
 * model that ListAll fills.
 */
using System;

namespace Selnotec.ERP.BLL.Customer
{
    /// <summary>
    /// 数据层
    /// </summary>
    public class EduLevel
    {
        #region 类初始化
        /// <summary>
        /// 数据层
        /// </summary>
        private Selnotec.ERP.DAL.Customer.EduLevel mEduLevelData = new Selnotec.ERP.DAL.Customer.EduLevel();
        #endregion

        #region 分页变量
        /// <summary>
        /// 分页对象
        /// </summary>
        protected Selnotec.ERP.Common.Data.PagingInfo mPage = new Selnotec.ERP.Common.Data.PagingInfo();
        /// <summary>
        /// 分页
        /// </summary>
        public Selnotec.ERP.Common.Data.PagingInfo PageInfo
        {
            get { return mPage; }
            set { mPage = value; }
        }
        #endregion

        #region 变量        
        private int mEduLevelID;
        private string mEduLevelName;
       
        /// <summary>
        /// 教育code
        /// </summary>
        public int EduLevelID
        {
            get { return mEduLevelID; }
            set { mEduLevelID = value; }
        }
        /// <summary>
        /// 教育名称
        /// </summary>
        public string EduLevelName
        {
            get { return mEduLevelName; }
            set { mEduLevelName = value; }
        }
        #endregion

	    /// <summary>
	    /// 教育类型
	    /// </summary>
	    /// <returns>集合</returns>
        public EduLevelCollection ListAll()
        {
            // ListAll turns each reader row into a new EduLevel, converting EduLevelID with
            // Convert.ToInt32 and EduLevelName with ToString. The reader is closed only after the
            // loop has read every row.
            System.Data.SqlClient.SqlDataReader rd = mEduLevelData.ListAll();
            EduLevelCollection collection = new EduLevelCollection();
            EduLevel model;

            while (rd.Read())
            {
                model = new EduLevel();
                model.EduLevelID = Convert.ToInt32(rd["EduLevelID"]);
                model.EduLevelName = rd["EduLevelName"].ToString();
                collection.Add(model);
            }
            rd.Close();
            rd.Dispose();
            return collection;
        }
        /// <summary>
        /// 教育类型
        /// </summary>
        /// <returns>集合</returns>
        public System.Data.DataTable GetAll()
        {
            return mEduLevelData.GetAll().Tables[0];
        }
		
		/// <summary>
		/// Shared by all instances and threads. GetStaticData sets it once, and nothing in this
		/// class clears it.
		/// </summary>
		static System.Data.DataTable dt = null;
		/// <summary>
        /// 缓存数据
        /// </summary>
		public static System.Data.DataTable GetStaticData()
        {
            // Only the first call, while dt is still null, queries through a fresh instance. Every
            // later call returns that same cached table.
            if (dt == null)
            {
                dt = new EduLevel().GetAll();
            }

            return dt;
        }
    }
}
