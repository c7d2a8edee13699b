/*
 * Integration tests for the after-sales business objects, run against a shared database whose SQL
 * here is PostgreSQL (returning, CTE inserts, interval arithmetic). Helpers write orders, notices,
 * returns forms, applications and express companies straight into tables through
 * DatabaseFixture.Scalar. They make codes unique with a Guid fragment or the static counter mSeq,
 * so tests sharing the database do not see each other's rows. Each test then drives one business
 * object through a fixed order of calls and asserts on what it or a fresh instance reads back.
 * Several assertions depend on reference rows the database must already hold, such as reason IDs
 * '1' and '2' resolving to 尺码偏大 and 开线.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using Selnotec.ERP.BLL.AfterSales;
using Selnotec.ERP.BLL.Order.AfterSales;
using Selnotec.Services.AfterSales.DTO;
using Selnotec.Services.Notice.DTO;
using Selnotec.Services.Order.AfterSales.CommonDTO;
using Selnotec.Services.Order.AfterSales.DTO;
using Xunit;

namespace Selnotec.ERP.Tests
{
    /// <summary>
    /// 售后: 通知单, 来电记录, 退换原因, 收款单, 售后申请, 退货差异, 预处理
    /// </summary>
    [Collection("db")]
    public class AfterSalesTests
    {
        /// <summary>
        /// Static, so the sequence continues across all tests in the class; Interlocked.Increment
        /// gives each caller a distinct value even if calls overlap.
        /// </summary>
        private static int mSeq;

        /// <summary>
        /// Takes the first 8 hex digits of a new Guid in upper case, e.g. prefix TH gives TH
        /// followed by 8 characters, so texts and codes filtered on later rarely match rows from
        /// other tests or runs.
        /// </summary>
        private static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();
        }

        /// <summary>
        /// The counter step of 1000 is larger than any millisecond value (0 to 999), so two calls
        /// in one run never collide: the third call at 42 ms gives 7000000000 + 3000 + 42 =
        /// 7000003042.
        /// </summary>
        private static long NewFormCode()
        {
            return 7000000000L + Interlocked.Increment(ref mSeq) * 1000L + DateTime.Now.Millisecond;
        }

        private static int NewExpressCompany()
        {
            // Every call adds a new company named 售后快递 and returns its generated id, so filters on
            // that id match only the current test's rows while ExpressCompanyName assertions can
            // still expect 售后快递.
            return Convert.ToInt32(DatabaseFixture.Scalar("insert into ExpressCompany(CompanyName) values('售后快递') returning ExpressCompanyID"));
        }

        /// <summary>
        /// 直接写入一张通知单 (状态 35 待分配, 制单人 SH001)
        /// </summary>
        private static string InsertNotice(long formCode, int expressCompanyID, string houseCode)
        {
            // The placeholders are used out of textual order: {2} is the house code and {1} the
            // express company; ReasonID is stored as the text '1', and the generated NoticeCode is
            // returned as a string.
            return Convert.ToString(DatabaseFixture.Scalar(string.Format(
                "insert into Notice(FormCode, Status, HouseCode, ExpressCompanyID, Maker, Addressee, Province, City, Area, Address, ReceiveTime, ReasonID) " +
                "values({0}, 35, '{2}', {1}, 'SH001', '张三', '北京', '北京', '朝阳', '建国路1号', '工作日', '1') returning NoticeCode", formCode, expressCompanyID, houseCode)));
        }

        /// <summary>
        /// 写入订单: 衬衫 1A1111WM 90 元 1 件, T恤 1T1116WM 45 元 2 件 (套装 S01 第 1 组), 低价袜子 0S0001 1 元
        /// </summary>
        private static long InsertOrder()
        {
            long form = NewFormCode();
            // Price 181 equals the line total 90×1 + 45×2 + 1×1; the two T恤 lines belong to suit
            // S01 row 1, whose OrderSuit row carries the suit name later read back as T恤两件套, and
            // the 1-yuan sock is the low-price line that IsIncludeLowPriceProduct detects; the
            // fixed SendTime must fall inside the 发货时间 window in
            // AfterSalesReceiptOrdersAreQueriedByTheirConditions.
            DatabaseFixture.Scalar(string.Format(
                "insert into OrderForm(FormCode, UserID, UserName, Addressee, Phone, MobilePhone, Price, WebSourceUserName, SendTime, UpdateTime) values({0}, 0, 'buyer', '张三', '010-2', '137', 181, 'tb_buyer', '2026-11-02', '2026-11-05'); " +
                "insert into OrderDetail(FormCode, ProductCode, ProductName, Unit, OrderAmount, SellPrice, Size, SuitCode, SuitRowNo) values" +
                "({0}, '1A1111WM', '衬衫', '件', 1, 90, 'M', '0', 1), ({0}, '1T1116WM', 'T恤', '件', 2, 45, 'M', 'S01', 1), ({0}, '0S0001', '袜子', '双', 1, 1, '', '0', 1); " +
                "insert into OrderSuit(FormCode, SuitRowNo, SuitCode, SuitName, VPrice, Price) values({0}, 1, 'S01', 'T恤两件套', 100, 90)", form));
            return form;
        }

        /// <summary>
        /// 写入退换货单及其明细: 衬衫 90 元, 赠品 0G1115WM 0 元, 非本站商品 X999 10 元
        /// </summary>
        private static string InsertReturns(long form, int returnsType, bool withDetails)
        {
            // Status 0, house BJ and AuditTime are fixed while returnsType comes from the caller;
            // with withDetails false only the header row is written, giving a returns form with no
            // lines.
            string returns = Unique("TH");
            DatabaseFixture.Scalar(string.Format("insert into ReturnsForm(ReturnsCode, FormCode, ReturnsType, HouseCode, Status, AuditTime) values('{0}', {1}, {2}, 'BJ', 0, '2026-11-10'); ", returns, form, returnsType) +
                (withDetails ? string.Format("insert into ReturnsDetail(ReturnsCode, ProductCode, SuitCode, SuitRowNo, ProductName, Amount, SellPrice, ReasonID) values" +
                "('{0}', '1A1111WM', '0', 1, '衬衫', 1, 90, '1'), ('{0}', '0G1115WM', '0', 1, '赠品', 1, 0, null), ('{0}', 'X999', '0', 1, '外站', 1, 10, null)", returns) : ""));
            return returns;
        }

        #region 来电记录

        private static PhoneLog AddPhoneLog(string text)
        {
            PhoneLog log = new PhoneLog { TypeID = 1, FormCode = NewFormCode(), UserID = 3, UserName = "u3", TrueName = "王五", Phone = "010-1", Mobile = "139", LogText = text, ByDept = "客服", ByPeople = "小李", MediaCode = "M1", SalesType = (int)PhoneLog.SalesTypeEnum.afterSales };
            log.Add();
            // The new id is found again by searching for the log text, so callers pass a Unique
            // text; a repeated text could pick up another test's row.
            log.LogID = Convert.ToInt64(log.ListByCondition("LogText = '" + text + "'").Rows[0]["LogID"]);
            return log;
        }

        [Fact]
        public void PhoneLogIsAddedEditedAndViewed()
        {
            string text = Unique("来电");
            PhoneLog log = AddPhoneLog(text);
            log.Mobile = "138";
            log.Result = "已解释";
            log.Edit();

            // Only LogID is set on this fresh instance, so every asserted field below comes from
            // View reading the database rather than from the object that was edited.
            PhoneLog view = new PhoneLog { LogID = log.LogID };
            view.View();
            Assert.Equal("138", view.Mobile);
            // InputMan reads back as the ByPeople value given at Add.
            Assert.Equal("小李", view.InputMan);
            // The log was added with SalesTypeEnum.afterSales, which must convert to 2 for this
            // assertion.
            Assert.Equal(2, view.SalesType);
            // Edit appends ByPeople followed by 修改 to UpdateLog.
            Assert.Contains("小李 修改", view.UpdateLog);
            // Edit with a Result filled in still leaves the log 未处理; only EditResult, in the next
            // test, moves it to 已处理.
            Assert.Equal("未处理", view.StatusName);

            PhoneLog missing = new PhoneLog { LogID = -5 };
            missing.View();
            // View on an id that does not exist leaves LogID at 0 instead of throwing.
            Assert.Equal(0, missing.LogID);
        }

        [Fact]
        public void PhoneLogResultMarksItDealtAndCancelRemovesIt()
        {
            PhoneLog log = AddPhoneLog(Unique("来电"));
            log.ByPeople = "组长";
            log.Result = "已退款";
            // EditResult records the result and marks the log handled, shown as 已处理.
            log.EditResult();
            PhoneLog view = new PhoneLog { LogID = log.LogID };
            view.View();
            Assert.Equal("已处理", view.StatusName);
            Assert.Equal("已退款", view.Result);

            // Cancel keeps the row but sets Status to -1, shown as 删除, and appends ByPeople
            // followed by 取消 to UpdateLog.
            log.Cancel();
            // The same view instance re-reads the log by the LogID it already holds.
            view.View();
            Assert.Equal(-1, view.Status);
            Assert.Equal("删除", view.StatusName);
            Assert.Contains("组长 取消", view.UpdateLog);
        }

        [Fact]
        public void PhoneLogPagesByCondition()
        {
            // The three logs share one unique MediaCode, so the condition selects exactly them.
            string media = Unique("M");
            for (int i = 0; i < 3; i++)
            {
                new PhoneLog { TypeID = 1, FormCode = 1, LogText = "x", ByPeople = "p", MediaCode = media }.Add();
            }
            PhoneLog logs = new PhoneLog();
            logs.PageInfo.PageSize = 2;
            logs.PageInfo.PageNo = 2;
            // With page size 2, page 2 holds only the third row; the call also fills
            // PageInfo.Records with 3 and Pages with ceil(3 / 2) = 2.
            DataSet page = logs.PagingByCondition("MediaCode = '" + media + "'");
            Assert.Single(page.Tables[0].Rows);
            Assert.Equal(3, logs.PageInfo.Records);
            Assert.Equal(2, logs.PageInfo.Pages);
        }

        #endregion

        #region 退换原因

        [Fact]
        public void ReturnReasonProductTypesAreAddedUpdatedValidatedAndDeleted()
        {
            ReturnReason reasons = new ReturnReason();
            string name = Unique("箱包");
            reasons.InsertNewProductType(name, "tester");
            Assert.True(reasons.ValidateProductTypeExists(name));
            // The new CodeNo is found by selecting the unique name from the full list of product
            // types.
            string codeNo = reasons.GetAllProductTypes().Select("CodeName = '" + name + "'")[0]["CodeNo"].ToString();

            // Arguments are new name, operator, code; the old name no longer validates afterwards,
            // so ValidateProductTypeExists checks by name.
            reasons.UpdateProductType(name + "类", "tester2", codeNo);
            Assert.False(reasons.ValidateProductTypeExists(name));
            Assert.True(reasons.ValidateProductTypeExists(name + "类"));

            // DeleteProductType takes the operator before the code; the last assertion shows the
            // row leaves GetAllProductTypes as well as failing the name check.
            reasons.DeleteProductType("tester3", codeNo);
            Assert.False(reasons.ValidateProductTypeExists(name + "类"));
            Assert.Empty(reasons.GetAllProductTypes().Select("CodeNo = " + codeNo));
        }

        [Fact]
        public void ReturnReasonCategoriesAndDetailsAreKeptUnderTheirParents()
        {
            ReturnReason reasons = new ReturnReason();
            string category = Unique("做工");
            // The category is created under product type '2', and ValidateReasonCategoryExists is
            // scoped to a product type, so the same name under '1' reports false.
            reasons.InsertNewReasonType(category, "2");
            Assert.True(reasons.ValidateReasonCategoryExists("2", category));
            Assert.False(reasons.ValidateReasonCategoryExists("1", category));
            string categoryId = reasons.GetReturnReasonsByProductType("2").Select("CategoryName = '" + category + "'")[0]["CategoryID"].ToString();
            // Product type 2 must be named 鞋 for GetAllReturnReasonTypes to report this
            // ProductTypeName.
            Assert.Equal("鞋", reasons.GetAllReturnReasonTypes().Select("CategoryID = " + categoryId)[0]["ProductTypeName"]);

            reasons.UpdateReasonType(category + "差", categoryId);
            Assert.True(reasons.ValidateReasonCategoryExists("2", category + "差"));

            reasons.InsertNewReasonDetail("脱胶", categoryId);
            Assert.True(reasons.ValidateReasonDetailExists(categoryId, "脱胶"));
            // The new category holds only this detail, so row 0 is it.
            string reasonId = reasons.GetDetailReasonsByReasonType(categoryId).Rows[0]["ReasonID"].ToString();
            reasons.UpdateReasonDetail(reasonId, "严重脱胶");
            Assert.Equal("严重脱胶", reasons.GetDetailReasonByReasonId(reasonId).Rows[0]["Reason"]);
            // ListByTypeId maps ReasonID to reason text, and details added under a category appear
            // among the return-type reasons.
            Assert.Equal("严重脱胶", reasons.ListByTypeId(ReturnReason.ReasonType.returns)[reasonId]);

            reasons.DeleteReasonDetail(reasonId);
            Assert.Empty(reasons.GetDetailReasonByReasonId(reasonId).Rows);
            // A second detail is added first so the assertions after DeleteReasonType show that
            // deleting a category also removes its details.
            reasons.InsertNewReasonDetail("断底", categoryId);
            reasons.DeleteReasonType(categoryId);
            Assert.Empty(reasons.GetReturnReasonsByProductType("2").Select("CategoryID = " + categoryId));
            Assert.Empty(reasons.GetDetailReasonsByReasonType(categoryId).Rows);
        }

        [Fact]
        public void ReturnReasonRejectReasonsAreListedByTheirType()
        {
            ReturnReason reasons = new ReturnReason();
            string text = Unique("拒收");
            reasons.InsertNewRejectReasonDetail(text);
            // ListByTypeID with a capital D returns a DataTable, while ListByTypeId returns the
            // ID-to-text map; reject reasons stay out of the returns map, and 送货太慢 must already
            // exist as a reject reason.
            DataTable reject = reasons.ListByTypeID(ReturnReason.ReasonType.reject);
            Assert.Single(reject.Select("Reason = '" + text + "'"));
            Assert.Contains("送货太慢", reasons.ListByTypeId(ReturnReason.ReasonType.reject).Values);
            Assert.DoesNotContain(text, reasons.ListByTypeId(ReturnReason.ReasonType.returns).Values);
        }

        #endregion

        #region 通知单明细与按条件查询的通知单

        [Fact]
        public void NoticeDetailLinesAreAddedDeletedAndCleared()
        {
            string notice = InsertNotice(NewFormCode(), 0, "BJ");
            DataTable lines = new DataTable();
            // Columns added without a type hold strings, so the amounts and prices in the rows
            // below are stored as text; each row's values follow this column order.
            foreach (string column in new[] { "ProductCode", "ProductName", "Unit", "Amount", "SellPrice", "Size", "SuitCode", "SuitRowNo", "Direction", "Remark", "ReasonID" })
            {
                lines.Columns.Add(column);
            }
            lines.Rows.Add("1A1111WM", "衬衫", "件", 1, 90m, "M", "", 0, 0, "", "1");
            lines.Rows.Add("1T1116WM", "T恤", "件", 2, 45m, "M", "S01", 1, 0, "", "2");
            NoticeDetail details = new NoticeDetail();
            // The test never assigns details.NoticeCode, so Add(notice, lines) must leave it set
            // for ListByNoticeCode, Delete checks and Clear to target this notice.
            Assert.True(details.Add(notice, lines));
            // Add on a NoticeDetail with nothing set throws a plain Exception.
            Assert.Throws<Exception>(() => new NoticeDetail().Add());

            DataTable list = details.ListByNoticeCode().Tables[0];
            Assert.Equal(2, list.Rows.Count);
            // ListByNoticeCode adds the reason text, so ReasonID '1' must resolve to 尺码偏大.
            Assert.Equal("尺码偏大", list.Select("ProductCode = '1A1111WM'")[0]["Reason"]);

            // Delete matches on notice, product, suit code and suit row, so only the T恤 line goes.
            new NoticeDetail { NoticeCode = notice, ProductCode = "1T1116WM", SuitCode = "S01", SuitRowNo = 1 }.Delete();
            Assert.Single(details.ListByNoticeCode().Tables[0].Rows);
            details.Clear();
            Assert.Empty(details.ListByNoticeCode().Tables[0].Rows);
        }

        [Fact]
        public void NoticeServiceFindsNoticesByIdOrderOrHouseExpressStatusAndDays()
        {
            int express = NewExpressCompany();
            long form = NewFormCode();
            string house = Unique("H");
            // A unique house and a fresh express company make every filtered query below match
            // only this notice.
            string notice = InsertNotice(form, express, house);
            NoticeService notices = new NoticeService();

            NoticeDTO byId = notices.GetNoticesByArguments(new NoticeQueryArgumentsDTO { NoticeId = notice }).Single();
            Assert.Equal(form, byId.OrderId);
            // Status 35, as written by InsertNotice, reads back as 待分配.
            Assert.Equal("待分配", byId.Status);
            Assert.Equal("售后快递", byId.ExpressCompanyName);
            Assert.Equal(notice, notices.GetNoticesByArguments(new NoticeQueryArgumentsDTO { OrderId = form }).Single().NoticeId);

            // ExpressCompanyId is a comma-separated text; the extra 'x' entry does not stop the
            // real id from matching, and a window of today to today must cover the notice's
            // creation time, which InsertNotice leaves to the database.
            NoticeQueryArgumentsDTO args = new NoticeQueryArgumentsDTO { HouseId = house, StatusId = 35, ExpressCompanyId = express + ",x", BeginTime = DateTime.Today, EndTime = DateTime.Today };
            Assert.Equal(notice, notices.GetNoticesByArguments(args).Single().NoticeId);
            // Without express company or dates the house and status alone still find the notice.
            Assert.Equal(notice, notices.GetNoticesByArguments(new NoticeQueryArgumentsDTO { HouseId = house, StatusId = 35 }).Single().NoticeId);
            // A window starting tomorrow excludes today's notice.
            args.BeginTime = DateTime.Today.AddDays(1);
            args.EndTime = DateTime.Today.AddDays(2);
            Assert.Empty(notices.GetNoticesByArguments(args));
            args.BeginTime = DateTime.Today;
            // With today's window restored, status 36 alone excludes it.
            args.StatusId = 36;
            Assert.Empty(notices.GetNoticesByArguments(args));
        }

        [Fact]
        public void NoticeServicePagesNoticesWithTheMakersName()
        {
            int express = NewExpressCompany();
            string house = Unique("H");
            for (int i = 0; i < 3; i++)
            {
                InsertNotice(NewFormCode(), express, house);
            }
            // Arguments after the filter are page size 2 and page number 2; three notices give
            // Records 3, Pages 2, and a single row on page 2.
            NoticePagingDTO page = new NoticeService().GetNoticesByArguments(new NoticeQueryArgumentsDTO { HouseId = house, ExpressCompanyId = express.ToString(), BeginTime = DateTime.Today, EndTime = DateTime.Today }, 2, 2);
            Assert.Equal(3, page.Records);
            Assert.Equal(2, page.Pages);
            // Maker is stored as the code SH001 but read back as 售后专员.
            Assert.Equal("售后专员", page.NoticeList.Single().Maker);
            // Page size 2, page 1: Records still counts all three notices of the house.
            Assert.Equal(3, new NoticeService().GetNoticesByArguments(new NoticeQueryArgumentsDTO { HouseId = house }, 2, 1).Records);
        }

        [Fact]
        public void NoticeServiceReadsANoticeWithItsLinesAndModifiesIt()
        {
            int express = NewExpressCompany();
            long form = NewFormCode();
            string code = InsertNotice(form, express, "BJ");
            // This detail is added without suit fields and with ReasonID '2', which must read as
            // 开线.
            new NoticeDetail { NoticeCode = code, ProductCode = "1A1111WM", ProductName = "衬衫", Amount = 1, SellPrice = 90m, ReasonID = "2" }.Add();
            NoticeService notices = new NoticeService();

            NoticeDTO notice = notices.GetNoticeByNoticeId(code);
            Assert.Equal("开线", notice.DetailList.Single().Reason);
            // A detail added without a SuitCode comes back with SuitId '0'.
            Assert.Equal("0", notice.DetailList[0].SuitId);

            // 待分配时就地修改
            notice.Addressee = "李四";
            notice.Maker = "SH001";
            notice.ExpressCompanyId = express;
            notice.DetailList = new List<NoticeDetailDTO> { new NoticeDetailDTO { ProductId = "1T1116WM", Amount = 2, SellPrice = 45m, ReasonId = "1" } };
            // While the status is still 待分配, ModifyNotice updates the header in place and replaces
            // the old detail line with the new list.
            notices.ModifyNotice(notice);
            NoticeDTO modified = notices.GetNoticeByNoticeId(code);
            Assert.Equal("李四", modified.Addressee);
            Assert.Equal("1T1116WM", modified.DetailList.Single().ProductId);

            // 其他状态: 作废原单, 另立新单
            notice.StatusId = (int)NoticeStatus.WaitTransfer;
            notices.ModifyNotice(notice);
            Assert.Equal((int)NoticeStatus.Cancellation, notices.GetNoticeByNoticeId(code).StatusId);
            // The replacement notice is the only one on the order besides the voided original.
            string newCode = notices.GetNoticesByArguments(new NoticeQueryArgumentsDTO { OrderId = form }).Single(n => n.NoticeId != code).NoticeId;
            // The paged overload, size 10 page 1, counts both the voided and the new notice.
            Assert.Equal(2, notices.GetNoticesByArguments(new NoticeQueryArgumentsDTO { OrderId = form }, 10, 1).Records);
            NoticeDTO created = notices.GetNoticeByNoticeId(newCode);
            // The new notice starts as 待配送 and carries the replacement detail with Amount 2.
            Assert.Equal("待配送", created.Status);
            Assert.Equal(2, created.DetailList.Single().Amount);
        }

        #endregion

        #region 退货差异

        [Fact]
        public void ReturnDifferenceIsComputedPagedExportedAndCompleted()
        {
            string returns = Unique("TH"), batch = Unique("B");
            // Only ReturnsCode, FormCode and BatchNo are set; BatchNo is what
            // SetDifferenceCompleteByBatchNo matches in the next test.
            DatabaseFixture.Scalar("insert into ReturnsForm(ReturnsCode, FormCode, BatchNo) values('" + returns + "', " + NewFormCode() + ", '" + batch + "')");
            BLL.AfterSales.ReturnDifference diff = new BLL.AfterSales.ReturnDifference();
            // The calls run in this order: CreatTable, ClearDiff, the InsertTmp1 and InsertTmp2
            // rows, AddDifference, then GcTable.
            diff.CreatTable();
            diff.ClearDiff(returns);
            // Qty is the InsertTmp2 amount minus the InsertTmp1 amount per product: shirt 1 − 2 =
            // −1, T恤 1 − 1 = 0 and dropped, gift 1 − 0 = 1, leaving two rows.
            diff.InsertTmp1("1A1111WM", 2, 90m, 1);
            diff.InsertTmp1("1T1116WM", 1, 45m, 1);
            diff.InsertTmp2("1A1111WM", 1, 90m, 1);
            diff.InsertTmp2("1T1116WM", 1, 45m, 1);
            diff.InsertTmp2("0G1115WM", 1, 0m, 1);
            diff.AddDifference(returns, 1);
            diff.GcTable();

            string condition = "d.ReturnsID = '" + returns + "'";
            DataTable all = diff.ExportByCondition(condition, "d.ReturnType = 1");
            Assert.Equal(2, all.Rows.Count);
            Assert.Equal(-1, all.Select("ProductCode = '1A1111WM'")[0]["Qty"]);
            Assert.Equal(1, all.Select("ProductCode = '0G1115WM'")[0]["Qty"]);
            // AddDifference also stores that row count, 2, in ReturnsForm.DiffCount.
            Assert.Equal(2, DatabaseFixture.Scalar("select DiffCount from ReturnsForm where ReturnsCode = '" + returns + "'"));
            // All rows were built with type 1, so filtering on ReturnType 2 finds nothing.
            Assert.Empty(diff.ExportByCondition(condition, "d.ReturnType = 2").Rows);

            diff.PageInfo.PageSize = 1;
            diff.PageInfo.PageNo = 1;
            // With page size 1, page 1 holds one of the two rows and Pages becomes 2.
            Assert.Single(diff.PagingByCondition(condition, "").Rows);
            Assert.Equal(2, diff.PageInfo.Pages);

            diff.SetDifferenceComplete(returns);
            // After SetDifferenceComplete both rows of this returns form pass the IsComplete
            // filter.
            Assert.Equal(2, diff.ExportByCondition(condition, "d.IsComplete").Rows.Count);
        }

        [Fact]
        public void ReturnDifferenceIsCompletedByBatch()
        {
            string returns = Unique("TH"), batch = Unique("B");
            DatabaseFixture.Scalar("insert into ReturnsForm(ReturnsCode, FormCode, BatchNo) values('" + returns + "', " + NewFormCode() + ", '" + batch + "')");
            BLL.AfterSales.ReturnDifference diff = new BLL.AfterSales.ReturnDifference();
            diff.CreatTable();
            diff.ClearDiff(returns);
            diff.InsertTmp1("1A1111WM", 1, 90m, 0);
            diff.AddDifference(returns, 0);
            // A batch number that matches no returns form leaves the difference open; only the
            // form's own BatchNo completes it.
            diff.SetDifferenceCompleteByBatchNo(Unique("B"));
            Assert.Empty(diff.ExportByCondition("d.ReturnsID = '" + returns + "'", "d.IsComplete").Rows);
            diff.SetDifferenceCompleteByBatchNo(batch);
            Assert.Single(diff.ExportByCondition("d.ReturnsID = '" + returns + "'", "d.IsComplete").Rows);
        }

        #endregion

        #region 通知单

        private static Notice AddNotice(Notice.EnumNoticeType type, long form, Notice.EnumNoticeStatus status)
        {
            // TotalSum 135 is the shirt 90 plus the T恤 45.
            Notice notice = new Notice { NoticeTypeEnum = type, FormCode = form, HouseCode = "BJ", Addressee = "张三", Phone = "010-2", ReceiveTime = "工作日", Maker = "SH001", ReasonID = "1", Reason = "尺码偏大", NoticeStatusEnum = status, TotalSum = 135m, RefundType = EnumRefundType.Bank, GetPickType = Notice.EnumGetType.UserExpress };
            // The shirt is the GetBack line and the T恤 the Send line; the eleventh value is
            // TotalPrice, and ModifyChangeToReturn later keeps only the GetBack line.
            notice.AllDetailTable.Rows.Add("1A1111WM", "衬衫", "件", 1, 90m, "M", "0", 1, (int)Notice.DetailDirtection.GetBack, "", 90m, "1", "");
            notice.AllDetailTable.Rows.Add("1T1116WM", "T恤", "件", 1, 45m, "M", "0", 1, (int)Notice.DetailDirtection.Send, "", 45m, "1", "");
            Assert.True(notice.Add());
            return notice;
        }

        [Fact]
        public void NoticeIsAddedViewedWithItsLinesAndModified()
        {
            long form = InsertOrder();
            Notice added = AddNotice(Notice.EnumNoticeType.change, form, Notice.EnumNoticeStatus.ChangeInput);
            // Add generates the code, starting with TZ, and stores it in NoticeCode.
            Assert.StartsWith("TZ", added.NoticeCode);
            // A Notice with nothing set fails Add with a plain Exception.
            Assert.Throws<Exception>(() => new Notice().Add());

            Notice notice = new Notice { NoticeCode = added.NoticeCode };
            notice.View();
            Assert.Equal(form, notice.FormCode);
            Assert.Equal(Notice.EnumNoticeType.change, notice.NoticeTypeEnum);
            Assert.Equal("换货录入", notice.StatusName);
            Assert.Equal(EnumRefundType.Bank, notice.RefundType);
            Assert.Equal(Notice.EnumGetType.UserExpress, notice.GetPickType);
            // View fills only the header; GetDetail fills AllDetailTable with the two lines.
            notice.GetDetail();
            Assert.Equal(2, notice.AllDetailTable.Rows.Count);
            Assert.Equal(90m, notice.AllDetailTable.Select("ProductCode = '1A1111WM'")[0]["TotalPrice"]);
            // GetReturnsDetail yields three rows, as many as the order lines InsertOrder wrote; no
            // returns form exists for this order.
            Assert.Equal(3, notice.GetReturnsDetail().Rows.Count);

            notice.Phone = "021-9";
            notice.AdditionalPrice = 10m;
            notice.CallBefore = true;
            notice.Modify();
            Notice modified = new Notice { NoticeCode = added.NoticeCode };
            modified.View();
            Assert.Equal("021-9", modified.Phone);
            Assert.Equal(10m, modified.AdditionalPrice);
            Assert.True(modified.CallBefore);
            // Type ID 2 maps to 换货, the name of the change type.
            Assert.Equal("换货", Notice.GetTypeNameByID(2));
        }

        [Fact]
        public void NoticeChangeTurnsIntoAReturnOnlyOnce()
        {
            Notice notice = AddNotice(Notice.EnumNoticeType.change, InsertOrder(), Notice.EnumNoticeStatus.ChangeInput);
            // The first call converts the change notice and returns 1; the second finds nothing
            // left to convert and returns 0.
            Assert.Equal(1, notice.ModifyChangeToReturn("tester", "127.0.0.1"));
            Assert.Equal(0, notice.ModifyChangeToReturn("tester", "127.0.0.1"));
            notice.View();
            Assert.Equal(Notice.EnumNoticeType.returns, notice.NoticeTypeEnum);
            notice.GetDetail();
            // After conversion only the GetBack shirt line remains; the Send line is dropped.
            Assert.Equal("1A1111WM", notice.AllDetailTable.Rows.Cast<DataRow>().Single()["ProductCode"]);
            // Without a notice code the call throws a plain Exception.
            Assert.Throws<Exception>(() => new Notice().ModifyChangeToReturn("tester", "127.0.0.1"));
        }

        [Fact]
        public void NoticeStatusPrintAndExpressCompanyAreSet()
        {
            long form = InsertOrder();
            int express = NewExpressCompany();
            Notice first = AddNotice(Notice.EnumNoticeType.returns, form, Notice.EnumNoticeStatus.ReturnInput);
            Notice second = AddNotice(Notice.EnumNoticeType.returns, form, Notice.EnumNoticeStatus.ReturnInput);
            // Every code in the list gets the company, whichever instance makes the call.
            first.UpdateExpressCompany(new System.Collections.ArrayList { first.NoticeCode, second.NoticeCode }, express);
            Assert.Equal(express, first.GetExpressCompanyIdByNoticeNo(second.NoticeCode));

            second.NoticeStatusEnum = Notice.EnumNoticeStatus.Nullity;
            // UpdateStatus writes the status held in NoticeStatusEnum, here Nullity.
            second.UpdateStatus();
            Notice byForm = new Notice { FormCode = form, NoticeTypeEnum = Notice.EnumNoticeType.returns };
            // GetByFormCode lists both codes in creation order, the voided one included, while
            // ListPrintedByFormCode keeps only the first.
            Assert.Equal(new object[] { first.NoticeCode, second.NoticeCode }, byForm.GetByFormCode().ToArray());
            DataTable live = byForm.ListPrintedByFormCode();
            Assert.Equal(first.NoticeCode, live.Rows.Cast<DataRow>().Single()["NoticeCode"]);
            // ViewRowToObj maps a row to a Notice, including the joined company name.
            Notice row = Notice.ViewRowToObj(live.Rows[0]);
            Assert.Equal("售后快递", row.ExpressCompanyName);
            Assert.Equal(express, row.ExpressCompanyID);
            Assert.Throws<Exception>(() => new Notice().ListPrintedByFormCode());

            first.NoticeStatusEnum = Notice.EnumNoticeStatus.ReturnPrint;
            first.ExpressCompanyID = express;
            // Print is called with status ReturnPrint and the company set; PagingByCondition below
            // then finds the notice under Status 12, shown as 退货打印.
            first.Print();
            Notice printed = new Notice();
            printed.PageInfo.PageSize = 10;
            printed.PageInfo.PageNo = 1;
            Assert.Single(printed.PagingForPrint("BJ", first.NoticeCode, form, express, DateTime.Today, DateTime.Today.AddDays(1), false).Rows);
            // For house SH with the last flag true PagingForPrint returns null rather than an
            // empty table.
            Assert.Null(printed.PagingForPrint("SH", first.NoticeCode, form, express, DateTime.Today, DateTime.Today.AddDays(1), true));
            DataTable paged = printed.PagingByCondition("v.FormCode = " + form + " and v.Status = 12");
            Assert.Equal("退货打印", paged.Rows[0]["StatusName"]);
            Assert.Equal(1, printed.PageInfo.Records);
        }

        [Fact]
        public void NoticeIsAllocatedToADelivererAndDistributed()
        {
            long form = InsertOrder();
            Notice notice = AddNotice(Notice.EnumNoticeType.returns, form, Notice.EnumNoticeStatus.ReturnInput);
            int station = NewExpressCompany();
            notice.ExpressCompanyID = station;
            // Printing with a station set makes the notice show up in PagingForAllocate for that
            // station.
            notice.Print();
            Notice pages = new Notice();
            pages.PageInfo.PageSize = 10;
            pages.PageInfo.PageNo = 1;
            DateTime from = DateTime.Today, to = DateTime.Today.AddDays(1);
            Assert.Single(pages.PagingForAllocate(from, to, station).Rows);
            Assert.Single(pages.PagingForDistribute(form, "BJ", from, to, true, false, station).Rows);

            // UpdateDeliverMan throws while DeliverMan is unset.
            Assert.Throws<Exception>(() => notice.UpdateDeliverMan());
            notice.DeliverMan = "老王";
            notice.UpdateDeliverMan();
            // Once a deliverer is set the notice leaves PagingForAllocate and appears in
            // PagingAllocated under that name.
            Assert.Empty(pages.PagingForAllocate(from, to, station).Rows);
            Assert.Single(pages.PagingAllocated(from, to, station, "老王").Rows);
            // PagingForDistribute with form 0 and a null house still finds the notice by station
            // once the flags are swapped.
            Assert.Single(pages.PagingForDistribute(0, null, from, to, false, true, station).Rows);
            Assert.Equal(1, pages.PageInfo.Records);

            notice.CancelDeliverMan();
            // CancelDeliverMan removes it from the allocated list; on a notice without a code it
            // throws.
            Assert.Empty(pages.PagingAllocated(from, to, station, "老王").Rows);
            Assert.Throws<Exception>(() => new Notice().CancelDeliverMan());
        }

        [Fact]
        public void NoticesAreFoundByTheNewFormCode()
        {
            Notice notice = AddNotice(Notice.EnumNoticeType.change, InsertOrder(), Notice.EnumNoticeStatus.ChangeInput);
            long newForm = NewFormCode();
            // NewFormCode is written with raw SQL, as the notice has no setter path here.
            DatabaseFixture.Scalar("update Notice set NewFormCode = " + newForm + " where NoticeCode = '" + notice.NoticeCode + "'");
            Notice byNew = new Notice { NewFormCode = newForm };
            Assert.Equal(notice.NoticeCode, byNew.GetByNewFormCode(0).Rows[0]["NoticeCode"]);
            // With argument 0 the notice row comes first; with argument 1 two rows come back.
            Assert.Equal(2, byNew.GetByNewFormCode(1).Rows.Count);
            // A new form code that no notice holds gives null, not an empty table.
            Assert.Null(new Notice { NewFormCode = NewFormCode() }.GetByNewFormCode(0));
        }

        #endregion

        #region 收款单

        [Fact]
        public void ReceiptPayableAccountIsCalculatedAdjustedAndPaid()
        {
            long form = InsertOrder();
            string returns = InsertReturns(form, 0, true);
            Receipt receipt = new Receipt();
            // CalculatePayableAccount stores the voucher's TotalSum, 110, as CanReturnMoney.
            receipt.CalculatePayableAccount(new Model.Stock.Voucher.ReturnInVoucher { Code = returns, ProductSum = 100m, TotalSum = 110m });
            DataRow payable = receipt.GetPayableAccount(returns).Tables[0].Rows[0];
            Assert.Equal(110m, payable["CanReturnMoney"]);

            receipt.UpdateCanReturnMoney(returns, 100m, 0m);
            receipt.UpdateCanReturnMoney(returns, 100m, 90m);
            // After both UpdateCanReturnMoney calls the value is 100, the second argument.
            Assert.Equal(100m, receipt.GetPayableAccount(returns).Tables[0].Rows[0]["CanReturnMoney"]);

            receipt.UpdateOnSitePayment(returns);
            receipt.UpdatePayableStatus(returns, "支付宝");
            DataRow paid = receipt.GetCOReceipt("r.ReturnsCode = '" + returns + "'").Rows[0];
            Assert.Equal(1, paid["PayableStatus"]);
            Assert.Equal("支付宝", paid["PaymentType"]);
            // After UpdateOnSitePayment and UpdatePayableStatus, PayableStatus is 1, PaymentType
            // the given text and OnSitePayment false.
            Assert.Equal(false, paid["OnSitePayment"]);

            Model.Order.OrderInfo order = receipt.GetOrderInfoByRetunsCode(returns);
            Assert.Equal(form, order.Id);
            Assert.Equal("tb_buyer", order.WebSourceUserName);
            // A returns code with no returns form gives null.
            Assert.Null(receipt.GetOrderInfoByRetunsCode(Unique("TH")));
        }

        [Fact]
        public void ReceiptAwardsLowPriceAndForeignProductsAreChecked()
        {
            long form = InsertOrder();
            string returns = InsertReturns(form, 0, true);
            Receipt receipt = new Receipt();
            receipt.CalculatePayableAccount(new Model.Stock.Voucher.ReturnInVoucher { Code = returns, ProductSum = 100m, TotalSum = 100m });
            // Lines priced 0 are collected as product#suit#row, each followed by a comma; only the
            // gift 0G1115WM qualifies.
            receipt.ChangedAwardAfterSales(returns);
            Assert.Equal("0G1115WM#0#1,", receipt.GetPayableAccount(returns).Tables[0].Rows[0]["AwardProducts"]);
            receipt.ChangedAwardAfterSales(form, "");
            // The form-code overload overwrites AwardProducts with the given text, so after "" and
            // then a value only the value remains.
            receipt.ChangedAwardAfterSales(form, "1T1116WM#S01#1,");
            Assert.Equal("1T1116WM#S01#1,", receipt.GetPayableAccount(returns).Tables[0].Rows[0]["AwardProducts"]);

            // The order holds the 1-yuan sock, so it answers true; passed the returns code, it
            // answers false.
            Assert.True(receipt.IsIncludeLowPriceProduct(form));
            Assert.False(receipt.IsIncludeLowPriceProduct(returns));
            Assert.True(receipt.NeedUpdateCanReturnsMoney(returns));
            // True for a returns form with lines, false for one written without lines.
            Assert.False(receipt.NeedUpdateCanReturnsMoney(InsertReturns(form, 0, false)));
            // The answer 2 is the T恤 OrderAmount on the order behind the returns form; an empty
            // returns code gives 0.
            Assert.Equal(2, receipt.GetSendFormAmount(returns, "1T1116WM", "S01", 1));
            Assert.Equal(0, receipt.GetSendFormAmount("", "1T1116WM", "S01", 1));
            // The order's user, id 0, has enough points for 0 but not for 10.
            Assert.True(receipt.IsPointsEnough(form, 0));
            Assert.False(receipt.IsPointsEnough(form, 10));
        }

        [Fact]
        public void ReceiptExceptionsAreCreatedRefusedAndCancelled()
        {
            string returns = InsertReturns(InsertOrder(), 0, false);
            Receipt receipt = new Receipt();
            // The text '0' means no open exception, also for an empty code; after creating one it
            // becomes '1'.
            Assert.Equal("0", receipt.GetExceptionMsg(returns));
            Assert.Equal("0", receipt.GetExceptionMsg(""));
            Assert.True(receipt.CreateReceiptException(new ReceiptExceptionInfo { ReturnsCode = returns, ExceptionType = 2, Content = "商家介入", Operator = "kf" }));
            Assert.Equal("1", receipt.GetExceptionMsg(returns));

            // Updating to Handled keeps the original Content; CancelException then returns false
            // as nothing is open.
            Assert.True(receipt.UpdateReceiptException(new ReceiptExceptionInfo { ReturnsCode = returns, Operator = "buyer", Status = ReceiptExceptionStatus.Handled }));
            DataRow handled = receipt.GetCOReceiptException("ReturnsCode = '" + returns + "'").Rows[0];
            Assert.Equal(1, handled["Status"]);
            Assert.Equal("商家介入", handled["Content"]);
            Assert.False(receipt.CancelException(returns));

            receipt.CreateReceiptException(new ReceiptExceptionInfo { ReturnsCode = returns, Content = "再次介入", Operator = "kf" });
            // A second exception, created without ExceptionType, can be cancelled, which returns
            // true and resets the message to '0'.
            Assert.True(receipt.CancelException(returns));
            Assert.Equal("0", receipt.GetExceptionMsg(returns));
        }

        #endregion

        #region 售后申请

        private static long InsertApplication(long form, int applyType, int station, int daysAgo)
        {
            // One statement: CTE a inserts the application with UpdateTime daysAgo days in the
            // past, d adds two lines for its AcceptCode (the shirt with 开线 and the S01 T恤 with
            // 褪色), and the outer select returns that AcceptCode.
            return Convert.ToInt64(DatabaseFixture.Scalar(string.Format(
                "with a as (insert into AfterSalesApplication(FormCode, ApplyType, StationID, UpdateTime) values({0}, {1}, {2}, localtimestamp - interval '{3} day') returning AcceptCode), " +
                "d as (insert into AfterSalesApplicationDetail(AcceptCode, ProductCode, SuitCode, SuitRowNo, Amount, FaultInfo) select AcceptCode, '1A1111WM', '0', 1, 1, '开线' from a " +
                "union all select AcceptCode, '1T1116WM', 'S01', 1, 1, '褪色' from a) select AcceptCode from a", form, applyType, station, daysAgo)));
        }

        [Fact]
        public void ApplicationListsTheOrderLinesItRefersTo()
        {
            long form = InsertOrder();
            long accept = InsertApplication(form, 1, 0, 0);
            ApplicationBLL applications = new ApplicationBLL();
            // GetDetailWithForOrder returns one row, the shirt line (开线), while
            // GetDetailWithForOrder1 returns both lines.
            DataTable loose = applications.GetDetailWithForOrder(accept);
            Assert.Equal("开线", loose.Rows.Cast<DataRow>().Single()["FaultInfo"]);
            Assert.Equal(2, applications.GetDetailWithForOrder1(accept).Rows.Count);
            // GetSuitDetailFromOrderDetail gives a single row carrying the suit name from
            // OrderSuit.
            Assert.Equal("T恤两件套", applications.GetSuitDetailFromOrderDetail(accept).Rows.Cast<DataRow>().Single()["SuitName"]);
            // The print query takes the code as text and reads the addressee from the order.
            Assert.Equal("张三", applications.GetApplicationByIdForPrint(accept.ToString()).Rows[0]["Addressee"]);
        }

        [Fact]
        public void ApplicationIsPagedAndItsStationSet()
        {
            long form = InsertOrder();
            long first = InsertApplication(form, 1, 0, 0), second = InsertApplication(form, 2, 0, 0);
            ApplicationBLL applications = new ApplicationBLL();
            int records, pages;
            DataTable page = applications.PagingByCondition("a.FormCode = " + form, 1, 1, out records, out pages);
            // Page size 1, page 1: the second-inserted application comes first, and two
            // applications give Pages 2.
            Assert.Equal(second, page.Rows.Cast<DataRow>().Single()["AcceptCode"]);
            Assert.Equal(2, pages);

            // SetStation moves both applications of the order to station 2; for form −1 it returns
            // false.
            Assert.True(applications.SetStation(form, 2, "kf", "10.0.0.1"));
            Assert.False(applications.SetStation(-1, 2, "kf", "10.0.0.1"));
            Assert.Equal(2, applications.PagingByCondition("a.FormCode = " + form + " and a.StationID = 2", 10, 1, out records, out pages).Rows.Count);
            // SetStation writes one ApplicationLog row per application; count(*) comes back as a
            // long.
            Assert.Equal(1L, DatabaseFixture.Scalar("select count(*) from ApplicationLog where AcceptCode = " + first));
        }

        [Fact]
        public void ApplicationsWaitingTooLongAreCancelledAutomatically()
        {
            long form = InsertOrder();
            long old = InsertApplication(form, 1, 1, 20), fresh = InsertApplication(form, 1, 1, 1);
            ApplicationBLL applications = new ApplicationBLL();
            List<long> due = applications.AutoCancelList().Tables[0].Rows.Cast<DataRow>().Select(r => Convert.ToInt64(r["AcceptCode"])).ToList();
            // An application last updated 20 days ago is due and one updated 1 day ago is not, so
            // the cutoff lies between them.
            Assert.Contains(old, due);
            Assert.DoesNotContain(fresh, due);

            Assert.True(applications.AutoCancel(old.ToString()));
            // AutoCancel returns true once, then false for the same code, an empty code or a
            // non-numeric one.
            Assert.False(applications.AutoCancel(old.ToString()));
            Assert.False(applications.AutoCancel(""));
            Assert.False(applications.AutoCancel("abc"));
            Assert.DoesNotContain(old, applications.AutoCancelList().Tables[0].Rows.Cast<DataRow>().Select(r => Convert.ToInt64(r["AcceptCode"])));
        }

        [Fact]
        public void ReceiptAllowsOneExchangePerOrder()
        {
            long form = InsertOrder();
            Receipt receipt = new Receipt();
            // IsChangeOnce is false until the order has an application of type 2.
            Assert.False(receipt.IsChangeOnce(form));
            long exchange = InsertApplication(form, 2, 0, 0);
            Assert.True(receipt.IsChangeOnce(form));
            // Passing that application's own code leaves it out of the check, giving false.
            Assert.False(receipt.IsChangeOnce(form, exchange.ToString()));
        }

        [Fact]
        public void ReturnDifferenceReadsTheShouldAndTheActualReturn()
        {
            long form = InsertOrder();
            long accept = InsertApplication(form, 1, 2, 0);
            string returns = InsertReturns(form, 0, true);
            DataSet should = new BLL.AfterSales.ReturnDifference().GetShouldReturn(returns, accept.ToString());
            // Table 0 prices the T恤 at 45; table 1 holds the three lines of the returns form.
            Assert.Equal(45m, should.Tables[0].Select("ProductCode = '1T1116WM'")[0]["Price"]);
            Assert.Equal(3, should.Tables[1].Rows.Count);
        }

        #endregion

        #region 退换货预处理

        [Fact]
        public void PretreatmentIsDrawnSavedAndReadBack()
        {
            long form = InsertOrder();
            string returns = InsertReturns(form, 3, true);
            BLL.AfterSales.ReturnReplacementPretreatment pre = new BLL.AfterSales.ReturnReplacementPretreatment();
            string cs = Unique("CS");
            // Sets PretreatmentDrawCount in the shared config to 1000, large enough for this
            // returns form of type 3 to be among those drawn.
            new BLL.Config("PretreatmentDrawCount", "1000").Edit();
            int count;
            // With '1' the call draws forms for operator cs and returns them, with count equal to
            // the rows; called with '0' afterwards, the count is unchanged.
            DataTable drawn = pre.GetAssignedPretreatedReturnReplacementInfo("1", cs, "10.0.0.2", out count);
            Assert.Contains(returns, drawn.Rows.Cast<DataRow>().Select(r => r["ReturnsCode"]));
            Assert.Equal(drawn.Rows.Count, count);
            pre.GetAssignedPretreatedReturnReplacementInfo("0", cs, "10.0.0.2", out count);
            Assert.Equal(drawn.Rows.Count, count);

            ReturnReplacementInfoDTO info = new ReturnReplacementInfoDTO { ReturnsId = returns, Remark = "换小一码", Refundment = "原路", ReturnsTypeId = 3 };
            info.ReturnsProduct.Add(new PretreatmentProductInfoDTO { ProductId = "1A1111WM", SuitCode = "0", SuitRowNo = 1, CancelReasonID = "1", Size = "M", OrderAmount = 1 });
            info.ReplaceProduct.Add(new PretreatmentProductInfoDTO { ProductId = "1A1111WS", SuitCode = "0", SuitRowNo = 1, Size = "S", OrderAmount = 1 });
            // Saving at stage 0 records the returned shirt and its replacement for cs, and the
            // form leaves cs's count, which drops by one.
            pre.SavePretreatmentReturnReplacementInfo(cs, "10.0.0.2", 0, info);
            DataTable detail = pre.GetPretreatmentReturnReplacementDetail(0, returns);
            Assert.Equal(new object[] { "1A1111WM", "1A1111WS" }, detail.Rows.Cast<DataRow>().Select(r => r["ProductCode"]).ToArray());
            Assert.Equal("换小一码", detail.Rows[0]["Remark"]);
            Assert.Empty(pre.GetPretreatmentReturnReplacementDetail(1, returns).Rows);
            pre.GetAssignedPretreatedReturnReplacementInfo("0", cs, "10.0.0.2", out count);
            Assert.Equal(drawn.Rows.Count - 1, count);

            info.ReplaceProduct.Clear();
            // Saving again at stage 1 by another operator with no replacement leaves one stage-1
            // line and keeps the two stage-0 lines.
            pre.SavePretreatmentReturnReplacementInfo("manager", "10.0.0.3", 1, info);
            Assert.Single(pre.GetPretreatmentReturnReplacementDetail(1, returns).Rows);
            Assert.Equal(2, pre.GetPretreatmentReturnReplacementDetail(0, returns).Rows.Count);
            // GetReturnsInfoByReturnsId resolves ReasonID '1' to 尺码偏大.
            Assert.Equal("尺码偏大", pre.GetReturnsInfoByReturnsId(returns).Select("ProductCode = '1A1111WM'")[0]["Reason"]);
        }

        [Fact]
        public void AfterSalesReceiptOrdersAreQueriedByTheirConditions()
        {
            long form = InsertOrder();
            string returns = InsertReturns(form, 3, false);
            BLL.AfterSales.ReturnReplacementPretreatment pre = new BLL.AfterSales.ReturnReplacementPretreatment();
            ReturnReplacementInfoQueryCriteriaDTO query = new ReturnReplacementInfoQueryCriteriaDTO { OrderId = form.ToString(), UserName = "buyer", Addressee = "张三", Phone = "137", InHouseCode = "BJ", ReturnStatus = 1, PreStatus = "8", IsDate = true, DateName = "发货时间", DateFrom = new DateTime(2026, 11, 1), DateTo = new DateTime(2026, 11, 3) };
            int count;
            // All filters match the order InsertOrder wrote; the 发货时间 window covers its send time,
            // so the returns form is found with count 1.
            Assert.Equal(returns, pre.GetAfterSalesReceiptOrder(query, out count).Rows[0]["ReturnsCode"]);
            Assert.Equal(1, count);
            query.DateName = "入库时间";
            // Switching the date to 入库时间 with the same window excludes it.
            Assert.Empty(pre.GetAfterSalesReceiptOrder(query, out count).Rows);
            query.IsDate = false;
            query.ReturnId = returns;
            query.CSNo = "nobody";
            // Without dates but with the returns code, an unknown CSNo excludes it, and so does
            // ReturnStatus 3 once CSNo is cleared.
            Assert.Empty(pre.GetAfterSalesReceiptOrder(query, out count).Rows);
            query.CSNo = "";
            query.ReturnStatus = 3;
            Assert.Empty(pre.GetAfterSalesReceiptOrder(query, out count).Rows);
        }

        #endregion
    }
}
