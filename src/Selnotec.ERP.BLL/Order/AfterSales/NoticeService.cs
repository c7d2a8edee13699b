/*
 * Builds SQL WHERE text from after-sales notice query arguments, hands it to the data layer, and
 * maps the returned rows into NoticeDTO and NoticeDetailDTO objects. There are two list queries:
 * an unpaged one that builds its filter inline, and a paged one that builds it through
 * getQueryText. getQueryText also joins the employee table, which lets returnList read
 * EmployeeName. GetNoticeByNoticeId loads a header row and then its detail rows with a second
 * call. Depending on the notice's status, ModifyNotice either updates the notice in place and
 * replaces its details, or cancels it and creates a new notice.
 */
using System;
using System.Data;
using Selnotec.ERP.DAL.Order.AfterSales;
using System.Collections.Generic;
using Selnotec.Services.Notice.DTO;
using System.Text;

namespace Selnotec.ERP.BLL.Order.AfterSales
{
    public class NoticeService
    {
        /// <summary>
        /// The only data-layer instance, used by every method. The class holds no other state.
        /// </summary>
        private readonly Selnotec.ERP.DAL.Order.AfterSales.NoticeService noticeDal = new Selnotec.ERP.DAL.Order.AfterSales.NoticeService();

        #region 通知单列表查询
        /// <summary>
        /// 通知单列表查询
        /// </summary>
        /// <param name="args">入参</param>
        /// <returns>集合</returns>
        public IList<NoticeDTO> GetNoticesByArguments(NoticeQueryArgumentsDTO args)
        {
            // The base clause joins the notice, status and express company aliases, and every
            // appended filter starts with "and" so it chains onto this text. The filters are
            // ranked: a notice code shuts out all other filters, and an order id shuts out status,
            // house, company and date. Only when both are absent do the remaining filters combine.
            StringBuilder queryText = new StringBuilder("where n.Status = ns.Status and n.ExpressCompanyID = ec.ExpressCompanyID ");
            if (!string.IsNullOrEmpty(args.NoticeId))
            {
                // SqlEscape doubles any single quotes in the code before it goes inside the quoted
                // literal.
                queryText.AppendFormat("and n.NoticeCode = '{0}' and n.Status = ns.Status", SqlEscape(args.NoticeId));
            }
            else if (args.OrderId != 0)
            {
                // OrderId is numeric, so it is formatted in without quotes or escaping.
                queryText.AppendFormat("and n.FormCode = {0} and n.Status = ns.Status", args.OrderId);
            }
            else
            {
                if (args.StatusId > 0) queryText.AppendFormat("and n.Status = {0} ", args.StatusId);
                if (!string.IsNullOrEmpty(args.HouseId)) queryText.AppendFormat("and n.HouseCode = '{0}' ", SqlEscape(args.HouseId));
                //快递公司
                if (!string.IsNullOrEmpty(args.ExpressCompanyId) && !args.ExpressCompanyId.Equals("0")) queryText.AppendFormat(" and n.ExpressCompanyID in( {0} )", ToIdList(args.ExpressCompanyId));
                // EndTime is used only when BeginTime is set. The day-based datediff pair keeps
                // rows whose CreateTime date lies from BeginTime's date through EndTime's date.
                // For example, a BeginTime and EndTime two calendar days apart keep rows from all
                // three days, whatever the time of day.
                if (args.BeginTime != DateTime.MinValue) queryText.AppendFormat("and datediff(d,CreateTime,'{0}')<=0 and datediff(d,CreateTime,'{1}')>=0 ", args.BeginTime, args.EndTime);

            }
            // The data layer receives the whole WHERE text. Each row of its first table is mapped
            // by TransformToNoticeDTO, and an empty table yields an empty list.
            DataSet ds = noticeDal.GetNoticeByCondition(queryText.ToString());
            IList<NoticeDTO> notices = new List<NoticeDTO>();
            NoticeDTO notice;
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                notice = new NoticeDTO();
                TransformToNoticeDTO(notice, row);
                notices.Add(notice);
            }
            return notices;
        }
        #endregion

