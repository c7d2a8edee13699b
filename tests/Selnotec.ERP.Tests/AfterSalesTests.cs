using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using Selnotec.ERP.BLL.Order.AfterSales;
using Selnotec.Services.Notice.DTO;
using Xunit;

namespace Selnotec.ERP.Tests
{
    /// <summary>
    /// 售后: 通知单, 来电记录, 退换原因, 收款单, 售后申请, 退货差异, 预处理
    /// </summary>
    [Collection("db")]
    public class AfterSalesTests
    {
        private static int mSeq;

        private static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();
        }

        private static long NewFormCode()
        {
            return 7000000000L + Interlocked.Increment(ref mSeq) * 1000L + DateTime.Now.Millisecond;
        }

        private static int NewExpressCompany()
        {
            return Convert.ToInt32(DatabaseFixture.Scalar("insert into ExpressCompany(CompanyName) values('售后快递') returning ExpressCompanyID"));
        }

        /// <summary>
        /// 直接写入一张通知单 (状态 35 待分配, 制单人 SH001)
        /// </summary>
        private static string InsertNotice(long formCode, int expressCompanyID, string houseCode)
        {
            return Convert.ToString(DatabaseFixture.Scalar(string.Format(
                "insert into Notice(FormCode, Status, HouseCode, ExpressCompanyID, Maker, Addressee, Province, City, Area, Address, ReceiveTime, ReasonID) " +
                "values({0}, 35, '{2}', {1}, 'SH001', '张三', '北京', '北京', '朝阳', '建国路1号', '工作日', '1') returning NoticeCode", formCode, expressCompanyID, houseCode)));
        }

        #region 来电记录

        private static PhoneLog AddPhoneLog(string text)
        {
            PhoneLog log = new PhoneLog { TypeID = 1, FormCode = NewFormCode(), UserID = 3, UserName = "u3", TrueName = "王五", Phone = "010-1", Mobile = "139", LogText = text, ByDept = "客服", ByPeople = "小李", MediaCode = "M1", SalesType = (int)PhoneLog.SalesTypeEnum.afterSales };
            log.Add();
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

            PhoneLog view = new PhoneLog { LogID = log.LogID };
            view.View();
            Assert.Equal("138", view.Mobile);
            Assert.Equal("小李", view.InputMan);
            Assert.Equal(2, view.SalesType);
            Assert.Contains("小李 修改", view.UpdateLog);
            Assert.Equal("未处理", view.StatusName);

            PhoneLog missing = new PhoneLog { LogID = -5 };
            missing.View();
            Assert.Equal(0, missing.LogID);
        }

        [Fact]
        public void PhoneLogResultMarksItDealtAndCancelRemovesIt()
        {
            PhoneLog log = AddPhoneLog(Unique("来电"));
            log.ByPeople = "组长";
            log.Result = "已退款";
            log.EditResult();
            PhoneLog view = new PhoneLog { LogID = log.LogID };
            view.View();
            Assert.Equal("已处理", view.StatusName);
            Assert.Equal("已退款", view.Result);

            log.Cancel();
            view.View();
            Assert.Equal(-1, view.Status);
            Assert.Equal("删除", view.StatusName);
            Assert.Contains("组长 取消", view.UpdateLog);
        }

        [Fact]
        public void PhoneLogPagesByCondition()
        {
            string media = Unique("M");
            for (int i = 0; i < 3; i++)
            {
                new PhoneLog { TypeID = 1, FormCode = 1, LogText = "x", ByPeople = "p", MediaCode = media }.Add();
            }
            PhoneLog logs = new PhoneLog();
            logs.PageInfo.PageSize = 2;
            logs.PageInfo.PageNo = 2;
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
            string codeNo = reasons.GetAllProductTypes().Select("CodeName = '" + name + "'")[0]["CodeNo"].ToString();

            reasons.UpdateProductType(name + "类", "tester2", codeNo);
            Assert.False(reasons.ValidateProductTypeExists(name));
            Assert.True(reasons.ValidateProductTypeExists(name + "类"));

            reasons.DeleteProductType("tester3", codeNo);
            Assert.False(reasons.ValidateProductTypeExists(name + "类"));
            Assert.Empty(reasons.GetAllProductTypes().Select("CodeNo = " + codeNo));
        }

