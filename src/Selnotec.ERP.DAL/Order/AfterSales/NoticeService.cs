/*
 * Builds the SQL for notices: filtered lists, a single notice with its items, and inserts and
 * updates of headers and items. The filtered lists share a from-clause of comma-separated sources
 * with no join conditions, so the caller's text must supply the conditions that link them. The
 * ExpressCompany source gets an extra row with ID 0 and an empty name, so a notice whose
 * ExpressCompanyID is 0 still finds a match. AddNotice creates a notice and returns its generated
 * code, while items are written one row at a time and can be cleared all at once.
 */
using System;
using System.Data;

namespace Selnotec.ERP.DAL.Order.AfterSales
{
    /// <summary>
    /// 通知单 (按条件查询, 修改); 快递公司与员工只取用到的列, 以免与通知单的列重名; 未定配送站 (0) 的通知单配一个空名的快递公司
    /// </summary>
    public class NoticeService
    {
        /// <summary>
        /// If the caller's text has no conditions relating n to ns and ec, every notice is paired
        /// with every status and every company.
        /// </summary>
        private const string NoticeFrom = "Notice n, NoticeStatus ns, (select ExpressCompanyID, CompanyName from ExpressCompany union all select 0, '') ec ";

        /// <summary>
        /// queryText 以 where 开头
        /// </summary>
        public DataSet GetNoticeByCondition(string queryText)
        {
            // Newest notices come first.
            return SqlHelper.ExecuteDataSet("select n.*, ns.StatusName, ec.CompanyName from " + NoticeFrom + queryText + " order by n.CreateTime desc");
        }

        public DataSet GetNoticeByCondition(string queryText, int pageSize, int pageNo, out int records, out int pages)
        {
            // The where text travels inside the from argument, after an employee source that
            // queryText must also join, and the separate condition argument is passed as null.
            return SqlHelper.Paging("n.*, ns.StatusName, ec.CompanyName, em.EmployeeName", NoticeFrom + ", (select EmployeeNo, EmployeeName from Employee) em " + queryText,
                null, "order by n.CreateTime desc", pageSize, pageNo, out records, out pages);
        }

        public DataSet GetNoticeByNoticeId(string noticeId)
        {
            // Left joins keep the notice even when its status or express company has no matching
            // row; the name columns are then null.
            return SqlHelper.ExecuteDataSet("select n.*, ns.StatusName, ec.CompanyName from Notice n left join NoticeStatus ns on ns.Status = n.Status " +
                "left join ExpressCompany ec on ec.ExpressCompanyID = n.ExpressCompanyID where n.NoticeCode = @NoticeCode", SqlHelper.Param("@NoticeCode", noticeId));
        }

        public DataSet GetNoticeDetailByNoticeId(string noticeId)
        {
            // Items come back ordered by suit, then by row number within the suit, then by
            // product; the reason text is null when ReasonID matches nothing.
            return SqlHelper.ExecuteDataSet("select d.*, r.Reason from NoticeDetail d left join ReturnReason r on r.ReasonID = d.ReasonID where d.NoticeCode = @NoticeCode order by d.SuitCode, d.SuitRowNo, d.ProductCode",
                SqlHelper.Param("@NoticeCode", noticeId));
        }

        public void UpdateNoticeInfo(string noticeId, long orderId, int userId, string houseId, string countryId, string province, string city, string area, string addressee, string phone, string mobilePhone, string address, bool callBefore, string receiveTime, string remark, string maker, string reasonId, string reason, int statusId, int expressCompanyId)
        {
            // Every column is overwritten, including ExpressCompanyID, which AddNotice does not
            // set; UpdateTime is refreshed from the database clock.
            SqlHelper.ExecuteNonQuery("update Notice set FormCode = @FormCode, UserID = @UserID, HouseCode = @HouseCode, CountryID = @CountryID, Province = @Province, City = @City, Area = @Area, " +
                "Addressee = @Addressee, Phone = @Phone, MobilePhone = @MobilePhone, Address = @Address, CallBefore = @CallBefore, ReceiveTime = @ReceiveTime, Remark = @Remark, Maker = @Maker, " +
                "ReasonID = @ReasonID, Reason = @Reason, Status = @Status, ExpressCompanyID = @ExpressCompanyID, UpdateTime = getdate() where NoticeCode = @NoticeCode",
                SqlHelper.Param("@NoticeCode", noticeId), SqlHelper.Param("@FormCode", orderId), SqlHelper.Param("@UserID", userId), SqlHelper.Param("@HouseCode", houseId),
                SqlHelper.Param("@CountryID", countryId), SqlHelper.Param("@Province", province), SqlHelper.Param("@City", city), SqlHelper.Param("@Area", area),
                SqlHelper.Param("@Addressee", addressee), SqlHelper.Param("@Phone", phone), SqlHelper.Param("@MobilePhone", mobilePhone), SqlHelper.Param("@Address", address),
                SqlHelper.Param("@CallBefore", callBefore), SqlHelper.Param("@ReceiveTime", receiveTime), SqlHelper.Param("@Remark", remark), SqlHelper.Param("@Maker", maker),
                SqlHelper.Param("@ReasonID", reasonId), SqlHelper.Param("@Reason", reason), SqlHelper.Param("@Status", statusId), SqlHelper.Param("@ExpressCompanyID", expressCompanyId));
        }