        #region 查询通知单列表  分页接口
        /// <summary>
        /// Paged variant: the filter comes from getQueryText, and the data layer reports total rows
        /// and pages through out parameters. Those totals are copied into the result together with
        /// the requested page size and number.
        /// </summary>
        public NoticePagingDTO GetNoticesByArguments(NoticeQueryArgumentsDTO args, int pageSize, int pageNo)
        {
            int totalRows;
            int totalPages;
            DataSet dataset = noticeDal.GetNoticeByCondition(getQueryText(args), pageSize, pageNo, out totalRows, out totalPages);

            NoticePagingDTO page = new NoticePagingDTO()
            {
                PageNo = pageNo,
                PageSize = pageSize,
                Records = totalRows,
                Pages = totalPages,
                NoticeList = returnList(dataset)
            };
            return page;

        }
        /// <summary>
        /// Maps each row of the first table the same way as the unpaged query, and also fills Maker
        /// from the EmployeeName column supplied by the em join that getQueryText adds.
        /// </summary>
        public IList<NoticeDTO> returnList(DataSet notices)
        {
            IList<NoticeDTO> list = new List<NoticeDTO>();
            NoticeDTO notice;
            foreach (DataRow row in notices.Tables[0].Rows)
            {
                notice = new NoticeDTO();
                TransformToNoticeDTO(notice, row);
                notice.Maker = row["EmployeeName"].ToString();  //制单人姓名
                list.Add(notice);
            }
            return list;
        }
        /// <summary>
        /// 查询字符串拼接
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public string getQueryText(NoticeQueryArgumentsDTO args)
        {
            // Uses the same ranked filters as the unpaged query, but the base clause also matches
            // n.Maker to em.EmployeeNo. This keeps only notices whose maker has an employee row,
            // and supplies EmployeeName for returnList.
            StringBuilder queryText = new StringBuilder("where n.Status = ns.Status and n.ExpressCompanyID = ec.ExpressCompanyID AND n.Maker=em.EmployeeNo ");
            if (!string.IsNullOrEmpty(args.NoticeId))
            {
                queryText.AppendFormat("and n.NoticeCode = '{0}' and n.Status = ns.Status", SqlEscape(args.NoticeId));
            }
            else if (args.OrderId != 0)
            {
                queryText.AppendFormat("and n.FormCode = {0} and n.Status = ns.Status", args.OrderId);
            }
            else
            {
                if (args.StatusId > 0) queryText.AppendFormat("and n.Status = {0} ", args.StatusId);
                if (!string.IsNullOrEmpty(args.HouseId)) queryText.AppendFormat("and n.HouseCode = '{0}' ", SqlEscape(args.HouseId));
                //快递公司
                if (!string.IsNullOrEmpty(args.ExpressCompanyId) && !args.ExpressCompanyId.Equals("0")) queryText.AppendFormat(" and n.ExpressCompanyID in( {0} )", ToIdList(args.ExpressCompanyId));
                if (args.BeginTime != DateTime.MinValue) queryText.AppendFormat("and datediff(d,CreateTime,'{0}')<=0 and datediff(d,CreateTime,'{1}')>=0 ", args.BeginTime, args.EndTime);

            }
            return queryText.ToString();
        }

        /// <summary>
        /// 转义字符串中的单引号
        /// </summary>
        private static string SqlEscape(string value)
        {
            // Doubling each single quote stops the value from ending the SQL literal: ab'c becomes
            // ab''c. Callers only pass values already checked with IsNullOrEmpty.
            return value.Replace("'", "''");
        }