        [Fact]
        public void ReturnReasonCategoriesAndDetailsAreKeptUnderTheirParents()
        {
            ReturnReason reasons = new ReturnReason();
            string category = Unique("做工");
            reasons.InsertNewReasonType(category, "2");
            Assert.True(reasons.ValidateReasonCategoryExists("2", category));
            Assert.False(reasons.ValidateReasonCategoryExists("1", category));
            string categoryId = reasons.GetReturnReasonsByProductType("2").Select("CategoryName = '" + category + "'")[0]["CategoryID"].ToString();
            Assert.Equal("鞋", reasons.GetAllReturnReasonTypes().Select("CategoryID = " + categoryId)[0]["ProductTypeName"]);

            reasons.UpdateReasonType(category + "差", categoryId);
            Assert.True(reasons.ValidateReasonCategoryExists("2", category + "差"));

            reasons.InsertNewReasonDetail("脱胶", categoryId);
            Assert.True(reasons.ValidateReasonDetailExists(categoryId, "脱胶"));
            string reasonId = reasons.GetDetailReasonsByReasonType(categoryId).Rows[0]["ReasonID"].ToString();
            reasons.UpdateReasonDetail(reasonId, "严重脱胶");
            Assert.Equal("严重脱胶", reasons.GetDetailReasonByReasonId(reasonId).Rows[0]["Reason"]);
            Assert.Equal("严重脱胶", reasons.ListByTypeId(ReturnReason.ReasonType.returns)[reasonId]);

            reasons.DeleteReasonDetail(reasonId);
            Assert.Empty(reasons.GetDetailReasonByReasonId(reasonId).Rows);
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
            foreach (string column in new[] { "ProductCode", "ProductName", "Unit", "Amount", "SellPrice", "Size", "SuitCode", "SuitRowNo", "Direction", "Remark", "ReasonID" })
            {
                lines.Columns.Add(column);
            }
            lines.Rows.Add("1A1111WM", "衬衫", "件", 1, 90m, "M", "", 0, 0, "", "1");
            lines.Rows.Add("1T1116WM", "T恤", "件", 2, 45m, "M", "S01", 1, 0, "", "2");
            NoticeDetail details = new NoticeDetail();
            Assert.True(details.Add(notice, lines));
            Assert.Throws<Exception>(() => new NoticeDetail().Add());

            DataTable list = details.ListByNoticeCode().Tables[0];
            Assert.Equal(2, list.Rows.Count);
            Assert.Equal("尺码偏大", list.Select("ProductCode = '1A1111WM'")[0]["Reason"]);

            new NoticeDetail { NoticeCode = notice, ProductCode = "1T1116WM", SuitCode = "S01", SuitRowNo = 1 }.Delete();
            Assert.Single(details.ListByNoticeCode().Tables[0].Rows);
            details.Clear();
            Assert.Empty(details.ListByNoticeCode().Tables[0].Rows);
        }

        [Fact]
        public void Notice1FindsNoticesByIdOrderOrHouseExpressStatusAndDays()
        {
            int express = NewExpressCompany();
            long form = NewFormCode();
            string house = Unique("H");
            string notice = InsertNotice(form, express, house);
            Notice1 notices = new Notice1();

            NoticeDTO byId = notices.GetNoticesByArguments(new NoticeQueryArgumentsDTO { NoticeId = notice }).Single();
            Assert.Equal(form, byId.OrderId);
            Assert.Equal("待分配", byId.Status);
            Assert.Equal("售后快递", byId.ExpressCompanyName);
            Assert.Equal(notice, notices.GetNoticesByArguments(new NoticeQueryArgumentsDTO { OrderId = form }).Single().NoticeId);

            NoticeQueryArgumentsDTO args = new NoticeQueryArgumentsDTO { HouseId = house, StatusId = 35, ExpressCompanyId = express + ",x", BeginTime = DateTime.Today, EndTime = DateTime.Today };
            Assert.Equal(notice, notices.GetNoticesByArguments(args).Single().NoticeId);
            args.BeginTime = DateTime.Today.AddDays(1);
            args.EndTime = DateTime.Today.AddDays(2);
            Assert.Empty(notices.GetNoticesByArguments(args));
            args.BeginTime = DateTime.Today;
            args.StatusId = 36;
            Assert.Empty(notices.GetNoticesByArguments(args));
        }