        public void DeleteNoticeDetailByNoticeId(string noticeId)
        {
            // AddNoticeDetail inserts only one row per call, so rewriting a notice's items means
            // this delete followed by one insert per item.
            SqlHelper.ExecuteNonQuery("delete from NoticeDetail where NoticeCode = @NoticeCode", SqlHelper.Param("@NoticeCode", noticeId));
        }

        public void AddNoticeDetail(string noticeId, string productId, string suitId, int suitRowNo, string productName, string unit, int amount, decimal sellPrice, string size, string remark, string reasonId)
        {
            // A null or empty suit code is stored as '0': "" gives '0', while a real code is kept
            // as given.
            SqlHelper.ExecuteNonQuery("insert into NoticeDetail(NoticeCode, ProductCode, SuitCode, SuitRowNo, ProductName, Unit, Amount, SellPrice, Size, Remark, ReasonID) " +
                "values(@NoticeCode, @ProductCode, coalesce(nullif(@SuitCode, ''), '0'), @SuitRowNo, @ProductName, @Unit, @Amount, @SellPrice, @Size, @Remark, @ReasonID)",
                SqlHelper.Param("@NoticeCode", noticeId), SqlHelper.Param("@ProductCode", productId), SqlHelper.Param("@SuitCode", suitId), SqlHelper.Param("@SuitRowNo", suitRowNo),
                SqlHelper.Param("@ProductName", productName), SqlHelper.Param("@Unit", unit), SqlHelper.Param("@Amount", amount), SqlHelper.Param("@SellPrice", sellPrice),
                SqlHelper.Param("@Size", size), SqlHelper.Param("@Remark", remark), SqlHelper.Param("@ReasonID", reasonId));
        }

        /// <summary>
        /// 作废: 置为给定状态
        /// </summary>
        public void DeleteNoticeByNoticeId(string noticeId, int status)
        {
            // Only the status and UpdateTime change; the row and its items stay in place.
            SqlHelper.ExecuteNonQuery("update Notice set Status = @Status, UpdateTime = getdate() where NoticeCode = @NoticeCode",
                SqlHelper.Param("@NoticeCode", noticeId), SqlHelper.Param("@Status", status));
        }

        public string AddNotice(long orderId, int userId, string houseId, string countryId, string province, string city, string area, string addressee, string phone, string mobilePhone, string address, bool callBefore, string receiveTime, string remark, string maker, string reasonId, string reason, int statusId)
        {
            // The database returns the new NoticeCode, which is converted to a string.
            // ExpressCompanyID is not in the column list, so it takes whatever the column gives by
            // default.
            return Convert.ToString(SqlHelper.ExecuteScalar("insert into Notice(FormCode, UserID, HouseCode, CountryID, Province, City, Area, Addressee, Phone, MobilePhone, Address, CallBefore, ReceiveTime, Remark, Maker, ReasonID, Reason, Status) " +
                "values(@FormCode, @UserID, @HouseCode, @CountryID, @Province, @City, @Area, @Addressee, @Phone, @MobilePhone, @Address, @CallBefore, @ReceiveTime, @Remark, @Maker, @ReasonID, @Reason, @Status) returning NoticeCode",
                SqlHelper.Param("@FormCode", orderId), SqlHelper.Param("@UserID", userId), SqlHelper.Param("@HouseCode", houseId), SqlHelper.Param("@CountryID", countryId),
                SqlHelper.Param("@Province", province), SqlHelper.Param("@City", city), SqlHelper.Param("@Area", area), SqlHelper.Param("@Addressee", addressee),
                SqlHelper.Param("@Phone", phone), SqlHelper.Param("@MobilePhone", mobilePhone), SqlHelper.Param("@Address", address), SqlHelper.Param("@CallBefore", callBefore),
                SqlHelper.Param("@ReceiveTime", receiveTime), SqlHelper.Param("@Remark", remark), SqlHelper.Param("@Maker", maker), SqlHelper.Param("@ReasonID", reasonId),
                SqlHelper.Param("@Reason", reason), SqlHelper.Param("@Status", statusId)));
        }
    }
}
