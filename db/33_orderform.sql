-- 订单主体 (OrderForm): 订单表之外 OrderForm 所需的表、列与种子行

-- 订单表上只有 OrderForm 读写的列
alter table OrderForm add column if not exists UserTrueName varchar(50);
alter table OrderForm add column if not exists UserType integer not null default 0;
alter table OrderForm add column if not exists MoneyType varchar(10) not null default 'CNY';
alter table OrderForm add column if not exists TransferID varchar(20);
alter table OrderForm add column if not exists TransferWay varchar(50);
alter table OrderForm add column if not exists CallBefore boolean not null default false;
alter table OrderForm add column if not exists ReceiveTime varchar(200);
alter table OrderForm add column if not exists DeliverTime timestamp;
alter table OrderForm add column if not exists NeedInvoice boolean not null default false;
alter table OrderForm add column if not exists InvoiceTitle varchar(200);
alter table OrderForm add column if not exists InvoiceType varchar(20);
alter table OrderForm add column if not exists SysInvoiceNo varchar(50);
alter table OrderForm add column if not exists TaxInvoiceNo varchar(50);
alter table OrderForm add column if not exists Invoiced boolean not null default false;
alter table OrderForm add column if not exists Comment varchar(1000);
alter table OrderForm add column if not exists PaymentTypeID varchar(10);
alter table OrderForm add column if not exists PaymentType varchar(50);
alter table OrderForm add column if not exists IsCasing boolean not null default false;
alter table OrderForm add column if not exists Words varchar(200);
alter table OrderForm add column if not exists CSNo varchar(20);
alter table OrderForm add column if not exists CSName varchar(50);
alter table OrderForm add column if not exists MediaCode varchar(20);
alter table OrderForm add column if not exists WebSource integer;
alter table OrderForm add column if not exists CountryID varchar(10) not null default 'CN';
alter table OrderForm add column if not exists IsModify boolean not null default false;
alter table OrderForm add column if not exists AfterSales integer not null default 0;
alter table OrderForm add column if not exists ExpressCompanyID integer;
alter table OrderForm add column if not exists PremiumPartPrice numeric(18, 2) not null default 0;
alter table OrderForm add column if not exists GeterMan varchar(50);
alter table OrderForm add column if not exists PickManName varchar(50);
alter table OrderForm add column if not exists PackManName varchar(50);
alter table OrderForm add column if not exists OutStockManName varchar(50);
alter table OrderForm add column if not exists DistributeTime timestamp;
alter table OrderForm add column if not exists PrintTime timestamp;
alter table OrderForm add column if not exists PickTime timestamp;
alter table OrderForm add column if not exists PackTime timestamp;
alter table OrderForm add column if not exists OutStockTime timestamp;
alter table OrderForm add column if not exists EnterStationTime timestamp;
alter table OrderForm add column if not exists DeliverMan varchar(50);
alter table OrderForm add column if not exists SetDeliverManTime timestamp;
alter table OrderForm add column if not exists OutStationTime timestamp;
alter table OrderForm add column if not exists DeliverTimes integer not null default 0;
alter table OrderForm add column if not exists DeliverCompleteTime timestamp;
alter table OrderForm add column if not exists DeliverComment varchar(500);
alter table OrderForm add column if not exists AcceptType varchar(20);
alter table OrderForm add column if not exists Reject varchar(50);
alter table OrderForm add column if not exists Resort varchar(50);
alter table OrderForm add column if not exists IsFreeze boolean not null default false;
alter table OrderForm add column if not exists UncashSum numeric(18, 2) not null default 0;
alter table OrderForm add column if not exists ReturnsCode varchar(50);
alter table OrderForm add column if not exists NoticeCode varchar(50);
alter table OrderForm add column if not exists CiXiu numeric(18, 2);
alter table OrderForm add column if not exists ZhiBan numeric(18, 2);
alter table OrderForm add column if not exists Discount numeric(18, 2) not null default 0;
alter table OrderForm add column if not exists PackageSum numeric(18, 2) not null default 0;
alter table OrderForm add column if not exists SendHouseSign integer not null default 0;
alter table OrderForm add column if not exists TransferStatus integer not null default 1;
alter table OrderForm add column if not exists Weight numeric(18, 3);
alter table OrderForm add column if not exists SendCode varchar(20) not null default '0';
alter table OrderForm add column if not exists ReplacementType smallint;
alter table OrderForm add column if not exists BoxNo varchar(50);
alter table OrderForm add column if not exists AllPoints integer not null default 0;
alter table OrderForm add column if not exists Points integer not null default 0;
alter table OrderForm add column if not exists IsMcDonald integer;
alter table OrderForm add column if not exists OldFormCode bigint;
alter table OrderForm add column if not exists GPState integer;
alter table OrderForm add column if not exists ZJSCode varchar(50);
alter table OrderForm add column if not exists AccountTime timestamp;
alter table OrderForm add column if not exists ConfirmInfo varchar(100);
alter table OrderForm add column if not exists OutCode varchar(50);
alter table OrderForm add column if not exists BatchNo varchar(50);
alter table OrderForm add column if not exists BatchPickCode varchar(50);
alter table OrderForm add column if not exists DistributeStatus integer;
alter table OrderForm add column if not exists IsFreightFree boolean not null default false;
alter table OrderForm add column if not exists EnjoyVipArea boolean not null default false;
alter table OrderForm add column if not exists OnSiteBalance numeric(18, 2) not null default 0;
alter table OrderForm add column if not exists OnSiteExchange numeric(18, 2) not null default 0;
alter table OrderForm add column if not exists OnSiteReturnCash numeric(18, 2) not null default 0;
alter table OrderForm add column if not exists IsOnSiteEnd boolean not null default false;

