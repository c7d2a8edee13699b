using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Selnotec.ERP.BLL.Subcontract;
using Selnotec.Services.Logistics.Subcontract.DTO;
using Xunit;

namespace Selnotec.ERP.Tests
{
    [Collection("db")]
    public class DeliverySubcontractTests
    {
        private static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        private static string OutStoredForm(string supplier, string house, string product, int amount)
        {
            SubcontractOutForm forms = new SubcontractOutForm();
            string id = forms.Save(new SubcontractOutFormDTO { SupplierId = supplier, HouseCode = house, CreateBy = "tester" });
            new SubcontractOutDetail().Save(new SubcontractOutDetailDTO { OutFormId = id, ProductId = product, ProductCode = product + "-C", Amount = amount, CreateBy = "tester" });
            forms.Auditing(id, "auditor");
            forms.OutStore(id, "keeper");
            return id;
        }

        [Fact]
        public void SubcontractOutFormIsSavedAuditedOutStoredAndClosed()
        {
            string supplier = Unique("S");
            SubcontractOutForm forms = new SubcontractOutForm();
            SubcontractOutDetail details = new SubcontractOutDetail();
            string id = forms.Save(new SubcontractOutFormDTO { SupplierId = supplier, HouseCode = "BJ", Remark = "布料", CreateBy = "tester" });
            Assert.StartsWith("SO", id);
            details.Save(new SubcontractOutDetailDTO { OutFormId = id, ProductId = "P1", ProductCode = "C1", Amount = 10, CreateBy = "tester" });
            details.Save(new SubcontractOutDetailDTO { OutFormId = id, ProductId = "P2", ProductCode = "C2", Amount = 5, CreateBy = "other" });
            details.UpdateSingleLossPrice(id, "C1", 2.5m);
            Assert.Equal(2, details.GetByFormId(id).Count);
            SubcontractOutDetailDTO mine = details.GetDetailsByFormId(id, "tester").Single();
            Assert.Equal(2.5m, mine.SingleLossPrice);
            Assert.Equal(10, forms.GetOutFromAmountByOutFormIdAndOutProductId(id, "P1"));

            forms.Auditing(id, "auditor");
            forms.OutStore(id, "keeper");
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
            string id = forms.Save(new SubcontractOutFormDTO { SupplierId = supplier, HouseCode = "BJ", CreateBy = "tester" });
            forms.OutStore(id, "keeper");
            Assert.Equal(0, forms.GetById(id).Status);

            forms.Reject(id, "auditor", "数量不对");
            Assert.Equal("数量不对", forms.GetById(id).RejectReason);
            Assert.Equal(id, forms.Save(new SubcontractOutFormDTO { Id = id, SupplierId = supplier, HouseCode = "SH", CreateBy = "tester" }));
            Assert.Equal(0, forms.GetById(id).Status);
            Assert.Equal("SH", forms.GetById(id).HouseCode);

            forms.Auditing(id, "auditor");
            forms.Delete(id, "tester");
            Assert.NotNull(forms.GetById(id));
            forms.Reject(id, "auditor", "再改");
            forms.Delete(id, "tester");
            Assert.Null(forms.GetById(id));
        }

        [Fact]
        public void SubcontractBackToFactoryFormReducesTheStorageOfSupplier()
        {
            string supplier = Unique("S");
            string outFormId = OutStoredForm(supplier, "BJ", "P1", 10);
            SubcontractBackToFactoryForm backs = new SubcontractBackToFactoryForm();
            string id = backs.Create(new SubcontractBackToFactoryFormDTO { SupplierId = supplier, HouseCode = "BJ", OutFormId = outFormId, CreateBy = "tester" });
            new SubcontractBackToFactoryDetail().Create(new SubcontractBackToFactoryDetailDTO { BackToFactoryFormId = id, ProductId = "P1", ProductCode = "P1-C", Amount = 4 });
            Assert.Equal(4, new SubcontractBackToFactoryDetail().GetBybackToFactoryFormId(id).Single().Amount);

            backs.OutStore(id, "keeper");
            Assert.Equal(10, backs.GetStorageOfSupplier(supplier, "BJ").Single().Amount);
            backs.Auditing(id, "auditor");
            Assert.Contains(backs.GetByStatus(1), f => f.Id == id);
            backs.OutStore(id, "keeper");
            Assert.Equal(3, backs.GetById(id).Status);
            Assert.Equal(6, backs.GetStorageOfSupplier(supplier, "BJ").Single().Amount);
            Assert.Empty(backs.GetStorageOfSupplier(supplier, "SH"));

            string rejected = backs.Create(new SubcontractBackToFactoryFormDTO { SupplierId = supplier, HouseCode = "BJ", CreateBy = "tester" });
            backs.Reject(rejected, "auditor");
            Assert.Equal(new[] { rejected }, backs.Query(new SubcontractBackToFactoryQueryCriteria { SupplierId = supplier, Status = 2 }).Select(f => f.Id));
            Assert.Equal(2, backs.Query(new SubcontractBackToFactoryQueryCriteria { SupplierId = supplier, Status = -1, BeginTime = DateTime.Today }).Count);
        }