        [Fact]
        public void Notice1PagesNoticesWithTheMakersName()
        {
            int express = NewExpressCompany();
            string house = Unique("H");
            for (int i = 0; i < 3; i++)
            {
                InsertNotice(NewFormCode(), express, house);
            }
            NoticePagingDTO page = new Notice1().GetNoticesByArguments(new NoticeQueryArgumentsDTO { HouseId = house, ExpressCompanyId = express.ToString(), BeginTime = DateTime.Today, EndTime = DateTime.Today }, 2, 2);
            Assert.Equal(3, page.Records);
            Assert.Equal(2, page.Pages);
            Assert.Equal("售后专员", page.NoticeList.Single().Maker);
        }

        [Fact]
        public void Notice1ReadsANoticeWithItsLinesAndModifiesIt()
        {
            int express = NewExpressCompany();
            long form = NewFormCode();
            string code = InsertNotice(form, express, "BJ");
            new NoticeDetail { NoticeCode = code, ProductCode = "1A1111WM", ProductName = "衬衫", Amount = 1, SellPrice = 90m, ReasonID = "2" }.Add();
            Notice1 notices = new Notice1();

            NoticeDTO notice = notices.GetNoticeByNoticeId(code);
            Assert.Equal("开线", notice.DetailList.Single().Reason);
            Assert.Equal("0", notice.DetailList[0].SuitId);

            // 待分配时就地修改
            notice.Addressee = "李四";
            notice.Maker = "SH001";
            notice.ExpressCompanyId = express;
            notice.DetailList = new List<NoticeDetailDTO> { new NoticeDetailDTO { ProductId = "1T1116WM", Amount = 2, SellPrice = 45m, ReasonId = "1" } };
            notices.ModifyNotice(notice);
            NoticeDTO modified = notices.GetNoticeByNoticeId(code);
            Assert.Equal("李四", modified.Addressee);
            Assert.Equal("1T1116WM", modified.DetailList.Single().ProductId);

            // 其他状态: 作废原单, 另立新单
            notice.StatusId = (int)NoticeStatus.WaitTransfer;
            notices.ModifyNotice(notice);
            Assert.Equal((int)NoticeStatus.Cancellation, notices.GetNoticeByNoticeId(code).StatusId);
            string newCode = Convert.ToString(DatabaseFixture.Scalar("select NoticeCode from Notice where FormCode = " + form + " and NoticeCode <> '" + code + "'"));
            NoticeDTO created = notices.GetNoticeByNoticeId(newCode);
            Assert.Equal("待配送", created.Status);
            Assert.Equal(2, created.DetailList.Single().Amount);
        }

        #endregion

        #region 退货差异

        [Fact]
        public void ReturnDifferenceIsComputedPagedExportedAndCompleted()
        {
            string returns = Unique("TH"), batch = Unique("B");
            DatabaseFixture.Scalar("insert into ReturnsForm(ReturnsCode, FormCode, BatchNo) values('" + returns + "', " + NewFormCode() + ", '" + batch + "')");
            BLL.AfterSales.ReturnDifference diff = new BLL.AfterSales.ReturnDifference();
            diff.CreatTable();
            diff.ClearDiff(returns);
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
            Assert.Equal(2, DatabaseFixture.Scalar("select DiffCount from ReturnsForm where ReturnsCode = '" + returns + "'"));
            Assert.Empty(diff.ExportByCondition(condition, "d.ReturnType = 2").Rows);

            diff.PageInfo.PageSize = 1;
            diff.PageInfo.PageNo = 1;
            Assert.Single(diff.PagingByCondition(condition, "").Rows);
            Assert.Equal(2, diff.PageInfo.Pages);

            diff.SetDifferenceComplete(returns);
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
            diff.SetDifferenceCompleteByBatchNo(Unique("B"));
            Assert.Empty(diff.ExportByCondition("d.ReturnsID = '" + returns + "'", "d.IsComplete").Rows);
            diff.SetDifferenceCompleteByBatchNo(batch);
            Assert.Single(diff.ExportByCondition("d.ReturnsID = '" + returns + "'", "d.IsComplete").Rows);
        }

        #endregion
    }
}