-- 订单号
create sequence if not exists OrderFormCode_seq start 100000000001;

-- 订单状态
create table OrderStatus (
    Status integer primary key,
    StatusName varchar(50) not null,
    IsHouse boolean not null default false
);
insert into OrderStatus(Status, StatusName, IsHouse) values
(-7, '等待系统处理', false), (-6, '拒收已入库', false), (-5, '已作废', false), (-4, '缺库存', false), (-2, '待核', false),
(-1, '无效', false), (0, '等待客服处理', false), (1, '有效待分配', true), (10, '有效待支付', false), (11, '有效待调拨', true),
(12, '已分配', true), (2, '已打印', true), (3, '正在配货', true), (4, '已打包', true), (5, '已出库未配送', true), (6, '配送在途', false),
(20, '已入站', false), (21, '已分配配送员', false), (22, '已送出', false), (23, '送达失败', false), (24, '拒收', false), (25, '送达成功', false);

-- 支付方式 (OrderForm 的编码; IsUse 为订单可选的支付方式, ForCustomer 为客户可选)
alter table PaymentType add column if not exists IsUse boolean not null default false;
alter table PaymentType add column if not exists ForCustomer boolean not null default false;
insert into PaymentType(PaymentTypeID, PaymentType, CardType, CanReturn, IsUse, ForCustomer) values
('01', '货到付款', null, true, true, true), ('02', '网银在线', null, true, true, true), ('03', '支付宝', null, true, true, true), ('04', '邮局汇款', null, true, true, true),
('05', '礼品卡', 'A', false, true, false), ('06', '账户余额', null, true, true, true), ('07', '赠送', null, false, true, false), ('08', '储值卡', 'B', false, true, false),
('09', '快钱', null, true, true, true), ('10', '代金卡', 'C', false, true, false), ('14', '财付通', null, true, true, true), ('20', '招行电话支付', null, true, true, true)
on conflict (PaymentTypeID) do nothing;

-- 发票类型
create table InvoiceType (
    InvoiceTypeID varchar(20) primary key,
    InvoiceType varchar(50) not null
);
insert into InvoiceType(InvoiceTypeID, InvoiceType) values ('01', '服装'), ('02', '办公用品'), ('03', '礼品');

-- 订单参与的促销
create table OrderPromotion (
    FormCode bigint not null references OrderForm(FormCode),
    PromotionID varchar(50) not null,
    PromotionName varchar(100),
    Discount numeric(18, 2) not null default 0,
    primary key (FormCode, PromotionID)
);

-- 订单快照
create table OrderSnapshot (
    SnapshotID serial primary key,
    FormCode bigint not null,
    TimePoint varchar(50),
    Status varchar(50),
    Content text not null,
    CreateTime timestamp not null default localtimestamp,
    ConfirmTime timestamp
);

-- 礼品卡: 类型与使用限制, 须购商品
alter table GiftCard add column if not exists CardType varchar(5) not null default 'A';
alter table GiftCard add column if not exists AllowSpe boolean not null default true;
alter table GiftCard add column if not exists AllowExp boolean not null default true;
alter table GiftCard add column if not exists AllowTrans boolean not null default true;
create table GiftCardProduct (
    CardID varchar(50) not null references GiftCard(CardID),
    ProductID varchar(50) not null,
    primary key (CardID, ProductID)
);

-- VIP 专区积分抵运费 (Status 0 未用于订单, 1 已抵订单运费, -1 已退还)
create table PointToTran (
    AutoID serial primary key,
    UserID integer not null,
    FormCode bigint,
    Points integer not null,
    Status integer not null default 0,
    CreateTime timestamp not null default localtimestamp
);

-- 订单包裹条码与宅急送单号
create table OrderBarCode (
    BarCode varchar(50) primary key,
    FormCode bigint not null,
    IsZJS boolean not null default false
);

-- 订单奖品
create table OrderAwards (
    FormCode bigint not null,
    AwardID integer not null,
    AwardName varchar(100),
    Amount integer not null default 1,
    IsCancel boolean not null default false,
    primary key (FormCode, AwardID)
);

-- 配送员
create table DeliverMan (
    DeliverManID varchar(20) primary key,
    DeliverManName varchar(50) not null,
    DeliverMobile varchar(50),
    ExpressCompanyID integer
);

-- 免运费金额的历史: 下单时间所在区间适用的金额
create table FreeTransferHistory (
    BeginTime timestamp not null,
    EndTime timestamp not null,
    FreeTransfer numeric(18, 2) not null
);
insert into FreeTransferHistory(BeginTime, EndTime, FreeTransfer) values ('2020-01-01', '2025-12-31 23:59:59', 59);
