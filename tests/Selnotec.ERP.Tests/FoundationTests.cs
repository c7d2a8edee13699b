/*
 * Covers the shared foundation classes against the test database: configuration settings and their
 * static accessors, status-code lookup, selecting a site from the server name, creating and
 * modifying brands with their parameter history, and rolling back a unit of work that is disposed
 * without being completed. The class sits in the "db" xUnit collection, so its tests do not run in
 * parallel with the other database tests in that collection.
 */
using System;
using System.Data;
using System.Linq;
using Selnotec.Common;
using Selnotec.Domain.Repository;
using Selnotec.ERP.BLL;
using Selnotec.ERP.Common;
using Selnotec.ERP.Model.Product;
using Xunit;

namespace Selnotec.ERP.Tests
{
    [Collection("db")]
    public class FoundationTests
    {
        [Fact]
        public void ConfigAddsEditsAndReadsSettings()
        {
            // Add and then Edit on the same key must leave the edited value. The static accessors
            // checked after it read other keys, so their expected values depend on what the
            // database already holds.
            new BLL.Config("TestKey", "1").Add();
            new BLL.Config("TestKey", "2").Edit();
            Assert.Equal("2", new BLL.Config().GetValue("TestKey"));
            Assert.Equal(99m, BLL.Config.FreeTransfer);
            Assert.Equal(new[] { "0.03", "0.06", "0.17" }, BLL.Config.TaxRate);
            Assert.Equal(new DateTime(2026, 1, 1), BLL.Config.PromotBegin);
            Assert.Equal(50, BLL.Config.OrderPageSize);
            Assert.True(BLL.Config.IsPointequalFreight);
            // WarmUp is only required not to throw.
            BLL.Config.WarmUp();
        }

        [Fact]
        public void StatusCodeListsTheCodesOfAType()
        {
            // Row 1 is checked by position, so the assertion below also depends on the order in
            // which GetStatusCode returns the codes.
            DataTable codes = StatusCode.GetStatusCode("OrderThirdParty");
            Assert.Equal(4, codes.Rows.Count);
            Assert.Equal("已接收", codes.Rows[1]["CodeName"]);
            // An unknown type gives an empty table, not an exception.
            Assert.Empty(StatusCode.GetStatusCode("NoSuchType").Rows);
        }

        [Fact]
        public void ServerConnectionParsesTheSite()
        {
            // CurrentSite is derived from the last value given to CurrentServer, so the setter
            // must run first. The static value stays changed for any later test.
            ServerConnection.CurrentServer = "Mama";
            Assert.Equal(Sites.Mama, ServerConnection.CurrentSite);
            ServerConnection.CurrentServer = "Selnotec";
            Assert.Equal(Sites.Selnotec, ServerConnection.CurrentSite);
        }

        [Fact]
        public void BrandIsCreatedModifiedAndListed()
        {
            BLL.Product.Brand brands = new BLL.Product.Brand();
            BrandInfo brand = new BrandInfo { Name = "凡客", Rate = 0.1m, Discount = 0.9m };
            brands.Create(brand, "tester");
            // A second brand with an existing name is refused with a plain Exception carrying the
            // message checked next.
            Exception dup = Assert.Throws<Exception>(() => brands.Create(new BrandInfo { Name = "凡客" }, "tester"));
            Assert.Equal("品牌已存在", dup.Message);

            brand.Name = "凡客诚品";
            brands.Modify(brand, "tester");
            // After one create and one rename, BrandParameters holds a single row for the brand.
            // The rate change that follows adds a newer row, read back by the highest ID, whose
            // Recorder is the second operator.
            Assert.Equal(1L, DatabaseFixture.Scalar("select count(*) from BrandParameters where BrandID = " + brand.BrandID));
            brand.Rate = 0.2m;
            brands.Modify(brand, "auditor");
            Assert.Equal("auditor", DatabaseFixture.Scalar("select Recorder from BrandParameters where BrandID = " + brand.BrandID + " order by ID desc limit 1"));

            BrandInfo read = brands.GetAll().Single(b => b.BrandID == brand.BrandID);
            Assert.Equal("凡客诚品", read.Name);
            Assert.Equal(0.2m, read.Rate);
        }

        [Fact]
        public void UnitOfWorkDisposedWithoutCompleteLeavesNothing()
        {
            BLL.Product.Brand brands = new BLL.Product.Brand();
            // The brand is created inside the open unit of work, so Exists sees it there. Leaving
            // the using block without calling Complete must undo the insert.
            using (IUnitOfWork work = ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                brands.Create(new BrandInfo { Name = "回滚品牌" }, "tester");
                Assert.True(brands.Exists("回滚品牌"));
            }
            Assert.False(brands.Exists("回滚品牌"));
        }
    }
}
