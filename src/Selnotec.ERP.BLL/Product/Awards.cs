/*
 * Defines a points-exchange offer for one product: its code, the points needed, the exchange price
 * and a validity window. Add validates the whole offer before inserting it. Each Update method
 * writes one field keyed by product code and returns quietly when its input is invalid. One
 * data-layer object is shared by all instances.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.BLL.Product 
{
	/// <summary>
	/// Awards。
	/// </summary>
	public class Awards
	{
        private static Selnotec.ERP.DAL.Product.AwardsData dal = new Selnotec.ERP.DAL.Product.AwardsData();
        private string productCode;
        private int points;
        private decimal price;
        private System.DateTime createTime;
        private bool isCancel;
        private System.DateTime beginTime;
        private System.DateTime endTime;

        /// <summary>
        /// 产品编码
        /// </summary>
        public string ProductCode
        {
            set { productCode = value; }
            get { return productCode; }
        }
        /// <summary>
        /// 积分
        /// </summary>
        public int Points
        {
            set { points = value; }
            get { return points; }
        }
        /// <summary>
        /// 兑换价
        /// </summary>
        public decimal Price
        {
            set { price = value; }
            get { return price; }
        }
        /// <summary>
        /// 生成时间
        /// </summary>
        public DateTime CreateTime
        {
            get { return createTime; }
        }
        /// <summary>
        /// 是否取消
        /// </summary>
        public bool IsCancel
        {
            set { isCancel = value; }
            get { return isCancel; }
        }
        /// <summary>
        /// 兑换产品开始时间
        /// </summary>
        public DateTime BeginTime
        {
            set { beginTime = value; }
            get { return beginTime; }
        }
        /// <summary>
        /// 兑换产品截止时间
        /// </summary>
        public DateTime EndTime
        {
            set { endTime = value; }
            get { return endTime; }
        }

        /// <summary>
        /// 增加
        /// </summary>
        /// <returns></returns>
        public int Add()
        {
            // Return codes are -2 for a missing product code and 0 for any other broken rule;
            // otherwise the result is whatever the data layer returns.
            if (string.IsNullOrEmpty(productCode))
            {
                return -2;
            }
            if (points <= 0)
            {
                return 0;
            }
            // A price of 0 passes; only negative prices are refused.
            if (price < 0)
            {
                return 0;
            }
            // Equal times pass, so an offer whose times were both left unset (both
            // DateTime.MinValue) is accepted.
            if (beginTime > endTime)
            {
                return 0;
            }

            // Times go in exactly as set, unlike UpdateBeginTime and UpdateEndTime, which trim
            // them to the bounds of the day.
            return dal.Add(this.productCode, this.points, this.price, this.beginTime, this.endTime);
        }
        /// <summary>
        /// 更新产品是否还在积分周期内
        /// </summary>
        public void UpdateIsCancel()
        {
            if (string.IsNullOrEmpty(productCode))
            {
                return;
            }
            // Only the product code is checked; the flag is written whatever its value.
            dal.UpdateIsCancel(this.productCode, this.isCancel);
        }
        /// <summary>
        /// 更新所需积分
        /// </summary>
        public void UpdatePoints()
        {
            if (string.IsNullOrEmpty(productCode))
            {
                return;
            }
            // Zero or negative points skip the update without any signal to the caller.
            if (points <= 0)
            {
                return;
            }
            dal.UpdatePoints(this.productCode, this.points);
        }
        /// <summary>
        /// 更新兑换价
        /// </summary>
        public void UpdatePrice()
        {
            if (string.IsNullOrEmpty(productCode))
            {
                return;
            }
            if (price < 0)
            {
                return;
            }
            dal.UpdatePrice(this.productCode, this.price);
 
        }

        /// <summary>
        /// 更新起始时间
        /// </summary>
        public void UpdateBeginTime()
        {
            if (string.IsNullOrEmpty(productCode))
            {
                return;
            }
            // Date drops the time of day, so any begin time is stored as midnight at the start of
            // that day.
            dal.UpdateBeginTime(this.productCode, this.BeginTime.Date);
        }
        /// <summary>
        /// 更新结束时间
        /// </summary>
        public void UpdateEndTime()
        {
            if (string.IsNullOrEmpty(productCode))
            {
                return;
            }
            // Stretches the end to the last second of its day. For example, 14:30 becomes that
            // day's midnight, then the next day's midnight, then 23:59:59 of the original day.
            dal.UpdateEndTime(this.productCode, this.EndTime.Date.AddDays(1).AddSeconds(-1));
        }

        /// <summary>
        /// 分页
        /// </summary>
        /// <returns></returns>
        public DataTable Paging(string condition, int pageSize, int pageNo, out int records, out int pages)
        {
            DataSet ds = dal.Paging(condition, pageSize, pageNo, out records, out pages);
            // Unlike the Tables[0] calls elsewhere, a null or empty result gives null here instead
            // of throwing. The records and pages counts still come from the data layer.
            if (ds != null && ds.Tables.Count > 0)
                return ds.Tables[0];
            else
                return null;
        }
	}
}