        /// <summary>
        /// 只保留数字ID列表
        /// </summary>
        private static string ToIdList(string ids)
        {
            // Splits on commas, trims each part, and keeps only parts that parse as long, written
            // back out with ToString. For " 3, x,12" the result is "3,12". When nothing parses it
            // returns "0", so the IN list always has at least one item.
            List<string> list = new List<string>();
            foreach (string part in ids.Split(','))
            {
                long id;
                if (long.TryParse(part.Trim(), out id)) list.Add(id.ToString());
            }
            return list.Count > 0 ? string.Join(",", list) : "0";
        }
        #endregion
        #region 基础信息与DataRow映射
        /// <summary>
        /// 基础信息与DataRow映射
        /// </summary>
        /// <param name="notice">通知单主信息</param>
        /// <param name="row">数据库对象</param>
        private void TransformToNoticeDTO(NoticeDTO notice, DataRow row)
        {
            // Columns read without a DBNull check (codes, FormCode, CreateTime, address fields,
            // CallBefore, Status) are converted directly. The guarded columns leave the DTO
            // property at its default when the value is null.
            notice.NoticeId = row["NoticeCode"].ToString();
            notice.OrderId = Convert.ToInt64(row["FormCode"]);
            notice.CreateTime = Convert.ToDateTime(row["CreateTime"]);
            if (row["InTime"] != DBNull.Value)
            {
                notice.InStorageTime = Convert.ToDateTime(row["InTime"]);
            }
            notice.Province = row["Province"].ToString();
            notice.City = row["City"].ToString();
            notice.Area = row["Area"].ToString();
            notice.Addressee = row["Addressee"].ToString();
            if (row["Phone"] != DBNull.Value)
            {
                notice.Phone = row["Phone"].ToString();
            }
            if (row["MobilePhone"] != DBNull.Value)
            {
                notice.MobilePhone = row["MobilePhone"].ToString();
            }
            notice.Address = row["Address"].ToString();
            // ReceiveTime is carried as text and not converted to a date.
            notice.ReceiveTime = row["ReceiveTime"].ToString();
            notice.ReasonId = row["ReasonID"].ToString();
            if (row["Reason"] != DBNull.Value)
            {
                notice.Reason = row["Reason"].ToString();
            }
            if (row["Remark"] != DBNull.Value)
            {
                notice.Remark = row["Remark"].ToString();
            }
            notice.CallBefore = Convert.ToBoolean(row["CallBefore"]);
            // Status receives the display name from the joined status table, while StatusId keeps
            // the numeric code.
            notice.Status = row["StatusName"].ToString();
            notice.StatusId = Convert.ToInt32(row["Status"]);
            notice.HouseId = row["HouseCode"].ToString();
            if (row["CompanyName"] != DBNull.Value)
            {
                notice.ExpressCompanyName = row["CompanyName"].ToString();
            }
        }
        #endregion

        #region 通知单明细信息与DataRow映射
        /// <summary>
        /// 通知单明细信息与DataRow映射
        /// </summary>
        /// <param name="noticeDetail">通知单详细信息</param>
        /// <param name="detailRow">数据库对象</param>
        private void TransformToNoticeDetailDTO(NoticeDetailDTO noticeDetail, DataRow detailRow)
        {
            // Only ProductCode is read unguarded. Every other detail column is copied only when it
            // is not DBNull, so missing values leave the DTO defaults in place.
            noticeDetail.ProductId = detailRow["ProductCode"].ToString();
            if (detailRow["SuitCode"] != DBNull.Value)
            {
                noticeDetail.SuitId = detailRow["SuitCode"].ToString();
            }
            if (detailRow["SuitRowNo"] != DBNull.Value)
            {
                noticeDetail.SuitRowNo = Convert.ToInt32(detailRow["SuitRowNo"]);
            }
            if (detailRow["ProductName"] != DBNull.Value)
            {
                noticeDetail.ProductName = detailRow["ProductName"].ToString();
            }
            if (detailRow["Unit"] != DBNull.Value)
            {
                noticeDetail.Unit = detailRow["Unit"].ToString();
            }
            if (detailRow["Amount"] != DBNull.Value)
            {
                noticeDetail.Amount = Convert.ToInt32(detailRow["Amount"]);
            }
            if (detailRow["SellPrice"] != DBNull.Value)
            {
                noticeDetail.SellPrice = Convert.ToDecimal(detailRow["SellPrice"]);
            }
            if (detailRow["Size"] != DBNull.Value)
            {
                noticeDetail.Size = detailRow["Size"].ToString();
            }
            if (detailRow["Remark"] != DBNull.Value)
            {
                noticeDetail.Remark = detailRow["Remark"].ToString();
            }
            if (detailRow["ReasonID"] != DBNull.Value)
            {
                noticeDetail.ReasonId = detailRow["ReasonID"].ToString();
            }
            if (detailRow["Reason"] != DBNull.Value)
            {
                noticeDetail.Reason = detailRow["Reason"].ToString();
            }
        }
        #endregion

