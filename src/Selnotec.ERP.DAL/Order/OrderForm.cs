/*
 * Reads and writes orders through SqlHelper: headers in OrderForm, detail lines, payments, gift
 * cards, member Bank accounts, stock occupancy, barcodes and the OrderLog trail. Many writes are
 * one statement whose CTEs chain from an update or insert named f, so logging, stock release and
 * money movement apply only to rows that step touched. Shared SQL fragments such as InsertDetails,
 * ReturnOver, GiveBack, Log, Unpaid and Financy are spliced into several commands, and their
 * parameter names must match the lists built by OrderParams, DetailParams and each caller. Some
 * caller condition strings pass through Where or Cond and others are appended as given. FormCode
 * values come from OrderFormCode_seq, either inside the insert or beforehand through
 * GenerateOrderId.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Selnotec.ERP.Common.Data;
using Selnotec.ERP.Model.Order;
using Selnotec.Services.Order;

namespace Selnotec.ERP.DAL.Order
{
    /// <summary>
    /// 订单
    /// </summary>
    public class OrderForm
    {
        /// <summary>
        /// Columns for the flat Create insert. It pairs with Values by position, so a new column
        /// needs a value at the same position in both and a parameter in Create.
        /// </summary>
        private const string Columns = "FormCode, UserID, UserName, UserTrueName, UserType, Addressee, Province, City, Area, Address, Postalcode, Phone, MobilePhone, TransferID, TransferPrice, AdditionalPrice, CallBefore, ReceiveTime, Status, NeedInvoice, InvoiceTitle, InvoiceType, SysInvoiceNo, TaxInvoiceNo, Comment, Email, PaymentTypeID, PaymentType, IsCasing, Words, CSNo, CSName, HouseCode, MediaCode, TransferWay, IsModify, ExpressCompanyID, Price, PremiumPartPrice, AllPoints, AreaID, OldFormCode, SendHouseSign, OrderType";
        /// <summary>
        /// FormCode is drawn from OrderFormCode_seq inside the insert and OrderType is the literal
        /// 1, so Create never takes either as a parameter.
        /// </summary>
        private const string Values = "nextval('OrderFormCode_seq'), @UserID, @UserName, @UserTrueName, @UserType, @Addressee, @Province, @City, @Area, @Address, @Postalcode, @Phone, @MobilePhone, @TransferID, @TransferPrice, @AdditionalPrice, @CallBefore, @ReceiveTime, @Status, @NeedInvoice, @InvoiceTitle, @InvoiceType, @SysInvoiceNo, @TaxInvoiceNo, @Comment, @Email, @PaymentTypeID, @PaymentType, @IsCasing, @Words, @CSNo, @CSName, @HouseCode, @MediaCode, @TransferWay, @IsModify, @ExpressCompanyID, @Price, @PremiumPartPrice, @AllPoints, @AreaID, @OldFormCode, @SendHouseSign, 1";
        // 明细按数组参数展开插入, f 为提供 FormCode 的 CTE
        private const string InsertDetails = "insert into OrderDetail(FormCode, ProductCode, ProductName, Unit, OrderAmount, SellPrice, Discount, Size, SuitCode, SuitRowNo, Points, PresentPoint) "
            + "select f.FormCode, d.* from f, unnest(@DCode::varchar[], @DName::varchar[], @DUnit::varchar[], @DAmount::int[], @DPrice::numeric[], @DDiscount::numeric[], @DSize::varchar[], @DSuit::varchar[], @DRow::int[], @DPoints::int[], @DPresent::int[]) d";
        private const string Transfer = "update OrderForm n set PaidPrice = least(o.PaidPrice, n.Price + n.TransferPrice + n.AdditionalPrice) from OrderForm o where n.FormCode = @FormCode and o.FormCode = n.OldFormCode";

        #region 参数
        /// <summary>
        /// Short alias for SqlHelper.Param that keeps the long parameter lists below readable.
        /// </summary>
        private static SqlParameter P(string name, object value)
        {
            return SqlHelper.Param(name, value);
        }

        /// <summary>
        /// Turns the detail lines into eleven parallel arrays, one per value column of
        /// InsertDetails, so the whole list goes in with a single unnest instead of one statement
        /// per line. Index i of every array holds line i and all arrays have length details.Count;
        /// an empty list gives empty arrays and inserts no detail rows.
        /// </summary>
        private static List<SqlParameter> DetailParams(List<OrderDetailInfo> details)
        {
            int n = details.Count;
            string[] code = new string[n], name = new string[n], unit = new string[n], size = new string[n], suit = new string[n];
            int[] amount = new int[n], row = new int[n], points = new int[n], present = new int[n];
            decimal[] price = new decimal[n], discount = new decimal[n];
            for (int i = 0; i < n; i++)
            {
                OrderDetailInfo d = details[i];
                // A null or empty suit code is stored as "0", the value
                // EmbroideryExportByCondition treats as a line outside any suit; SuitSerial feeds
                // the SuitRowNo column.
                code[i] = d.ProductCode; name[i] = d.ProductName; unit[i] = d.Unit; size[i] = d.Size; suit[i] = string.IsNullOrEmpty(d.SuitCode) ? "0" : d.SuitCode;
                amount[i] = d.OrderAmount; row[i] = d.SuitSerial; points[i] = d.Points; present[i] = d.PresentPoint; price[i] = d.SellPrice; discount[i] = d.Discount;
            }
            // Order here does not matter to SQL, but each name must match a placeholder in
            // InsertDetails.
            return new List<SqlParameter> { P("@DCode", code), P("@DName", name), P("@DUnit", unit), P("@DAmount", amount), P("@DPrice", price), P("@DDiscount", discount),
                P("@DSize", size), P("@DSuit", suit), P("@DRow", row), P("@DPoints", points), P("@DPresent", present) };
        }

        private static List<SqlParameter> OrderParams(OrderInfo o)
        {
            // Only SwapOrder maps to 2 and every other value is stored as 1; GetModel maps 2 back
            // to SwapOrder and anything else to OrdinaryOrder.
            int orderType = o.OrderType == OrderType.SwapOrder ? 2 : 1;
            return new List<SqlParameter> { P("@Id", o.Id), P("@UserID", o.UserID), P("@UserName", o.UserName), P("@Addressee", o.ShipInfo.Addressee), P("@Province", o.ShipInfo.Province),
                P("@City", o.ShipInfo.City), P("@Area", o.ShipInfo.Area), P("@AreaID", o.ShipInfo.AreaId), P("@Address", o.ShipInfo.Address), P("@Postalcode", o.ShipInfo.Postalcode),
                P("@Phone", o.ShipInfo.Phone), P("@MobilePhone", o.ShipInfo.MobilePhone), P("@Email", o.ShipInfo.Email), P("@CallBefore", o.ShipInfo.CallBefore),
                P("@ReceiveTime", o.ShipInfo.ReceiveTime), P("@Comment", o.ShipInfo.Comment), P("@TransferID", o.ShipInfo.TransferId), P("@TransferWay", o.ShipInfo.TransferWay),
                P("@ExpressCompanyID", o.ShipInfo.ExpressCompanyId), P("@Price", o.SumInfo.GoodsSum - o.SumInfo.DiscountSum), P("@Discount", o.SumInfo.DiscountSum),
                P("@TransferPrice", o.SumInfo.Freight), P("@Status", o.Status), P("@OrderType", orderType), P("@PaymentTypeID", o.PaymentTypeId), P("@PaymentType", o.PaymentType),
                P("@HouseCode", o.HouseCode), P("@NeedInvoice", o.InvoiceInfo.NeedInvoice), P("@InvoiceType", o.InvoiceInfo.Type), P("@InvoiceTitle", o.InvoiceInfo.Title),
                P("@IsModify", o.IsModify), P("@CSNo", o.CsNo), P("@CSName", o.CsName), P("@WebSourceUserName", o.WebSourceUserName) };
        }

        /// <summary>
        /// Appends b to a and returns the combined array; a itself is changed, so callers pass a
        /// freshly built list.
        /// </summary>
        private static SqlParameter[] Join(List<SqlParameter> a, params SqlParameter[] b)
        {
            a.AddRange(b);
            return a.ToArray();
        }
        #endregion

        #region 下单
        /// <summary>
        /// Inserts one header row without details and returns the FormCode the sequence produced. A
        /// zero expressCompanyID or oldOrder is sent as null, so those columns stay empty instead
        /// of holding 0.
        /// </summary>
        public long Create(int userID, string userName, string userTrueName, int userType, string addressee, string province, string city, string area, string address, string postalcode, string phone, string mobilePhone, string transferID, decimal transferPrice, decimal additionalPrice, bool callBefore, string receiveTime, int status, bool needInvoice, string invoiceTitle, string invoiceType, string sysInvoiceNo, string taxInvoiceNo, string comment, string email, string paymentTypeID, string paymentType, bool isCasing, string words, string csNo, string csName, string houseCode, string mediaCode, string transferWay, bool isModify, int expressCompanyID, decimal price, decimal premiumPartPrice, int allPoints, string areaID, long oldOrder, int sendHouseSign)
        {
            return Convert.ToInt64(SqlHelper.ExecuteScalar("insert into OrderForm(" + Columns + ") values(" + Values + ") returning FormCode",
                P("@UserID", userID), P("@UserName", userName), P("@UserTrueName", userTrueName), P("@UserType", userType), P("@Addressee", addressee), P("@Province", province),
                P("@City", city), P("@Area", area), P("@Address", address), P("@Postalcode", postalcode), P("@Phone", phone), P("@MobilePhone", mobilePhone), P("@TransferID", transferID),
                P("@TransferPrice", transferPrice), P("@AdditionalPrice", additionalPrice), P("@CallBefore", callBefore), P("@ReceiveTime", receiveTime), P("@Status", status),
                P("@NeedInvoice", needInvoice), P("@InvoiceTitle", invoiceTitle), P("@InvoiceType", invoiceType), P("@SysInvoiceNo", sysInvoiceNo), P("@TaxInvoiceNo", taxInvoiceNo),
                P("@Comment", comment), P("@Email", email), P("@PaymentTypeID", paymentTypeID), P("@PaymentType", paymentType), P("@IsCasing", isCasing), P("@Words", words),
                P("@CSNo", csNo), P("@CSName", csName), P("@HouseCode", houseCode), P("@MediaCode", mediaCode), P("@TransferWay", transferWay), P("@IsModify", isModify),
                P("@ExpressCompanyID", expressCompanyID == 0 ? (object)null : expressCompanyID), P("@Price", price), P("@PremiumPartPrice", premiumPartPrice), P("@AllPoints", allPoints),
                P("@AreaID", areaID), P("@OldFormCode", oldOrder == 0 ? (object)null : oldOrder), P("@SendHouseSign", sendHouseSign)));
        }

        /// <summary>
        /// 下单 (作废原订单重新生成时); 卡退款选项由付款转移时处理
        /// </summary>
        public long Create(int userID, string userName, string userTrueName, int userType, string addressee, string province, string city, string area, string address, string postalcode, string phone, string mobilePhone, string transferID, decimal transferPrice, decimal additionalPrice, bool callBefore, string receiveTime, int status, bool needInvoice, string invoiceTitle, string invoiceType, string sysInvoiceNo, string taxInvoiceNo, string comment, string email, string paymentTypeID, string paymentType, bool isCasing, string words, string csNo, string csName, string houseCode, string mediaCode, string transferWay, bool isModify, int expressCompanyID, decimal price, decimal premiumPartPrice, string areaID, long oldOrder, int sendHouseSign, int isMustReturnMoneyToProductCard, int allPoints)
        {
            // Forwards to the main overload; allPoints moves from the last position here to just
            // before areaID there.
            return Create(userID, userName, userTrueName, userType, addressee, province, city, area, address, postalcode, phone, mobilePhone, transferID, transferPrice, additionalPrice, callBefore, receiveTime, status, needInvoice, invoiceTitle, invoiceType, sysInvoiceNo, taxInvoiceNo, comment, email, paymentTypeID, paymentType, isCasing, words, csNo, csName, houseCode, mediaCode, transferWay, isModify, expressCompanyID, price, premiumPartPrice, allPoints, areaID, oldOrder, sendHouseSign);
        }

        /// <summary>
        /// 复制原订单(含明细)生成新订单
        /// </summary>
        public long CreateByOld(int index, long oldOrder, string csNo, string csName, string ip)
        {
            // In one statement, f copies the old header with the new operator, OldFormCode
            // pointing back to the old order, OrderType taken from index and Status 0. d then
            // copies the old detail lines under the new FormCode, and l writes a log row naming
            // the source order. If oldOrder does not exist, f is empty, so d and l insert nothing
            // and the coalesce returns 0.
            return Convert.ToInt64(SqlHelper.ExecuteScalar("with f as (insert into OrderForm(FormCode, UserID, UserName, UserTrueName, UserType, Addressee, Province, City, Area, AreaID, Address, Postalcode, Phone, MobilePhone, Email, "
                + "TransferID, TransferWay, TransferPrice, AdditionalPrice, Price, PaymentTypeID, PaymentType, HouseCode, CSNo, CSName, OldFormCode, OrderType, Status) "
                + "select nextval('OrderFormCode_seq'), UserID, UserName, UserTrueName, UserType, Addressee, Province, City, Area, AreaID, Address, Postalcode, Phone, MobilePhone, Email, "
                + "TransferID, TransferWay, TransferPrice, AdditionalPrice, Price, PaymentTypeID, PaymentType, HouseCode, @CSNo, @CSName, FormCode, @Index, 0 from OrderForm where FormCode = @Old returning FormCode), "
                + "d as (insert into OrderDetail(FormCode, ProductCode, ProductName, Unit, OrderAmount, SellPrice, Discount, Size, SuitCode, SuitRowNo, Points, PresentPoint) "
                + "select f.FormCode, ProductCode, ProductName, Unit, OrderAmount, SellPrice, Discount, Size, SuitCode, SuitRowNo, Points, PresentPoint from f, OrderDetail where OrderDetail.FormCode = @Old), "
                + "l as (insert into OrderLog(FormCode, Operater, IP, LogTxt) select f.FormCode, @CSName || '(' || @CSNo || ')', @IP, '由原订单' || @Old || '生成' from f) "
                + "select coalesce((select FormCode from f), 0)",
                P("@Old", oldOrder), P("@CSNo", csNo), P("@CSName", csName), P("@IP", ip), P("@Index", index)));
        }

        /// <summary>
        /// Reserves the next FormCode from the sequence the inserts use. It must run before Insert,
        /// which writes order.Id as the key and draws no number of its own.
        /// </summary>
        public void GenerateOrderId(OrderInfo order)
        {
            order.Id = Convert.ToInt64(SqlHelper.ExecuteScalar("select nextval('OrderFormCode_seq')"));
        }

        /// <summary>
        /// 插入订单与明细 (订单号已生成)
        /// </summary>
        public void Insert(OrderInfo order, int isMustReturnMoneyToProductCard)
        {
            // Header and details go in one statement. f returns the new FormCode and InsertDetails
            // pairs it with the unnested detail arrays, so a failure leaves neither half behind.
            // nullif turns a zero ExpressCompanyId into null.
            SqlHelper.ExecuteNonQuery("with f as (insert into OrderForm(FormCode, UserID, UserName, Addressee, Province, City, Area, AreaID, Address, Postalcode, Phone, MobilePhone, Email, CallBefore, ReceiveTime, Comment, "
                + "TransferID, TransferWay, ExpressCompanyID, Price, Discount, TransferPrice, Status, OrderType, PaymentTypeID, PaymentType, HouseCode, NeedInvoice, InvoiceType, InvoiceTitle, IsModify, CSNo, CSName, WebSourceUserName) "
                + "values(@Id, @UserID, @UserName, @Addressee, @Province, @City, @Area, @AreaID, @Address, @Postalcode, @Phone, @MobilePhone, @Email, @CallBefore, @ReceiveTime, @Comment, "
                + "@TransferID, @TransferWay, nullif(@ExpressCompanyID, 0), @Price, @Discount, @TransferPrice, @Status, @OrderType, @PaymentTypeID, @PaymentType, @HouseCode, @NeedInvoice, @InvoiceType, @InvoiceTitle, @IsModify, @CSNo, @CSName, @WebSourceUserName) returning FormCode) "
                + InsertDetails, Join(OrderParams(order), DetailParams(order.Details).ToArray()));
        }

        /// <summary>
        /// 已付超出应付的部分退回: 卡付的退回该卡 (至多该卡所付, @Must 为 1 时全部退回该卡, 卡的付款可减成负数), 其余退回会员账户
        /// </summary>
        private const string ReturnOver = "; with o as (select FormCode, UserID, PaidPrice - (Price + TransferPrice + AdditionalPrice) as Over from OrderForm where FormCode = @FormCode), "
            + "c as (select p.AutoID, p.CardNum, p.PaymentSum from OrderPayment p join GiftCard g on g.CardID = p.CardNum where p.FormCode = @FormCode and not p.IsCancel order by p.AutoID desc limit 1), "
            + "r as (select o.*, c.AutoID, c.CardNum, case when c.AutoID is null then 0 when @Must = 1 or k.UserID is null then o.Over else least(o.Over, c.PaymentSum) end as ToCard "
            + "from o left join c on true left join Bank k on k.UserID = o.UserID where o.Over > 0 and (c.AutoID is not null or k.UserID is not null)), "
            + "f as (update OrderForm set PaidPrice = PaidPrice - r.Over from r where OrderForm.FormCode = r.FormCode), "
            + "p as (update OrderPayment set PaymentSum = PaymentSum - r.ToCard from r where OrderPayment.AutoID = r.AutoID), "
            + "g as (update GiftCard set Balance = Balance + r.ToCard from r where GiftCard.CardID = r.CardNum), "
            + "l as (insert into GiftCardLog(CardID, UserID, FormCode, Amount, Operater, Remark) select CardNum, UserID, FormCode, ToCard, '系统', '订单修改后多付金额' from r where ToCard > 0), "
            + "b as (update Bank set UserMoney = UserMoney + r.Over - r.ToCard from r where Bank.UserID = r.UserID and r.Over > r.ToCard) "
            + "insert into BankIO(UserID, FormCode, MoneySum, Direction, PaymentTypeID, InputMan, ByPeople, Remark) select UserID, FormCode, Over - ToCard, true, '06', '系统', '系统', '订单修改后多付金额' from r where Over > ToCard";

        /// <summary>
        /// 修改订单; 明细有变时整体替换明细
        /// </summary>
        public void Modify(OrderInfo order, bool detailIsChanged, int isMustReturnMoneyToProductCard)
        {
            // Runs two statements. The first updates the header (f), deletes the old details when
            // @Changed (x) and inserts the new ones under the same flag; all CTEs see the table as
            // it was before the statement, so the delete cannot remove the rows being inserted.
            // The second, ReturnOver, runs after that and compares PaidPrice with the new totals.
            SqlHelper.ExecuteNonQuery("with f as (update OrderForm set Addressee = @Addressee, Province = @Province, City = @City, Area = @Area, AreaID = @AreaID, Address = @Address, Postalcode = @Postalcode, "
                + "Phone = @Phone, MobilePhone = @MobilePhone, Email = @Email, CallBefore = @CallBefore, ReceiveTime = @ReceiveTime, Comment = @Comment, TransferID = @TransferID, TransferWay = @TransferWay, "
                + "ExpressCompanyID = nullif(@ExpressCompanyID, 0), Price = @Price, Discount = @Discount, TransferPrice = @TransferPrice, PaymentTypeID = @PaymentTypeID, PaymentType = @PaymentType, HouseCode = @HouseCode, "
                + "NeedInvoice = @NeedInvoice, InvoiceType = @InvoiceType, InvoiceTitle = @InvoiceTitle, UpdateTime = localtimestamp where FormCode = @Id returning FormCode), "
                + "x as (delete from OrderDetail where FormCode = @Id and @Changed) "
                + InsertDetails + " where @Changed" + ReturnOver, Join(OrderParams(order), Join(DetailParams(order.Details), P("@Changed", detailIsChanged), P("@FormCode", order.Id), P("@Must", isMustReturnMoneyToProductCard))));
        }
        #endregion

        #region 换货、补发、上门换货订单
        /// <summary>
        /// 由原订单(origin 给出其订单号的子查询)生成新订单与明细; pay 为真时原订单已付转入新订单; refund 为原订单已付超出新订单应付的金额
        /// </summary>
        private long CreateFromOriginal(string origin, object code, int orderType, int replacementType, string noticeCode, string returnsCode, decimal price, decimal transferPrice, string transferID, string transferWay, string paymentTypeID, string paymentType, string phone, string mobilePhone, string receiveTime, bool callBefore, string comment, string addressee, string address, string postalcode, decimal premiumPartPrice, string csNo, string csName, string houseCode, string province, string city, string area, string areaID, int expressCompanyID, List<OrderDetailInfo> details, int points, int cancelPoints, bool pay, bool refundToAccount, out decimal refund)
        {
            // o is the original order found through origin, a subquery on @Code, and every later
            // CTE reads from o; if it finds nothing, no order, detail or account change is made
            // and the table is empty. Null address, region and payment values fall back to the
            // original's through coalesce, and so does a zero express company. The Bank step takes
            // cancelPoints off the member's points and, when refundToAccount is set, credits only
            // a positive surplus.
            DataTable dt = SqlHelper.ExecuteDataTable("with o as (select * from OrderForm where FormCode = (" + origin + ")), "
                + "f as (insert into OrderForm(FormCode, UserID, UserName, UserTrueName, UserType, Email, Addressee, Address, Postalcode, Phone, MobilePhone, Province, City, Area, AreaID, Price, TransferPrice, TransferID, TransferWay, "
                + "PaymentTypeID, PaymentType, ReceiveTime, CallBefore, Comment, PremiumPartPrice, CSNo, CSName, HouseCode, ExpressCompanyID, OldFormCode, OrderType, ReplacementType, NoticeCode, ReturnsCode, Points, PaidPrice, Status, "
                + "OnSiteBalance, OnSiteExchange, OnSiteReturnCash) "
                + "select nextval('OrderFormCode_seq'), o.UserID, o.UserName, o.UserTrueName, o.UserType, o.Email, @Addressee, @Address, @Postalcode, @Phone, @MobilePhone, coalesce(@Province, o.Province), coalesce(@City, o.City), "
                + "coalesce(@Area, o.Area), coalesce(@AreaID, o.AreaID), @Price, @TransferPrice, @TransferID, @TransferWay, coalesce(@PaymentTypeID, o.PaymentTypeID), coalesce(@PaymentType, o.PaymentType), @ReceiveTime, @CallBefore, "
                + "@Comment, @PremiumPartPrice, @CSNo, @CSName, @HouseCode, coalesce(nullif(@ExpressCompanyID, 0), o.ExpressCompanyID), o.FormCode, @OrderType, @ReplacementType, @NoticeCode, @ReturnsCode, @Points, "
                + "case when @Pay then least(o.PaidPrice, @Price + @TransferPrice) else 0 end, 0, case when @ReplacementType = 2 then @Price + @TransferPrice - o.PaidPrice else 0 end, "
                + "case when @ReplacementType = 2 then greatest(@Price + @TransferPrice - o.PaidPrice, 0) else 0 end, case when @ReplacementType = 2 then greatest(o.PaidPrice - @Price - @TransferPrice, 0) else 0 end from o returning FormCode), "
                + "d as (" + InsertDetails + "), "
                + "b as (update Bank set Points = Bank.Points - @CancelPoints, UserMoney = Bank.UserMoney + case when @RefundToAccount then greatest(o.PaidPrice - @Price - @TransferPrice, 0) else 0 end "
                + "from o where Bank.UserID = o.UserID and (@CancelPoints > 0 or @RefundToAccount)) "
                + "select f.FormCode, o.PaidPrice - @Price - @TransferPrice as Refund from f, o",
                Join(DetailParams(details), P("@Addressee", addressee), P("@Address", address), P("@Postalcode", postalcode), P("@Phone", phone), P("@MobilePhone", mobilePhone), P("@Province", province),
                    P("@City", city), P("@Area", area), P("@AreaID", areaID), P("@Price", price), P("@TransferPrice", transferPrice), P("@TransferID", transferID), P("@TransferWay", transferWay),
                    P("@PaymentTypeID", paymentTypeID), P("@PaymentType", paymentType), P("@ReceiveTime", receiveTime), P("@CallBefore", callBefore), P("@Comment", comment), P("@PremiumPartPrice", premiumPartPrice),
                    P("@CSNo", csNo), P("@CSName", csName), P("@HouseCode", houseCode), P("@ExpressCompanyID", expressCompanyID), P("@OrderType", orderType), P("@ReplacementType", (short)replacementType),
                    P("@NoticeCode", noticeCode), P("@ReturnsCode", returnsCode), P("@Points", points), P("@CancelPoints", cancelPoints), P("@Pay", pay), P("@RefundToAccount", refundToAccount), P("@Code", code)));
            // Refund is the original's paid amount minus the new price and freight, and may be
            // negative. Example: paid 300, price 250 and freight 20 give the new order PaidPrice
            // min(300, 270) = 270 and Refund 30; for ReplacementType 2 they also give
            // OnSiteBalance -30, OnSiteExchange 0 and OnSiteReturnCash 30. With no row, refund and
            // the returned id are both 0.
            refund = dt.Rows.Count == 0 ? 0 : Convert.ToDecimal(dt.Rows[0]["Refund"]);
            return dt.Rows.Count == 0 ? 0 : Convert.ToInt64(dt.Rows[0]["FormCode"]);
        }

        private const string ByNotice = "select FormCode from Notice where NoticeCode = @Code";
        private const string ByCode = "select @Code::bigint";
        private const string ByReturns = "select FormCode from ReturnsForm where ReturnsCode = @Code";

        /// <summary>
        /// On-site order (ReplacementType 2) built from the order behind noticeCode. The original's
        /// payment carries over (pay is true) and nothing goes to the member account, so any
        /// surplus shows only in refund and the OnSite columns.
        /// </summary>
        public long CreateOnSiteOrder(string noticeCode, decimal price, decimal transferPrice, string transferID, string transferWay, string paymentTypeID, string paymentType, string phone, string mobilePhone, string receiveTime, bool callBefore, string comment, string addressee, string address, string postalcode, decimal premiumPartPrice, string csNo, string csName, string houseCode, string province, string city, string area, string areaID, List<OrderDetailInfo> details, out decimal refund)
        {
            return CreateFromOriginal(ByNotice, noticeCode, 2, 2, noticeCode, null, price, transferPrice, transferID, transferWay, paymentTypeID, paymentType, phone, mobilePhone, receiveTime, callBefore, comment, addressee, address, postalcode, premiumPartPrice, csNo, csName, houseCode, province, city, area, areaID, 0, details, 0, 0, true, false, out refund);
        }

        /// <summary>
        /// Same as CreateOnSiteOrder but with ReplacementType 1, so the three OnSite amounts stay
        /// 0.
        /// </summary>
        public long CreateChangeOrder(string noticeCode, decimal price, decimal transferPrice, string transferID, string transferWay, string paymentTypeID, string paymentType, string phone, string mobilePhone, string receiveTime, bool callBefore, string comment, string addressee, string address, string postalcode, decimal premiumPartPrice, string csNo, string csName, string houseCode, string province, string city, string area, string areaID, List<OrderDetailInfo> details, out decimal refund)
        {
            return CreateFromOriginal(ByNotice, noticeCode, 2, 1, noticeCode, null, price, transferPrice, transferID, transferWay, paymentTypeID, paymentType, phone, mobilePhone, receiveTime, callBefore, comment, addressee, address, postalcode, premiumPartPrice, csNo, csName, houseCode, province, city, area, areaID, 0, details, 0, 0, true, false, out refund);
        }

        /// <summary>
        /// Passes allowRefund as true, so isReturnVirtualAccount alone decides the account credit.
        /// </summary>
        public long CreateReplacementOrder(string returnsCode, decimal price, decimal transferPrice, string transferID, string transferWay, string paymentTypeID, string paymentType, string phone, string mobilePhone, string receiveTime, bool callBefore, string comment, string addressee, string address, string postalcode, decimal premiumPartPrice, string csNo, string csName, string houseCode, string province, string city, string area, string areaID, bool isReturnVirtualAccount, List<OrderDetailInfo> details, int points, int cancelPoints, out decimal refund)
        {
            return CreateReplacementOrder(returnsCode, price, transferPrice, transferID, transferWay, paymentTypeID, paymentType, phone, mobilePhone, receiveTime, callBefore, comment, addressee, address, postalcode, premiumPartPrice, csNo, csName, houseCode, province, city, area, areaID, isReturnVirtualAccount, details, out refund, true, points, cancelPoints);
        }

        /// <summary>
        /// Finds the original through the returns form. The surplus goes to the member account only
        /// when isReturnVirtualAccount and allowRefund are both true, and cancelPoints comes off
        /// the member's points in the same statement.
        /// </summary>
        public long CreateReplacementOrder(string returnsCode, decimal price, decimal transferPrice, string transferID, string transferWay, string paymentTypeID, string paymentType, string phone, string mobilePhone, string receiveTime, bool callBefore, string comment, string addressee, string address, string postalcode, decimal premiumPartPrice, string csNo, string csName, string houseCode, string province, string city, string area, string areaID, bool isReturnVirtualAccount, List<OrderDetailInfo> details, out decimal refund, bool allowRefund, int points, int cancelPoints)
        {
            return CreateFromOriginal(ByReturns, returnsCode, 2, 0, null, returnsCode, price, transferPrice, transferID, transferWay, paymentTypeID, paymentType, phone, mobilePhone, receiveTime, callBefore, comment, addressee, address, postalcode, premiumPartPrice, csNo, csName, houseCode, province, city, area, areaID, 0, details, points, cancelPoints, true, isReturnVirtualAccount && allowRefund, out refund);
        }

        /// <summary>
        /// Resend (OrderType 3) from a known FormCode. Freight and premium are 0, and payment type
        /// and region are passed as null so the original's values are kept; the refund figure is
        /// dropped.
        /// </summary>
        public long CreateResendOrder(long formCode, decimal price, string transferID, string transferWay, string phone, string mobilePhone, string receiveTime, bool callBefore, string comment, string addressee, string address, string postalcode, string csNo, string csName, string houseCode, int expressCompanyID, List<OrderDetailInfo> details)
        {
            decimal refund;
            return CreateFromOriginal(ByCode, formCode, 3, 0, null, null, price, 0, transferID, transferWay, null, null, phone, mobilePhone, receiveTime, callBefore, comment, addressee, address, postalcode, 0, csNo, csName, houseCode, null, null, null, null, expressCompanyID, details, 0, 0, true, false, out refund);
        }

        /// <summary>
        /// Same resend path driven by an OrderInfo; order.Id receives the new id, which is 0 when
        /// the original was not found.
        /// </summary>
        public void CreateResendOrder(long orignalOrderId, OrderInfo order, string csNo, string csName)
        {
            decimal refund;
            order.Id = CreateFromOriginal(ByCode, orignalOrderId, 3, 0, null, null, order.SumInfo.GoodsSum - order.SumInfo.DiscountSum, order.SumInfo.Freight, order.ShipInfo.TransferId, order.ShipInfo.TransferWay, order.PaymentTypeId, order.PaymentType, order.ShipInfo.Phone, order.ShipInfo.MobilePhone, order.ShipInfo.ReceiveTime, order.ShipInfo.CallBefore, order.ShipInfo.Comment, order.ShipInfo.Addressee, order.ShipInfo.Address, order.ShipInfo.Postalcode, 0, csNo, csName, order.HouseCode, order.ShipInfo.Province, order.ShipInfo.City, order.ShipInfo.Area, order.ShipInfo.AreaId, order.ShipInfo.ExpressCompanyId, order.Details, 0, 0, true, false, out refund);
        }

        /// <summary>
        /// 换货出库单订单: 未付款, 由 PayForSwapOrder 转入原订单已付
        /// </summary>
        public void CreateSwapOrder(SwapOrder order)
        {
            decimal refund;
            // pay is false, so the new order starts with PaidPrice 0 and PayForSwapOrder moves the
            // payment over later. NoticeId is stored as the NoticeCode, the column
            // ExistsChangeOrder checks.
            order.Id = CreateFromOriginal(ByCode, order.OriginalOrder.Id, 2, 0, order.NoticeId, null, order.SumInfo.GoodsSum - order.SumInfo.DiscountSum, order.SumInfo.Freight, order.ShipInfo.TransferId, order.ShipInfo.TransferWay, order.PaymentTypeId, order.PaymentType, order.ShipInfo.Phone, order.ShipInfo.MobilePhone, order.ShipInfo.ReceiveTime, order.ShipInfo.CallBefore, order.ShipInfo.Comment, order.ShipInfo.Addressee, order.ShipInfo.Address, order.ShipInfo.Postalcode, 0, order.OperatorInfo.CsNo, order.OperatorInfo.CsName, order.HouseCode, order.ShipInfo.Province, order.ShipInfo.City, order.ShipInfo.Area, order.ShipInfo.AreaId, order.ShipInfo.ExpressCompanyId, order.Details, 0, 0, false, false, out refund);
        }

        /// <summary>
        /// 原订单已付转入换货订单, 返回原订单已付超出新订单应付的金额
        /// </summary>
        public decimal PayForSwapOrder(SwapOrder order)
        {
            // Sets the swap order's PaidPrice to the smaller of the original's paid amount and its
            // own total and stamps PayTime; the original's PaidPrice is left unchanged. The result
            // is the original paid minus the new total: 300 paid against 270 gives 30, and against
            // 350 gives -50. With no matching pair it is 0.
            return Convert.ToDecimal(SqlHelper.ExecuteScalar("update OrderForm n set PaidPrice = least(o.PaidPrice, n.Price + n.TransferPrice + n.AdditionalPrice), PayTime = localtimestamp from OrderForm o "
                + "where n.FormCode = @FormCode and o.FormCode = n.OldFormCode returning o.PaidPrice - (n.Price + n.TransferPrice + n.AdditionalPrice)", P("@FormCode", order.Id)) ?? 0m);
        }

        public decimal PayForReplacementNoRefund(SwapOrder order)
        {
            // Same update and result as PayForSwapOrder.
            return PayForSwapOrder(order);
        }

        public bool ExistsChangeOrder(string noticeCode)
        {
            // Orders in status -5, the status ReleaseForOrder sets, are ignored, so a voided
            // change order does not block a new one for the same notice.
            return SqlHelper.ExecuteScalar("select 1 from OrderForm where NoticeCode = @Code and Status <> -5 limit 1", P("@Code", noticeCode)) != null;
        }

        public bool ExistsReturnsCode(string returnsCode)
        {
            // Same rule as ExistsChangeOrder, keyed on the returns code.
            return SqlHelper.ExecuteScalar("select 1 from OrderForm where ReturnsCode = @Code and Status <> -5 limit 1", P("@Code", returnsCode)) != null;
        }

        public decimal GetOnSiteBalance(long formCode)
        {
            // A missing order reads as 0 through the null coalesce; CreateFromOriginal fills the
            // OnSite values only for ReplacementType 2 orders.
            return Convert.ToDecimal(SqlHelper.ExecuteScalar("select OnSiteBalance from OrderForm where FormCode = @FormCode", P("@FormCode", formCode)) ?? 0m);
        }

        public decimal GetOnSiteExchange(long formCode)
        {
            // Same lookup as GetOnSiteBalance for the exchange amount.
            return Convert.ToDecimal(SqlHelper.ExecuteScalar("select OnSiteExchange from OrderForm where FormCode = @FormCode", P("@FormCode", formCode)) ?? 0m);
        }

        public decimal GetOnSiteReturnCash(long formCode)
        {
            // Same lookup for the cash to return.
            return Convert.ToDecimal(SqlHelper.ExecuteScalar("select OnSiteReturnCash from OrderForm where FormCode = @FormCode", P("@FormCode", formCode)) ?? 0m);
        }

        public bool OnSiteExchangEnd(string orderId)
        {
            // orderId is cast to bigint in SQL, and only ReplacementType 2 orders can be marked,
            // so any other order returns false.
            return SqlHelper.ExecuteNonQuery("update OrderForm set IsOnSiteEnd = true where FormCode = @FormCode::bigint and ReplacementType = 2", P("@FormCode", orderId)) > 0;
        }
        #endregion

        #region 加载与修改
        /// <summary>
        /// Full view row for one order, shared by View(long), ViewForCheck and ViewForZJS.
        /// </summary>
        private const string ViewSql = "select * from vOrderForm where FormCode = @FormCode";
        /// <summary>
        /// Prefix for an OrderLog insert; callers follow it with a select or values that supplies
        /// FormCode, operator, IP and text in that order.
        /// </summary>
        private const string Log = "insert into OrderLog(FormCode, Operater, IP, LogTxt) ";
        /// <summary>
        /// 订单 (CTE f) 占用的库存还回占用时库房的可定量, 删去占用记录
        /// </summary>
        private const string GiveBack = "r as (delete from StorageOccupy where OrderID in (select FormCode from f) returning HouseCode, ProductCode, Amount), "
            + "g as (update Storage s set ForOrder = s.ForOrder + r.Amount from (select HouseCode, ProductCode, sum(Amount) as Amount from r group by HouseCode, ProductCode) r "
            + "where s.HouseCode = r.HouseCode and s.ProductCode = r.ProductCode) ";

        /// <summary>
        /// 条件串: 可带或不带 where, 以 and 开头时接在 1=1 后; 去掉 T-SQL 的 (nolock)
        /// </summary>
        internal static string Where(string condition)
        {
            // (nolock) hints are replaced by spaces only when written all lower case or all upper
            // case.
            string c = (condition ?? string.Empty).Replace("(nolock)", " ").Replace("(NOLOCK)", " ").Trim();
            // A null or blank condition adds nothing, so the caller's statement runs without a
            // filter.
            if (c.Length == 0) return string.Empty;
            string lower = c.ToLower();
            // The prefix checks ignore case and need a trailing space. For example, "where A=1" is
            // kept, "and A=1" becomes " where 1=1 and A=1", "order by X" is appended as is, and a
            // plain "A=1" becomes " where A=1".
            if (lower.StartsWith("where ")) return " " + c;
            if (lower.StartsWith("and ")) return " where 1=1 " + c;
            if (lower.StartsWith("order by ")) return " " + c;
            return " where " + c;
        }

        /// <summary>
        /// Returns an open reader over one vOrderForm row; the caller must read and close it.
        /// </summary>
        public SqlDataReader View(long formCode)
        {
            return SqlHelper.ExecuteReader(ViewSql, P("@FormCode", formCode));
        }

        /// <summary>
        /// Finds the order through OrderBarCode, which holds both plain and ZJS barcodes.
        /// </summary>
        public SqlDataReader View(string barCode)
        {
            return SqlHelper.ExecuteReader("select v.* from vOrderForm v join OrderBarCode b on b.FormCode = v.FormCode where b.BarCode = @BarCode", P("@BarCode", barCode));
        }

        /// <summary>
        /// Runs the same query as View(long).
        /// </summary>
        public SqlDataReader ViewForCheck(long formCode)
        {
            return SqlHelper.ExecuteReader(ViewSql, P("@FormCode", formCode));
        }

        /// <summary>
        /// Runs the same query as View(long).
        /// </summary>
        public SqlDataReader ViewForZJS(long formCode)
        {
            return SqlHelper.ExecuteReader(ViewSql, P("@FormCode", formCode));
        }

        public SqlDataReader ViewDistribute(long formCode)
        {
            // A null ExpressCompanyID reads as 0, and AllPoints is exposed under the name Points.
            return SqlHelper.ExecuteReader("select HouseCode, Address, PostTime, Status, coalesce(ExpressCompanyID, 0) as ExpressCompanyID, CompanyName, TransferWay, PaymentType, Area, PaidPrice, TotalPrice, DeliverTime, AllPoints as Points "
                + "from vOrderForm where FormCode = @FormCode", P("@FormCode", formCode));
        }

        public bool GetStatus(long formCode, out int status, out string statusName)
        {
            // The left join keeps the order even when its status has no OrderStatus row;
            // StatusName is then DBNull, and ToString gives an empty string.
            DataTable dt = SqlHelper.ExecuteDataTable("select o.Status, s.StatusName from OrderForm o left join OrderStatus s on s.Status = o.Status where o.FormCode = @FormCode", P("@FormCode", formCode));
            // For a missing order, status is 0, statusName is empty and the result is false, so
            // callers must check the return value before trusting status 0.
            status = dt.Rows.Count == 0 ? 0 : Convert.ToInt32(dt.Rows[0]["Status"]);
            statusName = dt.Rows.Count == 0 ? string.Empty : dt.Rows[0]["StatusName"].ToString();
            return dt.Rows.Count > 0;
        }

        public int GetOrderStausById(string formCode)
        {
            // Returns -100 when no order matches. The string is cast to bigint in SQL, so it must
            // be numeric.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select Status from OrderForm where FormCode = @FormCode::bigint", P("@FormCode", formCode)) ?? -100);
        }

        public bool IsExistFormCode(long formCode)
        {
            return SqlHelper.ExecuteScalar("select 1 from OrderForm where FormCode = @FormCode", P("@FormCode", formCode)) != null;
        }

        public OrderInfo GetModel(long orderId)
        {
            // Reads the view row and the detail lines in one round trip; details are sorted by
            // AutoID, so lines keep insertion order.
            DataSet ds = SqlHelper.ExecuteDataSet("select * from vOrderForm where FormCode = @FormCode; select * from OrderDetail where FormCode = @FormCode order by AutoID", P("@FormCode", orderId));
            // A missing order gives null, which callers must check.
            if (ds.Tables[0].Rows.Count == 0) return null;
            DataRow r = ds.Tables[0].Rows[0];
            OrderInfo o = new OrderInfo { Id = orderId, UserID = Convert.ToInt32(r["UserID"]), UserName = r["UserName"].ToString(), Status = Convert.ToInt32(r["Status"]),
                OrderType = Convert.ToInt32(r["OrderType"]) == 2 ? OrderType.SwapOrder : OrderType.OrdinaryOrder, UserLevel = Convert.ToInt32(r["UserTypeLevel"]),
                WebSourceUserName = r["WebSourceUserName"].ToString(), PaymentTypeId = r["PaymentTypeID"].ToString(), PaymentType = r["PaymentType"].ToString(),
                HouseCode = r["HouseCode"].ToString(), IsModify = Convert.ToBoolean(r["IsModify"]), CsNo = r["CSNo"].ToString(), CsName = r["CSName"].ToString(),
                TotalSum = Convert.ToDecimal(r["TotalPrice"]) };
            // Price is stored net of discount, so the gross goods sum is rebuilt as Price +
            // Discount, the reverse of OrderParams.
            o.SumInfo.GoodsSum = Convert.ToDecimal(r["Price"]) + Convert.ToDecimal(r["Discount"]);
            o.SumInfo.DiscountSum = Convert.ToDecimal(r["Discount"]);
            o.SumInfo.Freight = Convert.ToDecimal(r["TransferPrice"]);
            o.SumInfo.PaidSum = Convert.ToDecimal(r["PaidPrice"]);
            o.ShipInfo = new OrderShipInfo { Addressee = r["Addressee"].ToString(), Province = r["Province"].ToString(), City = r["City"].ToString(), Area = r["Area"].ToString(),
                AreaId = r["AreaID"].ToString(), Address = r["Address"].ToString(), Postalcode = r["Postalcode"].ToString(), Phone = r["Phone"].ToString(), MobilePhone = r["MobilePhone"].ToString(),
                Email = r["Email"].ToString(), CallBefore = Convert.ToBoolean(r["CallBefore"]), ReceiveTime = r["ReceiveTime"].ToString(), Comment = r["Comment"].ToString(),
                TransferId = r["TransferID"].ToString(), TransferWay = r["TransferWay"].ToString(), ExpressCompanyId = r["ExpressCompanyID"] == DBNull.Value ? 0 : Convert.ToInt32(r["ExpressCompanyID"]) };
            o.InvoiceInfo = new OrderInvoiceInfo { NeedInvoice = Convert.ToBoolean(r["NeedInvoice"]), Type = r["InvoiceType"].ToString(), Title = r["InvoiceTitle"].ToString() };
            foreach (DataRow d in ds.Tables[1].Rows)
            {
                // Each detail links back to its order and carries its AutoID as LineId, the same
                // key UpdateForOrderByOrderId writes as LineID in StorageOccupy.
                OrderDetailInfo detail = new OrderDetailInfo(orderId, d["ProductCode"].ToString(), d["ProductName"].ToString(), d["Unit"].ToString(), Convert.ToInt32(d["OrderAmount"]), Convert.ToDecimal(d["SellPrice"]),
                    Convert.ToDecimal(d["Discount"]), d["Size"].ToString(), d["SuitCode"].ToString(), Convert.ToInt32(d["SuitRowNo"]), Convert.ToInt32(d["Points"]), Convert.ToInt32(d["PresentPoint"]));
                detail.Order = o;
                detail.DistributeAmount = Convert.ToInt32(d["DistributeAmount"]);
                detail.LineId = Convert.ToInt32(d["AutoID"]);
                o.Details.Add(detail);
            }
            return o;
        }

        public void Modify(long formCode, string addressee, string province, string city, string area, string address, string postalcode, string phone, string mobilePhone, string transferID, string transferWay, decimal transferPrice, decimal packageSum, bool callBefore, bool needInvoice, string invoiceTitle, string invoiceType, string sysInvoiceNo, string taxInvoiceNo, string comment, string email, bool isCasing, string words, string paymentTypeID, string paymentType, string houseCode, int expressCompanyID, decimal price, decimal premiumPartPrice, string areaID, int sendHouseSign, int isMustReturnMoneyToProductCard, int points)
        {
            // The header update runs first, then ReturnOver runs as a second statement on the new
            // totals. ReturnOver hands back PaidPrice above Price + TransferPrice +
            // AdditionalPrice. The latest uncancelled gift-card payment gets at most what it paid,
            // or the whole surplus when @Must is 1 or the member has no Bank row; the rest goes to
            // Bank with a BankIO row. Example: paid 500, total 420, card paid 50 and @Must 0 give
            // 50 to the card, 30 to the account and PaidPrice 420.
            SqlHelper.ExecuteNonQuery("update OrderForm set Addressee = @Addressee, Province = @Province, City = @City, Area = @Area, Address = @Address, Postalcode = @Postalcode, Phone = @Phone, MobilePhone = @MobilePhone, "
                + "TransferID = @TransferID, TransferWay = @TransferWay, TransferPrice = @TransferPrice, PackageSum = @PackageSum, CallBefore = @CallBefore, NeedInvoice = @NeedInvoice, InvoiceTitle = @InvoiceTitle, "
                + "InvoiceType = @InvoiceType, SysInvoiceNo = @SysInvoiceNo, TaxInvoiceNo = @TaxInvoiceNo, Comment = @Comment, Email = @Email, IsCasing = @IsCasing, Words = @Words, PaymentTypeID = @PaymentTypeID, "
                + "PaymentType = @PaymentType, HouseCode = @HouseCode, ExpressCompanyID = nullif(@ExpressCompanyID, 0), Price = @Price, PremiumPartPrice = @PremiumPartPrice, AreaID = @AreaID, SendHouseSign = @SendHouseSign, "
                + "Points = @Points, UpdateTime = localtimestamp where FormCode = @FormCode" + ReturnOver,
                P("@FormCode", formCode), P("@Addressee", addressee), P("@Province", province), P("@City", city), P("@Area", area), P("@Address", address), P("@Postalcode", postalcode), P("@Phone", phone),
                P("@MobilePhone", mobilePhone), P("@TransferID", transferID), P("@TransferWay", transferWay), P("@TransferPrice", transferPrice), P("@PackageSum", packageSum), P("@CallBefore", callBefore),
                P("@NeedInvoice", needInvoice), P("@InvoiceTitle", invoiceTitle), P("@InvoiceType", invoiceType), P("@SysInvoiceNo", sysInvoiceNo), P("@TaxInvoiceNo", taxInvoiceNo), P("@Comment", comment),
                P("@Email", email), P("@IsCasing", isCasing), P("@Words", words), P("@PaymentTypeID", paymentTypeID), P("@PaymentType", paymentType), P("@HouseCode", houseCode), P("@ExpressCompanyID", expressCompanyID),
                P("@Price", price), P("@PremiumPartPrice", premiumPartPrice), P("@AreaID", areaID), P("@SendHouseSign", sendHouseSign), P("@Points", points), P("@Must", isMustReturnMoneyToProductCard));
        }

        public void UpdateTransferPrice(long formCode, decimal price)
        {
            // Changes only the freight; no surplus is handed back here when this lowers the total.
            SqlHelper.ExecuteNonQuery("update OrderForm set TransferPrice = @Price, UpdateTime = localtimestamp where FormCode = @FormCode", P("@FormCode", formCode), P("@Price", price));
        }

        public void ChangeMeida(long formCode, string mediaCode)
        {
            // Replaces the media code and leaves UpdateTime unchanged.
            SqlHelper.ExecuteNonQuery("update OrderForm set MediaCode = @MediaCode where FormCode = @FormCode", P("@FormCode", formCode), P("@MediaCode", mediaCode));
        }

        public void SetInvoiced(long formCode)
        {
            // Marks the invoice as issued; GetNeedInvoice filters on this flag.
            SqlHelper.ExecuteNonQuery("update OrderForm set Invoiced = true where FormCode = @FormCode", P("@FormCode", formCode));
        }

        public bool SetConfirmInfo(long formCode, string staffNameAndNo)
        {
            // True when the order exists.
            return SqlHelper.ExecuteNonQuery("update OrderForm set ConfirmInfo = @Info where FormCode = @FormCode", P("@FormCode", formCode), P("@Info", staffNameAndNo)) > 0;
        }

        public bool SaveZJSCode(long formCode, string zjsCode)
        {
            // The barcode is recorded as a ZJS code unless that barcode already exists, in which
            // case it stays with its current owner. The result counts the OrderForm update, so it
            // is true whenever the order exists.
            return SqlHelper.ExecuteNonQuery("with b as (insert into OrderBarCode(BarCode, FormCode, IsZJS) values(@Code, @FormCode, true) on conflict (BarCode) do nothing) "
                + "update OrderForm set ZJSCode = @Code where FormCode = @FormCode", P("@FormCode", formCode), P("@Code", zjsCode)) > 0;
        }

        public int UpdateAccountTime(DateTime newTime, string condition)
        {
            // The time is a parameter, but the filter is caller text passed through Where; an
            // empty condition updates every order. Returns the number of rows changed.
            return SqlHelper.ExecuteNonQuery("update OrderForm set AccountTime = @Time" + Where(condition), P("@Time", newTime));
        }

        public void UpdateDeliverComment(long orderID, string comment)
        {
            // Overwrites DeliverComment for one order; UpdateDeliveryStatus may later replace it
            // from reject or resort text.
            SqlHelper.ExecuteNonQuery("update OrderForm set DeliverComment = @Comment where FormCode = @FormCode", P("@FormCode", orderID), P("@Comment", comment));
        }

        /// <summary>
        /// 按表中 FormCode、DeliverComment 两列批量更新配送备注
        /// </summary>
        public void UpdateDataTableDeliverComment(DataTable dt)
        {
            // Rows become two parallel arrays that unnest zips back into (FormCode, Comment)
            // pairs; a DBNull comment becomes an empty string. If a FormCode appears twice, only
            // one of its comments is applied.
            long[] codes = new long[dt.Rows.Count];
            string[] comments = new string[dt.Rows.Count];
            for (int i = 0; i < codes.Length; i++)
            {
                codes[i] = Convert.ToInt64(dt.Rows[i]["FormCode"]);
                comments[i] = dt.Rows[i]["DeliverComment"].ToString();
            }
            SqlHelper.ExecuteNonQuery("update OrderForm o set DeliverComment = c.Comment from unnest(@Codes::bigint[], @Comments::varchar[]) c(FormCode, Comment) where o.FormCode = c.FormCode",
                P("@Codes", codes), P("@Comments", comments));
        }
        #endregion

        #region 状态
        public int ChangeStatus(long formCode, int status, string csNo, string csName)
        {
            // Returns 0 when the order is missing or already has that status; an empty or null
            // csNo or csName keeps the stored operator.
            return SqlHelper.ExecuteNonQuery("update OrderForm set Status = @Status, UpdateTime = localtimestamp, CSNo = coalesce(nullif(@CSNo, ''), CSNo), CSName = coalesce(nullif(@CSName, ''), CSName) "
                + "where FormCode = @FormCode and Status <> @Status", P("@FormCode", formCode), P("@Status", status), P("@CSNo", csNo), P("@CSName", csName));
        }

        /// <summary>
        /// 拒收入库
        /// </summary>
        public bool ChangeStatus(long formCode, int status, string oper, string ip, string returnsId)
        {
            // Status and ReturnsCode change, and a log row is written, only when the status
            // differs. The log insert is the statement's result, so true means the change
            // happened.
            return SqlHelper.ExecuteNonQuery("with f as (update OrderForm set Status = @Status, ReturnsCode = @ReturnsCode, UpdateTime = localtimestamp where FormCode = @FormCode and Status <> @Status returning FormCode) "
                + Log + "select FormCode, @Oper, @IP, '拒收入库, 退换货单号' || @ReturnsCode from f", P("@FormCode", formCode), P("@Status", status), P("@Oper", oper), P("@IP", ip), P("@ReturnsCode", returnsId)) > 0;
        }

        /// <summary>
        /// 作废: 取消付款、释放可定量, 已付退回状态改为已作废
        /// </summary>
        public bool ReleaseForOrder(long formCode, string oper, string ip, string remark, int zuoFeiSource)
        {
            // Only orders not already -5, not 6 and below 20 can be voided. One statement zeroes
            // PaidPrice, marks payments cancelled, zeroes DistributeAmount, records DisuseOrder
            // (keeping any existing row), releases stock through GiveBack and writes the log.
            // GiveBack deletes the StorageOccupy rows and adds their amounts back to
            // Storage.ForOrder, summed per house and product first, because an update joined to
            // several rows for one target applies only one of them.
            return SqlHelper.ExecuteNonQuery("with f as (update OrderForm set Status = -5, PaidPrice = 0, UpdateTime = localtimestamp where FormCode = @FormCode and Status <> -5 and Status <> 6 and Status < 20 returning FormCode), "
                + "p as (update OrderPayment set IsCancel = true from f where OrderPayment.FormCode = f.FormCode), d as (update OrderDetail set DistributeAmount = 0 from f where OrderDetail.FormCode = f.FormCode), "
                + "u as (insert into DisuseOrder(FormCode, Status, DisuseFlow, UserName) select FormCode, -5, @Source, @Oper from f on conflict (FormCode) do nothing), " + GiveBack
                + Log + "select FormCode, @Oper, @IP, @Remark from f", P("@FormCode", formCode), P("@Oper", oper), P("@IP", ip), P("@Remark", remark), P("@Source", zuoFeiSource)) > 0;
        }

        /// <summary>
        /// 退款到会员账户
        /// </summary>
        public bool Refundment(long formCode, decimal price, string oper, string ip, string remark)
        {
            // Moves price from the order's PaidPrice to the member's Bank.UserMoney, with a BankIO
            // row and a log row, only when PaidPrice is at least price; otherwise nothing changes
            // and false is returned.
            return SqlHelper.ExecuteNonQuery("with f as (update OrderForm set PaidPrice = PaidPrice - @Price where FormCode = @FormCode and PaidPrice >= @Price returning FormCode, UserID), "
                + "b as (update Bank set UserMoney = UserMoney + @Price from f where Bank.UserID = f.UserID), "
                + "i as (insert into BankIO(UserID, FormCode, MoneySum, Direction, PaymentTypeID, InputMan, ByPeople, Remark) select UserID, FormCode, @Price, true, '06', @Oper, @Oper, @Remark from f) "
                + Log + "select FormCode, @Oper, @IP, '退款' || @Price || ': ' || @Remark from f", P("@FormCode", formCode), P("@Price", price), P("@Oper", oper), P("@IP", ip), P("@Remark", remark)) > 0;
        }

        private bool Step(long formCode, string set, string from, string oper, string ip, string logTxt, params SqlParameter[] more)
        {
            // Step without an extra CTE.
            return Step(formCode, set, from, string.Empty, oper, ip, logTxt, more);
        }

        /// <summary>
        /// also: 随状态变更一起执行的 CTE (以 ", " 开头, 可引用 f)
        /// </summary>
        private bool Step(long formCode, string set, string from, string also, string oper, string ip, string logTxt, SqlParameter[] more)
        {
            // @FormCode, @Oper, @IP and @LogTxt are set here, so parameters passed in more must
            // use other names.
            List<SqlParameter> ps = new List<SqlParameter> { P("@FormCode", formCode), P("@Oper", oper), P("@IP", ip), P("@LogTxt", logTxt) };
            ps.AddRange(more);
            // set is spliced into the update and from into Status in (...), so the transition
            // applies only when the current status is in that list. The log insert reads from f,
            // so its row count, and the bool result, tell whether the transition happened.
            return SqlHelper.ExecuteNonQuery("with f as (update OrderForm set " + set + ", UpdateTime = localtimestamp where FormCode = @FormCode and Status in (" + from + ") returning FormCode)" + also + " "
                + Log + "select FormCode, @Oper, @IP, @LogTxt from f", ps.ToArray()) > 0;
        }

        public bool UpdateStatusToPrint(long formCode, string oper, string ip)
        {
            // Allowed only from status 1 or 12; moves to 2 and stamps PrintTime.
            return Step(formCode, "Status = 2, PrintTime = localtimestamp", "1, 12", oper, ip, "打印订单");
        }

        public bool UpdateStatusToPrintByUnitwork(long formCode, string oper, string ip)
        {
            // Same transition as UpdateStatusToPrint.
            return UpdateStatusToPrint(formCode, oper, ip);
        }

        public bool UpdateStatusToDistribute(long formCode, string oper, string ip, string geter)
        {
            // Allowed only from 2; geter is stored as both GeterMan and PickManName and added to
            // the log text.
            return Step(formCode, "Status = 3, PickTime = localtimestamp, GeterMan = @Geter, PickManName = @Geter", "2", oper, ip, "配货, 配货人" + geter, P("@Geter", geter));
        }

        public bool UpdateStatusToPack(long formCode, string oper, string ip, string geter, decimal weight, string boxNo)
        {
            // Allowed only from 3; the packer, weight and box number are recorded together.
            return Step(formCode, "Status = 4, PackTime = localtimestamp, PackManName = @Geter, Weight = @Weight, BoxNo = @BoxNo", "3", oper, ip, "打包, 打包人" + geter,
                P("@Geter", geter), P("@Weight", weight), P("@BoxNo", boxNo));
        }

        public bool UpdateStatusToOutStock(long formCode, string oper, string ip, string batchNo, int batchDetailStatus, out string msg)
        {
            // Allowed only from 4. The extra CTE reads f, so the matching OrderBatchDetail row
            // changes only if the order moved, and its SendTime is set only when batchDetailStatus
            // is 2.
            bool ok = Step(formCode, "Status = 5, OutStockTime = localtimestamp, OutStockManName = @Oper, BatchNo = @BatchNo", "4",
                ", b as (update OrderBatchDetail d set Status = @DetailStatus, SendTime = case when @DetailStatus = 2 then localtimestamp else d.SendTime end, Oper = @Oper, UpdateTime = localtimestamp from f where d.FormCode = f.FormCode and d.BatchNo = @BatchNo)",
                oper, ip, "出库, 批次" + batchNo, new[] { P("@BatchNo", batchNo), P("@DetailStatus", batchDetailStatus) });
            // Any failure, a missing order included, gets the not-packed message, because Step
            // reports only whether the transition happened.
            msg = ok ? "成功" : "订单未打包, 不能出库";
            return ok;
        }

        public bool UpdateStatusToSent(long formCode, string oper, string ip, out string msg)
        {
            // Allowed only from 5, stamping DeliverTime; the message follows the same rule as in
            // UpdateStatusToOutStock.
            bool ok = Step(formCode, "Status = 6, DeliverTime = localtimestamp", "5", oper, ip, "发货");
            msg = ok ? "成功" : "订单未出库, 不能发货";
            return ok;
        }

        public void UpdateStatusToCSDeal(long formCode)
        {
            // Sets -2 whatever the current status, with no log row.
            SqlHelper.ExecuteNonQuery("update OrderForm set Status = -2, UpdateTime = localtimestamp where FormCode = @FormCode", P("@FormCode", formCode));
        }

        /// <summary>
        /// Columns picked by UpdateMan's what index, in the order its summary lists.
        /// </summary>
        private static readonly string[] ManColumns = { "GeterMan", "PickManName", "PackManName", "OutStockManName", "DeliverMan" };

        /// <summary>
        /// 更换作业人: what 0 接单人, 1 拣货人, 2 打包人, 3 出库人, 4 送货员
        /// </summary>
        public int UpdateMan(long formCode, string manID, string operater, string ip, int what, out string beforeMan)
        {
            // what must be 0 to 4; the column name is concatenated into the SQL and into the log
            // text.
            string col = ManColumns[what];
            // o reads the old value inside the same statement; CTEs share one snapshot, so it sees
            // the value from before f updates it.
            DataTable dt = SqlHelper.ExecuteDataTable("with o as (select FormCode, " + col + " as Before from OrderForm where FormCode = @FormCode), "
                + "f as (update OrderForm n set " + col + " = @Man from o where n.FormCode = o.FormCode returning n.FormCode), "
                + "l as (" + Log + "select FormCode, @Oper, @IP, '更换" + col + "为' || @Man from f) select Before from o",
                P("@FormCode", formCode), P("@Man", manID), P("@Oper", operater), P("@IP", ip));
            // Returns 1 with the previous holder when the order exists, otherwise 0 and an empty
            // string; a null old value also gives an empty string.
            beforeMan = dt.Rows.Count == 0 ? string.Empty : dt.Rows[0][0].ToString();
            return dt.Rows.Count;
        }
        #endregion

        #region 配送公司、站点与配送员
        public bool UpdateDeliveryStatus(long formCode, int status, string oper, string ip)
        {
            // Status change without acceptance or reject details; the null values keep the stored
            // columns.
            return UpdateDeliveryStatus(formCode, status, null, null, null, null, null, oper, ip);
        }

        public bool UpdateDeliveryStatus(long formCode, int status, string acceptType, string reject, string resort, string rejectDesc, string resortDesc, string oper, string ip)
        {
            // Allowed from 5, 6 and 20 to 24. Target 20 stamps EnterStationTime, 22 stamps
            // OutStationTime and adds one to DeliverTimes, and 24 or 25 stamp DeliverCompleteTime.
            // Null text values keep the stored columns. The two descriptions are joined with a
            // space and nulls skipped: reject "A" with resort null gives "A", and two nulls keep
            // the old DeliverComment.
            return Step(formCode, "Status = @Status, EnterStationTime = case when @Status = 20 then localtimestamp else EnterStationTime end, "
                + "OutStationTime = case when @Status = 22 then localtimestamp else OutStationTime end, DeliverTimes = DeliverTimes + case when @Status = 22 then 1 else 0 end, "
                + "DeliverCompleteTime = case when @Status in (24, 25) then localtimestamp else DeliverCompleteTime end, AcceptType = coalesce(@AcceptType::varchar, AcceptType), "
                + "Reject = coalesce(@Reject::varchar, Reject), Resort = coalesce(@Resort::varchar, Resort), DeliverComment = coalesce(nullif(concat_ws(' ', @RejectDesc::varchar, @ResortDesc::varchar), ''), DeliverComment)",
                "5, 6, 20, 21, 22, 23, 24", oper, ip, "配送状态改为" + status, P("@Status", status), P("@AcceptType", acceptType), P("@Reject", reject), P("@Resort", resort),
                P("@RejectDesc", rejectDesc), P("@ResortDesc", resortDesc));
        }

        public bool UpdateDeliverMan(long formCode, string deliverManID, string oper, string ip)
        {
            // Allowed from 20, 21 or 23; moves to 21 and records the deliverer and the assignment
            // time.
            return Step(formCode, "Status = 21, DeliverMan = @Man, SetDeliverManTime = localtimestamp", "20, 21, 23", oper, ip, "分配配送员" + deliverManID, P("@Man", deliverManID));
        }

        public bool UndoDeliverStatus(long formCode, string oper, string ip)
        {
            // Allowed from 21 to 24; goes back to 20 and clears the deliverer and its time.
            return Step(formCode, "Status = 20, DeliverMan = null, SetDeliverManTime = null", "21, 22, 23, 24", oper, ip, "撤销配送状态");
        }

        public void SetStation(long formCode, int expressCompanyID, string remark, string oper, string ip, bool isDelivered)
        {
            // Allowed from 5, 6 and 20 to 23; the new status is 22 when isDelivered is true, else
            // 20. The Step result is discarded, so callers get no sign of whether it applied.
            Step(formCode, "ExpressCompanyID = @Station, Status = case when @Delivered then 22 else 20 end, EnterStationTime = localtimestamp", "5, 6, 20, 21, 22, 23", oper, ip, remark,
                P("@Station", expressCompanyID), P("@Delivered", isDelivered));
        }

        /// <summary>
        /// 站点(或其下级站点)接收本站订单入站
        /// </summary>
        public bool SetStationByStation(long formCode, int expressCompanyID, string oper, string ip)
        {
            // Accepts the order only from 5 or 6, and only when its express company is the station
            // itself or has the station in its NodePath. The like pattern needs commas on both
            // sides, so a path such as ",3,7," matches station 7 but not 77.
            return SqlHelper.ExecuteNonQuery("with f as (update OrderForm o set Status = 20, EnterStationTime = localtimestamp from ExpressCompany e where o.FormCode = @FormCode and o.Status in (5, 6) "
                + "and e.ExpressCompanyID = o.ExpressCompanyID and (e.ExpressCompanyID = @Station or e.NodePath like '%,' || @Station || ',%') returning o.FormCode) "
                + Log + "select FormCode, @Oper, @IP, '站点入站' from f", P("@FormCode", formCode), P("@Station", expressCompanyID), P("@Oper", oper), P("@IP", ip)) > 0;
        }

        public bool IsRightExpress(long formCode, int expressID)
        {
            // Same station test as SetStationByStation, with nothing changed; an order with no
            // express company never matches because of the inner join.
            return SqlHelper.ExecuteScalar("select 1 from OrderForm o join ExpressCompany e on e.ExpressCompanyID = o.ExpressCompanyID where o.FormCode = @FormCode "
                + "and (e.ExpressCompanyID = @ID or e.NodePath like '%,' || @ID || ',%')", P("@FormCode", formCode), P("@ID", expressID)) != null;
        }

        public DataTable PagingOutStaion(int status, bool limitTime, DateTime beginTime, DateTime endTime, int expressCompanyID, string deliverMan, PagingInfo page)
        {
            int records, pages;
            // Express 0, an empty deliverMan or limitTime false each turn that filter off; page
            // receives the total records and page count.
            DataSet ds = SqlHelper.Paging("FormCode, Addressee, Address, Phone, MobilePhone, Status, StatusName, DeliverMan, DeliverManName, TotalPrice, PaidPrice, OutStationTime", "vOrderForm",
                "Status = @Status and (not @Limit or OutStationTime between @Begin and @End) and (@Express = 0 or ExpressCompanyID = @Express) and (coalesce(@Man, '') = '' or DeliverMan = @Man)",
                "order by FormCode", page.PageSize, page.PageNo, out records, out pages, P("@Status", status), P("@Limit", limitTime), P("@Begin", beginTime), P("@End", endTime),
                P("@Express", expressCompanyID), P("@Man", deliverMan));
            page.Records = records;
            page.Pages = pages;
            return ds.Tables[0];
        }

        public DataSet GetDeliverReport(DateTime timeBegin, DateTime timeEnd, int stationID)
        {
            // Per deliverer, counts the orders that left the station in the period, with statuses
            // 25 and 24 counted separately; stationID 0 means every station.
            return SqlHelper.ExecuteDataSet("select DeliverMan, DeliverManName, count(*) as Orders, count(*) filter (where Status = 25) as Success, count(*) filter (where Status = 24) as Refused, "
                + "sum(TotalPrice) as TotalPrice from vOrderForm where OutStationTime between @Begin and @End and (@Station = 0 or ExpressCompanyID = @Station) group by DeliverMan, DeliverManName order by DeliverMan",
                P("@Begin", timeBegin), P("@End", timeEnd), P("@Station", stationID));
        }

        public bool AddBarCode(string barCode, long formCode)
        {
            // Returns false when the barcode already exists for any order, because the conflict
            // clause skips the insert.
            return SqlHelper.ExecuteNonQuery("insert into OrderBarCode(BarCode, FormCode) values(@BarCode, @FormCode) on conflict (BarCode) do nothing", P("@BarCode", barCode), P("@FormCode", formCode)) > 0;
        }

        public void DelBarCode(string barCode, long formCode)
        {
            // Deletes only when the barcode belongs to that order.
            SqlHelper.ExecuteNonQuery("delete from OrderBarCode where BarCode = @BarCode and FormCode = @FormCode", P("@BarCode", barCode), P("@FormCode", formCode));
        }

        public bool IsUsedBarCode(string barCode)
        {
            // Ignores ZJS codes; IsUsedzjsCode checks only those.
            return SqlHelper.ExecuteScalar("select 1 from OrderBarCode where BarCode = @BarCode and not IsZJS", P("@BarCode", barCode)) != null;
        }

        public bool IsUsedzjsCode(string barCode)
        {
            // Counterpart of IsUsedBarCode for codes written by SaveZJSCode.
            return SqlHelper.ExecuteScalar("select 1 from OrderBarCode where BarCode = @BarCode and IsZJS", P("@BarCode", barCode)) != null;
        }

        /// <summary>
        /// 以 barCode 为前缀的最大条码
        /// </summary>
        public string GetBigestBarCode(string barCode)
        {
            // max compares strings, so "A9" ranks above "A10"; with no match, the DBNull result
            // converts to an empty string.
            return Convert.ToString(SqlHelper.ExecuteScalar("select max(BarCode) from OrderBarCode where BarCode like @Prefix || '%'", P("@Prefix", barCode)));
        }

        public long GetFormCode(string barCode)
        {
            // Returns 0 when the barcode is unknown.
            return Convert.ToInt64(SqlHelper.ExecuteScalar("select FormCode from OrderBarCode where BarCode = @BarCode", P("@BarCode", barCode)) ?? 0L);
        }

        public DataSet GetBarCode(long formCode)
        {
            // Lists plain and ZJS barcodes together, with IsZJS telling them apart.
            return SqlHelper.ExecuteDataSet("select BarCode, FormCode, IsZJS from OrderBarCode where FormCode = @FormCode order by BarCode", P("@FormCode", formCode));
        }
        #endregion

        #region 自动处理、调拨与缺货
        /// <summary>
        /// Unpaid test: the payment type is not '01', which ListForDailyAccount treats as cash on
        /// delivery, and PaidPrice is below price plus freight plus additional price.
        /// </summary>
        private const string Unpaid = "PaymentTypeID <> '01' and PaidPrice < Price + TransferPrice + AdditionalPrice";

        public DataSet AutoCancelList()
        {
            // Status 0 or 10, unpaid and posted longer ago than Config AutoCancelDays days, 7 when
            // that row is missing. The value is joined to ' days' and cast to an interval, so '5'
            // means five days.
            return SqlHelper.ExecuteDataSet("select FormCode, UserID, PostTime, Price + TransferPrice + AdditionalPrice as TotalPrice, PaidPrice from OrderForm where Status in (0, 10) and " + Unpaid
                + " and PostTime < localtimestamp - (coalesce((select ConfigValue from Config where ConfigID = 'AutoCancelDays'), '7') || ' days')::interval order by FormCode");
        }

        public bool AutoCancel(long formCode)
        {
            // Allowed only from 0 or 10; moves to -1 and logs under the fixed system operator with
            // an empty IP.
            return Step(formCode, "Status = -1", "0, 10", "系统", string.Empty, "超时未支付, 系统自动取消");
        }

        public DataSet AutoRemindList()
        {
            // Same selection as AutoCancelList, using Config AutoRemindDays with 3 as the default.
            return SqlHelper.ExecuteDataSet("select FormCode, UserID, UserName, Email, MobilePhone, PostTime from OrderForm where Status in (0, 10) and " + Unpaid
                + " and PostTime < localtimestamp - (coalesce((select ConfigValue from Config where ConfigID = 'AutoRemindDays'), '3') || ' days')::interval order by FormCode");
        }

        public DataSet AutoValidList()
        {
            // Candidates for AutoValid: status 0 or 10, not frozen and not Unpaid, so cash on
            // delivery or fully paid.
            return SqlHelper.ExecuteDataSet("select FormCode, UserID, PaymentTypeID, PaidPrice from OrderForm where Status in (0, 10) and not IsFreeze and not (" + Unpaid + ") order by FormCode");
        }

        /// <summary>
        /// 货到付款或已付清的订单自动改为有效
        /// </summary>
        public int AutoValid(long formCode)
        {
            // Repeats the candidate test inside the update, so an order that changed after
            // AutoValidList read it is checked again. Returns 1 when it became status 1 (the log
            // row count), else 0.
            return SqlHelper.ExecuteNonQuery("with f as (update OrderForm set Status = 1, UpdateTime = localtimestamp where FormCode = @FormCode and Status in (0, 10) and not IsFreeze and not (" + Unpaid + ") returning FormCode) "
                + Log + "select FormCode, '系统', '', '系统自动审核有效' from f", P("@FormCode", formCode));
        }

        /// <summary>
        /// True when some detail line has less distributed than ordered.
        /// </summary>
        private const string Short = "exists(select 1 from OrderDetail d where d.FormCode = OrderForm.FormCode and d.DistributeAmount < d.OrderAmount)";

        public void UpdateWaitRedeploy(string houseCode)
        {
            // Status 1 orders in the house move to 11 when some line is short but every line has
            // something distributed: lines at 2 of 3 and 1 of 1 qualify, while a line at 0 of 2
            // does not.
            SqlHelper.ExecuteNonQuery("update OrderForm set Status = 11 where Status = 1 and HouseCode = @HouseCode and " + Short
                + " and not exists(select 1 from OrderDetail d where d.FormCode = OrderForm.FormCode and d.DistributeAmount = 0)", P("@HouseCode", houseCode));
        }

        public void UpdateNoStock()
        {
            // Status 1 or 11 orders in every house move to -4 when any line has nothing
            // distributed.
            SqlHelper.ExecuteNonQuery("update OrderForm set Status = -4 where Status in (1, 11) and exists(select 1 from OrderDetail d where d.FormCode = OrderForm.FormCode and d.DistributeAmount = 0)");
        }

        public SqlDataReader ListWaitRedeploy(string houseCode)
        {
            // Returns an open reader that the caller must close.
            return SqlHelper.ExecuteReader("select FormCode from OrderForm where Status = 11 and HouseCode = @HouseCode order by FormCode", P("@HouseCode", houseCode));
        }

        public SqlDataReader ListNoStock()
        {
            return SqlHelper.ExecuteReader("select FormCode from OrderForm where Status = -4 order by FormCode");
        }

        /// <summary>
        /// 明细已全部配足的待调拨、缺货订单改回有效
        /// </summary>
        public void CheckAutoRedeploy(int index, long formCode)
        {
            // Moves 11 or -4 back to 1 only when no line is short.
            SqlHelper.ExecuteNonQuery("update OrderForm set Status = 1 where FormCode = @FormCode and Status in (11, -4) and not " + Short, P("@FormCode", formCode));
        }

        /// <summary>
        /// 按订单库房的库存占用 (isRelease 为真时释放) 明细的可定量, 并记明细的配货量; 有明细可定量不足时返回 false
        /// </summary>
        public bool UpdateForOrderByOrderId(long orderId, bool isRelease)
        {
            // n totals the order's quantity per product in the order's house, and u changes
            // Storage.ForOrder per product, needing enough ForOrder when reserving. AllDone holds
            // when u touched as many rows as n has; only then are DistributeAmount, the
            // StorageOccupy upsert (adding to an existing line) or the release delete applied.
            // Example: A 3 and B 2 against ForOrder A 5 and B 1 gives u one row and n two, so
            // details and occupancy stay unchanged and false is returned. An order without details
            // also returns false.
            return Convert.ToBoolean(SqlHelper.ExecuteScalar("with n as (select o.HouseCode, d.ProductCode, sum(d.OrderAmount) as Amount from OrderDetail d join OrderForm o on o.FormCode = d.FormCode "
                + "where d.FormCode = @FormCode group by o.HouseCode, d.ProductCode), "
                + "u as (update Storage s set ForOrder = s.ForOrder + case when @Release then n.Amount else -n.Amount end from n where s.HouseCode = n.HouseCode and s.ProductCode = n.ProductCode "
                + "and (@Release or s.ForOrder >= n.Amount) returning 1), "
                + "k as (select (select count(*) from u) = (select count(*) from n) as AllDone), "
                + "d as (update OrderDetail set DistributeAmount = case when @Release then 0 else OrderAmount end where FormCode = @FormCode and (select AllDone from k)), "
                + "o as (insert into StorageOccupy(HouseCode, ProductCode, OrderID, LineID, Amount) select o.HouseCode, d.ProductCode, d.FormCode, d.AutoID, d.OrderAmount from OrderDetail d join OrderForm o on o.FormCode = d.FormCode "
                + "where d.FormCode = @FormCode and not @Release and (select AllDone from k) on conflict (HouseCode, LineID) do update set Amount = StorageOccupy.Amount + excluded.Amount), "
                + "r as (delete from StorageOccupy where OrderID = @FormCode and @Release and (select AllDone from k)) "
                + "select (select count(*) from n) > 0 and (select AllDone from k)", P("@FormCode", orderId), P("@Release", isRelease)));
        }

        public int GetDistributeAmount(long orderId, string clothesCode, string suitCode, int suitRowNo)
        {
            // Sums DistributeAmount over lines that match product, suit code and suit row; 0 when
            // none match.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select coalesce(sum(DistributeAmount), 0) from OrderDetail where FormCode = @FormCode and ProductCode = @Code and SuitCode = @Suit and SuitRowNo = @Row",
                P("@FormCode", orderId), P("@Code", clothesCode), P("@Suit", suitCode), P("@Row", suitRowNo)));
        }

        public DataSet GetAutoStock(DateTime beginTime, DateTime endTime)
        {
            // Shortage per product and size for orders in status -4 or 11 posted in the period,
            // with the count of distinct orders involved.
            return SqlHelper.ExecuteDataSet("select d.ProductCode, d.Size, sum(d.OrderAmount - d.DistributeAmount) as ShortAmount, count(distinct o.FormCode) as Orders from OrderForm o join OrderDetail d on d.FormCode = o.FormCode "
                + "where o.Status in (-4, 11) and o.PostTime between @Begin and @End group by d.ProductCode, d.Size order by d.ProductCode", P("@Begin", beginTime), P("@End", endTime));
        }
        #endregion

        #region 团购与活动订单
        public void UpdateGroupPurchase(long orderID, string houseCode, string province, string city, string area, string areaID, string address, decimal price, decimal discount, decimal zhiban, decimal cixiu, List<OrderDetailInfo> details)
        {
            // Replaces the group-purchase header and all detail lines in one statement and resets
            // GPState to 0. GiveBack removes the order's StorageOccupy rows and returns their
            // amounts to ForOrder, releasing the reservations held for the old lines.
            SqlHelper.ExecuteNonQuery("with f as (update OrderForm set HouseCode = @HouseCode, Province = @Province, City = @City, Area = @Area, AreaID = @AreaID, Address = @Address, Price = @Price, Discount = @Discount, "
                + "ZhiBan = @ZhiBan, CiXiu = @CiXiu, GPState = 0, UpdateTime = localtimestamp where FormCode = @FormCode returning FormCode), x as (delete from OrderDetail where FormCode = @FormCode), " + GiveBack + InsertDetails,
                Join(DetailParams(details), P("@FormCode", orderID), P("@HouseCode", houseCode), P("@Province", province), P("@City", city), P("@Area", area), P("@AreaID", areaID), P("@Address", address),
                    P("@Price", price), P("@Discount", discount), P("@ZhiBan", zhiban), P("@CiXiu", cixiu)));
        }

        public void AuditGroupPurchase(long orderID, int state)
        {
            // Stores the review state as given; UpdateGroupPurchase sets it back to 0.
            SqlHelper.ExecuteNonQuery("update OrderForm set GPState = @State where FormCode = @FormCode", P("@FormCode", orderID), P("@State", state));
        }

        public void GetZhibanAndCixiu(long formCode, out decimal zhiban, out decimal cixiu)
        {
            // Null columns read as 0, and a missing order gives 0 for both.
            DataTable dt = SqlHelper.ExecuteDataTable("select coalesce(ZhiBan, 0) as ZhiBan, coalesce(CiXiu, 0) as CiXiu from OrderForm where FormCode = @FormCode", P("@FormCode", formCode));
            zhiban = dt.Rows.Count == 0 ? 0 : Convert.ToDecimal(dt.Rows[0]["ZhiBan"]);
            cixiu = dt.Rows.Count == 0 ? 0 : Convert.ToDecimal(dt.Rows[0]["CiXiu"]);
        }

        /// <summary>
        /// 已付超出应付的部分退回会员账户
        /// </summary>
        public void CheckPaidPrice(long orderID)
        {
            // The whole surplus goes to the member account, with no gift-card step as in
            // ReturnOver: paid 520 against a total of 500 lowers PaidPrice to 500, credits 20 to
            // Bank and records a BankIO row. Nothing happens when paid does not exceed the total.
            SqlHelper.ExecuteNonQuery("with o as (select FormCode, UserID, PaidPrice - (Price + TransferPrice + AdditionalPrice) as Over from OrderForm where FormCode = @FormCode), "
                + "f as (update OrderForm set PaidPrice = PaidPrice - o.Over from o where OrderForm.FormCode = o.FormCode and o.Over > 0 returning o.UserID, o.Over), "
                + "i as (insert into BankIO(UserID, FormCode, MoneySum, Direction, PaymentTypeID, InputMan, ByPeople, Remark) select UserID, @FormCode, Over, true, '06', '系统', '系统', '团购订单多付金额' from f) "
                + "update Bank set UserMoney = UserMoney + f.Over from f where Bank.UserID = f.UserID", P("@FormCode", orderID));
        }

        /// <summary>
        /// 活动订单审核: 未审改为有效
        /// </summary>
        public int CampaignOrderAuditing(long orderId, string oper, string ip)
        {
            // Allowed from 0 or -2 to 1; returns 1 when applied, otherwise 0.
            return Step(orderId, "Status = 1", "0, -2", oper, ip, "活动订单审核通过") ? 1 : 0;
        }
        #endregion

        #region 付款、卡与积分
        public bool IsUsedGiftCard(long orderId)
        {
            // True when any uncancelled payment carries a non-empty card number.
            return SqlHelper.ExecuteScalar("select 1 from OrderPayment where FormCode = @FormCode and not IsCancel and coalesce(CardNum, '') <> '' limit 1", P("@FormCode", orderId)) != null;
        }

        public void CheckPaidCard(long formCode, out string cardID, out decimal needSum, out string paymentTypeID, out decimal paymentSum)
        {
            // Picks the uncancelled card payment whose gift card has the largest NeedSum; with
            // none, the outs are empty strings and zeros.
            DataTable dt = SqlHelper.ExecuteDataTable("select p.CardNum, g.NeedSum, p.PaymentTypeID, p.PaymentSum from OrderPayment p join GiftCard g on g.CardID = p.CardNum "
                + "where p.FormCode = @FormCode and not p.IsCancel order by g.NeedSum desc limit 1", P("@FormCode", formCode));
            bool has = dt.Rows.Count > 0;
            cardID = has ? dt.Rows[0]["CardNum"].ToString() : string.Empty;
            needSum = has ? Convert.ToDecimal(dt.Rows[0]["NeedSum"]) : 0;
            paymentTypeID = has ? dt.Rows[0]["PaymentTypeID"].ToString() : string.Empty;
            paymentSum = has ? Convert.ToDecimal(dt.Rows[0]["PaymentSum"]) : 0;
        }

        public DataSet GetCardExp(long formCode)
        {
            // One row per uncancelled card payment, with the card's balance and end time.
            return SqlHelper.ExecuteDataSet("select p.CardNum, p.PaymentSum, g.Balance, g.EndTime from OrderPayment p join GiftCard g on g.CardID = p.CardNum where p.FormCode = @FormCode and not p.IsCancel",
                P("@FormCode", formCode));
        }

        public string GetIDCardFromCreditCard(long formCode, string paymentTypeID)
        {
            // Latest uncancelled payment of the given type; an empty string when there is none.
            return Convert.ToString(SqlHelper.ExecuteScalar("select CardNum from OrderPayment where FormCode = @FormCode and PaymentTypeID = @Type and not IsCancel order by AutoID desc limit 1",
                P("@FormCode", formCode), P("@Type", paymentTypeID)));
        }

        public bool IsCanPhonePayment(string formCode)
        {
            // True when the order is in status 0, 1 or 10 and still owes money; the string is cast
            // to bigint.
            return SqlHelper.ExecuteScalar("select 1 from OrderForm where FormCode = @FormCode::bigint and Status in (0, 1, 10) and PaidPrice < Price + TransferPrice + AdditionalPrice",
                P("@FormCode", formCode)) != null;
        }

        public decimal CalculatePrice(long formCode)
        {
            // Discount is per unit: a line of 2 at 100 with discount 10 adds 180. CheckDetail
            // compares this same sum with the stored Price.
            return Convert.ToDecimal(SqlHelper.ExecuteScalar("select coalesce(sum((SellPrice - Discount) * OrderAmount), 0) from OrderDetail where FormCode = @FormCode", P("@FormCode", formCode)));
        }

        public decimal GetAmt_Red(long formCode)
        {
            // Sums BankIO rows whose Direction is false; the credits written by Refundment,
            // ReturnOver and CheckPaidPrice use true and are not counted.
            return Convert.ToDecimal(SqlHelper.ExecuteScalar("select coalesce(sum(MoneySum), 0) from BankIO where FormCode = @FormCode and not Direction", P("@FormCode", formCode)));
        }

        /// <summary>
        /// 积分支付: 扣会员积分并计入订单
        /// </summary>
        public void PayOrderFormPoints(long orderCode, int paidPoints)
        {
            // Adds paidPoints to the order and subtracts the same number from the member's Bank
            // points in one statement.
            SqlHelper.ExecuteNonQuery("with f as (update OrderForm set Points = Points + @Points where FormCode = @FormCode returning UserID) update Bank set Points = Points - @Points from f where Bank.UserID = f.UserID",
                P("@FormCode", orderCode), P("@Points", paidPoints));
        }

        public int GetUserPoints(long formCode)
        {
            // Returns 0 when the order or the member's Bank row is missing.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select coalesce((select b.Points from Bank b join OrderForm o on o.UserID = b.UserID where o.FormCode = @FormCode), 0)", P("@FormCode", formCode)));
        }

        public int GetUserPointsFromBank(int userId)
        {
            // Returns 0 when the member has no Bank row.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select coalesce((select Points from Bank where UserID = @UserID), 0)", P("@UserID", userId)));
        }

        public int GetOrderPoints(long orderId)
        {
            // Returns 0 when the order is missing.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select coalesce((select AllPoints from OrderForm where FormCode = @FormCode), 0)", P("@FormCode", orderId)));
        }

        public bool GetOrderExCsIsFreightFree(long orderId)
        {
            // True only when the order is flagged IsFreightFree and has a non-empty CSNo.
            return SqlHelper.ExecuteScalar("select 1 from OrderForm where FormCode = @FormCode and IsFreightFree and coalesce(CSNo, '') <> ''", P("@FormCode", orderId)) != null;
        }

        public bool GetOrderEnjoyVipAreaActivity(long orderId)
        {
            return SqlHelper.ExecuteScalar("select 1 from OrderForm where FormCode = @FormCode and EnjoyVipArea", P("@FormCode", orderId)) != null;
        }

        public DataSet GetAwards(long formCode)
        {
            // Lists every award, cancelled ones included, with IsCancel telling them apart.
            return SqlHelper.ExecuteDataSet("select AwardID, AwardName, Amount, IsCancel from OrderAwards where FormCode = @FormCode order by AwardID", P("@FormCode", formCode));
        }

        /// <summary>
        /// 修改订单奖品: needCancel 的键为取消的奖品编号, needChange 的键为奖品编号、值为新数量
        /// </summary>
        public void EditAwards(long formCode, int userID, Hashtable needCancel, Hashtable needChange, string oper, string ip)
        {
            // Hashtable keys and values become int lists for the array parameters; change and
            // amount are filled in the same loop, so position i pairs an award with its new
            // amount.
            List<int> cancel = new List<int>(), change = new List<int>(), amount = new List<int>();
            foreach (object key in needCancel.Keys) cancel.Add(Convert.ToInt32(key));
            foreach (DictionaryEntry e in needChange) { change.Add(Convert.ToInt32(e.Key)); amount.Add(Convert.ToInt32(e.Value)); }
            // Cancels the listed awards, sets new amounts through unnest pairs, and always writes
            // one log row, even when both tables are empty.
            SqlHelper.ExecuteNonQuery("with c as (update OrderAwards set IsCancel = true where FormCode = @FormCode and AwardID = any(@Cancel)), "
                + "a as (update OrderAwards w set Amount = n.Amount from unnest(@Change::int[], @Amount::int[]) n(AwardID, Amount) where w.FormCode = @FormCode and w.AwardID = n.AwardID) "
                + Log + "values(@FormCode, @Oper, @IP, '会员' || @UserID || '修改奖品')", P("@FormCode", formCode), P("@UserID", userID), P("@Cancel", cancel.ToArray()),
                P("@Change", change.ToArray()), P("@Amount", amount.ToArray()), P("@Oper", oper), P("@IP", ip));
        }

        /// <summary>
        /// 转会员: 订单的收货信息建立会员
        /// </summary>
        public int BuildUser(long formCode)
        {
            // Creates a user from the order's shipping data only when the order has UserID 0,
            // naming it U plus the FormCode (order 1234 gives U1234), then points the order at
            // that user. Returns the new UserID, or 0 when no user was made.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("with u as (insert into Users(UserName, UserPwd, TrueName, Email, Phone, Mobile, Address, Postalcode, Province, City, Area) "
                + "select 'U' || FormCode, '', Addressee, Email, Phone, MobilePhone, Address, Postalcode, Province, City, Area from OrderForm where FormCode = @FormCode and UserID = 0 returning UserID, UserName), "
                + "f as (update OrderForm set UserID = u.UserID, UserName = u.UserName from u where FormCode = @FormCode) select coalesce((select UserID from u), 0)", P("@FormCode", formCode)));
        }

        public DataSet BuildUserList()
        {
            // Candidates for BuildUser: orders with status above 0 and no user.
            return SqlHelper.ExecuteDataSet("select FormCode, Addressee, Phone, MobilePhone, Email from OrderForm where UserID = 0 and Status > 0 order by FormCode");
        }

        public void AddDisuseOrder(long formCode, int status, int disuseFlow, string userName)
        {
            // Upsert: a second call for the same order overwrites status, flow and operator and
            // refreshes DisuseTime.
            SqlHelper.ExecuteNonQuery("insert into DisuseOrder(FormCode, Status, DisuseFlow, UserName) values(@FormCode, @Status, @Flow, @UserName) "
                + "on conflict (FormCode) do update set Status = @Status, DisuseFlow = @Flow, UserName = @UserName, DisuseTime = localtimestamp",
                P("@FormCode", formCode), P("@Status", status), P("@Flow", disuseFlow), P("@UserName", userName));
        }

        public long GetOrigOrder(long orderID)
        {
            // Returns 0 when the order is missing or has no OldFormCode.
            return Convert.ToInt64(SqlHelper.ExecuteScalar("select coalesce((select OldFormCode from OrderForm where FormCode = @FormCode), 0)", P("@FormCode", orderID)));
        }

        public long[] GetChildOrder(long orderID)
        {
            // Orders whose OldFormCode points here, as written by Create, CreateByOld and
            // CreateFromOriginal.
            DataTable dt = SqlHelper.ExecuteDataTable("select FormCode from OrderForm where OldFormCode = @FormCode order by FormCode", P("@FormCode", orderID));
            long[] codes = new long[dt.Rows.Count];
            for (int i = 0; i < codes.Length; i++) codes[i] = Convert.ToInt64(dt.Rows[i][0]);
            return codes;
        }

        public DataTable GetNoticeIdByFormId(long formCode)
        {
            return SqlHelper.ExecuteDataTable("select NoticeCode from Notice where FormCode = @FormCode order by NoticeCode", P("@FormCode", formCode));
        }

        public long GetFormIdByNoticeId(string noticeId)
        {
            // Returns 0 when the notice is unknown.
            return Convert.ToInt64(SqlHelper.ExecuteScalar("select coalesce((select FormCode from Notice where NoticeCode = @Code), 0)", P("@Code", noticeId)));
        }

        public bool IsHaveCorrespondingAccept(long orderId)
        {
            // True when at least one returns form refers to the order.
            return SqlHelper.ExecuteScalar("select 1 from ReturnsForm where FormCode = @FormCode limit 1", P("@FormCode", orderId)) != null;
        }

        public DataSet AcceptOrderQuery(long formCode)
        {
            return SqlHelper.ExecuteDataSet("select ReturnsCode, FormCode, ReturnMoney from ReturnsForm where FormCode = @FormCode order by ReturnsCode", P("@FormCode", formCode));
        }

        public bool CheckDetail(long formCode)
        {
            // True when the stored Price equals the detail sum computed as in CalculatePrice; also
            // false when the order is missing.
            return SqlHelper.ExecuteScalar("select 1 from OrderForm o where o.FormCode = @FormCode and o.Price = (select coalesce(sum((SellPrice - Discount) * OrderAmount), 0) from OrderDetail d where d.FormCode = o.FormCode)",
                P("@FormCode", formCode)) != null;
        }

        /// <summary>
        /// 运费是否与配送方式的运费一致 (满免运费金额的为 0)
        /// </summary>
        public bool CheckTransfer(long formCode)
        {
            // Expected freight is 0 when Price reaches the Config FreeTransfer value, otherwise
            // the Transfer table's price; with no Transfer row, the stored freight is compared
            // with itself and passes. Example: threshold 199 and Price 250 need TransferPrice 0.
            // With no FreeTransfer row, the threshold test is null and the Transfer price applies.
            return SqlHelper.ExecuteScalar("select 1 from OrderForm o left join Transfer t on t.TransferID = o.TransferID where o.FormCode = @FormCode and o.TransferPrice = "
                + "case when o.Price >= (select ConfigValue::numeric from Config where ConfigID = 'FreeTransfer') then 0 else coalesce(t.TransferPrice, o.TransferPrice) end", P("@FormCode", formCode)) != null;
        }
        #endregion

        #region 商品
        /// <summary>
        /// Base query for the goods lookups: one row per Clothes SKU, with ClothesCode exposed as
        /// ProductId and the product's price as SellPrice.
        /// </summary>
        private const string Goods = "select c.ClothesCode as ProductId, c.ProductCode, p.ProductName, c.Size, p.Price as SellPrice from Clothes c join Product p on p.ProductCode = c.ProductCode ";

        /// <summary>
        /// Maps Goods rows to DTOs in row order.
        /// </summary>
        private static IList<GoodsForOrderDTO> ToGoods(DataTable dt)
        {
            List<GoodsForOrderDTO> list = new List<GoodsForOrderDTO>();
            foreach (DataRow r in dt.Rows)
            {
                list.Add(new GoodsForOrderDTO { ProductId = r["ProductId"].ToString(), ProductCode = r["ProductCode"].ToString(), ProductName = r["ProductName"].ToString(),
                    Size = r["Size"].ToString(), SellPrice = Convert.ToDecimal(r["SellPrice"]) });
            }
            return list;
        }

        public IList<GoodsForOrderDTO> GetGoodsInSameSerail(string skuId)
        {
            // All SKUs of the product that skuId belongs to; an unknown SKU gives an empty list.
            return ToGoods(SqlHelper.ExecuteDataTable(Goods + "where c.ProductCode = (select ProductCode from Clothes where ClothesCode = @Sku) order by c.ClothesCode", P("@Sku", skuId)));
        }

        public IList<GoodsForOrderDTO> GetGoodsByProductIds(IList<string> productIds)
        {
            // SKUs of any listed product; the list is copied to an array for the = any()
            // parameter.
            return ToGoods(SqlHelper.ExecuteDataTable(Goods + "where c.ProductCode = any(@Ids) order by c.ClothesCode", P("@Ids", new List<string>(productIds).ToArray())));
        }

        public IList<GoodsForOrderDTO> GetGoodsByProductIdsOrSalesCategoryIds(IList<string> productIds, IList<string> salesCategoryIds)
        {
            // SKUs that match either a listed product code or a listed DirCode category.
            return ToGoods(SqlHelper.ExecuteDataTable(Goods + "where c.ProductCode = any(@Ids) or p.DirCode = any(@Cats) order by c.ClothesCode",
                P("@Ids", new List<string>(productIds).ToArray()), P("@Cats", new List<string>(salesCategoryIds).ToArray())));
        }
        #endregion

        #region 查询与统计
        /// <summary>
        /// Column list shared by the list, paging and export queries over vOrderForm.
        /// </summary>
        private const string Fields = "FormCode, UserID, UserName, Addressee, Province, City, Area, Address, Phone, MobilePhone, Price, TransferPrice, AdditionalPrice, TotalPrice, PaidPrice, PremiumPartPrice, "
            + "Status, StatusName, PaymentTypeID, PaymentType, TransferWay, HouseCode, ExpressCompanyID, CompanyName, PostTime, CSName, BatchNo, OutCode";

        public DataSet ListAllStatus()
        {
            return SqlHelper.ExecuteDataSet("select Status, StatusName from OrderStatus order by Status");
        }

        public DataSet ListAllStatusHouse()
        {
            // Only statuses flagged IsHouse.
            return SqlHelper.ExecuteDataSet("select Status, StatusName from OrderStatus where IsHouse order by Status");
        }

        public DataSet ListByCondition(string condition)
        {
            // The condition goes through Where, so it may start with where, with and, or with
            // neither.
            return SqlHelper.ExecuteDataSet("select " + Fields + " from vOrderForm" + Where(condition) + " order by FormCode");
        }

        public DataSet ListByCondition2(string condition, int listSize)
        {
            // Newest first, capped at listSize rows.
            return SqlHelper.ExecuteDataSet("select " + Fields + " from vOrderForm" + Where(condition) + " order by FormCode desc limit " + listSize);
        }

        private static string Cond(string condition)
        {
            string w = Where(condition);
            // Strips the keyword so SqlHelper.Paging gets a bare condition: Where turns "and
            // Status = 1" into " where 1=1 and Status = 1", and this step leaves " 1=1 and Status
            // = 1". An empty condition gives null.
            return w.Length == 0 ? null : w.Trim().Substring(5);
        }

        public DataSet PagingByCondition(string condition, int pageSize, int pageNo, out int records, out int pages)
        {
            // Newest first; records and pages come back from SqlHelper.Paging.
            return SqlHelper.Paging(Fields, "vOrderForm", Cond(condition), "order by FormCode desc", pageSize, pageNo, out records, out pages);
        }

        public DataSet PagingByCondition(string condition, string fields, int pageSize, int pageNo, out int records, out int pages)
        {
            // Same paging with the caller's column list.
            return SqlHelper.Paging(fields, "vOrderForm", Cond(condition), "order by FormCode desc", pageSize, pageNo, out records, out pages);
        }

        /// <summary>
        /// 分页并带明细件数
        /// </summary>
        public DataSet PagingByConditionEx(string condition, int pageSize, int pageNo, out int records, out int pages)
        {
            // Adds each order's total item count from its detail lines as Amount.
            return SqlHelper.Paging(Fields + ", (select coalesce(sum(OrderAmount), 0) from OrderDetail d where d.FormCode = vOrderForm.FormCode) as Amount", "vOrderForm", Cond(condition),
                "order by FormCode desc", pageSize, pageNo, out records, out pages);
        }

        /// <summary>
        /// 分页并合计应付与商品金额
        /// </summary>
        public DataSet PagingByCondition(string condition, int pageSize, int pageNo, out int records, out int pages, out decimal allPrice, out decimal goodsPrice, bool isSimpleSearch)
        {
            // The sums cover every matching order, not just the current page; an aggregate without
            // grouping always returns one row, so Rows[0] exists even when nothing matches.
            DataTable sum = SqlHelper.ExecuteDataTable("select coalesce(sum(TotalPrice), 0) as AllPrice, coalesce(sum(Price), 0) as GoodsPrice from vOrderForm" + Where(condition));
            allPrice = Convert.ToDecimal(sum.Rows[0]["AllPrice"]);
            goodsPrice = Convert.ToDecimal(sum.Rows[0]["GoodsPrice"]);
            return PagingByCondition(condition, pageSize, pageNo, out records, out pages);
        }

        public DataSet CibShopOrdersByCondition(string condition, out int records, out decimal allPrice, out decimal paidPriceSum, out decimal premiumPartPriceSum, out decimal paymentSum, bool isSimpleSearch)
        {
            // PaymentSum per order counts only uncancelled payments.
            DataSet ds = SqlHelper.ExecuteDataSet("select " + Fields + ", (select coalesce(sum(PaymentSum), 0) from OrderPayment p where p.FormCode = vOrderForm.FormCode and not p.IsCancel) as PaymentSum from vOrderForm"
                + Where(condition) + " order by FormCode desc");
            DataTable dt = ds.Tables[0];
            // Nothing is paged, so records is the returned row count, and the totals are added up
            // in C# over every returned row.
            records = dt.Rows.Count;
            allPrice = paidPriceSum = premiumPartPriceSum = paymentSum = 0;
            foreach (DataRow r in dt.Rows)
            {
                allPrice += Convert.ToDecimal(r["TotalPrice"]);
                paidPriceSum += Convert.ToDecimal(r["PaidPrice"]);
                premiumPartPriceSum += Convert.ToDecimal(r["PremiumPartPrice"]);
                paymentSum += Convert.ToDecimal(r["PaymentSum"]);
            }
            return ds;
        }

        public int GetEmbroideryValidOrderCount(string condition)
        {
            // Adds the fixed filter with where or with and, depending on whether Where produced a
            // clause; counts orders with CiXiu above 0 and status above 0.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from vOrderForm" + Where(condition) + (Where(condition).Length == 0 ? " where" : " and") + " CiXiu > 0 and Status > 0"));
        }

        public decimal GetEmbroideryZhiBanSum(string condition)
        {
            // Same filter as GetEmbroideryValidOrderCount, summing ZhiBan.
            return Convert.ToDecimal(SqlHelper.ExecuteScalar("select coalesce(sum(ZhiBan), 0) from vOrderForm" + Where(condition) + (Where(condition).Length == 0 ? " where" : " and") + " CiXiu > 0 and Status > 0"));
        }

        public DataSet EmbroideryExportByCondition(string condition)
        {
            // Amount counts only lines with SuitCode '0', the value DetailParams stores for a line
            // without a suit.
            return SqlHelper.ExecuteDataSet("select FormCode, Addressee, CiXiu, ZhiBan, (select coalesce(sum(OrderAmount), 0) from OrderDetail d where d.FormCode = vOrderForm.FormCode and d.SuitCode = '0') as Amount "
                + "from vOrderForm" + Where(condition) + (Where(condition).Length == 0 ? " where" : " and") + " CiXiu > 0 order by FormCode");
        }

        public int GetOrderSuitCount(string formCode)
        {
            // formCode is cast to bigint in SQL.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from OrderSuit where FormCode = @FormCode::bigint", P("@FormCode", formCode)));
        }

        public DataSet ExportByCondition(string condition)
        {
            return SqlHelper.ExecuteDataSet("select " + Fields + ", Postalcode, Email, Comment from vOrderForm" + Where(condition) + " order by FormCode");
        }

        /// <summary>
        /// 已分配订单; 条件以 f 为订单表别名
        /// </summary>
        public DataSet SearchDistributed(string condition)
        {
            // The condition must use the alias f for OrderForm columns; TotalPrice is computed
            // from the three price parts.
            return SqlHelper.ExecuteDataSet("select f.FormCode, f.Addressee, f.Province, f.City, f.Area, f.Address, f.ExpressCompanyID, f.Price + f.TransferPrice + f.AdditionalPrice as TotalPrice, f.UpdateTime "
                + "from OrderForm f" + Where(condition) + " order by f.FormCode");
        }

        public DataSet GetCancelledAfterPrint(DateTime beginTime, DateTime endTime)
        {
            // Voided orders that had already been printed, filtered by void time.
            return SqlHelper.ExecuteDataSet("select o.FormCode, o.PrintTime, d.DisuseTime, d.UserName, o.HouseCode from DisuseOrder d join OrderForm o on o.FormCode = d.FormCode "
                + "where o.PrintTime is not null and d.DisuseTime between @Begin and @End order by o.FormCode", P("@Begin", beginTime), P("@End", endTime));
        }

        public DataSet GetDisuseOrder(DateTime beginTime, DateTime endTime, int disuseType, int flowType, string condition)
        {
            // disuseType 0 and a negative flowType turn those filters off; condition is appended
            // as given after the where clause, so it must start with and.
            return SqlHelper.ExecuteDataSet("select d.FormCode, d.Status, d.DisuseFlow, d.UserName, d.DisuseTime, o.HouseCode, o.Price from DisuseOrder d join OrderForm o on o.FormCode = d.FormCode "
                + "where d.DisuseTime between @Begin and @End and (@Type = 0 or d.Status = @Type) and (@Flow < 0 or d.DisuseFlow = @Flow) " + (condition ?? string.Empty) + " order by d.FormCode",
                P("@Begin", beginTime), P("@End", endTime), P("@Type", disuseType), P("@Flow", flowType));
        }

        public DataSet GetDisuseOrderByFormCode(string formCode)
        {
            return SqlHelper.ExecuteDataSet("select FormCode, Status, DisuseFlow, UserName, DisuseTime from DisuseOrder where FormCode = @FormCode::bigint", P("@FormCode", formCode));
        }

        public DataSet GetOutstockByStatus(int status, string houseCode)
        {
            return SqlHelper.ExecuteDataSet("select " + Fields + " from vOrderForm where Status = @Status and HouseCode = @HouseCode order by FormCode", P("@Status", status), P("@HouseCode", houseCode));
        }

        public DataSet GetSendByStatus(int index, int status, string houseCode, int sendHouseSign, int transferStatus)
        {
            // All four filters are exact matches.
            return SqlHelper.ExecuteDataSet("select " + Fields + " from vOrderForm where Status = @Status and HouseCode = @HouseCode and SendHouseSign = @Sign and TransferStatus = @Transfer order by FormCode",
                P("@Status", status), P("@HouseCode", houseCode), P("@Sign", sendHouseSign), P("@Transfer", transferStatus));
        }

        public DataSet GetByOutStock(string outCode)
        {
            return SqlHelper.ExecuteDataSet("select " + Fields + " from vOrderForm where OutCode = @OutCode order by FormCode", P("@OutCode", outCode));
        }

        public DataSet ListForStockByCondition(string condition, string fields)
        {
            return SqlHelper.ExecuteDataSet("select " + fields + " from vOrderForm" + Where(condition));
        }

        public DataSet ListForRePrint(string condition, string fields)
        {
            // Adds the PrintTime filter with where or with and, as the embroidery queries do.
            return SqlHelper.ExecuteDataSet("select " + fields + " from vOrderForm" + Where(condition) + (Where(condition).Length == 0 ? " where" : " and") + " PrintTime is not null");
        }

        public DataSet ListForMan(string condition, string fields)
        {
            return SqlHelper.ExecuteDataSet("select " + fields + " from vOrderForm" + Where(condition));
        }

        public DataSet OrderBatchPrintSearch(string fields, string condition)
        {
            return SqlHelper.ExecuteDataSet("select " + fields + " from vOrderForm" + Where(condition));
        }

        public DataTable ListForChinaPostPrint(long formId, string outStockId, string batchNo, string houseId)
        {
            // A zero formId or an empty outStockId or batchNo skips that filter; only orders of
            // express companies flagged IsPostOffice are listed.
            return SqlHelper.ExecuteDataTable("select " + Fields + ", Postalcode from vOrderForm where (@FormCode = 0 or FormCode = @FormCode) and (coalesce(@OutCode, '') = '' or OutCode = @OutCode) "
                + "and (coalesce(@BatchNo, '') = '' or BatchNo = @BatchNo) and HouseCode = @HouseCode and ExpressCompanyID in (select ExpressCompanyID from ExpressCompany where IsPostOffice) order by FormCode",
                P("@FormCode", formId), P("@OutCode", outStockId), P("@BatchNo", batchNo), P("@HouseCode", houseId));
        }

        public DataSet GetPrintOrderException(string condition)
        {
            // Statuses 1, 2 and 12, not cash on delivery and paid below TotalPrice; condition is
            // appended as given and must start with and.
            return SqlHelper.ExecuteDataSet("select " + Fields + " from vOrderForm where Status in (1, 2, 12) and PaymentTypeID <> '01' and PaidPrice < TotalPrice " + (condition ?? string.Empty) + " order by FormCode");
        }

        public bool GetOrderExistsByProductAndStatus(string productCode, string houseCode)
        {
            // True when any order in the house with status 1, 2, 3, 4, 11 or 12 has a line for the
            // product.
            return SqlHelper.ExecuteScalar("select 1 from OrderForm o join OrderDetail d on d.FormCode = o.FormCode where d.ProductCode = @Code and o.HouseCode = @HouseCode and o.Status in (1, 2, 3, 4, 11, 12) limit 1",
                P("@Code", productCode), P("@HouseCode", houseCode)) != null;
        }

        public DataSet GetOrdersByCodeStringAndStatus(string codeList, int status)
        {
            // codeList is a comma-separated id list; spaces and single quotes are stripped before
            // string_to_array, so "1, 2,'3'" becomes 1,2,3.
            return SqlHelper.ExecuteDataSet("select " + Fields + " from vOrderForm where FormCode = any(string_to_array(@Codes, ',')::bigint[]) and Status = @Status order by FormCode",
                P("@Codes", codeList.Replace(" ", "").Replace("'", "")), P("@Status", status));
        }

        public DataSet ListForGatheringByCodeString(string codes)
        {
            // Gathering is the amount still owed, TotalPrice minus PaidPrice.
            return SqlHelper.ExecuteDataSet("select FormCode, Addressee, TotalPrice, PaidPrice, TotalPrice - PaidPrice as Gathering, PaymentType, CompanyName from vOrderForm "
                + "where FormCode = any(string_to_array(@Codes, ',')::bigint[]) order by FormCode", P("@Codes", codes.Replace(" ", "").Replace("'", "")));
        }

        public DataSet ListForGatheringByOrderNumber(string codes)
        {
            // Same as ListForGatheringByCodeString, but the list holds barcodes, matched as text
            // through OrderBarCode.
            return SqlHelper.ExecuteDataSet("select v.FormCode, b.BarCode, v.Addressee, v.TotalPrice, v.PaidPrice, v.TotalPrice - v.PaidPrice as Gathering, v.PaymentType, v.CompanyName from vOrderForm v "
                + "join OrderBarCode b on b.FormCode = v.FormCode where b.BarCode = any(string_to_array(@Codes, ',')) order by v.FormCode", P("@Codes", codes.Replace(" ", "").Replace("'", "")));
        }
        #endregion

        #region 财务、库房与配送公司
        private const string Financy = "(@Express = 0 or ExpressCompanyID = @Express) and OutStockTime between @Begin and @End "
            + "and (@StatusFlag = 0 or (@StatusFlag = 1 and Status = 25) or (@StatusFlag = 2 and Status <> 25)) "
            + "and (@PayFlag = 0 or (@PayFlag = 1 and PaidPrice >= TotalPrice) or (@PayFlag = 2 and PaidPrice < TotalPrice)) and (@Sign < 0 or SendHouseSign = @Sign)";

        private static SqlParameter[] FinancyParams(int expressCom, DateTime beginTime, DateTime endTime, int statusFlag, int payFlag, int sendHouseSign)
        {
            // Builds a fresh array on each call, so each query gets its own parameter objects,
            // named to match Financy.
            return new SqlParameter[] { P("@Express", expressCom), P("@Begin", beginTime), P("@End", endTime), P("@StatusFlag", statusFlag), P("@PayFlag", payFlag), P("@Sign", sendHouseSign) };
        }

        public DataTable PagingForFinancy(int expressCom, DateTime beginTime, DateTime endTime, int statusFlag, int payFlag, PagingInfo page, int sendHouseSign)
        {
            int records, pages;
            // page receives the total records and page count.
            DataSet ds = SqlHelper.Paging(Fields + ", OutStockTime", "vOrderForm", Financy, "order by FormCode", page.PageSize, page.PageNo, out records, out pages,
                FinancyParams(expressCom, beginTime, endTime, statusFlag, payFlag, sendHouseSign));
            page.Records = records;
            page.Pages = pages;
            return ds.Tables[0];
        }

        public DataTable ListForFinancy(int expressCom, DateTime beginTime, DateTime endTime, int statusFlag, int payFlag, int sendHouseSign)
        {
            return SqlHelper.ExecuteDataTable("select " + Fields + ", OutStockTime from vOrderForm where " + Financy + " order by FormCode", FinancyParams(expressCom, beginTime, endTime, statusFlag, payFlag, sendHouseSign));
        }

        public void SumPriceForFinancy(int expressCom, DateTime beginTime, DateTime endTime, int statusFlag, int payFlag, int sendHouseSign, out decimal totalSum, out decimal goodsSum, out decimal paidSum)
        {
            // Sums over the same filter as ListForFinancy, so the totals match its rows.
            DataTable dt = SqlHelper.ExecuteDataTable("select coalesce(sum(TotalPrice), 0) as TotalSum, coalesce(sum(Price), 0) as GoodsSum, coalesce(sum(PaidPrice), 0) as PaidSum from vOrderForm where " + Financy,
                FinancyParams(expressCom, beginTime, endTime, statusFlag, payFlag, sendHouseSign));
            totalSum = Convert.ToDecimal(dt.Rows[0]["TotalSum"]);
            goodsSum = Convert.ToDecimal(dt.Rows[0]["GoodsSum"]);
            paidSum = Convert.ToDecimal(dt.Rows[0]["PaidSum"]);
        }

        /// <summary>
        /// Indexed by House's whichTime.
        /// </summary>
        private static readonly string[] HouseTimes = { "PrintTime", "PickTime", "PackTime", "OutStockTime" };

        /// <summary>
        /// 库房作业: whichTime 选时间列 (0 打印 1 配货 2 打包 3 出库), time 大于 0 时只取该时间早于 time 小时前的
        /// </summary>
        private static string House(int whichTime, int time, string express)
        {
            // whichTime 0 to 3 picks the time column, and a time above 0 adds an age limit:
            // whichTime 2 with time 24 keeps orders packed more than 24 hours ago. Unlike Financy,
            // @StatusFlag is compared with Status directly, and express is the caller's company
            // filter.
            string col = HouseTimes[whichTime];
            return col + " between @Begin and @End and (@Time <= 0 or " + col + " < localtimestamp - @Time * interval '1 hour') and " + express
                + " and (@StatusFlag = 0 or Status = @StatusFlag) and (@PayFlag = 0 or (@PayFlag = 1 and PaidPrice >= TotalPrice) or (@PayFlag = 2 and PaidPrice < TotalPrice)) and (@Sign < 0 or SendHouseSign = @Sign)";
        }

        public DataTable PagingForHouse1(string condition, int pageSize, int pageNo, out int records, out int pages)
        {
            // Free-condition variant that shows the four house time columns.
            return SqlHelper.Paging(Fields + ", PrintTime, PickTime, PackTime, OutStockTime", "vOrderForm", Cond(condition), "order by FormCode", pageSize, pageNo, out records, out pages).Tables[0];
        }

        public DataTable PagingForHouse(int whichTime, int time, int expressCom, DateTime beginTime, DateTime endTime, int statusFlag, int payFlag, PagingInfo page, int sendHouseSign)
        {
            int records, pages;
            // A single express company, or 0 for every company.
            DataSet ds = SqlHelper.Paging(Fields + ", PrintTime, PickTime, PackTime, OutStockTime", "vOrderForm", House(whichTime, time, "(@Express = 0 or ExpressCompanyID = @Express)"), "order by FormCode",
                page.PageSize, page.PageNo, out records, out pages, P("@Time", time), P("@Express", expressCom), P("@Begin", beginTime), P("@End", endTime), P("@StatusFlag", statusFlag), P("@PayFlag", payFlag), P("@Sign", sendHouseSign));
            page.Records = records;
            page.Pages = pages;
            return ds.Tables[0];
        }

        public DataTable ListForHouse(int whichTime, int time, string expressComList, DateTime beginTime, DateTime endTime, int statusFlag, int payFlag, int sendHouseSign)
        {
            // expressComList is a comma-separated id list cast to int[]; an empty or null list
            // means every company.
            return SqlHelper.ExecuteDataTable("select " + Fields + ", PrintTime, PickTime, PackTime, OutStockTime from vOrderForm where "
                + House(whichTime, time, "(coalesce(@Express, '') = '' or ExpressCompanyID = any(string_to_array(@Express, ',')::int[]))") + " order by FormCode",
                P("@Time", time), P("@Express", (expressComList ?? string.Empty).Replace(" ", "")), P("@Begin", beginTime), P("@End", endTime), P("@StatusFlag", statusFlag), P("@PayFlag", payFlag), P("@Sign", sendHouseSign));
        }

        public void PriceStat(DateTime beginTime, DateTime endTime, int comID, int stationID, out int orders, out decimal total, out decimal paid)
        {
            // comID 0 skips the company filter, otherwise the express company's NodePath must
            // contain it; stationID 0 skips the station filter. Totals are computed from OrderForm
            // columns.
            DataTable dt = SqlHelper.ExecuteDataTable("select count(*) as Orders, coalesce(sum(o.Price + o.TransferPrice + o.AdditionalPrice), 0) as Total, coalesce(sum(o.PaidPrice), 0) as Paid "
                + "from OrderForm o left join ExpressCompany e on e.ExpressCompanyID = o.ExpressCompanyID where o.OutStockTime between @Begin and @End "
                + "and (@Com = 0 or e.NodePath like '%,' || @Com || ',%') and (@Station = 0 or o.ExpressCompanyID = @Station)", P("@Begin", beginTime), P("@End", endTime), P("@Com", comID), P("@Station", stationID));
            orders = Convert.ToInt32(dt.Rows[0]["Orders"]);
            total = Convert.ToDecimal(dt.Rows[0]["Total"]);
            paid = Convert.ToDecimal(dt.Rows[0]["Paid"]);
        }

        /// <summary>
        /// 需开发票的订单: type 0 全部, 1 未开, 2 已开
        /// </summary>
        public DataSet GetNeedInvoice(DateTime beginTime, DateTime endTime, int type, string province, string city, string area)
        {
            // type 0 lists all, 1 only orders not yet invoiced, 2 only invoiced ones; an empty
            // region value skips its filter.
            return SqlHelper.ExecuteDataSet("select FormCode, Addressee, InvoiceTitle, InvoiceType, Price, TransferPrice, Invoiced, Province, City, Area from OrderForm where NeedInvoice and Status > 0 "
                + "and PostTime between @Begin and @End and (@Type = 0 or (@Type = 1 and not Invoiced) or (@Type = 2 and Invoiced)) and (coalesce(@Province, '') = '' or Province = @Province) "
                + "and (coalesce(@City, '') = '' or City = @City) and (coalesce(@Area, '') = '' or Area = @Area) order by FormCode",
                P("@Begin", beginTime), P("@End", endTime), P("@Type", type), P("@Province", province), P("@City", city), P("@Area", area));
        }

        /// <summary>
        /// 站点日结: isCOD 1 货到付款 0 非货到付款 其他全部; isMainHouse 1 主库房 0 副库房 其他全部
        /// </summary>
        public DataSet ListForDailyAccount(int stationID, int isCOD, int isMainHouse, string deliverTime)
        {
            // No house filter.
            return ListForDailyAccount(stationID, isCOD, isMainHouse, deliverTime, null);
        }

        public DataSet ListForDailyAccount(int stationID, int isCOD, int isMainHouse, string deliverTime, string houseCode)
        {
            // Status 25 orders completed on deliverTime's date, which is cast to date in SQL.
            // isCOD 1 keeps PaymentTypeID '01', 0 keeps the rest and other values keep all;
            // isMainHouse 1 keeps SendHouseSign 0, 0 keeps the rest and other values keep all.
            return SqlHelper.ExecuteDataSet("select FormCode, Addressee, TotalPrice, PaidPrice, TotalPrice - PaidPrice as Gathering, PaymentType, DeliverManName, DeliverCompleteTime from vOrderForm "
                + "where Status = 25 and DeliverCompleteTime::date = @Day::date and (@Station = 0 or ExpressCompanyID = @Station) and (@COD not in (0, 1) or (PaymentTypeID = '01') = (@COD = 1)) "
                + "and (@Main not in (0, 1) or (SendHouseSign = 0) = (@Main = 1)) and (coalesce(@HouseCode, '') = '' or HouseCode = @HouseCode) order by FormCode",
                P("@Station", stationID), P("@COD", isCOD), P("@Main", isMainHouse), P("@Day", deliverTime), P("@HouseCode", houseCode));
        }

        /// <summary>
        /// 发货与妥投统计: operateType 为 OutStock 时按出库时间, 否则按送达时间; 按配送公司 (五洲按省) 汇总
        /// </summary>
        private DataTable Shipment(string group, string condition, string operateType, DateTime startDate, DateTime endDate, int days)
        {
            // Any operateType other than "OutStock" selects DeliverCompleteTime.
            string col = operateType == "OutStock" ? "OutStockTime" : "DeliverCompleteTime";
            // group names the grouping column. InDays counts status 25 orders completed within
            // days of OutStockTime, so days 0 counts those completed no later than it. condition
            // is appended as given and must start with and.
            return SqlHelper.ExecuteDataTable("select " + group + ", count(*) as Orders, count(*) filter (where Status = 25) as Success, "
                + "count(*) filter (where Status = 25 and DeliverCompleteTime <= OutStockTime + @Days * interval '1 day') as InDays from vOrderForm where " + col + " between @Start and @End "
                + (condition ?? string.Empty) + " group by " + group + " order by " + group, P("@Start", startDate), P("@End", endDate), P("@Days", days));
        }

        public DataTable GetShipmentDelivery(string condition, string operateType, DateTime startDate, DateTime endDate)
        {
            // Per express company, with days 0.
            return Shipment("CompanyName", condition, operateType, startDate, endDate, 0);
        }

        public DataTable GetShipmentDeliveryWuZhou(string condition, string operateType, DateTime startDate, DateTime endDate)
        {
            // Per province, with days 0.
            return Shipment("Province", condition, operateType, startDate, endDate, 0);
        }

        public DataTable GetShipmentDeliveryDaily(string condition, string operateType, DateTime startDate, DateTime endDate, int days)
        {
            // Per express company within the given days.
            return Shipment("CompanyName", condition, operateType, startDate, endDate, days);
        }

        public DataTable GetShipmentDeliveryDailyWuZhou(string condition, string operateType, DateTime startDate, DateTime endDate, int days)
        {
            // Per province within the given days.
            return Shipment("Province", condition, operateType, startDate, endDate, days);
        }

        /// <summary>
        /// 列出订单并为每单记录操作日志
        /// </summary>
        private DataSet ListAndLog(string from, string oper, string ip, string remark, params SqlParameter[] more)
        {
            List<SqlParameter> ps = new List<SqlParameter> { P("@Oper", oper), P("@IP", ip), P("@Remark", remark) };
            ps.AddRange(more);
            // from is a select, or an update ending in returning FormCode; l writes one log row
            // with the same remark for each row of f, and the rows of f come back sorted. When
            // from is an update, changing, logging and reading happen in one statement.
            return SqlHelper.ExecuteDataSet("with f as (" + from + "), l as (" + Log + "select FormCode, @Oper, @IP, @Remark from f) select * from f order by FormCode", ps.ToArray());
        }

        /// <summary>
        /// 交配送公司的订单: 记入对账时间
        /// </summary>
        public DataSet ListForExpressCompany(string condition, string oper, string ip, string remark, int companyId, DateTime accountTime, int pageType)
        {
            // Stamps AccountTime on the company's orders that also match condition (appended as
            // given, so it must start with and) and returns them with one log row each.
            return ListAndLog("update OrderForm set AccountTime = @AccountTime where ExpressCompanyID = @Company " + (condition ?? string.Empty)
                + " returning FormCode, Addressee, Address, Price + TransferPrice + AdditionalPrice as TotalPrice, PaidPrice, BatchNo", oper, ip, remark, P("@AccountTime", accountTime), P("@Company", companyId));
        }

        public DataSet ListForExpressCompanyByBatch(string batchNo, string condition, string oper, string ip, string remark, DateTime accountTime, int pageType)
        {
            // Same as ListForExpressCompany, but selects by batch.
            return ListAndLog("update OrderForm set AccountTime = @AccountTime where BatchNo = @BatchNo " + (condition ?? string.Empty)
                + " returning FormCode, Addressee, Address, Price + TransferPrice + AdditionalPrice as TotalPrice, PaidPrice, BatchNo", oper, ip, remark, P("@AccountTime", accountTime), P("@BatchNo", batchNo));
        }

        public DataSet ListForExpressCompanyByBatchEx(string batchNo, string condition, int pageType)
        {
            // Read-only batch listing; nothing is logged.
            return SqlHelper.ExecuteDataSet("select " + Fields + ", AccountTime from vOrderForm where BatchNo = @BatchNo " + (condition ?? string.Empty) + " order by FormCode", P("@BatchNo", batchNo));
        }

        public DataSet ListForExpressCompanyByBatchListEx(int expressCompanyId, string condition, int pageType)
        {
            // One row per batch of the company, with counts and totals; orders without a batch are
            // left out.
            return SqlHelper.ExecuteDataSet("select BatchNo, count(*) as Orders, sum(TotalPrice) as TotalPrice, sum(PaidPrice) as PaidPrice, max(OutStockTime) as OutStockTime from vOrderForm "
                + "where ExpressCompanyID = @Company and BatchNo is not null " + (condition ?? string.Empty) + " group by BatchNo order by BatchNo", P("@Company", expressCompanyId));
        }

        public DataSet ListForZJS(string condition, string oper, string ip, string remark)
        {
            // Writes a log row for every order listed.
            return ListAndLog("select FormCode, Addressee, Address, Phone, MobilePhone, TotalPrice, PaidPrice, ZJSCode from vOrderForm" + Where(condition), oper, ip, remark);
        }

        public DataSet ListByOutCode(string outCode, string oper, string ip, string remark)
        {
            // Lists and logs every order of one out-stock code.
            return ListAndLog("select FormCode, Addressee, Address, Phone, MobilePhone, TotalPrice, PaidPrice, OutCode from vOrderForm where OutCode = @OutCode", oper, ip, remark, P("@OutCode", outCode));
        }

        public DataSet ListByPrint(string condition, string oper, string ip, string remark)
        {
            // Lists and logs every order the condition matches.
            return ListAndLog("select FormCode, Addressee, Address, Phone, MobilePhone, TotalPrice, PaidPrice, HouseCode from vOrderForm" + Where(condition), oper, ip, remark);
        }

        /// <summary>
        /// 客服处理订单统计; sub 为附加条件
        /// </summary>
        public DataSet StatDealOrder(string condition, string sub)
        {
            // When condition is empty, where 1=1 is added so sub can still start with and. Counts
            // orders per operator, with status above 0 counted as valid.
            return SqlHelper.ExecuteDataSet("select CSName, count(*) as Orders, count(*) filter (where Status > 0) as ValidOrders, coalesce(sum(TotalPrice), 0) as TotalPrice from vOrderForm"
                + Where(condition) + (Where(condition).Length == 0 ? " where 1=1 " : " ") + (sub ?? string.Empty) + " group by CSName order by CSName");
        }

        public string GetBatchPickCode(long formCode, string houseCode)
        {
            // Returns an empty string when the order is not in that house or has no pick code.
            return Convert.ToString(SqlHelper.ExecuteScalar("select BatchPickCode from OrderForm where FormCode = @FormCode and HouseCode = @HouseCode", P("@FormCode", formCode), P("@HouseCode", houseCode)));
        }

        public long[] GetFormCodesByBatchPickCode(string batchPickCode)
        {
            DataTable dt = SqlHelper.ExecuteDataTable("select FormCode from OrderForm where BatchPickCode = @Code order by FormCode", P("@Code", batchPickCode));
            long[] codes = new long[dt.Rows.Count];
            for (int i = 0; i < codes.Length; i++) codes[i] = Convert.ToInt64(dt.Rows[i][0]);
            return codes;
        }

        /// <summary>
        /// 批量拣货单要拣的商品与件数
        /// </summary>
        public DataSet GetBatchPickPosition(string batchPickCode, string houseCode)
        {
            // Totals quantities over every order in the house that shares the pick code.
            return SqlHelper.ExecuteDataSet("select d.ProductCode, d.ProductName, d.Size, sum(d.OrderAmount) as Amount from OrderForm o join OrderDetail d on d.FormCode = o.FormCode "
                + "where o.BatchPickCode = @Code and o.HouseCode = @HouseCode group by d.ProductCode, d.ProductName, d.Size order by d.ProductCode", P("@Code", batchPickCode), P("@HouseCode", houseCode));
        }

        /// <summary>
        /// Base query for on-site orders (ReplacementType 2); callers append conditions that start
        /// with and.
        /// </summary>
        private const string OnSite = "select FormCode, Addressee, TotalPrice, PaidPrice, OnSiteBalance, OnSiteExchange, OnSiteReturnCash, IsOnSiteEnd from vOrderForm where ReplacementType = 2 ";

        public DataSet GetOneSitePayment(string condition, int pageSize)
        {
            // Newest first, capped at pageSize rows.
            return SqlHelper.ExecuteDataSet(OnSite + (condition ?? string.Empty) + " order by FormCode desc limit " + pageSize);
        }

        public DataTable GetOneSitePayment(string condition)
        {
            // Same query without a cap.
            return SqlHelper.ExecuteDataTable(OnSite + (condition ?? string.Empty) + " order by FormCode desc");
        }
        #endregion
    }
}
