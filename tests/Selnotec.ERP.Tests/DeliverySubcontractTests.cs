/*
 * Drives the subcontract form classes and the third-party express and delivery-station classes
 * against the shared test database, then asserts the states, counts and query rows each call
 * leaves behind. Helpers create orders through OrderExpress.Insert with increasing form codes and
 * dispatch numbers of D plus the code. They also create sub-stations with unique logins, so each
 * test works on its own rows and nothing is cleaned up. Tests chain calls in the order the
 * business needs, such as assign before deliver, audit before out-store and approve before
 * accepting a transfer. The static Express instance and the form-code counter are shared by every
 * test.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Selnotec.ERP.BLL.Subcontract;
using Selnotec.ERP.Model.ThirdExpress;
using Selnotec.Services.Logistics.Subcontract.DTO;
using Xunit;
using static Selnotec.ERP.Tests.DatabaseFixture;

namespace Selnotec.ERP.Tests
{
    /// <summary>
    /// Joins the db collection, so these tests share the one fixture database and run one at a time
    /// rather than in parallel with each other.
    /// </summary>
    [Collection("db")]
    public class DeliverySubcontractTests
    {
        /// <summary>
        /// None is DateTime.MinValue and is passed where a test leaves a date argument unset. Today
        /// and Tomorrow are fixed once at type initialisation and together span the current day. A
        /// run that crosses midnight keeps the earlier day.
        /// </summary>
        private static readonly DateTime None = DateTime.MinValue, Today = DateTime.Today, Tomorrow = DateTime.Today.AddDays(1);
        /// <summary>
        /// One OrderExpress serves every test, and its PageInfo keeps whatever the last paging call
        /// set. The paging test reads it straight after its own call.
        /// </summary>
        private static readonly BLL.ThirdExpress.OrderExpress Express = new BLL.ThirdExpress.OrderExpress();
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own OrderThirdParty at
        /// page size 10, page 1. Some tests lower PageSize before they page.
        /// </summary>
        private readonly BLL.DMS.OrderThirdParty dms = Dms(10);

        /// <summary>
        /// Seed for form codes: 9100000000 plus one million per second of the current minute.
        /// Second 37 gives 9137000000, so the first code handed out is 9137000001, far below
        /// long.MaxValue.
        /// </summary>
        private static long mNextFormCode = 9100000000L + DateTime.Now.Second * 1000000L;

        private static long NewFormCode()
        {
            // Interlocked.Increment returns the incremented value, so codes never repeat and
            // consecutive calls give consecutive codes. The export check relies on this when b - 1
            // equals a.
            return System.Threading.Interlocked.Increment(ref mNextFormCode);
        }

        /// <summary>
        /// Inserts one cash-on-delivery order for the station and returns its form code.
        /// OrigFormCode is the code minus one, and DispatchNo is D plus the code for lookups by
        /// dispatch number. City and Area are the province text with the city and district suffixes
        /// added, so a unique province also gives unique city and area filters. Freight is always
        /// 10, so report freight totals are 10 per counted order. A failed insert fails the test
        /// here.
        /// </summary>
        private static long SendOrder(int station, string province, int replaceType, decimal money)
        {
            long formCode = NewFormCode();
            Assert.True(Express.Insert(new OrderExpressInfo
            {
                FormCode = formCode, OrigFormCode = formCode - 1, DispatchNo = "D" + formCode, ExpressCompanyID = station, AcceptType = "货到付款", ReplaceType = replaceType,
                HouseCode = "BJ", Province = province, City = province + "市", Area = province + "区", Addressee = "李四", ReceiveMoney = money, Freight = 10m, SendTime = DateTime.Now
            }, "sender", ""));
            return formCode;
        }

        /// <summary>
        /// Plain order with province Beijing, replace type 0 and amount 10.
        /// </summary>
        private static long Send(int station)
        {
            return SendOrder(station, "北京", 0, 10m);
        }

        /// <summary>
        /// Builds the sub-station's names and login from a unique code, so counts and lists
        /// filtered by its id start empty in each test. The status-name test expects the company
        /// name to start with the prefix used here. An id of zero or less fails the test.
        /// </summary>
        private static int NewStation()
        {
            string user = Unique("u");
            int id = new BLL.DMS.OrderThirdParty().AddSubStationInfo(1, "分站" + user, "北京分站" + user, "王五", "100000", "010-1", "a@b.c", "北京", "北京", "海淀", user, "pw", "op");
            Assert.True(id > 0);
            return id;
        }

        /// <summary>
        /// Fresh OrderThirdParty whose PageInfo asks for page 1 at the given size.
        /// </summary>
        private static BLL.DMS.OrderThirdParty Dms(int pageSize)
        {
            BLL.DMS.OrderThirdParty dms = new BLL.DMS.OrderThirdParty();
            dms.PageInfo.PageSize = pageSize;
            dms.PageInfo.PageNo = 1;
            return dms;
        }

        /// <summary>
        /// Reads FormCode from every row as long, so the column must come back as bigint or the
        /// unboxing cast throws. Row order is kept.
        /// </summary>
        private static long[] FormCodes(DataTable table)
        {
            return table.Rows.Cast<DataRow>().Select(r => (long)r["FormCode"]).ToArray();
        }

        /// <summary>
        /// Compares the codes as an ordered sequence. Each expectation therefore also fixes the row
        /// order, and any extra or missing row fails.
        /// </summary>
        private static void AssertCodes(DataTable table, params long[] formCodes)
        {
            Assert.Equal(formCodes, FormCodes(table));
        }

        private static string[] Col(DataTable table, string column)
        {
            // Convert.ToString turns DBNull into an empty string, so null cells compare as empty
            // instead of throwing.
            return table.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[column])).ToArray();
        }

        /// <summary>
        /// Sets the order to a status code with every reason and note field empty and operator op.
        /// Returns whether the change was accepted.
        /// </summary>
        private static bool Change(long formCode, string status)
        {
            return Express.OrderThirdPartyChangeStatus(formCode, status, "", "", "", "", "", "op", "");
        }

        /// <summary>
        /// Date offset from Today, formatted yyyy-MM-dd for methods that take dates as strings.
        /// Day(1) is tomorrow.
        /// </summary>
        private static string Day(int days)
        {
            return Today.AddDays(days).ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// Calls the long OrderThirdPartyEdit overload with first argument 2 and the given
        /// delivery-man id. Its bool result is ignored and the out string is returned, which the
        /// callers discard as well.
        /// </summary>
        private static string Edit(BLL.DMS.OrderThirdParty dms, string list, int station, string statusNew, string statusOld, int man)
        {
            string nr;
            dms.OrderThirdPartyEdit(2, list, station, statusNew, statusOld, "op", "", "", "", man, 0, out nr);
            return nr;
        }

        /// <summary>
        /// Saves a form with one detail, then audits and out-stores it. The lifecycle test shows
        /// this order ends in status 3, and the back-to-factory test shows the amount then counts
        /// as the supplier's storage at that house.
        /// </summary>
        private static string OutStoredForm(string supplier, string house, string product, int amount)
        {
            SubcontractOutForm forms = new SubcontractOutForm();
            string id = forms.Save(new SubcontractOutFormDTO { SupplierId = supplier, HouseCode = house, CreateBy = "op" });
            new SubcontractOutDetail().Save(new SubcontractOutDetailDTO { OutFormId = id, ProductId = product, ProductCode = product + "-C", Amount = amount, CreateBy = "op" });
            forms.Auditing(id, "op");
            forms.OutStore(id, "op");
            return id;
        }

        [Fact]
        public void SubcontractOutFormIsSavedAuditedOutStoredAndClosed()
        {
            // The two details have different creators. GetByFormId returns both, while
            // GetDetailsByFormId filters by creator and returns only the op line. The loss price
            // is set by product code C1 and read back on that line.
            string supplier = Unique("S");
            SubcontractOutForm forms = new SubcontractOutForm();
            SubcontractOutDetail details = new SubcontractOutDetail();
            string id = forms.Save(new SubcontractOutFormDTO { SupplierId = supplier, HouseCode = "BJ", Remark = "布料", CreateBy = "op" });
            details.Save(new SubcontractOutDetailDTO { OutFormId = id, ProductId = "P1", ProductCode = "C1", Amount = 10, CreateBy = "op" });
            details.Save(new SubcontractOutDetailDTO { OutFormId = id, ProductId = "P2", ProductCode = "C2", Amount = 5, CreateBy = "other" });
            details.UpdateSingleLossPrice(id, "C1", 2.5m);
            Assert.Equal(2, details.GetByFormId(id).Count);
            SubcontractOutDetailDTO mine = details.GetDetailsByFormId(id, "op").Single();
            Assert.Equal(2.5m, mine.SingleLossPrice);
            Assert.Equal(10, forms.GetOutFromAmountByOutFormIdAndOutProductId(id, "P1"));

            // Auditing and then out-storing moves the form to status 3. Closing moves it to 4 and
            // records the closer as OperateBy. A criteria status of -1 still finds the closed
            // form, while status 0 finds nothing for this supplier.
            forms.Auditing(id, "op");
            forms.OutStore(id, "op");
            Assert.Equal(3, forms.GetById(id).Status);
            forms.Close(id, "closer");
            SubcontractOutFormDTO read = forms.Query(new SubcontractOutFormQueryCriteria { SupplierId = supplier, Status = -1 }).Single();
            Assert.Equal(4, read.Status);
            Assert.Equal("closer", read.OperateBy);
            Assert.Empty(forms.Query(new SubcontractOutFormQueryCriteria { SupplierId = supplier, Status = 0 }));
        }

        [Fact]
        public void SubcontractOutFormRulesOfRejectEditAndDelete()
        {
            string supplier = Unique("S");
            SubcontractOutForm forms = new SubcontractOutForm();
            string id = forms.Save(new SubcontractOutFormDTO { SupplierId = supplier, HouseCode = "BJ", CreateBy = "op" });
            // Out-storing before auditing leaves the status at 0.
            forms.OutStore(id, "op");
            Assert.Equal(0, forms.GetById(id).Status);

            // After a reject, Save with the existing Id updates that form and returns the same id.
            // Here it moves the house from BJ to SH and the status reads 0.
            forms.Reject(id, "op", "数量不对");
            Assert.Equal("数量不对", forms.GetById(id).RejectReason);
            Assert.Equal(id, forms.Save(new SubcontractOutFormDTO { Id = id, SupplierId = supplier, HouseCode = "SH", CreateBy = "op" }));
            Assert.Equal(0, forms.GetById(id).Status);
            Assert.Equal("SH", forms.GetById(id).HouseCode);

            // Delete is refused on an audited form, which is still readable afterwards. After a
            // reject the same call removes it and GetById returns null.
            forms.Auditing(id, "op");
            forms.Delete(id, "op");
            Assert.NotNull(forms.GetById(id));
            forms.Reject(id, "op", "再改");
            forms.Delete(id, "op");
            Assert.Null(forms.GetById(id));
        }

        [Fact]
        public void SubcontractBackToFactoryFormReducesTheStorageOfSupplier()
        {
            string supplier = Unique("S");
            // The helper puts 10 of P1 into the supplier's BJ storage, and this back-to-factory
            // form returns 4 of them.
            string outFormId = OutStoredForm(supplier, "BJ", "P1", 10);
            SubcontractBackToFactoryForm backs = new SubcontractBackToFactoryForm();
            string id = backs.Create(new SubcontractBackToFactoryFormDTO { SupplierId = supplier, HouseCode = "BJ", OutFormId = outFormId, CreateBy = "op" });
            new SubcontractBackToFactoryDetail().Create(new SubcontractBackToFactoryDetailDTO { BackToFactoryFormId = id, ProductId = "P1", ProductCode = "P1-C", Amount = 4 });
            Assert.Equal(4, new SubcontractBackToFactoryDetail().GetBybackToFactoryFormId(id).Single().Amount);

            // Out-storing before auditing changes nothing, so storage stays 10. After auditing the
            // form is listed under status 1. The second out-store sets status 3 and takes storage
            // to 10 - 4 = 6. Storage is kept per house, so SH has no entry.
            backs.OutStore(id, "op");
            Assert.Equal(10, backs.GetStorageOfSupplier(supplier, "BJ").Single().Amount);
            backs.Auditing(id, "op");
            Assert.Contains(backs.GetByStatus(1), f => f.Id == id);
            backs.OutStore(id, "op");
            Assert.Equal(3, backs.GetById(id).Status);
            Assert.Equal(6, backs.GetStorageOfSupplier(supplier, "BJ").Single().Amount);
            Assert.Empty(backs.GetStorageOfSupplier(supplier, "SH"));

            // A second form with no out form is rejected and is then the only one under status 2.
            // With status -1 and a begin time of today, both of the supplier's forms are counted.
            string rejected = backs.Create(new SubcontractBackToFactoryFormDTO { SupplierId = supplier, HouseCode = "BJ", CreateBy = "op" });
            backs.Reject(rejected, "op");
            Assert.Equal(new[] { rejected }, backs.Query(new SubcontractBackToFactoryQueryCriteria { SupplierId = supplier, Status = 2 }).Select(f => f.Id));
            Assert.Equal(2, backs.Query(new SubcontractBackToFactoryQueryCriteria { SupplierId = supplier, Status = -1, BeginTime = Today }).Count);
        }

        [Fact]
        public void SubcontractInStorePlanIsCreatedConfirmedModifiedAndQueried()
        {
            string supplier = Unique("S");
            string bar = Unique("BAR");
            // The plan detail links material M1 of the out form to a finished product id and a
            // barcode. Both are unique per test, so each lookup returns one plan.
            string outFormId = OutStoredForm(supplier, "BJ", "M1", 10);
            SubcontractInStorePlan plans = new SubcontractInStorePlan();
            SubcontractInStorePlanDetail details = new SubcontractInStorePlanDetail();
            string id = plans.Create(new SubcontractInStorePlanDTO { SupplierId = supplier, HouseCode = "BJ", OutFormId = outFormId, PlanDate = Today, CreateBy = "op" });
            details.Create(new SubcontractInStorePlanDetailDTO { InStorePlanId = id, OutFormId = outFormId, OutProductId = "M1", ProductId = supplier + "F1", ProductBarId = bar, Amount = 8 });

            // Lookups by product and barcode are scoped to the house, so the same barcode under SH
            // finds nothing.
            Assert.Equal(id, plans.GetByProductId(supplier + "F1", "BJ").Single().Id);
            Assert.Equal(id, plans.GetByProductBarId(bar, "BJ").Single().Id);
            Assert.Empty(plans.GetByProductBarId(bar, "SH"));
            Assert.Equal(8, details.GetByOutFormIdAndOutProductId(outFormId, "M1").Single().Amount);
            Assert.Equal(bar, details.GetByPlanIdAndProductId(id, supplier + "F1").ProductBarId);

            // After Confirm the plan is found under status 1. Modify then changes the plan date
            // and remark, and both are read back.
            plans.Confirm(id, "planner");
            plans.Modify(new SubcontractInStorePlanDTO { Id = id, HouseCode = "BJ", PlanDate = Today.AddDays(3), Remark = "延期", OperateBy = "planner" });
            SubcontractInStorePlanDTO read = plans.Query(new SubcontractInStorePlanQueryCriteria { SupplierId = supplier, Status = 1 }).Single();
            Assert.Equal(Today.AddDays(3), read.PlanDate);
            Assert.Equal("延期", plans.GetById(id).Remark);

            // RemoveByInStorePlanId deletes the plan's details and leaves the detail list empty.
            details.RemoveByInStorePlanId(id);
            Assert.Empty(details.GetByInStorePlanId(id));
        }

        [Fact]
        public void SubcontractInStoreFormsAndMultiInStoreCompleteThePlan()
        {
            string supplier = Unique("S");
            string product = Unique("F");
            string outFormId = OutStoredForm(supplier, "BJ", "M1", 10);
            SubcontractInStorePlan plans = new SubcontractInStorePlan();
            string planId = plans.Create(new SubcontractInStorePlanDTO { SupplierId = supplier, HouseCode = "BJ", OutFormId = outFormId, CreateBy = "op" });
            SubcontractInStoreForm forms = new SubcontractInStoreForm();
            SubcontractInStoreDetail details = new SubcontractInStoreDetail();

            // The first in-store detail of 3 gets its own form. The same DTO is then reused with
            // Amount 2 for two MultiInStroe calls, and each call adds a form and a detail.
            SubcontractInStoreDetailDTO first = new SubcontractInStoreDetailDTO { InStorePlanId = planId, OutFormId = outFormId, OutProductId = "M1", ProductId = product, ProductCode = product + "-C", Amount = 3, CreateBy = "op" };
            first.InStoreFormId = forms.Create(new SubcontractInStoreFormDTO { InStorePlanId = planId, OutFormId = outFormId, HouseCode = "BJ", CreateBy = "op" });
            details.Create(first);
            first.Amount = 2;
            // The plan stays at status 0 when the last argument is 8 and 3 + 2 = 5 units are in.
            // It reaches status 2 when the argument is 7 and the total is 3 + 2 + 2 = 7.
            Assert.True(details.MultiInStroe(first, "BJ", "keeper", 8));
            Assert.Equal(0, plans.GetById(planId).Status);
            Assert.True(details.MultiInStroe(first, "BJ", "keeper", 7));
            Assert.Equal(2, plans.GetById(planId).Status);

            // The plan now has three forms and three details, totalling 7 of M1. The detail under
            // first.InStoreFormId is expected to show the keeper as its creator, not op.
            Assert.Equal(3, forms.GetByInStorePlanId(planId).Count);
            Assert.Equal(3, forms.GetByInStorePlanIdAndOutFormId(planId, outFormId).Count);
            Assert.Equal(7, forms.GetInStoreAmountByOutFormIdAndOutProductId(outFormId, "M1"));
            Assert.Contains(forms.GetAllInStoreForm(), f => f.Id == first.InStoreFormId);
            Assert.Equal("keeper", details.GetByInStoreFormId(first.InStoreFormId).Single().CreateBy);
            Assert.Equal(3, details.GetByInStorePlanId(planId).Count);
            Assert.Equal(3, details.GetByOutFormIdAndOutProductId(outFormId, "M1").Count);
            Assert.Equal(3, details.GetByProductId(product).Count);
            Assert.Equal(7, details.GetAllProductAmount()[product]);
            Assert.Contains(product + "-C", details.GetAllProductCodes());
            // The out form counts three in-store forms. Supplier storage is 10 sent out minus 7
            // brought in, leaving 3.
            Assert.Equal(3, new SubcontractOutForm().GetInStoreFromCountByOutFormId(outFormId));
            Assert.Equal(3, new SubcontractBackToFactoryForm().GetStorageOfSupplier(supplier, "BJ").Single().Amount);
        }

        [Fact]
        public void SubcontractDetailRelationIsSavedAndReadByForm()
        {
            string formId = Unique("SI");
            SubcontractDetailRelation relations = new SubcontractDetailRelation();
            // Save returns the new id, and the read by form id must return the same id with the
            // related form and detail ids.
            long id = relations.Save(new SubcontractDetailRelationDTO { FormId = formId, DetailId = 7, RelationFormId = "SO1", RelationDetailId = 9, Amount = 4 });
            SubcontractDetailRelationDTO read = relations.GetByFormId(formId).Single();
            Assert.Equal(id, read.Id);
            Assert.Equal("SO1", read.RelationFormId);
            Assert.Equal(9, read.RelationDetailId);
        }

        [Fact]
        public void StationLogsInAndChangesItsPassword()
        {
            BLL.DMS.login login = new BLL.DMS.login();
            // Relies on station and user accounts that the db scripts insert. A wrong password
            // returns no rows, and a station account logs in only when the last argument is 0.
            // Sub-station accounts in another test log in only with 1.
            DataTable station = login.UserCheckOut("bjstation", "bj123", "", "登录", 0);
            Assert.Equal("北京站", station.Rows[0]["CompanyName"]);
            Assert.Empty(login.UserCheckOut("bjstation", "wrong", "", "登录", 0).Rows);
            Assert.Empty(login.UserCheckOut("bjstation", "bj123", "", "登录", 1).Rows);
            // SubUserCheckOut checks the user's own password, so the station's password does not
            // log that user in.
            Assert.Equal("张三", login.SubUserCheckOut("bj_zhang", "zh123", "", "登录").Rows[0]["RealName"]);
            Assert.Empty(login.SubUserCheckOut("bj_zhang", "bj123", "", "登录").Rows);

            // A wrong old password returns false. After a change only the new password logs in.
            // The last call puts the original password back, so later logins in the shared
            // database still work.
            Assert.False(login.UserChangePassword("shstation", 2, "wrong", "new1", "sh", "", 0));
            Assert.True(login.UserChangePassword("shstation", 2, "sh123", "new1", "sh", "", 0));
            Assert.Empty(login.UserCheckOut("shstation", "sh123", "", "登录", 0).Rows);
            Assert.Single(login.UserCheckOut("shstation", "new1", "", "登录", 0).Rows);
            Assert.True(login.UserChangePassword("shstation", 2, "new1", "sh123", "sh", "", 0));
        }

        [Fact]
        public void AreaExpressLimitTimeIsAddedAndViewed()
        {
            string area = Unique("A");
            // Add stores a 48-hour limit for this area and company 1, and View fills LimitTime
            // from it. For a company with no row, View sets -1.
            new BLL.ThirdExpress.AreaExpress { AreaID = area, ExpressCompanyID = 1, LimitTime = 48 }.Add();
            BLL.ThirdExpress.AreaExpress read = new BLL.ThirdExpress.AreaExpress { AreaID = area, ExpressCompanyID = 1 };
            read.View();
            Assert.Equal(48, read.LimitTime);
            read.ExpressCompanyID = 2;
            read.View();
            Assert.Equal(-1, read.LimitTime);

            // Add throws the limit-time message when LimitTime is not set, though an explicit 0 is
            // accepted in the report test. Without a company Add throws the company message, and
            // View without an area throws the area message. Assert.Throws needs the exact
            // Exception type.
            Assert.Equal("时限值设置错误", Assert.Throws<Exception>(() => new BLL.ThirdExpress.AreaExpress { AreaID = area, ExpressCompanyID = 1 }.Add()).Message);
            Assert.Equal("配送公司设置错误", Assert.Throws<Exception>(() => new BLL.ThirdExpress.AreaExpress { AreaID = area, LimitTime = 1 }.Add()).Message);
            Assert.Equal("地区设置错误", Assert.Throws<Exception>(() => new BLL.ThirdExpress.AreaExpress { ExpressCompanyID = 1 }.View()).Message);
        }

        [Fact]
        public void OrderExpressIsInsertedAndItsStatusAndDispatchNoChanged()
        {
            long formCode = SendOrder(1, "北京", 0, 100m);
            DataTable order = Express.OrderThirdPartyQueryByFormCode(formCode);
            // A new order starts under the first status name of the history below.
            Assert.Equal("未处理", order.Rows[0]["StatusName"]);

            // Null reason fields are accepted. Moving to 3 stores the reject reason and the POS
            // text. A code never inserted makes the change return false.
            Assert.True(Express.OrderThirdPartyChangeStatus(formCode, "1", null, null, null, null, "", "op", ""));
            Assert.True(Express.OrderThirdPartyChangeStatus(formCode, "3", "", "客户不在", "", "改期", "POS机", "op", ""));
            Assert.False(Express.OrderThirdPartyChangeStatus(NewFormCode(), "1", null, null, null, null, "", "op", ""));
            Assert.True(Express.OrderThirdPartyChangeAcceptType(formCode, "现金"));
            Express.AddDispatchOrderMatch(formCode, "N" + formCode, "op", "");

            // The order keeps its last status and reason and the changed accept type. Its history
            // lists three status names in change order; the first exists before any change, so
            // Insert writes it. Four status codes are defined for OrderThirdParty.
            order = Express.OrderThirdPartyQueryByFormCode(formCode);
            Assert.Equal(3, order.Rows[0]["Status"]);
            Assert.Equal("客户不在", order.Rows[0]["RejectReason"]);
            Assert.Equal("现金", order.Rows[0]["AcceptType"]);
            Assert.Equal("已拒收", Express.OrderDispatchingSearch(2, formCode).Rows[0]["StatusName"]);
            DataTable steps = Express.GetOrderThirdPartyDispatchingStatusList(formCode);
            Assert.Equal(new[] { "未处理", "已接收", "已拒收" }, Col(steps, "StatusName"));
            Assert.Equal(4, Express.GetStatusCode("OrderThirdParty").Rows.Count);
        }

        [Fact]
        public void OrderExpressCountsDeliveredRejectedStrandedAndEarnest()
        {
            // On a fresh station the day's counts come only from these orders: a delivered (2), b
            // rejected (3), c received (1).
            int station = NewStation();
            long a = SendOrder(station, "北京", 0, 120m), b = Send(station), c = Send(station);
            Change(a, "2");
            Change(b, "3");
            Change(c, "1");
            // Expected for today: one delivered, rejects reported as 1,0, one stranded and no
            // returned money. The unpaid amount equals a's 120, the only delivered order, without
            // the 10 each of b and c. Station 2's earnest of 3000 and company 3 in the list come
            // from the script data.
            Assert.Equal("1", Express.GetDeliver(Today, Tomorrow, station));
            Assert.Equal("1,0", Express.GetReject(Today, Tomorrow, station));
            Assert.Equal("1", Express.GetZhiLiu(Today, Tomorrow, station));
            Assert.Equal("0", Express.GetReturnMoney(Today, Tomorrow, station));
            decimal earnest, nopaid;
            Express.GetExpressEarnest(station, out earnest, out nopaid);
            Assert.Equal(120m, nopaid);
            Express.GetExpressEarnest(2, out earnest, out nopaid);
            Assert.Equal(3000m, earnest);
            Assert.Contains(Express.GetBelongLikeWindGoExpressCompanyId().Rows.Cast<DataRow>(), r => (int)r["ExpressCompanyID"] == 3);
        }

        [Fact]
        public void OrderExpressIsSearchedPagedAndExported()
        {
            string province = Unique("P");
            // A unique province keeps these three orders apart. b uses replace type 1, and c is
            // moved to status 1.
            long a = SendOrder(1, province, 0, 10m), b = SendOrder(1, province, 1, 20m), c = SendOrder(1, province, 0, 30m);
            Change(c, "1");

            int n, p;
            // Two records over two pages means one row per page, and the returned page holds c
            // alone. b is not counted.
            DataSet page = Express.PagingByCondition(2, 1, "0,1", "", Today, None, "0", 0, province, province + "市", province + "区", 1, 2, out n, out p);
            AssertCodes(page.Tables[0], c);
            Assert.Equal(2, Express.PageInfo.Records);
            Assert.Equal(2, Express.PageInfo.Pages);

            // c is found by its dispatch number. For the export, b - 1 is b's OrigFormCode and
            // also a's form code, since the codes are consecutive. The first row is expected to be
            // b.
            Assert.Equal(c, (long)Express.OrderThirdPartyResultQuery(0, 1, "1", "D" + c, Today, Tomorrow, "1").Rows[0]["FormCode"]);
            Assert.Equal(b, (long)Express.OrderThirdPartyResulExport(3, 1, "", (b - 1).ToString(), None, None, "", "1").Rows[0]["FormCode"]);
        }

        [Fact]
        public void OrderThirdPartyStatusIsEditedAndNamed()
        {
            int station = NewStation();
            long a = Send(station), b = SendOrder(station, "北京", 0, 20m);
            string nr;
            // Both orders move from 0 to 1 and nothing is reported back. a then moves from 1 to 2.
            Assert.True(dms.OrderThirdPartyEdit(2, a + "," + b, station, "1", "0", "op", "", "", "", out nr));
            Assert.Equal("", nr);
            Assert.True(dms.OrderThirdPartyEdit(2, a.ToString(), station, "2", "1", "op", "", "", "", out nr));
            // Moving a from 1 to 3 fails because a is already at 2, and a's code comes back in nr.
            Assert.False(dms.OrderThirdPartyEdit(2, a.ToString(), station, "3", "1", "op", "", "拒收", "", out nr));
            Assert.Equal(a.ToString(), nr);
            // With first argument 0 the list holds dispatch numbers. b is rejected with a reason,
            // and the unknown D0 comes back in nr while the call still succeeds.
            Assert.True(dms.OrderThirdPartyEdit(0, "D" + b + ",D0", station, "3", "1", "op", "", "不要了", "", 0, -1, out nr));
            Assert.Equal("D0", nr);

            // The status name starts with the company name NewStation gave and ends with the
            // delivered suffix. Order status 2 maps to a different DMS name, and an unknown status
            // maps to an empty string.
            Assert.Equal("2", dms.GetOrderThirdPartyStatus(a.ToString()));
            Assert.Equal("已拒收", dms.GetDMSStatus(b));
            Assert.StartsWith("分站", dms.GetOrderThirdPartyStatusName(a));
            Assert.EndsWith("：已配送", dms.GetOrderThirdPartyStatusName(a));
            Assert.Equal("已接收", dms.GetDMSStatusByOrderStatus(2));
            Assert.Equal("", dms.GetDMSStatusByOrderStatus(99));
            Assert.Equal(3, dms.GetStatusCode("OrderThirdPartyTransfer").Rows.Count);
            // b is found under its own station but not under station 1.
            Assert.Equal("不要了", dms.OrderThirdPartyQueryByFormCode(b, station).Rows[0]["RejectReason"]);
            Assert.Empty(dms.OrderThirdPartyQueryByFormCode(b, 1).Rows);
            AssertCodes(dms.OrderThirdPartyResultQuery(2, station, "2", "", Today, Tomorrow, "3", "0"), a);
        }

        [Fact]
        public void SubStationsAreAddedEditedListedAndDeleted()
        {
            // Page size 2 for the sub-station list. A second sub-station with the same login
            // returns -1. The new login works only with last argument 1.
            dms.PageInfo.PageSize = 2;
            string user = Unique("sub");
            int sub = dms.AddSubStationInfo(2, "浦东分站", "上海浦东分站", "赵六", "200000", "021-1", "s@b.c", "上海", "上海", "浦东", user, "pw1", "op");
            Assert.Equal(-1, dms.AddSubStationInfo(2, "重名", "重名", "", "", "", "", "上海", "上海", "", user, "pw2", "op"));
            Assert.Single(new BLL.DMS.login().UserCheckOut(user, "pw1", "", "登录", 1).Rows);
            Assert.Empty(new BLL.DMS.login().UserCheckOut(user, "pw1", "", "登录", 0).Rows);

            // Editing returns 1. An edit that takes the login of a station from the script data
            // returns 0 and keeps the name from the first edit. GetSubStationByID(2) gives null.
            Assert.Equal(1, dms.EditSubStationInfo(sub, "浦东新分站", "上海浦东分站", "赵六", "200000", "021-2", "s@b.c", "上海", "上海", "浦东", user, "", "op"));
            Assert.Equal(0, dms.EditSubStationInfo(sub, "浦东新分站", "", "", "", "", "", "上海", "上海", "", "bjstation", "", "op"));
            Assert.Equal("浦东新分站", dms.GetSubStationByID(sub).Rows[0]["CompanyName"]);
            Assert.Null(dms.GetSubStationByID(2));
            Assert.True(new BLL.DMS.login().UserChangePassword(user, sub, "pw1", "pw3", "op", "", 1));

            // Listing under 2 returns the new station and counts one record.
            DataTable list = dms.BindSubStationList(2, 0, sub);
            Assert.Equal(sub, (int)list.Rows[0]["ExpressCompanyID"]);
            Assert.Equal(1, dms.PageInfo.Records);

            // The list also holds the unknown code 1. The call returns 1 and reports that code in
            // nr.
            long order = SendOrder(2, "上海", 0, 10m);
            string nr;
            Assert.Equal(1, dms.OrderThirdPartyReassignStation(sub, order + ",1", 2, "0", "sh", "", out nr));
            Assert.Equal("1", nr);
            AssertCodes(dms.OrderThirdPartyEditAssignedQuery(2, "0", order.ToString(), None, None, "", "", "", "", sub.ToString()), order);
            AssertCodes(dms.OrderThirdPartyResultQueryNew(2, sub, "0", order.ToString(), None, None, "", "", "", "", "", "货到付款", 1, ""), order);
            // While its order is at status 1 the sub-station cannot be deleted and the call
            // returns 0. After the order reaches status 2 the delete returns 1, and the list with
            // second argument 1 still returns one row.
            Assert.True(dms.OrderThirdPartyEditSubStation(2, order.ToString(), sub, "1", "0", "sub", "", "", "", 0, -1, 1, out nr));
            Assert.Equal(0, dms.DelSubStationInfo(sub));
            Assert.True(dms.OrderThirdPartyEditSubStation(2, order.ToString(), sub, "2", "1", "sub", "", "", "", 0, -1, 0, out nr));
            Assert.Equal(1, dms.DelSubStationInfo(sub));
            Assert.Equal(1, dms.BindSubStationList(2, 1, sub).Rows.Count);
        }

        [Fact]
        public void DeliveryMenAreAddedEditedListedAndDeleted()
        {
            int station = NewStation();
            int man = dms.AddDeliveryManInfo(station, "小李", 1, "139", "l@b.c", 0, "op");
            // A second man with the same name at the same station returns -1.
            Assert.Equal(-1, dms.AddDeliveryManInfo(station, "小李", 1, "138", "", 0, "op"));
            int other = dms.AddDeliveryManInfo(station, "小王", 0, "137", "", 1, "op");
            // The edit changes the phone, which is read back by id, and id 0 gives null. Only the
            // second man matches the name filter, and the other filter values return nothing.
            Assert.Equal(1, dms.EditDeliveryManInfo(man, "小李子", "136", "l@b.c", 1, "op"));
            Assert.Equal("136", dms.GetDeliveryManByID(man.ToString()).Rows[0]["Tel"]);
            Assert.Null(dms.GetDeliveryManByID("0"));
            Assert.Equal(other, (int)dms.BindDeliveryManList(station, "0", 1, "王").Rows[0]["DeliveryManID"]);
            Assert.Empty(dms.BindDeliveryManList(station, "1", -1, "王").Rows);

            long a = Send(station), b = SendOrder(station, "北京", 0, 20m);
            string nr;
            // Both orders go to status 1 under man. A query with his id returns them in code
            // order, and one without a man id returns nothing.
            Edit(dms, a + "," + b, station, "1", "0", man);
            AssertCodes(dms.OrderThirdPartyQueryNew(2, station, "1", "", None, None, -1, "", "", "", 1, man.ToString()), a, b);
            Assert.Empty(dms.OrderThirdPartyQueryNew(2, station, "1", "", None, None, -1, "", "", "", 0, "").Rows);
            Assert.Equal("小李子", dms.OrderThirdPartyQueryRessignDelivery(station, "1", a.ToString(), None, None, -1, "", "", man.ToString(), 1).Rows[0]["DeliveryManName"]);
            // A delivery man who still holds orders cannot be deleted, and the call returns 0.
            Assert.Equal(0, dms.DelDeliveryManInfo(man));

            // a is reassigned. Once b is rejected to 3, reassigning it with last argument 0
            // returns 0 and reports b, while 1 reassigns it and puts it back at status 1. With no
            // orders left the first man is deleted, leaving one man at the station.
            Assert.Equal(1, dms.OrderThirdPartyReassignDeliveryMan(other, a.ToString(), station, "op", "", 0, out nr));
            dms.OrderThirdPartyEdit(2, b.ToString(), station, "3", "1", "op", "", "拒收", "", out nr);
            Assert.Equal(0, dms.OrderThirdPartyReassignDeliveryMan(other, b.ToString(), station, "op", "", 0, out nr));
            Assert.Equal(b.ToString(), nr);
            Assert.Equal(1, dms.OrderThirdPartyReassignDeliveryMan(other, b.ToString(), station, "op", "", 1, out nr));
            Assert.Equal("1", dms.GetOrderThirdPartyStatus(b.ToString()));
            Assert.Equal(1, dms.DelDeliveryManInfo(man));
            Assert.Equal(1, dms.BindDeliveryManList(station, "", -1, "").Rows.Count);
        }

        [Fact]
        public void OrdersAreQueriedForAllocationAndAcceptance()
        {
            // Page size 1. a and c use replace type 0 and b uses 1. a and b share a province.
            dms.PageInfo.PageSize = 1;
            int station = NewStation();
            long a = SendOrder(station, "河北", 0, 10m), b = SendOrder(station, "河北", 1, 20m), c = SendOrder(station, "天津", 0, 30m);
            // The status-0 query returns a and c. The province query matches a and b, reports 2
            // records over 2 pages, and page 1 holds a.
            AssertCodes(dms.OrderThirdPartyQuery(2, station, "0", "", Today, Tomorrow, 0), a, c);
            AssertCodes(dms.OrderThirdPartyQueryNew(2, station, "", "", None, None, -1, "河北", "河北市", "BJ"), a);
            Assert.Equal(2, dms.PageInfo.Records);
            Assert.Equal(2, dms.PageInfo.Pages);

            string nr;
            int man = dms.AddDeliveryManInfo(station, "配送员" + station, 0, "", "", 0, "op");
            // b and c are assigned at status 1, so the status-0 acceptance page holds only a. The
            // entered-station page and list hold b and c with a count of 2. The allocation query
            // finds them for today and the man, and finds nothing for a range starting tomorrow.
            Edit(dms, b + "," + c, station, "1", "0", man);
            int n, p;
            AssertCodes(dms.OrderAcceptThirdPartyPageQuery(2, station, "0", "", -1, 10, 1, out n, out p), a);
            AssertCodes(dms.OrderAcceptThirdPartyPageQueryByEnterStation(0, station, "", "", 1, 10, 1, out n, out p), b, c);
            Assert.Equal(2, n);
            AssertCodes(dms.OrderAcceptThirdPartyAllQueryEntered(station, "1", "", -1), b, c);
            AssertCodes(dms.OrderAcceptThirdPartyPageQueryAllocateByCondition(station, "1", "", -1, Today, Tomorrow, man.ToString()), b, c);
            Assert.Empty(dms.OrderAcceptThirdPartyPageQueryAllocateByCondition(station, "1", "", -1, Tomorrow, None, "").Rows);
        }

        [Fact]
        public void OutStationOrdersAreListedBySentDeliveredAndReturnedTime()
        {
            int station = NewStation();
            int man = dms.AddDeliveryManInfo(station, "出站员", 0, "", "", 0, "op");
            long a = Send(station), b = SendOrder(station, "北京", 1, 20m), c = SendOrder(station, "北京", 0, 30m);
            string nr;
            // All three go to one man. Then a is delivered, b is returned through
            // ReturnThirdPartyEdit, and c is rejected through OrderThirdPartyEdit, so both b and c
            // end at status 3.
            Edit(dms, a + "," + b + "," + c, station, "1", "0", man);
            Edit(dms, a.ToString(), station, "2", "1", 0);
            dms.ReturnThirdPartyEdit(2, b.ToString(), station, "3", "1", "op", "", "", "拒收", "改天送", out nr);
            dms.OrderThirdPartyEdit(2, c.ToString(), station, "3", "1", "op", "", "拒收", "", out nr);
            DateTime from = Today, to = Tomorrow;
            int n, p;

            // At two per page, page 1 holds a and b and page 2 holds c, out of 3.
            AssertCodes(dms.DMSOrderPagingOutStaion(2, station, "", "", from, to, true, 0, man.ToString(), 2, 1, out n, out p), a, b);
            AssertCodes(dms.DMSOrderPagingOutStaion(2, station, "", "", from, to, true, 0, man.ToString(), 2, 2, out n, out p), c);
            Assert.Equal(3, n);
            // For a window starting tomorrow, the flag true gives no rows. With false the window
            // does not exclude these three orders.
            Assert.Empty(dms.DMSOrderAllOutStaion(2, station, "", "", to, to.AddDays(1), true, 0, "").Rows);
            Assert.Equal(3, dms.DMSOrderAllOutStaion(2, station, "", "", to, to.AddDays(1), false, 0, "").Rows.Count);
            // The delivered-time views list only a. The return-time view filtered by c's code
            // lists c, and the resort view lists only b.
            AssertCodes(dms.DMSOrderPagingOutStaionByDeliveredTime(2, station, "2", "", from, to, true, 0, "", 10, 1, out n, out p), a);
            AssertCodes(dms.DMSOrderAllOutStaionByDeliveredTime(2, station, "", "", from, to, true, 2, ""), a);
            AssertCodes(dms.DMSOrderPagingOutStaionByReturnTime(2, station, "3", c.ToString(), from, to, true, 0, "", 10, 1, out n, out p), c);
            AssertCodes(dms.DMSOrderPagingOutStaionByReturnTimeResort(2, station, "3", "", from, to, true, 0, "", 10, 1, out n, out p), b);
        }

        [Fact]
        public void DailyPostedDetailAndSumsAndFinanceConfirmation()
        {
            int station = NewStation();
            long a = SendOrder(station, "北京", 0, 100m), b = SendOrder(station, "北京", 0, 50m), c = SendOrder(station, "北京", 0, 30m);
            // c moves to status 1 with the POS accept text. Then all three go to status 2 from
            // either 0 or 1.
            Express.OrderThirdPartyChangeStatus(c, "1", "", "", "", "", "POS机", "", "");
            string nr;
            Edit(dms, a + "," + b + "," + c, station, "2", "0,1", 0);

            // Posting today's figures succeeds, and posting a date five years back returns false.
            Assert.True(dms.DMSPostedDailyDetailAndSum(DateTime.Now));
            Assert.False(dms.DMSPostedDailyDetailAndSum(Today.AddYears(-5)));
            AssertCodes(dms.DMSPostedDailyDetail(station, Today), a, b, c);
            // Sums are split by accept type with POS first. The cash-on-delivery row holds 100 +
            // 50 = 150 over 2 orders, and the finance report has one row per type.
            DataTable sums = dms.DMSPostedDailySum(station, Today);
            Assert.Equal(new[] { "POS机", "货到付款" }, Col(sums, "AcceptType"));
            Assert.Equal(150m, sums.Rows[1]["ReceiveMoney"]);
            Assert.Equal(2, sums.Rows[1]["OrderCount"]);

            DataTable sumReport = dms.OrderThridPartyFinanceInMoneySumReport("o.ExpressCompanyID = " + station);
            Assert.Equal(2, sumReport.Rows.Count);
            AssertCodes(dms.OrderThridPartyFinanceInMoneySumReportDetail(Today, station.ToString(), "货到付款"), a, b);
            // c is confirmed alone and then the cash-on-delivery sum as a whole. The sum row then
            // shows confirmed, and all 3 orders count as returned money. Undoing a leaves a as the
            // only unconfirmed order for the station.
            Assert.True(dms.EnsureFinance(c.ToString(), true));
            Assert.False(dms.EnsureFinance(NewFormCode().ToString(), true));
            Assert.True(dms.EnsureFinanceSum(station, Today, Tomorrow, "货到付款"));
            Assert.True((bool)dms.DMSPostedDailySum(station, Today).Rows[1]["FinanceEnsure"]);
            Assert.Equal("3", Express.GetReturnMoney(Today, Tomorrow, station));
            Assert.True(dms.EnsureFinance(a.ToString(), false));
            DataTable detail = dms.OrderThridPartyFinanceInMoneyReport("o.ExpressCompanyID = " + station + " and not o.FinanceEnsure");
            AssertCodes(detail, a);
        }

        [Fact]
        public void ReturnOrdersAreEditedFetchedIntoHouseAndPrinted()
        {
            int station = NewStation();
            int man = dms.AddDeliveryManInfo(station, "取件员", 0, "", "", 0, "op");
            // Orders with replace types 0, 1 and 2.
            long normal = Send(station), back = SendOrder(station, "北京", 1, 0m), swap = SendOrder(station, "北京", 2, 0m);
            string nr;
            // Moving all three to 1 with the man id as text succeeds overall, but the call reports
            // the replace-type-0 order in nr.
            Assert.True(dms.ReturnThirdPartyEdit(2, normal + "," + back + "," + swap, station, "1", "0", "op", "", man.ToString(), "", "", "", "", "上门取件", out nr));
            Assert.Equal(normal.ToString(), nr);
            // The swap is rejected with a reason description. That description and the man id from
            // the first edit are read back.
            Assert.True(dms.ReturnThirdPartyEdit(2, swap.ToString(), station, "3", "1", "op", "", "", "换货拒收", "", "尺码不对", "", "", out nr));
            Assert.False(dms.isReturn(normal));
            Assert.True(dms.isReturn(back));
            Assert.Equal("2", dms.GetDMSReplaceType(swap));
            DataTable swapRow = dms.GetAcceptFormByFormCode(swap.ToString());
            Assert.Equal("尺码不对", swapRow.Rows[0]["RejectReasonDesc"]);
            Assert.Equal(man, (int)swapRow.Rows[0]["DeliveryManID"]);
            AssertCodes(dms.GetDMSReturnOrderByCondition("o.ExpressCompanyID = " + station), back, swap);

            // Both spellings of the in-house submit are called, and back's in-house status reads
            // 6. Print logging fails for a code never inserted.
            Assert.True(dms.submitFetchResultInHouse("op", "", back, 6));
            Assert.True(dms.SubmitFetchResultInHouse("op", "", swap, 7));
            Assert.True(dms.LogReturnPrint("op", "", back));
            Assert.False(dms.LogReturnPrint("op", "", NewFormCode()));
            DataTable inStore = Express.OrderThirdPartyIsInStore(2, back);
            Assert.Equal(6, inStore.Rows[0]["InHouseStatus"]);
            // back's log holds four entries in order: Insert, the return edit, the in-house submit
            // and the print. swap's last entry is the reject-in-house one.
            DataTable logs = Express.ShowLog(1, back);
            Assert.Equal(new[] { "订单交配送", "退换货修改配送状态", "退换货入库", "打印退换货单" }, Col(logs, "LogTxt"));
            Assert.Equal("拒收入库", Express.ShowLog(1, swap).Rows.Cast<DataRow>().Last()["LogTxt"]);
        }

        [Fact]
        public void OrdersArePrintedReceivedInBatchRejectedAndLookedUp()
        {
            int station = NewStation();
            long a = Send(station), b = SendOrder(station, "北京", 2, 20m), c = SendOrder(station, "北京", 0, 30m);
            // Printing through a station that does not own the order fails. One print by code and
            // one by dispatch number give a print count of 2.
            Assert.True(dms.OrderThirdPartyPrint(2, a.ToString(), station, "op", ""));
            Assert.False(dms.OrderThirdPartyPrint(2, a.ToString(), 1, "op", ""));
            Assert.True(dms.OrderThirdPartyBatchPrint(0, "D" + a + ",D" + b, station, "op", ""));
            DataTable printed = dms.GetOrderThirdPartyIsPrint(a.ToString());
            Assert.True((bool)printed.Rows[0]["IsPrint"]);
            Assert.Equal(2, printed.Rows[0]["PrintCount"]);

            // Receiving with last argument 0 takes a and b to 1. With 1, c at status 0 fails while
            // a at 1 moves to 2.
            Assert.True(dms.OrderThirdPartyBatchReceive(2, a + "," + b, station, "op", "", 0));
            Assert.False(dms.OrderThirdPartyBatchReceive(2, c.ToString(), station, "op", "", 1));
            Assert.True(dms.OrderThirdPartyBatchReceive(2, a.ToString(), station, "op", "", 1));
            Assert.Equal("2", dms.GetOrderThirdPartyStatus(a.ToString()));
            Assert.Equal("1", dms.GetOrderThirdPartyStatus(b.ToString()));
            // Reject sets the IsReject flag that the print query returns.
            dms.OrderThirdPartyReject(c.ToString());
            Assert.True((bool)dms.GetOrderThirdPartyIsPrint(c.ToString()).Rows[0]["IsReject"]);

            // The batch lookup splits dispatch numbers on newlines and drops the unknown D1. b,
            // with replace type 2, is found with third argument 2 but not with 0.
            AssertCodes(dms.View("D" + b), b);
            AssertCodes(dms.DmsOrderBatchQuery(station, "D" + a + "\nD" + c + "\nD1", 0), a, c);
            Assert.True(dms.OrderThirdPartyFormCodeExist(b, station, 2));
            Assert.False(dms.OrderThirdPartyFormCodeExist(b, station, 0));
        }

        [Fact]
        public void OrderIsTransferredBetweenStationsStepByStep()
        {
            int from = NewStation(), to = NewStation();
            long order = Send(from);
            // Status 9 is refused before any transfer request exists. Once requested, the order is
            // listed under status 8 for the receiving station.
            Assert.False(dms.TransferStation(order, "9", to, "", "from", ""));
            Assert.True(dms.TransferStation(order, ((int)BLL.DMS.OrderThirdPartyStatusEnum.TransferWaitApprove).ToString(), to, "地址在对方区域", "from", ""));
            AssertCodes(dms.GetTransferByStationAndStatus("8", to), order);
            // Accepting with 10 fails until the request is approved with 9. The order then belongs
            // to the receiving station, the sender lists it as approved out, and the receiver's
            // pending list is empty.
            Assert.False(dms.TransferStation(order, "10", to, "", "to", ""));
            Assert.True(dms.TransferStation(order, "9", to, "", "manager", ""));
            Assert.True(dms.TransferStation(order, "10", to, "", "to", ""));

            DataTable transfer = dms.GetTransferOrderThirdPartyByFormCode(order);
            Assert.Equal("同意接收", transfer.Rows[0]["TransferStatusName"]);
            Assert.Equal(to, (int)transfer.Rows[0]["ExpressCompanyID"]);
            AssertCodes(dms.GetTransferApproveOutByStation(Day(0), Day(1), from), order);
            Assert.Empty(dms.GetTransferByStationAndStatus("8", to).Rows);
        }

        [Fact]
        public void LogisticActionsAreImportedAndSearched()
        {
            // A form code never inserted keeps the imported logs apart. For company 3 with type 1
            // the search returns the two type-1 entries in time order. The type-0 entry is left
            // out, and company 2 finds nothing.
            long order = NewFormCode();
            Assert.True(dms.OrderThirdPartyLogBatchImport(new List<Model.DMS_WEB.OrderThirdPartyLog>
            {
                new Model.DMS_WEB.OrderThirdPartyLog { FormCode = order, ExpressCompanyId = 3, Type = 1, Status = 1, LogTxt = "到达分拨中心", Operater = "import", LogTime = Today.AddHours(8) },
                new Model.DMS_WEB.OrderThirdPartyLog { FormCode = order, ExpressCompanyId = 3, Type = 1, Status = 2, LogTxt = "已签收", Operater = "import", LogTime = Today.AddHours(15) },
                new Model.DMS_WEB.OrderThirdPartyLog { FormCode = order, ExpressCompanyId = 3, Type = 0, Status = 1, LogTxt = "其他动作", Operater = "import" }
            }));
            DataTable found = dms.OrderThirdPartyLogSearch(order, 3, 1).Tables[0];
            Assert.Equal(new[] { "到达分拨中心", "已签收" }, Col(found, "LogTxt"));
            Assert.Empty(dms.OrderThirdPartyLogSearch(order, 2, 1).Tables[0].Rows);
        }

        [Fact]
        public void DeliveryReportsCountOvertimeFreightAndReturns()
        {
            int station = NewStation();
            string city = Unique("C");
            long a = SendOrder(station, city, 0, 10m), b = SendOrder(station, city, 0, 20m), c = SendOrder(station, city, 0, 30m);
            // A zero-hour limit for the district name SendOrder writes for this city.
            new BLL.ThirdExpress.AreaExpress { AreaID = city + "区", ExpressCompanyID = station, LimitTime = 0 }.Add();
            Change(a, "1");
            Change(b, "1");
            Change(c, "1");
            // The pause puts time between receipt and delivery, so both delivered orders exceed
            // the zero limit.
            System.Threading.Thread.Sleep(20);
            Change(a, "2");
            Change(b, "2");
            Express.OrderThirdPartyChangeStatus(c, "3", "", "拒收", "", "", "", "", "");

            // Expected: 2 delivered, both overtime, and 3 received, so 2 of 2 gives 100 percent.
            // The counts come back as long.
            DataRow percent = dms.OrderThridPartyDeliverOrdersAndExpressPercentReport("o.City = '" + city + "市'", "o.City = '" + city + "市'").Rows.Cast<DataRow>().Single(r => (int)r["ExpressCompanyID"] == station);
            Assert.Equal(2L, percent["DeliverCount"]);
            Assert.Equal(2L, percent["OverTimeCount"]);
            Assert.Equal(3L, percent["ReceiveCount"]);
            Assert.Equal(100m, percent["OverTimePercent"]);

            // Freight is 10 per delivered order, so a and b give 20 and the rejected c is left
            // out.
            DataRow price = dms.OrderThridPartyExpressPriceReport("o.ExpressCompanyID = " + station).Rows[0];
            Assert.Equal(city + "市", price["City"]);
            Assert.Equal(20m, price["Freight"]);
            AssertCodes(dms.OrderThridPartyExpressPriceReportDetail(city + "市", "o.ExpressCompanyID = " + station), a, b);

            // 1 rejected of 3 received, so 1/3 is shown as 33.33.
            DataRow returns = dms.OrderThridPartyStationReturnReport(Today, Tomorrow, station).Rows[0];
            Assert.Equal(3L, returns["ReceiveCount"]);
            Assert.Equal(1L, returns["RejectCount"]);
            Assert.Equal(33.33m, returns["RejectPercent"]);
        }

        [Fact]
        public void ExpressOrdersAreScreenedAssignedAndCheckedAtTheStation()
        {
            int station = NewStation(), other = NewStation();
            long a = Send(station), b = SendOrder(station, "北京", 0, 20m);
            // A zero form code or station id makes each call throw with its own message.
            Assert.Equal("Formcode cannot be null", Assert.Throws<Exception>(() => dms.SetStation(0, station, "op", "", "selnotec", false)).Message);
            Assert.Equal("Express Station ID cannot be null", Assert.Throws<Exception>(() => dms.SearchOrderNoPass(a, 0, "op", "", "selnotec", false)).Message);

            // a is set to station. b is moved to other, and other's company name ends b's last log
            // entry.
            dms.SetStation(a, station, "op", "", "selnotec", false);
            dms.SearchOrderNoPass(b, other, "op", "", "belvenix", false);
            AssertCodes(dms.SearchOrderByCondition("o.ExpressCompanyID = " + station), a);
            Assert.Equal(1, dms.PageInfo.Records);
            // Only a matches the station filter, and the query counts one record.
            Assert.EndsWith("已重新分配配送站为：" + dms.GetSubStationByID(other).Rows[0]["CompanyName"],
                (string)Express.ShowLog(1, b).Rows.Cast<DataRow>().Last()["LogTxt"]);
            string today = Day(0), tomorrow = Day(1);
            // In the stock check, a appears under 1 at its station and b under 2 at other.
            AssertCodes(dms.OrderStockCheckQuery(today, tomorrow, station, "1", "").Tables[0], a);
            AssertCodes(dms.OrderStockCheckQuery(today, tomorrow, other, "2", "").Tables[0], b);

            // After a check entry, a is listed under 0 and nothing under 3. The remark is read
            // back by form code.
            dms.OrderThirdPartyStationCheckInsert(a, station, "货到付款", "0", "已核对", "checker");
            AssertCodes(dms.OrderStockCheckQuery(today, tomorrow, station, "0", "").Tables[0], a);
            Assert.Empty(dms.OrderStockCheckQuery(today, tomorrow, station, "3", "").Tables[0].Rows);
            AssertCodes(dms.OrderStockCheckQuery2(today, "", station, "o.CheckStatus = 1").Tables[0], a);
            AssertCodes(dms.OrderThirdPartyStationCheckQuery(station, today, tomorrow, "0", a.ToString()).Tables[0], a);
            Assert.Equal("已核对", dms.OrderThirdPartyStationCheckByFormCode(a.ToString()).Rows[0]["Remark"]);
            // After the station's checks are deleted, status 4 with no dates returns one row.
            dms.OrderThirdPartyStationCheckDelete(station);
            Assert.Single(dms.OrderThirdPartyStationCheckQuery(station, "", "", "4", "").Tables[0].Rows);
        }

        [Fact]
        public void NoSendRejectIsRegisteredTakenInAndHandled()
        {
            BLL.ThirdExpress.NoSendReject reject = new BLL.ThirdExpress.NoSendReject();
            long order = NewFormCode();
            Assert.Equal(new[] { "待入库", "已入库", "已处理" }, Col(reject.BindStatus(), "CodeName"));
            // Mode 0 without an order throws. Mode 1 on an order never registered returns false.
            Assert.Throws<Exception>(() => reject.Edit(0, new OrderNoSendBack()));
            Assert.False(reject.Edit(1, new OrderNoSendBack { FormCode = order, StatusValue = OrderNoSendBack.StatusType.InHouse }));

            // The order is registered, then taken in (mode 1), then handled (mode 2). Right after
            // registering, the query with these arguments finds nothing.
            Assert.True(reject.Edit(0, new OrderNoSendBack { FormCode = order, RemarkLog = "客户取消", BackLoger = "logistics" }));
            Assert.Empty(reject.Query(2, order, -1, "", "", None, None, 0).Rows);
            Assert.True(reject.Edit(1, new OrderNoSendBack { FormCode = order, StatusValue = OrderNoSendBack.StatusType.InHouse, RemarkHouse = "货已上架", InnHouser = "op" }));
            Assert.True(reject.Edit(2, new OrderNoSendBack { FormCode = order, StatusValue = OrderNoSendBack.StatusType.Handled, ServiceMan = "cs" }));

            // The filtered query finds the handled record with the operator who took it in. A
            // remark filter with dates from tomorrow finds nothing.
            DataTable found = reject.Query(2, order, 2, "取消", "上架", Today, Tomorrow, 1);
            Assert.Equal("已处理", found.Rows[0]["StatusName"]);
            Assert.Equal("op", found.Rows[0]["InnHouser"]);
            Assert.Empty(reject.Query(0, 0, -1, "客户取消", "", Tomorrow, None, 2).Rows);
            Assert.Equal("cs", reject.IfOrderNoSendBack(order).Rows[0]["ServiceMan"]);
            Assert.Empty(reject.IfOrderNoSendBack(NewFormCode()).Rows);
        }

        [Fact]
        public void OrderProductsReturnCashAndPrintTableAreReadForDelivery()
        {
            long order = SendOrder(1, "北京", 1, 0m);
            string house = Unique("H");
            // 订单、退换货单和库房没有本模块的写入方法, 直接写入
            DatabaseFixture.Scalar("insert into OrderForm(FormCode, Addressee, Address, Phone) values('" + order + "', '李四', '海淀', '010'); " +
                "insert into OrderDetail(FormCode, ProductCode, ProductName, Size, OrderAmount, SellPrice) values('" + order + "', 'P1', '衬衫', 'L', 1, 99), ('" + order + "', 'P1', '衬衫', 'L', 2, 99); " +
                "insert into ReturnsForm(ReturnsCode, FormCode, ReturnMoney) values('R" + order + "', " + order + ", 99); insert into ReturnsDetail(ReturnsCode, ProductCode, ReasonID) values('R" + order + "', 'P1', 'T" + order % 100000 + "'); " +
                "insert into ReturnReason(ReasonID, Reason) values('T" + order % 100000 + "', '尺码不合适'); insert into Storehouse(HouseCode, HouseName) values('" + house + "', '测试库')");

            // The rows above give return money 99 and one product on two lines of 1 and 2. The
            // reason id is T plus the order code modulo 100000, so 9137000123 gives T123. The
            // storehouse has a unique code.
            Assert.Equal(99m, dms.GetReturnCash(order));
            // Code 0 gives 0 cash and a data set with no tables.
            Assert.Equal(0m, dms.GetReturnCash(0));
            DataSet print = dms.GetPrintReturnTableByFormCode(order);
            Assert.Equal("李四", print.Tables[0].Rows[0]["Addressee"]);
            Assert.Equal(99m, print.Tables[0].Rows[0]["ReturnMoney"]);
            Assert.Equal("衬衫", print.Tables[1].Rows[0]["ProductName"]);
            Assert.Equal("尺码不合适", print.Tables[1].Rows[0]["Reason"]);
            Assert.Empty(dms.GetPrintReturnTableByFormCode(0).Tables);
            // The two order lines come back as two rows, while the product list adds them to 1 + 2
            // = 3.
            Assert.Equal(2, dms.GetOrderThirdParty(order.ToString()).Rows.Count);
            Assert.Equal(3, Convert.ToInt32(new BLL.ThirdExpress.NoSendReject().ListEveryProduct(order).Rows[0]["OrderAmount"]));
            Assert.Contains(dms.GetWareHouseList().Tables[0].Rows.Cast<DataRow>(), r => (string)r["HouseCode"] == house);
        }
    }
}