        [Fact]
        public void SubcontractInStorePlanIsCreatedConfirmedModifiedAndQueried()
        {
            string supplier = Unique("S");
            string bar = Unique("BAR");
            string outFormId = OutStoredForm(supplier, "BJ", "M1", 10);
            SubcontractInStorePlan plans = new SubcontractInStorePlan();
            SubcontractInStorePlanDetail details = new SubcontractInStorePlanDetail();
            string id = plans.Create(new SubcontractInStorePlanDTO { SupplierId = supplier, HouseCode = "BJ", OutFormId = outFormId, PlanDate = DateTime.Today, CreateBy = "tester" });
            details.Create(new SubcontractInStorePlanDetailDTO { InStorePlanId = id, OutFormId = outFormId, OutProductId = "M1", ProductId = supplier + "F1", ProductBarId = bar, Amount = 8 });

            Assert.Equal(id, plans.GetByProductId(supplier + "F1", "BJ").Single().Id);
            Assert.Equal(id, plans.GetByProductBarId(bar, "BJ").Single().Id);
            Assert.Empty(plans.GetByProductBarId(bar, "SH"));
            Assert.Equal(8, details.GetByOutFormIdAndOutProductId(outFormId, "M1").Single().Amount);
            Assert.Equal(bar, details.GetByPlanIdAndProductId(id, supplier + "F1").ProductBarId);

            plans.Confirm(id, "planner");
            plans.Modify(new SubcontractInStorePlanDTO { Id = id, HouseCode = "BJ", PlanDate = DateTime.Today.AddDays(3), Remark = "延期", OperateBy = "planner" });
            SubcontractInStorePlanDTO read = plans.Query(new SubcontractInStorePlanQueryCriteria { SupplierId = supplier, Status = 1 }).Single();
            Assert.Equal(DateTime.Today.AddDays(3), read.PlanDate);
            Assert.Equal("延期", plans.GetById(id).Remark);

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
            string planId = plans.Create(new SubcontractInStorePlanDTO { SupplierId = supplier, HouseCode = "BJ", OutFormId = outFormId, CreateBy = "tester" });
            SubcontractInStoreForm forms = new SubcontractInStoreForm();
            SubcontractInStoreDetail details = new SubcontractInStoreDetail();

            string formId = forms.Create(new SubcontractInStoreFormDTO { InStorePlanId = planId, OutFormId = outFormId, HouseCode = "BJ", CreateBy = "tester" });
            details.Create(new SubcontractInStoreDetailDTO { InStoreFormId = formId, InStorePlanId = planId, OutFormId = outFormId, OutProductId = "M1", ProductId = product, ProductCode = product + "-C", Amount = 3, CreateBy = "tester" });
            SubcontractInStoreDetailDTO more = new SubcontractInStoreDetailDTO { InStorePlanId = planId, OutFormId = outFormId, OutProductId = "M1", ProductId = product, ProductCode = product + "-C", Amount = 3 };
            Assert.True(details.MultiInStroe(more, "BJ", "keeper", 8));
            Assert.Equal(0, plans.GetById(planId).Status);
            Assert.True(details.MultiInStroe(new SubcontractInStoreDetailDTO { InStorePlanId = planId, OutFormId = outFormId, OutProductId = "M1", ProductId = product, Amount = 2 }, "BJ", "keeper", 8));
            Assert.Equal(2, plans.GetById(planId).Status);

            Assert.Equal(3, forms.GetByInStorePlanId(planId).Count);
            Assert.Equal(3, forms.GetByInStorePlanIdAndOutFormId(planId, outFormId).Count);
            Assert.Equal(8, forms.GetInStoreAmountByOutFormIdAndOutProductId(outFormId, "M1"));
            Assert.Contains(forms.GetAllInStoreForm(), f => f.Id == more.InStoreFormId);
            Assert.Equal("keeper", details.GetByInStoreFormId(more.InStoreFormId).Single().CreateBy);
            Assert.Equal(3, details.GetByInStorePlanId(planId).Count);
            Assert.Equal(3, details.GetByOutFormIdAndOutProductId(outFormId, "M1").Count);
            Assert.Equal(3, details.GetByProductId(product).Count);
            Assert.Equal(8, details.GetAllProductAmount()[product]);
            Assert.Contains(product + "-C", details.GetAllProductCodes());
            Assert.Equal(3, new SubcontractOutForm().GetInStoreFromCountByOutFormId(outFormId));
            Assert.Equal(2, new SubcontractBackToFactoryForm().GetStorageOfSupplier(supplier, "BJ").Single().Amount);
        }