        #region 查询通知单主体信息
        /// <summary>
        /// 查询通知单主体信息
        /// </summary>
        /// <param name="noticeId">通知单主键</param>
        /// <returns></returns>
        public NoticeDTO GetNoticeByNoticeId(string noticeId)
        {
            // Returns null when no header row matches. Otherwise it maps the first row and loads
            // the detail rows with a separate query, so a notice without details gets an empty
            // DetailList rather than null.
            NoticeDTO notice = new NoticeDTO();
            DataSet dataset = noticeDal.GetNoticeByNoticeId(noticeId);
            if (dataset.Tables[0].Rows.Count == 0)
            {
                return null;
            }
            TransformToNoticeDTO(notice, dataset.Tables[0].Rows[0]);
            List<NoticeDetailDTO> detailList = new List<NoticeDetailDTO>();
            NoticeDetailDTO noticeDetail;
            foreach (DataRow row in noticeDal.GetNoticeDetailByNoticeId(noticeId).Tables[0].Rows)
            {
                noticeDetail = new NoticeDetailDTO();
                TransformToNoticeDetailDTO(noticeDetail, row);
                detailList.Add(noticeDetail);
            }
            notice.DetailList = detailList;
            return notice;
        }
        #endregion

        #region 修改通知单
        /// <summary>
        /// 修改通知单
        /// </summary>
        /// <param name="notice">通知单详细信息</param>
        public void ModifyNotice(NoticeDTO notice)
        {
            // 已匹配或待生成时，允许修改附属信息
            if (notice.StatusId == (int)NoticeStatus.WaitDistribute || notice.StatusId == (int)NoticeStatus.WaitMimeograph)
            {
                // In the two editable states the notice keeps its code: the header is updated in
                // place, then all stored detail rows are deleted and re-added from DetailList.
                // DetailList must be non-null in both branches because each one iterates it.
                noticeDal.UpdateNoticeInfo(notice.NoticeId, notice.OrderId, notice.UserId, notice.HouseId, notice.CountryId, notice.Province, notice.City, notice.Area, notice.Addressee, notice.Phone, notice.MobilePhone, notice.Address, notice.CallBefore, notice.ReceiveTime, notice.Remark, notice.Maker, notice.ReasonId, notice.Reason, notice.StatusId, notice.ExpressCompanyId);
                noticeDal.DeleteNoticeDetailByNoticeId(notice.NoticeId);
                foreach (NoticeDetailDTO noticeDetail in notice.DetailList)
                {
                    noticeDal.AddNoticeDetail(notice.NoticeId, noticeDetail.ProductId, noticeDetail.SuitId, noticeDetail.SuitRowNo, noticeDetail.ProductName, noticeDetail.Unit, noticeDetail.Amount, noticeDetail.SellPrice, noticeDetail.Size, noticeDetail.Remark, noticeDetail.ReasonId);
                }
            }
            else // 其他状态时修改实质内容
            {
                // In any other status, the existing notice is passed to DeleteNoticeByNoticeId
                // along with the Cancellation status, and a new notice is created. The details are
                // attached to the code that AddNotice returns, while the DTO's NoticeId still
                // holds the old code.
                noticeDal.DeleteNoticeByNoticeId(notice.NoticeId, (int)NoticeStatus.Cancellation);
                string noticeId = noticeDal.AddNotice(notice.OrderId, notice.UserId, notice.HouseId, notice.CountryId, notice.Province, notice.City, notice.Area, notice.Addressee, notice.Phone, notice.MobilePhone, notice.Address, notice.CallBefore, notice.ReceiveTime, notice.Remark, notice.Maker, notice.ReasonId, notice.Reason, notice.StatusId);
                foreach (NoticeDetailDTO noticeDetail in notice.DetailList)
                {
                    noticeDal.AddNoticeDetail(noticeId, noticeDetail.ProductId, noticeDetail.SuitId, noticeDetail.SuitRowNo, noticeDetail.ProductName, noticeDetail.Unit, noticeDetail.Amount, noticeDetail.SellPrice, noticeDetail.Size, noticeDetail.Remark, noticeDetail.ReasonId);
                }
            }
        }
        #endregion





    }
}
