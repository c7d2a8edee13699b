/*
 * Holds the time limit for one area and express company pair, and saves or reads it through a
 * per-instance data-layer object. LimitTime starts at -1. Add rejects that value, and View sets it
 * back to -1 when no row exists.
 */
using System;
using System.Data.SqlClient;
using Selnotec.ERP.DAL.ThirdExpress;

namespace Selnotec.ERP.BLL.ThirdExpress
{
	/// <summary>
	/// 地区与快递的时限
	/// </summary>
	public class AreaExpress
	{ 
        private Selnotec.ERP.DAL.ThirdExpress.AreaExpress aeData = new Selnotec.ERP.DAL.ThirdExpress.AreaExpress();
        private string mAreaID;
        private int mExpressCompanyID;
        private int mLimitTime = -1;

        public string AreaID
        {
            get { return mAreaID; }
            set { mAreaID = value; }
        }

        public int ExpressCompanyID
        {
            get { return mExpressCompanyID; }
            set { mExpressCompanyID = value; }
        }

        public int LimitTime
        {
            get { return mLimitTime; }
            set { mLimitTime = value; }
        }

        /// <summary>
        /// 增加
        /// </summary>
        public void Add()
        {
            // Each check throws before anything is written. The limit must be changed from -1, the
            // company ID must be positive and the area ID must not be empty.
            if (mLimitTime == -1)
                throw new Exception("时限值设置错误");
            if (mExpressCompanyID <= 0)
                throw new Exception("配送公司设置错误");
            if (string.IsNullOrEmpty(mAreaID))
                throw new Exception("地区设置错误");
            aeData.Add(mAreaID, mExpressCompanyID, mLimitTime);
        }

        public void View()
        {
            if (mExpressCompanyID <= 0)
                throw new Exception("配送公司设置错误");
            if (string.IsNullOrEmpty(mAreaID))
                throw new Exception("地区设置错误");
            // Only the first row is read, and its LimitTime column is converted to int.
            SqlDataReader reader = aeData.View(mAreaID,mExpressCompanyID);
            if (reader.Read())
            {
                mLimitTime = Convert.ToInt32(reader["LimitTime"]);
            }
            else
            {
                mLimitTime = -1;
            }
            // Close and Dispose release the reader once the value has been taken.
            reader.Close();
            reader.Dispose();
        }
	}
}
