/*
 * Manages customer occupations. Single adds and renames go to the data layer, while lists come
 * back either as a VocationCollection of new Vocation objects or as a DataTable. A static table
 * shared by every instance caches the full list. Add and Edit reset it, so the next GetStaticData
 * call reloads it.
 */
using System;
using Selnotec.ERP.DAL;
using Selnotec.ERP.Common.Data;
using System.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.BLL.Customer
{
    /// <summary>
    /// 客户的职业管理
    /// </summary>
    public class Vocation
    {
        //定义分页实体类
        protected PagingInfo mPage = new PagingInfo();
        private DAL.Customer.Vocation mVocationData = new DAL.Customer.Vocation();

        

        private int mVocationID;
        private string mVocationName;
        /// <summary>
        /// Process-wide cache that GetStaticData fills lazily; only Add and Edit in this class
        /// clear it.
        /// </summary>
        private static DataTable dt;

        //分页
        public PagingInfo PageInfo
        {
            get { return this.mPage; }
            set { this.mPage = value; }
        }

        /// <summary>
        /// 职业编号
        /// </summary>
        public int VocationID
        {
            get
            {
                return this.mVocationID;
            }
            set
            {
                this.mVocationID = value;
            }
        }

        /// <summary>
        /// 职业名称
        /// </summary>
        public string VocationName
        {
            get
            {
                return this.mVocationName;
            }
            set
            {
                this.mVocationName = value;
            }
        }

        /// <summary>
        /// 增加一个职业
        /// </summary>
        public void Add()
        {
            this.mVocationData.Add(this.mVocationName);
            // Clearing the cache after the write makes the next GetStaticData call read the list
            // with the new occupation instead of the old one.
            dt = null;
        }

        /// <summary>
        /// 修改一个职业的名称
        /// </summary>
        public void Edit()
        {
            this.mVocationData.Edit(this.mVocationID, this.mVocationName);
            dt = null;
        }

        /// <summary>
        /// 列出所有的职业信息
        /// </summary>
        /// <returns></returns>
        public VocationCollection ListAll()
        {
            using SqlDataReader rs = this.mVocationData.ListAll();

            VocationCollection clist = new VocationCollection();

            while (rs.Read())
            {
                // Each row becomes its own Vocation with only ID and name set; a DBNull ID makes
                // Convert.ToInt32 throw.
                Vocation cVocation = new Vocation();
                cVocation.VocationID = Convert.ToInt32(rs["VocationID"]);
                cVocation.VocationName = rs["VocationName"].ToString();
                clist.Add(cVocation);
            }
            rs.Close();
            rs.Dispose();
            return clist;
        }

        public DataTable GetAll()
        {
            return this.mVocationData.GetAll().Tables[0];
        }

        public static DataTable GetStaticData()
        {
            if (dt == null)
            {
                // A throwaway instance does the load. Until Add or Edit runs, every later call
                // returns this same table object.
                dt=new Vocation().GetAll();
            }
            return dt;
        }
    }
}