        [Fact]
        public void SubcontractDetailRelationIsSavedAndReadByForm()
        {
            string formId = Unique("SI");
            SubcontractDetailRelation relations = new SubcontractDetailRelation();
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
            DataTable station = login.UserCheckOut("bjstation", "bj123", "10.0.0.1", "登录", 0);
            Assert.Equal("北京站", station.Rows[0]["CompanyName"]);
            Assert.Empty(login.UserCheckOut("bjstation", "wrong", "10.0.0.1", "登录", 0).Rows);
            Assert.Empty(login.UserCheckOut("bjstation", "bj123", "10.0.0.1", "登录", 1).Rows);
            Assert.Equal("张三", login.SubUserCheckOut("bj_zhang", "zh123", "10.0.0.2", "登录").Rows[0]["RealName"]);
            Assert.Empty(login.SubUserCheckOut("bj_zhang", "bj123", "10.0.0.2", "登录").Rows);

            Assert.False(login.UserChangePassword("shstation", 2, "wrong", "new1", "sh", "10.0.0.3", 0));
            Assert.True(login.UserChangePassword("shstation", 2, "sh123", "new1", "sh", "10.0.0.3", 0));
            Assert.Empty(login.UserCheckOut("shstation", "sh123", "10.0.0.3", "登录", 0).Rows);
            Assert.Single(login.UserCheckOut("shstation", "new1", "10.0.0.3", "登录", 0).Rows);
            Assert.True(login.UserChangePassword("shstation", 2, "new1", "sh123", "sh", "10.0.0.3", 0));
        }

        [Fact]
        public void AreaExpressLimitTimeIsAddedAndViewed()
        {
            string area = Unique("A");
            new BLL.ThirdExpress.AreaExpress { AreaID = area, ExpressCompanyID = 1, LimitTime = 48 }.Add();
            BLL.ThirdExpress.AreaExpress read = new BLL.ThirdExpress.AreaExpress { AreaID = area, ExpressCompanyID = 1 };
            read.View();
            Assert.Equal(48, read.LimitTime);
            read.ExpressCompanyID = 2;
            read.View();
            Assert.Equal(-1, read.LimitTime);

            Assert.Equal("时限值设置错误", Assert.Throws<Exception>(() => new BLL.ThirdExpress.AreaExpress { AreaID = area, ExpressCompanyID = 1 }.Add()).Message);
            Assert.Equal("配送公司设置错误", Assert.Throws<Exception>(() => new BLL.ThirdExpress.AreaExpress { AreaID = area, LimitTime = 1 }.Add()).Message);
            Assert.Equal("地区设置错误", Assert.Throws<Exception>(() => new BLL.ThirdExpress.AreaExpress { ExpressCompanyID = 1 }.View()).Message);
        }
    }
}
