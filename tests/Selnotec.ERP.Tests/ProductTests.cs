/*
 * Integration tests that run the product business layer against a seeded database. Each test
 * builds BLL objects (products, clothes items, suits, self-chosen suits, code dictionaries,
 * awards, barcodes, call-center reports), calls their read or write methods, and checks the result
 * by reading back through the same layer or through DatabaseFixture.Scalar. All tests sit in the
 * "db" collection, so xUnit runs them one after another against one database. A test that writes
 * either uses a seed product reserved for it or creates rows under a fresh code from Unique or
 * UniqueFormCode. Many assertions depend on exact seed values such as prices, stock, sizes and
 * status names, so changing the seed scripts means updating these expectations.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Selnotec.ERP.BLL.Product;
using Selnotec.ERP.BLL.Product.CodeDict;
using Selnotec.ERP.Common.Data;
using Selnotec.ERP.Model.Product;
using Xunit;

namespace Selnotec.ERP.Tests
{
    /// <summary>
    /// 商品与编码字典. 种子商品 (db/10_product.sql): 1A1111W 只读, 1A1112B 改状态和设置, 1A2113W 改单件状态,
    /// 1B1114B 删除, 0G1115W 赠品条码, 1T1116W 下单与统计, 1A1117W 新增单件
    /// </summary>
    [Collection("db")]
    public class ProductTests
    {
        /// <summary>
        /// Appends the first six hex digits of a new GUID, upper-cased, so a one-letter prefix
        /// gives a seven-character code such as S plus six hex digits. Six digits allow about 16.7
        /// million values, which makes clashes between runs unlikely but not impossible.
        /// </summary>
        private static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 6).ToUpper();
        }

        /// <summary>
        /// 订单号为 bigint (30_order.sql)
        /// </summary>
        private static string UniqueFormCode()
        {
            // Masking the hash with 0x7fffffff clears the sign bit, so the hash lies in
            // 0..2147483647 and the sum lies between 1000000000 and 3147483647. The long literal
            // keeps the addition from overflowing int. GUID hash codes can repeat, so two calls
            // can rarely return the same number.
            return (1000000000L + (Guid.NewGuid().GetHashCode() & 0x7fffffff)).ToString();
        }

        /// <summary>
        /// Loads a product through Product.View and returns it. Tests use this to see what a write
        /// actually stored, not the in-memory values. For an unknown code View leaves ProductCode
        /// empty rather than throwing.
        /// </summary>
        private static BLL.Product.Product ViewProduct(string code)
        {
            BLL.Product.Product product = new BLL.Product.Product { ProductCode = code };
            product.View();
            return product;
        }

        /// <summary>
        /// Same pattern for a single clothes item, which is one size of a product. An unknown code
        /// gives an empty ClothesCode.
        /// </summary>
        private static Clothes ViewClothes(string code)
        {
            Clothes clothes = new Clothes { ClothesCode = code };
            clothes.View();
            return clothes;
        }

        [Fact]
        public void ProductViewReadsTheProductWithTheStockOfItsClothes()
        {
            BLL.Product.Product product = ViewProduct("1A1111W");
            Assert.Equal("纯棉牛津纺衬衫 白色", product.ProductName);
            Assert.Equal("A", product.SubCode);
            Assert.Equal(100m, product.Price);
            // Storage and ForOrder are expected to match the seeded stock of this product's
            // clothes. Changing the seed stock of any 1A1111W size breaks these two checks.
            Assert.Equal(9, product.Storage);
            Assert.Equal(8, product.ForOrder);
            Assert.False(product.IsOff);
            Assert.True(product.CheckExists());

            // A missing code does not throw: View resets ProductCode to an empty string, and
            // CheckExists returns false.
            BLL.Product.Product missing = ViewProduct("9Z9999Z");
            Assert.Equal("", missing.ProductCode);
            Assert.False(new BLL.Product.Product { ProductCode = "9Z9999Z" }.CheckExists());
        }

        [Fact]
        public void ProductsAreListedByDirCodeSearchedAndFiltered()
        {
            // RootCode 1 together with SubCode T selects one directory, and only seed product
            // 1T1116W sits in it.
            BLL.Product.Product product = new BLL.Product.Product { RootCode = "1", SubCode = "T" };
            Assert.Equal("1T1116W", Assert.Single(product.ListByDirCode().Rows.Cast<DataRow>())["ProductCode"]);

            // Search matches the name fragment and must return the two shirts in exactly this
            // order, so the assertion also fixes the row order.
            Assert.Equal(new[] { "1A1111W", "1A1112B" }, product.Search("牛津纺").Rows.Cast<DataRow>().Select(r => (string)r["ProductCode"]));
            // GetByCondition takes a condition string with quoted literal values, written in the
            // same form as the other filter strings in this file.
            DataTable t = product.GetByCondition("RootCode = '0'");
            Assert.Equal("0G1115W", Assert.Single(t.Rows.Cast<DataRow>())["ProductCode"]);
        }

        [Fact]
        public void ProductIsPutOnSaleSoldOutShownAndHidden()
        {
            // After each state change a fresh View reads the flag back, so the check sees the
            // stored value.
            BLL.Product.Product product = new BLL.Product.Product { ProductCode = "1A1112B" };
            product.SellOut();
            Assert.True(ViewProduct("1A1112B").IsOff);
            product.OnSale();
            Assert.False(ViewProduct("1A1112B").IsOff);
            product.Hidden();
            Assert.False(ViewProduct("1A1112B").IsShow);
            product.Show();
            Assert.True(ViewProduct("1A1112B").IsShow);

            // UpdateIsOff 切换有效性; 空编码报错, 其它操作直接返回
            Assert.True(product.UpdateIsOff());
            Assert.True(ViewProduct("1A1112B").IsOff);
            // Puts the product back on sale after the toggle left it off sale, so later tests see
            // the same state.
            product.OnSale();
            Assert.Throws<ArgumentNullException>(() => new BLL.Product.Product().UpdateIsOff());
            new BLL.Product.Product().SellOut();
        }

        [Fact]
        public void ProductAlarmNumAndStatusAreUpdated()
        {
            // Both updates read their values from the properties set here, AlarmNum 7 and StatusID
            // 3.
            BLL.Product.Product product = new BLL.Product.Product { ProductCode = "1A1112B", AlarmNum = 7, StatusID = 3 };
            product.UpdateAlarmNum();
            product.UpdateStatus();
            Assert.Equal(7, ViewProduct("1A1112B").AlarmNum);
            Assert.Equal(3, product.GetByCondition("ProductCode = '1A1112B'").Rows[0]["StatusID"]);
            // ListStatus returns the status dictionary, and ID 3 must carry this seeded name.
            Assert.Equal("已审专员已设未审主管待审核", product.ListStatus().Select("StatusID = 3")[0]["StatusName"]);
        }

        [Fact]
        public void ProductSettingsAreUpdatedOneByOneOrFromAnEditedTable()
        {
            // UpdateSetting writes the prices and flags set on the object and takes the operator
            // name as its argument.
            BLL.Product.Product product = new BLL.Product.Product { ProductCode = "1A1112B", VPrice = 130, Price = 110, ProductSPrice = 99, IsSpe = true, IsDuanMa = true, IsOff = false };
            product.UpdateSetting("tester");
            BLL.Product.Product read = ViewProduct("1A1112B");
            Assert.Equal(130m, read.VPrice);
            Assert.Equal(110m, read.Price);
            Assert.True(read.IsSpe);
            // The product's IsDuanMa setting shows up on its clothes: ProductCodeMethod.IsDuanMa
            // on the size code 1A1112BM reports true after the update.
            Assert.True(ProductCodeMethod.IsDuanMa("1A1112BM"));

            // UpdateDataTable saves rows that were read with GetByCondition and edited in memory.
            // It reports problems as a returned message instead of throwing.
            DataTable dt = product.GetByCondition("ProductCode = '1A1112B'");
            dt.Rows[0]["SPrice"] = 200m;
            // A special price of 200 exceeds the 110 price set above, so validation rejects the
            // row and names the product in the message. Per the message, a special price of 0 or
            // below is rejected the same way.
            Assert.Equal("产品 1A1112B 纯棉牛津纺衬衫 蓝色 的特惠价不能小于等于0或大于售价", product.UpdateDataTable(dt, "tester"));
            dt.Rows[0]["SPrice"] = 95m;
            dt.Rows[0]["IsDuanMa"] = false;
            dt.Rows[0]["IsOff"] = true;
            // An empty return means the edited row passed validation and was saved.
            Assert.Equal("", product.UpdateDataTable(dt, "tester"));
            Assert.True(ViewProduct("1A1112B").IsOff);
            Assert.False(ProductCodeMethod.IsDuanMa("1A1112B"));
            // 95 is above zero and below the 110 price, so it is stored.
            Assert.Equal(95m, product.GetByCondition("ProductCode = '1A1112B'").Rows[0]["SPrice"]);
        }

        [Fact]
        public void ProductCostPriceIsTheLatestCost()
        {
            // GetCostPrice returns the latest seeded cost, 60 for 1A1111W, and returns 0 for an
            // unknown product rather than null or an exception.
            Assert.Equal(60m, new BLL.Product.Product().GetCostPrice("1A1111W"));
            Assert.Equal(0m, new BLL.Product.Product().GetCostPrice("9Z9999Z"));
        }

        [Fact]
        public void ProductIsDeletedWithItsClothes()
        {
            BLL.Product.Product product = new BLL.Product.Product { ProductCode = "1B1114B" };
            // Delete removes the product together with its clothes. The expected count of 2
            // depends on the seed rows for 1B1114B.
            Assert.Equal(2, product.Delete("1B1114B"));
            Assert.False(product.CheckExists());
            Assert.False(new Clothes { ClothesCode = "1B1114BM" }.CheckExists());
        }

        [Fact]
        public void ProductAppraisesAreAddedPagedQueriedAndDealt()
        {
            BLL.Product.Product product = new BLL.Product.Product();
            // A fresh email isolates this test's appraisals, because 1A1111W is shared with other
            // tests.
            string email = Unique("a") + "@test.cn";
            // PrdouctAppraiseAdd returns the new AssessID, which is used below to find this
            // appraisal and mark it dealt.
            int id = product.PrdouctAppraiseAdd("1A1111W", "1A1111WM", "不错", "面料舒服", 5, 4, 5, 3, new DateTime(2026, 3, 1), 1, email);
            product.PrdouctAppraiseAdd("1A1111W", "1A1111WL", "偏大", "尺码偏大", 3, 4, 3, 2, new DateTime(2026, 3, 2), 0, email);

            int records, pages;
            // Two matching rows produce two pages of one row each. This shows the first int
            // argument is the page size and the second is the page number. Page 2 holds the
            // first-added appraisal. The a. prefix is the alias the query gives the appraisal
            // table.
            DataTable page = product.PagingForProductAppraise("a.Email = '" + email + "'", 1, 2, out records, out pages);
            Assert.Equal(2, records);
            Assert.Equal(2, pages);
            Assert.Equal(id, Assert.Single(page.Rows.Cast<DataRow>())["AssessID"]);

            // ProductAppraiseDeal marks the appraisal dealt and records the operator name, as the
            // read below confirms.
            product.ProductAppraiseDeal(id, "客服");
            DataRow row = product.QueryForProductAppraise("a.AssessID = " + id).Rows[0];
            Assert.True((bool)row["IsDeal"]);
            Assert.Equal("客服", row["DealOper"]);
            // The query result also carries the product's name alongside the appraisal fields.
            Assert.Equal("纯棉牛津纺衬衫 白色", row["ProductName"]);
        }

        [Fact]
        public void ProductPhotoAndAccessoriesAreRead()
        {
            BLL.Product.Product product = new BLL.Product.Product();
            Assert.Equal("p/1A1111W.jpg", product.getProductPhotoPath("1A1111W"));

            // GetProductAcc is exercised through a suit that holds 0G1115W and 1T1116W. For the
            // gift product it returns the other product code in that suit.
            Suit suit = new Suit { SuitCode = Unique("S"), SuitName = Unique("搭配"), Price = 150, VPrice = 180 };
            suit.Add();
            new SuitProduct { SuitCode = suit.SuitCode, ProductCode = "0G1115W", ProductName = "帆布袋", Amount = 1 }.Add();
            new SuitProduct { SuitCode = suit.SuitCode, ProductCode = "1T1116W", ProductName = "T恤", Amount = 1 }.Add();
            Assert.Equal("1T1116W", product.GetProductAcc("0G1115W"));
        }

        [Fact]
        public void ProductIsOrderedWhenAnOrderHoldsOneOfItsClothes()
        {
            string form = UniqueFormCode();
            // The order is inserted with raw SQL. Its detail row names the clothes code 1T1116WM,
            // and IsOrdered matches it from the product code 1T1116W. Product 1A1117W has no order
            // rows.
            DatabaseFixture.Scalar("insert into OrderForm(FormCode) values('" + form + "'); insert into OrderDetail(FormCode, ProductCode, OrderAmount, SellPrice) values('" + form + "', '1T1116WM', 1, 45)");
            Assert.True(BLL.Product.Product.IsOrdered("1T1116W"));
            Assert.False(BLL.Product.Product.IsOrdered("1A1117W"));
        }

        [Fact]
        public void ProductStatusIsAddedAndRenamed()
        {
            // Add fills StatusID, which the lookup after Rename depends on.
            ProductStatus status = new ProductStatus { StatusName = Unique("状态") };
            status.Add();
            status.StatusName = Unique("新状态");
            status.Rename();
            Assert.Equal(status.StatusName, new BLL.Product.Product().ListStatus().Select("StatusID = " + status.StatusID)[0]["StatusName"]);
        }

        [Fact]
        public void ClothesIsAddedAndViewed()
        {
            // 1A1117W is reserved for this test. The first CheckExists is false only if 1A1117WM
            // has not been added yet, so the test expects a freshly seeded database.
            Clothes clothes = new Clothes { ClothesCode = "1A1117WM", ProductCode = "1A1117W", Materail = "纯棉", Color = "白色", Size = "M", Tech = "平纹", Style = "修身", Spec = "SH-1117", XPrice = 100, StatusID = 1 };
            Assert.False(clothes.CheckExists());
            Assert.True(clothes.Add());
            Assert.True(clothes.CheckExists());

            Clothes read = ViewClothes("1A1117WM");
            // View fills fields that were never set on the new item: ProductName, Sex and
            // StatusName. The item also reads back as off sale even though IsOff was not set.
            Assert.Equal("纯棉修身衬衫 白色", read.ProductName);
            Assert.Equal("男", read.Sex);
            Assert.Equal(100m, read.XPrice);
            Assert.True(read.IsOff);
            Assert.Equal("已审专员待设置", read.StatusName);

            // SimpleView loads a smaller view of the item, and Size and Unit are part of it.
            Clothes simple = new Clothes { ClothesCode = "1A1117WM" };
            simple.SimpleView();
            Assert.Equal("M", simple.Size);
            Assert.Equal("件", simple.Unit);
            Assert.Equal(string.Empty, ViewClothes("9Z9999ZM").ClothesCode);
        }

        [Fact]
        public void ClothesIsFoundByBarCodeAlsoWithoutTheLeadingZero()
        {
            Clothes clothes = new Clothes();
            // View with a string argument looks the item up by barcode. BarCode.Generate derives
            // that barcode from the clothes code.
            clothes.View(BLL.Product.BarCode.Generate("1A1111WS"));
            Assert.Equal("1A1111WS", clothes.ClothesCode);
            Assert.Equal("S", clothes.Size);

            string gift = BLL.Product.BarCode.Generate("0G1115WM");
            // Per the test name, the gift item's barcode has a leading zero. Looking it up without
            // the first character still finds the item, and BarCode reads back as the full value.
            clothes.View(gift.Substring(1));
            Assert.Equal("0G1115WM", clothes.ClothesCode);
            Assert.Equal(gift, clothes.BarCode);

            // An unknown barcode clears ClothesCode, so a reused object does not keep the previous
            // item.
            clothes.View("1234567890123");
            Assert.Equal(string.Empty, clothes.ClothesCode);
        }

        [Fact]
        public void ClothesSizesAreListedWithAndWithoutStock()
        {
            Clothes clothes = new Clothes { ProductCode = "1A1111W" };
            // 1A1111W has three seeded sizes: S, M and L. GetAllSize reads the ProductCode set on
            // the object.
            Assert.Equal(3, clothes.GetAllSize().Rows.Count);
            // Only S and L have stock, so M is left out. The descending sort gives the order S, L
            // no matter what order the query returns.
            Assert.Equal(new[] { "S", "L" }, clothes.GetAllSizeWithStock("1A1111W").Rows.Cast<DataRow>().Select(r => (string)r["Size"]).OrderByDescending(s => s));
            // Given the M item, GetOrderAllowedSize returns the L and S codes in this order, not
            // the M code passed in.
            Assert.Equal(new[] { "1A1111WL", "1A1111WS" }, clothes.GetOrderAllowedSize("1A1111WM").Rows.Cast<DataRow>().Select(r => (string)r["ClothesCode"]));
            // Without a ProductCode, GetAllSize throws a plain Exception. Assert.Throws requires
            // that exact type, so a derived exception type would fail this check.
            Exception e = Assert.Throws<Exception>(() => new Clothes().GetAllSize());
            Assert.Equal("Product Code cannot be null", e.Message);
        }

        [Fact]
        public void ClothesPricesAreRead()
        {
            Clothes clothes = new Clothes { ClothesCode = "1A1111WS" };
            // GetXPrice takes the code as an argument. GetFinalPrice uses the object's ClothesCode
            // and gives 90, below the 100 XPrice of this seed item. Both return 0 rather than
            // throwing when no code is given.
            Assert.Equal(100m, clothes.GetXPrice("1A1111WS"));
            Assert.Equal(90m, clothes.GetFinalPrice());
            Assert.Equal(0m, clothes.GetXPrice(""));
            Assert.Equal(0m, new Clothes().GetFinalPrice());
        }

        [Fact]
        public void ClothesPropertiesSpecsMaterialsAndSkusAreRead()
        {
            Clothes clothes = new Clothes { ClothesCode = "1A1111WS" };
            // GetPropertyValue takes a column name and returns that property of the item.
            Assert.Equal("白色", clothes.GetPropertyValue("Color"));
            Assert.Equal("SH-1111", clothes.GetPropertyValue("Spec"));
            // HadSpec returns false for this item's own seeded spec SH-1111, true for NO-SPEC, and
            // false for an empty spec.
            Assert.False(clothes.HadSpec("SH-1111"));
            Assert.True(clothes.HadSpec("NO-SPEC"));
            Assert.False(clothes.HadSpec(""));
            Assert.Contains(clothes.GetMaterial().Rows.Cast<DataRow>(), r => (string)r["PropName"] == "亚麻");
            // GetClothesBySkus returns a DataSet. The assertion expects the rows in the same order
            // as the list passed in.
            DataTable skus = clothes.GetClothesBySkus(new List<string> { "1A1111WS", "1T1116WM" }).Tables[0];
            Assert.Equal(new[] { "纯棉牛津纺衬衫 白色", "圆领T恤 白色" }, skus.Rows.Cast<DataRow>().Select(r => (string)r["ProductName"]));
            // In this example the text after the space is dropped, so the color word is removed
            // from the name.
            Assert.Equal("纯棉牛津纺衬衫", Clothes.GetProductNameWithoutColor("纯棉牛津纺衬衫 白色"));
        }

        [Fact]
        public void ClothesArePagedByDirCodeAndCondition()
        {
            Clothes clothes = new Clothes { SubCode = "T" };
            // The paging methods read PageInfo and write Records and Pages back into it, so
            // PageInfo must be set before each call.
            clothes.PageInfo = new PagingInfo { PageSize = 10, PageNo = 1 };
            DataSet ds = clothes.PagingAllByDirCode();
            Assert.Equal(1, clothes.PageInfo.Records);
            Assert.Equal("1T1116WM", ds.Tables[0].Rows[0]["ClothesCode"]);

            clothes.PageInfo = new PagingInfo { PageSize = 2, PageNo = 2 };
            ds = clothes.PagingByCondition("c.ProductCode = '1A1111W'");
            // Three clothes of 1A1111W with a page size of 2 give two pages. Page 2 holds the one
            // remaining row, size S. The c. prefix is the alias the query uses.
            Assert.Equal(3, clothes.PageInfo.Records);
            Assert.Equal(2, clothes.PageInfo.Pages);
            Assert.Equal("1A1111WS", Assert.Single(ds.Tables[0].Rows.Cast<DataRow>())["ClothesCode"]);
        }

        [Fact]
        public void ClothesExportDataFollowsCategoriesAndRights()
        {
            Clothes clothes = new Clothes();
            // With both flags true the rows carry ClothesCode values. With both flags false they
            // carry ProductCode values, and 1A1111W appears only once even though it has three
            // sizes.
            DataTable skus = clothes.GetExportingData(true, true, new List<string> { "T" });
            Assert.Equal("1T1116WM", Assert.Single(skus.Rows.Cast<DataRow>())["ClothesCode"]);
            DataTable products = clothes.GetExportingData(false, false, new List<string> { "A" });
            Assert.Contains(products.Rows.Cast<DataRow>(), r => (string)r["ProductCode"] == "1A2113W");
            Assert.Single(products.Select("ProductCode = '1A1111W'"));

            List<string> ids = new List<string> { "1A1111W", "1T1116W" };
            // Four rows for the two products match 1A1111W's three sizes plus 1T1116W's one. With
            // category list T and the flag false, only one row is returned.
            Assert.Equal(4, clothes.GetExportData(ids, new List<string>(), true).Rows.Count);
            Assert.Equal(1, clothes.GetExportData(ids, new List<string> { "T" }, false).Rows.Count);
        }

        [Fact]
        public void ClothesAlarmListGroupsLowStockBySpec()
        {
            DataTable alarm = new Clothes().ListAlarm().Tables[0];
            DataRow row = alarm.Select("Spec = 'SH-1111'")[0];
            // ForOrder comes back boxed as Int64. Assert.Equal on object values compares type as
            // well as value, so the expected value must be 8L, not 8. TS-1116 must not appear in
            // the alarm list at all.
            Assert.Equal(8L, row["ForOrder"]);
            Assert.Empty(alarm.Select("Spec = 'TS-1116'"));
        }

        [Fact]
        public void ClothesPurchasePlanIsUpdated()
        {
            // UpdatePurchasePlan writes PurchaseNum and PurchaseTime for the ClothesCode set on
            // the object.
            Clothes clothes = new Clothes { ClothesCode = "1A2113WM", PurchaseNum = 30, PurchaseTime = new DateTime(2026, 4, 1) };
            clothes.UpdatePurchasePlan();
            Clothes read = ViewClothes("1A2113WM");
            Assert.Equal(30, read.PurchaseNum);
            Assert.Equal(new DateTime(2026, 4, 1), read.PurchaseTime);
            // View(true) reloads the item with ForOrder filled, and here it equals the planned 30.
            read.View(true);
            Assert.Equal(30, read.ForOrder);

            // UpdatePurchasePlanDataTable takes a table with these three typed columns. The row
            // updates the clothes item named in its ClothesCode.
            DataTable dt = new DataTable();
            dt.Columns.Add("ClothesCode", typeof(string));
            dt.Columns.Add("PurchaseNum", typeof(int));
            dt.Columns.Add("PurchaseTime", typeof(DateTime));
            dt.Rows.Add("1A2113WM", 12, new DateTime(2026, 5, 1));
            clothes.UpdatePurchasePlanDataTable(dt);
            Assert.Equal(12, ViewClothes("1A2113WM").PurchaseNum);
        }

        [Fact]
        public void ClothesStatusChangesAreWrittenToTheOperationLog()
        {
            Clothes clothes = new Clothes { ClothesCode = "1A2113WM", ProductCode = "1A2113W" };
            // Counting the existing logs first lets the later check ignore rows left by earlier
            // tests.
            int before = new OperationLog().GetLogs("1A2113WM").Rows.Count;
            // This overload names the product and clothes codes explicitly. Moving the item on
            // sale writes one log entry carrying the given description.
            clothes.UpdateStatus("1A2113W", "1A2113WM", true, false, 5, "tester", "上架销售");
            Clothes read = ViewClothes("1A2113WM");
            Assert.False(read.IsOff);
            Assert.Equal(5, read.StatusID);
            // This overload uses the codes on the object. Setting IsOff to true writes the second
            // log entry.
            clothes.UpdateStatus(false, true, 6, "tester", "断货下架");
            // Only the first flag differs from the previous call, and no log entry results, as the
            // before + 2 count shows.
            clothes.UpdateStatus(true, true, 6, "tester", "状态未变");

            DataTable logs = new OperationLog().GetLogs("1A2113WM");
            Assert.Equal(before + 2, logs.Rows.Count);
            // The on-sale entry comes before the off-sale entry, so logs are returned oldest
            // first.
            Assert.Equal("上架", OperationLog.GetOperationTypeName((int)logs.Rows[before]["OperType"]));
            Assert.Equal("下架", OperationLog.GetOperationTypeName((int)logs.Rows[before + 1]["OperType"]));
            Assert.Equal("断货下架", logs.Rows[before + 1]["Desp"]);
            // After the item was put on sale, LatestOnTime must hold a date rather than DBNull.
            Assert.IsType<DateTime>(DatabaseFixture.Scalar("select LatestOnTime from Clothes where ClothesCode = '1A2113WM'"));
            // Without a ClothesCode, this overload throws ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => new Clothes().UpdateStatus(true, false, 5, "tester", ""));
        }

        [Fact]
        public void ClothesIsPutOnSaleSoldOutShownHiddenAndItsStatusSet()
        {
            // Each step is confirmed by reloading the item. The final UpdateStatus without
            // arguments stores the StatusID 2 set on the object.
            Clothes clothes = new Clothes { ClothesCode = "1A2113WM", StatusID = 2 };
            clothes.OnSale();
            Assert.False(ViewClothes("1A2113WM").IsOff);
            clothes.SellOut();
            Assert.True(ViewClothes("1A2113WM").IsOff);
            clothes.Show();
            Assert.True(ViewClothes("1A2113WM").IsShow);
            clothes.Hidden();
            Assert.False(ViewClothes("1A2113WM").IsShow);
            clothes.UpdateStatus();
            Assert.Equal(2, ViewClothes("1A2113WM").StatusID);
        }

        [Fact]
        public void OperationLogIsCreatedAndRead()
        {
            string code = Unique("C");
            // Unique with a one-letter prefix yields seven characters, so both code arguments are
            // the same string here.
            new OperationLog(code.Substring(0, 7), code, OperationLog.OperationType.alterColor, "tester", "改色").Create();
            DataRow row = Assert.Single(new OperationLog().GetLogs(code).Rows.Cast<DataRow>());
            Assert.Equal((int)OperationLog.OperationType.alterColor, row["OperType"]);
            // The enum overload of GetOperationTypeName returns an empty string for alterColor,
            // whereas the on-sale and off-sale types have names.
            Assert.Equal("", OperationLog.GetOperationTypeName(OperationLog.OperationType.alterColor));
        }

        [Fact]
        public void SuitIsAddedEditedViewedShownPagedAndCleared()
        {
            string code = Unique("s");
            // The lower-case prefix from Unique lets the View comparison below show that SuitCode
            // is upper-cased.
            Suit suit = new Suit { SuitCode = code, SuitName = Unique("套装"), VPrice = 300, Price = 250, BrandID = 1 };
            Assert.True(suit.Add());
            // A second Add with the same code returns false instead of throwing.
            Assert.False(suit.Add());
            suit.Price = 230;
            suit.Edit();
            suit.IsShow = true;
            suit.UpdateShow();

            Suit read = new Suit { SuitCode = code };
            read.View();
            Assert.Equal(code.ToUpper(), read.SuitCode);
            Assert.Equal(230m, read.Price);
            Assert.True(read.IsShow);
            // MoneyType is never set on this object, yet View returns CNY.
            Assert.Equal("CNY", read.MoneyType);
            Assert.Contains(suit.ListAll().Tables[0].Rows.Cast<DataRow>(), r => (string)r["SuitCode"] == read.SuitCode);

            new SuitProduct { SuitCode = read.SuitCode, ProductCode = "1A1111W", ProductName = "衬衫", Unit = "件", Amount = 1, OrgPrice = 100, NewPrice = 90 }.Add();
            // The large page size keeps the new suit on page 1 as long as fewer than 1000 suits
            // exist.
            suit.PageInfo = new PagingInfo { PageSize = 1000, PageNo = 1 };
            DataSet ds = suit.PagingAll();
            DataRow row = ds.Tables[0].Select("SuitCode = '" + read.SuitCode + "'")[0];
            // PagingAll returns a DataSet with a relation named SuitProducts, so each suit row
            // reaches its products through GetChildRows.
            Assert.Equal("1A1111W", Assert.Single(row.GetChildRows("SuitProducts"))["ProductCode"]);

            read.ClearProducts();
            Assert.Empty(new SuitProduct { SuitCode = read.SuitCode }.ListBySuitCode().Tables[0].Rows);
            string missing;
            // With no products left, SuitIsOOS returns false for the emptied suit.
            Assert.False(read.SuitIsOOS("H1", read.SuitCode, 1, out missing));
        }

        [Fact]
        public void SuitSuitCodeIsUpperCaseHalfWidth()
        {
            // The SuitCode property converts full-width letters to half-width and upper-cases
            // them, so ｓａb1 becomes SAB1.
            Assert.Equal("SAB1", new Suit { SuitCode = "ｓａb1" }.SuitCode);
        }

        [Fact]
        public void SuitProductsAreAddedDeletedAndTheirAmountChanged()
        {
            Suit suit = new Suit { SuitCode = Unique("S"), SuitName = Unique("套装"), Price = 100 };
            suit.Add();
            SuitProduct shirt = new SuitProduct { SuitCode = suit.SuitCode, ProductCode = "1A1111W", ProductName = "衬衫", Unit = "件", Amount = 1, OrgPrice = 100, NewPrice = 80 };
            shirt.Add();
            new SuitProduct { SuitCode = suit.SuitCode, ProductCode = "1T1116W", ProductName = "T恤", Unit = "件", Amount = 1, OrgPrice = 50, NewPrice = 40 }.Add();
            shirt.Amount = 3;
            shirt.EditAmount();
            // Delete needs only SuitCode and ProductCode, so a new object holding just those
            // removes the T-shirt line.
            new SuitProduct { SuitCode = suit.SuitCode, ProductCode = "1T1116W" }.Delete();

            DataRow row = Assert.Single(shirt.ListBySuitCode().Tables[0].Rows.Cast<DataRow>());
            // Amount changes to 3 while NewPrice keeps the 80 given at Add, so EditAmount changes
            // only the amount.
            Assert.Equal(3, row["Amount"]);
            Assert.Equal(80m, row["NewPrice"]);
            // Clear removes every product line of the suit named on the object.
            shirt.Clear();
            Assert.Empty(shirt.ListBySuitCode().Tables[0].Rows);
        }

        private static SelfSuit NewSelfSuit(string code)
        {
            // Discount 0.8 with a window from yesterday to thirty days ahead, and IsTrue set,
            // makes the self suit current today. ListValid and the web lookups below expect that.
            SelfSuit self = new SelfSuit { SelfCode = code, SelfName = Unique("自选"), Amount = 2, Discount = 0.8m, BeginTime = DateTime.Today.AddDays(-1), EndTime = DateTime.Today.AddDays(30), IsTrue = true };
            self.Add();
            // SelfDetail rows are positional and must follow its column order. The last value is
            // the key later passed to GetRelationProduct, and the comma list names the products
            // this row covers.
            self.SelfDetail.Rows.Add(code, "1A1111W", "纯棉牛津纺衬衫 白色", 1, 1, null, "1A1111W,1A1112B", "1");
            // The second detail uses the short code 1T rather than a full product code and has an
            // empty product list. Key 2 still resolves to 1T1116WM.
            self.SelfDetail.Rows.Add(code, "1T", "T恤", 1, 2, null, "", "2");
            // AddDetail saves the rows added to SelfDetail. It throws when SelfDetail is empty, as
            // SelfSuitChecksItsInput shows.
            self.AddDetail();
            return self;
        }

        [Fact]
        public void SelfSuitIsAddedViewedEditedAndDeleted()
        {
            string code = Unique("Z");
            SelfSuit self = NewSelfSuit(code);
            Assert.True(self.IsUsedCode(code));
            Assert.True(self.IsUsedName(self.SelfName));

            SelfSuit read = new SelfSuit { SelfCode = code };
            read.View();
            Assert.Equal(0.8m, read.Discount);
            // PriceType is derived from the prices. A nonzero Discount gives Discount, and after
            // Discount is set to 0 with a QuotaPrice it gives QuotaPrice.
            Assert.Equal(SelfSuit.PriceTypeEnum.Discount, read.PriceType);
            Assert.Equal(new[] { "1A1111W", "1T" }, read.SelfDetail.Rows.Cast<DataRow>().Select(r => (string)r["ProductCode"]));
            // The first detail row is expected to carry the class name 衬衫 alongside the product.
            Assert.Equal("衬衫", read.SelfDetail.Rows[0]["ClassName"]);

            read.Discount = 0;
            read.QuotaPrice = 199;
            read.Edit();
            // After the edit, ViewRelation yields one detail row priced 100, which is the seeded
            // price of 1A1111W.
            read.ViewRelation();
            Assert.Equal(199m, read.QuotaPrice);
            Assert.Equal(SelfSuit.PriceTypeEnum.QuotaPrice, read.PriceType);
            Assert.Equal(100m, Assert.Single(read.SelfDetail.Rows.Cast<DataRow>())["Price"]);

            Assert.Contains(read.ListAll().Rows.Cast<DataRow>(), r => (string)r["SelfCode"] == code);
            Assert.Contains(read.ListValid().Rows.Cast<DataRow>(), r => (string)r["SelfCode"] == code);
            // ClearDetail removes the detail rows, so the next View shows SelfDetail empty. Delete
            // then frees the code, and IsUsedCode turns false.
            read.ClearDetail();
            read.View();
            Assert.Empty(read.SelfDetail.Rows);
            read.Delete();
            Assert.False(read.IsUsedCode(code));
        }

        [Fact]
        public void SelfSuitChecksItsInput()
        {
            SelfSuit self = new SelfSuit { SelfCode = Unique("Z"), SelfName = Unique("自选") };
            // Add rejects a self suit whose Discount and QuotaPrice are both zero.
            Assert.Equal("折扣和固定价格不能同时为0", Assert.Throws<Exception>(() => self.Add()).Message);
            self.Discount = 0.9m;
            self.QuotaPrice = 100;
            // Edit runs the matching check and rejects a discount and a fixed price set together.
            Assert.Equal("折扣和固定价格不能同时存在", Assert.Throws<Exception>(() => self.Edit()).Message);
            // The validation messages are compared verbatim, so changing their wording breaks
            // these assertions.
            Assert.Equal("编码不能为空", Assert.Throws<Exception>(() => new SelfSuit { Discount = 0.9m }.Add()).Message);
            Assert.Equal("编码不能为空", Assert.Throws<Exception>(() => new SelfSuit().Delete()).Message);
            Assert.Equal("明细不能为空", Assert.Throws<Exception>(() => new SelfSuit { SelfCode = "Z1" }.AddDetail()).Message);
            // IsValidCode accepts the Z-prefixed code and rejects an A-prefixed code of the same
            // length.
            Assert.True(self.IsValidCode("Z1234567"));
            Assert.False(self.IsValidCode("A1234567"));
        }

        [Fact]
        public void SelfSuitListsItsRelatedAndWebProducts()
        {
            string code = Unique("Z");
            SelfSuit self = NewSelfSuit(code);
            // Key 1 returns exactly the three 1A1111W sizes, ordered L, M, S.
            Assert.Equal(new[] { "1A1111WL", "1A1111WM", "1A1111WS" }, self.GetRelationProduct("1").Rows.Cast<DataRow>().Select(r => (string)r["ClothesCode"]));
            Assert.Contains(self.GetRelationProduct("2").Rows.Cast<DataRow>(), r => (string)r["ClothesCode"] == "1T1116WM");
            // GetWebProduct rows carry both the SelfCode and the ClothesCode, so a row can be
            // matched to this suit.
            DataTable web = self.GetWebProduct("2");
            Assert.Contains(web.Rows.Cast<DataRow>(), r => (string)r["SelfCode"] == code && (string)r["ClothesCode"] == "1T1116WM");

            Clothes clothes = new Clothes { PageInfo = new PagingInfo { PageSize = 10, PageNo = 1 } };
            // PagingSelfSuitByCondition reports the new suit's one row through the clothes
            // object's PageInfo.
            DataSet ds = clothes.PagingSelfSuitByCondition("SelfCode = '" + code + "'");
            Assert.Equal(1, clothes.PageInfo.Records);
            // Setting IsTrue to false and saving hides the suit from the web paging, which then
            // reports zero records. The plain paging above had found it.
            self.IsTrue = false;
            self.Edit();
            clothes.PagingSelfSuitByWebCondition("SelfCode = '" + code + "'");
            Assert.Equal(0, clothes.PageInfo.Records);
        }

        [Fact]
        public void ProductCodeMethodSplitsCodesAndNamesTheirProperties()
        {
            // Codes are positional. In 1A1111WM the category is A and the color is W, the first
            // seven characters form the product code, and the final letter is the size.
            Assert.Equal("A", ProductCodeMethod.GetParmCode("1A1111WM", ProductCodeMethod.ClothesParms.category));
            Assert.Equal("W", ProductCodeMethod.GetParmCode("1A1111WM", ProductCodeMethod.ClothesParms.color));
            Assert.Equal("1A1111W", ProductCodeMethod.GetProductCodeByClothesCode("1A1111WM"));
            Assert.Equal("1A1111WL", ProductCodeMethod.ChangeClothesCodeSizeNo("1A1111WM", "L"));
            // Parameter 3 gives 0, while 9 gives an empty string. 9 lies outside the 3 to 8 range
            // that DictPropTitle enforces.
            Assert.Equal("0", ProductCodeMethod.GetPropParaBlankCode(3));
            Assert.Equal("", ProductCodeMethod.GetPropParaBlankCode(9));
            // One name comes back per property position, with an empty string for the last
            // position.
            Assert.Equal(new[] { "纯棉", "平纹", "修身", "牛津纺", "白色", "" }, ProductCodeMethod.GetPropParmNameArray("1A1111W"));
        }

        [Fact]
        public void DictPropIsAddedEditedAndListed()
        {
            DictProp prop = new DictProp { RootCode = "1", CategoryCode = "A", ParaNo = 8, PropCode = "ｘｌ", PropName = "加大" };
            // PropCode is normalised on assignment, so full-width ｘｌ reads back as XL.
            Assert.Equal("XL", prop.PropCode);
            Assert.True(prop.Add());
            Assert.False(prop.Add());
            prop.PropName = "XL";
            prop.Edit();
            Assert.Equal("XL", new DictProp { RootCode = "1", CategoryCode = "A" }.GetSizeList().Select("PropCode = 'XL'")[0]["PropName"]);
            // Root 1, category A has two props for parameter 3. Adding another one there changes
            // this count.
            Assert.Equal(2, new DictProp { RootCode = "1", CategoryCode = "A", ParaNo = 3 }.GetPropByParaNo().Rows.Count);
            // Category A has two parameter-7 props. The XL prop added above uses ParaNo 8, so it
            // does not affect this count.
            Assert.Equal(2, prop.GetPropAllPara().Tables[0].Select("ParaNo = 7").Length);
            Assert.Equal("RootCode and CategoryCode cannot be null", Assert.Throws<Exception>(() => new DictProp().GetProductPropName(new string[0])).Message);
        }

        [Fact]
        public void DictReadsAllPropsProductPropsAndCategories()
        {
            // AllDict is a static property exposing the dictionary as a DataSet. Its first table
            // can be filtered by root, parameter and code.
            Assert.NotEmpty(Dict.AllDict.Tables[0].Select("RootCode = '1' and ParaNo = 7 and PropCode = 'W'"));
            // GetProductDict takes the category letter from the product code, so every row for
            // 1A1111W is category A. Root 1, category Q has no entries, so 1Q1111W gives an empty
            // table.
            DataTable product = new Dict().GetProductDict("1A1111W").Tables[0];
            Assert.All(product.Rows.Cast<DataRow>(), r => Assert.Equal("A", r["CategoryCode"]));
            Assert.Empty(new Dict().GetProductDict("1Q1111W").Tables[0].Rows);
            Assert.Equal("赠品", new Dict().GetProductCategory().Tables[0].Select("CategoryCode = 'G'")[0]["RootName"]);
        }

        [Fact]
        public void DictCategoryIsAddedWithTitlesEditedListedAndDeleted()
        {
            // Titles are placed by index starting at parameter 3. 面料 lands on 3, the empty entry
            // is skipped, and 款式 lands on 5.
            DictCategory category = new DictCategory { CategoryCode = "Q", ProductCode = "9", CategoryName = "测试类", PropTitle = new[] { "面料", "", "款式" } };
            Assert.True(category.Add());
            Assert.False(category.Add());
            DictPropTitle titles = new DictPropTitle { RootCode = "9", CategoryCode = "Q" };
            Assert.Equal(new[] { 3, 5 }, titles.ListByCate().Rows.Cast<DataRow>().Select(r => (int)r["ParaNo"]));

            // EditName holds the new name that Edit writes, kept separate from CategoryName.
            category.EditName = "新测试类";
            category.Edit();
            // EditPropTitle renames the title of parameter 5.
            category.EditPropTitle(5, "版型");
            Assert.Equal("版型", titles.ListByCate().Select("ParaNo = 5")[0]["PropName"]);
            Assert.Equal("新测试类", Assert.Single(category.ListByProductCode().Rows.Cast<DataRow>())["CategoryName"]);
            Assert.NotEmpty(category.ListAll().Select("RootCode = '9'"));

            // Delete takes the category code and root code and removes the category along with its
            // titles, as the two empty results show.
            Assert.True(category.Delete("Q", "9"));
            Assert.Empty(category.ListByProductCode().Rows);
            Assert.Empty(titles.ListByCate().Rows);
        }

        [Fact]
        public void CategoryIsReadFromTheCodeDictionary()
        {
            Category category = new Category();
            Assert.NotEmpty(category.GetCategories().Select("CategoryCode = 'A' and RootCode = '1'"));
            Assert.Equal("T恤", Assert.Single(category.GetCategory("T").Rows.Cast<DataRow>())["CategoryName"]);
        }

        [Fact]
        public void DictProductIsAddedEditedAndListed()
        {
            DictProduct dict = new DictProduct { ProductCode = "8", ProductName = "配件" };
            dict.Add();
            dict.ProductName = "服饰配件";
            dict.Edit();
            new DictProduct { ProductCode = "8A", ProductName = "二级" }.Add();
            Assert.Equal("服饰配件", dict.ListAll().Select("ProductCode = '8'")[0]["ProductName"]);
            // 8 is listed by ListMajor, but the longer code 8A is not. ListProductType leaves out
            // the new 8 while listing the seeded 1.
            Assert.NotEmpty(dict.ListMajor().Select("ProductCode = '8'"));
            Assert.Empty(dict.ListMajor().Select("ProductCode = '8A'"));
            Assert.Empty(dict.ListProductType().Select("ProductCode = '8'"));
            Assert.NotEmpty(dict.ListProductType().Select("ProductCode = '1'"));
        }

        [Fact]
        public void DictPropTitleIsAddedEditedListedAndChecked()
        {
            DictPropTitle title = new DictPropTitle { RootCode = "7", CategoryCode = "P", ParaNo = 4, PropName = "工艺" };
            title.Add();
            title.PropName = "做工";
            title.Edit();
            Assert.Equal("做工", title.ListAll().Select("RootCode = '7' and CategoryCode = 'P'")[0]["PropName"]);
            // ParaNo outside 3 to 8 and a missing PropName each make Add throw, each with its own
            // message.
            Assert.Equal("ParaNo must in [3,8]", Assert.Throws<Exception>(() => new DictPropTitle { ParaNo = 9, PropName = "x" }.Add()).Message);
            Assert.Equal("PropName cannot be null", Assert.Throws<Exception>(() => new DictPropTitle { ParaNo = 3 }.Add()).Message);
        }

        [Fact]
        public void ProductMaterialsAreInsertedListedAndCleared()
        {
            ProductMaterial material = new ProductMaterial();
            // GetProductCodePrefix derives the key that materials are stored under. A unique base
            // code keeps this test's rows apart from others.
            string prefix = ProductMaterial.GetProductCodePrefix(Unique("1") + "X");
            material.Insert(new ProductMaterialInfo { CodePrefix = prefix, MaterialCode = "BTN-01", MaterialName = "纽扣", Amount = 8 });
            material.Insert(new ProductMaterialInfo { CodePrefix = prefix, MaterialCode = "LBL-01", MaterialName = "吊牌", Amount = 1 });
            List<ProductMaterialInfo> list = material.ListByProduct(prefix);
            // The expected order, BTN-01 then LBL-01, is both the insertion order and the code
            // order. Amount reads back as given.
            Assert.Equal(new[] { "BTN-01", "LBL-01" }, list.Select(m => m.MaterialCode));
            Assert.Equal(8, list[0].Amount);
            material.Clear(prefix);
            Assert.Empty(material.ListByProduct(prefix));
        }

        [Fact]
        public void FloatRateProductsAreTheProductsWhoseMarginLiesInTheRange()
        {
            FloatRateProductList list = new FloatRateProductList();
            // Per the test name, results are products whose margin lies in the range for purchase
            // order PO-SEED-01. 1A limits the result, and the empty string does not. The range 0.3
            // to 0.5 finds only 1A1111W, and widening it to 0.7 adds 1T1116W.
            Assert.Equal(new[] { "1A1111W" }, list.GetProductIdListByCostRateRange("PO-SEED-01", "1A", 0.3m, 0.5m));
            Assert.Equal(new[] { "1A1111W", "1T1116W" }, list.GetProductIdListByCostRateRange("PO-SEED-01", "", 0.3m, 0.7m));
            // A reversed range, or one with a negative lower bound, returns an empty list rather
            // than throwing.
            Assert.Empty(list.GetProductIdListByCostRateRange("PO-SEED-01", "", 0.5m, 0.3m));
            Assert.Empty(list.GetProductIdListByCostRateRange("PO-SEED-01", "", -0.1m, 0.3m));
        }

        [Fact]
        public void AwardIsAddedPagedAndChanged()
        {
            string code = Unique("AW");
            Awards award = new Awards { ProductCode = code, Points = 500, Price = 10, BeginTime = new DateTime(2026, 1, 1), EndTime = new DateTime(2026, 6, 30) };
            // Add returns 1 on success and -1 when the product code already has an award.
            Assert.Equal(1, award.Add());
            Assert.Equal(-1, award.Add());
            award.Points = 800;
            award.UpdatePoints();
            award.Price = 5;
            award.UpdatePrice();
            // The times carry 10:00, but the read-back shows BeginTime cut to midnight and EndTime
            // moved to 23:59:59 of its day.
            award.BeginTime = new DateTime(2026, 2, 1, 10, 0, 0);
            award.UpdateBeginTime();
            award.EndTime = new DateTime(2026, 7, 31, 10, 0, 0);
            award.UpdateEndTime();
            award.IsCancel = true;
            award.UpdateIsCancel();

            int records, pages;
            // Paging takes the condition, then page size 10 and page number 1, and reports totals
            // through the out parameters.
            DataRow row = Assert.Single(award.Paging("a.ProductCode = '" + code + "'", 10, 1, out records, out pages).Rows.Cast<DataRow>());
            Assert.Equal(800, row["Points"]);
            Assert.Equal(5m, row["Price"]);
            Assert.Equal(new DateTime(2026, 2, 1), row["BeginTime"]);
            Assert.Equal(new DateTime(2026, 7, 31, 23, 59, 59), row["EndTime"]);
            Assert.True((bool)row["IsCancel"]);
        }

        [Fact]
        public void AwardAddRejectsInvalidInput()
        {
            // Add returns -2 without a product code. It returns 0 for zero points, a negative
            // price, or an end time before the begin time.
            Assert.Equal(-2, new Awards { Points = 1 }.Add());
            Assert.Equal(0, new Awards { ProductCode = Unique("AW"), Points = 0 }.Add());
            Assert.Equal(0, new Awards { ProductCode = Unique("AW"), Points = 1, Price = -1 }.Add());
            Assert.Equal(0, new Awards { ProductCode = Unique("AW"), Points = 1, BeginTime = DateTime.Today, EndTime = DateTime.Today.AddDays(-1) }.Add());
        }

        [Fact]
        public void BarCodeIsGeneratedAndReadForClothes()
        {
            // Generate ignores spaces in the clothes code and returns an empty string for empty
            // input. It throws for the seven-character product code, which lacks the size letter.
            Assert.Equal("1101110132281", BLL.Product.BarCode.Generate("1A1111WS"));
            Assert.Equal("1101110132281", BLL.Product.BarCode.Generate(" 1A11 11WS"));
            Assert.Equal("", BLL.Product.BarCode.Generate(""));
            Assert.Throws<Exception>(() => BLL.Product.BarCode.Generate("1A1111W"));

            // GetBarCode returns the same barcode Generate gives for the code, together with the
            // product name. For an unknown code it returns null.
            BarcodeInfo info = new BLL.Product.BarCode().GetBarCode("1T1116WM");
            Assert.Equal(BLL.Product.BarCode.Generate("1T1116WM"), info.BarCode);
            Assert.Equal("圆领T恤 白色", info.ProductName);
            Assert.Null(new BLL.Product.BarCode().GetBarCode("9Z9999ZM"));
        }

        [Fact]
        public void CallCenterStatisticsCountPhoneOrdersByCategoryAndExpress()
        {
            // The three orders fall in a month no other test writes to, so only they are counted.
            // Orders a and b have FormType 1, while c has FormType 2.
            string a = UniqueFormCode(), b = UniqueFormCode(), c = UniqueFormCode();
            DatabaseFixture.Scalar(
                "insert into OrderForm(FormCode, Price, PostTime, FormType, ExpressCompanyID) values" +
                "('" + a + "', 135, '2031-03-02 10:00', 1, 11), ('" + b + "', 45, '2031-03-03 10:00', 1, 12), ('" + c + "', 90, '2031-03-03 11:00', 2, 11);" +
                "insert into OrderDetail(FormCode, ProductCode, OrderAmount, SellPrice) values" +
                "('" + a + "', '1A1111WM', 1, 90), ('" + a + "', '1T1116WM', 1, 45), ('" + b + "', '1T1116WM', 1, 45), ('" + b + "', '1A1112BL', 1, 90), ('" + c + "', '1A1111WS', 1, 90)");
            BLL.Report.CallCenter report = new BLL.Report.CallCenter();
            // Order c is left out of the totals. Shirts come to 90 from a plus 90 from b, giving
            // 180. T-shirts come to one each in a and b, giving Amount 2 and Money 90. Column 1
            // holds the name without its color, and Amount is boxed as Int64.
            DataTable byCategory = report.StatByProductCategory(new DateTime(2031, 3, 1), new DateTime(2031, 3, 31));
            Assert.Equal(new[] { "纯棉牛津纺衬衫", "圆领T恤" }, byCategory.Rows.Cast<DataRow>().Select(r => (string)r[1]));
            Assert.Equal(180m, byCategory.Rows[0]["Money"]);
            Assert.Equal(2L, byCategory.Rows[1]["Amount"]);
            Assert.Equal(90m, byCategory.Rows[1]["Money"]);

            DataTable byExpress = report.StatByExpress(new DateTime(2031, 3, 1), new DateTime(2031, 3, 31));
            // Express totals use the order Price. Company 11 counts only order a at 135, again
            // leaving out c, and company 12 gets order b.
            Assert.Equal(new[] { 11, 12 }, byExpress.Rows.Cast<DataRow>().Select(r => (int)r["ExpressCompanyID"]));
            Assert.Equal(135m, byExpress.Rows[0]["Money"]);
            Assert.Equal(1L, byExpress.Rows[0]["Orders"]);
        }
    }
}
