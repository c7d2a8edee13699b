-- 发货: 发货单、配送日志、录音、促销、订单解消、二次换货差价、出库单、快递公司、包裹单、配送及时率、订单调拨

-- T-SQL 的 datediff(d|s, 开始, 结束): 相隔的天数或秒数 (SqlCommand 把 d、s 改写为 'd'、's')
create or replace function datediff(part text, startTime timestamp, endTime timestamp) returns integer
language sql immutable as $$
    select case lower(part) when 'd' then endTime::date - startTime::date
        when 's' then extract(epoch from date_trunc('second', endTime) - date_trunc('second', startTime))::integer end
$$;

create sequence SendCodeSeq;
create sequence OutStockSeq;
create sequence BatchPickSeq;
create sequence OrderRedeploySeq;

-- 出库单: OutType 0 订单发货, 1 换货出库, 2 补发
create table OutStock (
    OutStockCode varchar(30) primary key,
    HouseCode varchar(20) not null,
    OutType smallint not null default 0,
    DayTime timestamp not null default localtimestamp,
    ExpressCompanyID integer not null default 0,
    ExpressStationID integer not null default 0,
    InputMan varchar(50),
    IsCancelled boolean not null default false
);

-- 发货单: FormType 1 订单发货, 2 换货发货, 3 补发; Status -1 作废, 0 未付款/拣货中, 1 待拣货, 2 已发货
-- DistributeStatus 0 未配送, 1 配送中, 2 滞留, 3 成功, 4 拒收
create table SendForm (
    SendCode varchar(30) primary key,
    FormCode bigint not null default 0,
    NoticeCode varchar(30),
    FormType integer not null,
    MoneyType varchar(10) not null default 'CNY',
    Price numeric(18, 2) not null default 0,
    PayedPrice numeric(18, 2) not null default 0,
    Extra numeric(18, 2) not null default 0,
    PremiumPartPrice numeric(18, 2) not null default 0,
    Addressee varchar(50),
    Province varchar(50),
    City varchar(50),
    Area varchar(50),
    Address varchar(200),
    Postalcode varchar(20),
    Phone varchar(50),
    MobilePhone varchar(50),
    CallBefore boolean not null default false,
    ReceiveTime varchar(200),
    NeedInvoice boolean not null default false,
    TransferID varchar(20),
    PaymentTypeID varchar(10),
    OutStockCode varchar(30),
    Status integer not null default 0,
    CreateTime timestamp not null default localtimestamp,
    UpdateTime timestamp not null default localtimestamp,
    HouseCode varchar(20),
    ReturnsCode varchar(30),
    Remark varchar(500),
    SendTime timestamp,
    UserID integer not null default 0,
    UserName varchar(50),
    ExpressCompanyID integer not null default 0,
    DeliverMan varchar(50),
    DistributeStatus integer not null default 0,
    DistributeRemark varchar(200),
    DistributeTime timestamp,
    BatchPickCode varchar(30),
    BatchPickPosition varchar(20)
);
create index IX_SendForm_FormCode on SendForm(FormCode);
create index IX_SendForm_OutStockCode on SendForm(OutStockCode);

create table SendDetail (
    AutoID serial primary key,
    SendCode varchar(30) not null,
    ProductCode varchar(30) not null,
    ProductName varchar(100),
    Unit varchar(10),
    Size varchar(20),
    Amount integer not null default 0,
    SellPrice numeric(18, 2) not null default 0,
    PremiumID integer not null default 0,
    SuitCode varchar(30) not null default '0',
    SuitRowNo integer not null default 1
);
create index IX_SendDetail_SendCode on SendDetail(SendCode);

create table SendSuit (
    SendCode varchar(30) not null,
    SuitRowNo integer not null,
    SuitCode varchar(30) not null,
    SuitName varchar(100),
    VPrice numeric(18, 2) not null default 0,
    Price numeric(18, 2) not null default 0,
    primary key (SendCode, SuitRowNo, SuitCode)
);

-- 换货款的收付 (退回为负)
create table SendPayment (
    PayID serial primary key,
    SendCode varchar(30) not null,
    PaymentTypeID varchar(10),
    Bank varchar(50),
    PaySum numeric(18, 2) not null,
    CardNo varchar(50),
    Remark varchar(200),
    InputMan varchar(50),
    IP varchar(50),
    PayTime timestamp not null default localtimestamp
);

-- 配送日志: TypeID 0 一般, 1 配送结果
create table SendLog (
    LogID serial primary key,
    FormCode bigint not null default 0,
    SendCode varchar(30),
    Operater varchar(50),
    IP varchar(50),
    LogTxt varchar(2000),
    LogTime timestamp not null default localtimestamp,
    TypeID integer not null default 0
);
create index IX_SendLog_SendCode on SendLog(SendCode);

-- 通话录音
create table Records (
    RecordID serial primary key,
    UserID integer not null default 0,
    CsNo varchar(20),
    Direction varchar(10),
    PhoneNumber varchar(50),
    FormCode bigint not null default 0,
    RecordPath varchar(500) not null,
    RecordTime timestamp not null default localtimestamp
);

-- 促销活动、其商品 (GroupNo 分组) 和满减规则
create table SalesPromotion (
    PromotionCode varchar(20) primary key,
    PromotionName varchar(100) not null,
    BeginTime timestamp not null,
    EndTime timestamp not null
);

create table SalesPromotionProduct (
    PromotionCode varchar(20) not null references SalesPromotion(PromotionCode),
    ProductCode varchar(30) not null,
    GroupNo integer not null default 1,
    Price numeric(18, 2) not null default 0,
    primary key (PromotionCode, ProductCode)
);

create table PromotionRule (
    RuleID serial primary key,
    PromotionCode varchar(20) not null,
    RuleName varchar(100) not null,
    MinPrice numeric(18, 2) not null,
    DecPrice numeric(18, 2) not null,
    BeginTime timestamp not null,
    EndTime timestamp not null
);

insert into SalesPromotion(PromotionCode, PromotionName, BeginTime, EndTime) values
('Polo', 'Polo 搭赠', '2026-01-01', '2026-06-30 23:59:59'),
('0825', '滞销商品换购智选商品', '2026-08-25', '2026-09-30 23:59:59'),
('0408', '四月促销', '2026-04-01', '2026-04-30 23:59:59'),
('Tenpay', '财付通搭配', '2026-01-01', '2026-12-31 23:59:59');

insert into SalesPromotionProduct(PromotionCode, ProductCode, GroupNo, Price) values
('0825', '1M01001', 1, 0), ('0825', '1M02001', 2, 1),
('0408', '1P04080', 1, 30),
('Tenpay', '1T11160', 1, 0), ('Tenpay', '1T11161', 1, 0);

insert into PromotionRule(PromotionCode, RuleName, MinPrice, DecPrice, BeginTime, EndTime) values
('0621', '满100减10', 100, 10, '2026-01-01', '2099-12-31 23:59:59'),
('0621', '满300减50', 300, 50, '2026-01-01', '2099-12-31 23:59:59');

-- 网站分类下的款式
create table WebCategoryClothes (
    CategoryID integer not null,
    ClothesCode varchar(30) not null,
    primary key (CategoryID, ClothesCode)
);

-- 订单解消
create table OrderCancel (
    CancelID serial primary key,
    FormCode bigint not null,
    Operater varchar(50),
    IP varchar(50),
    ReasonID varchar(20),
    Reason varchar(500),
    CreateTime timestamp not null default localtimestamp
);

-- 二次换货差价及财务审批 (ExamineResult 空为未审)
create table SecondExchangePrice (
    ID serial primary key,
    FormCode varchar(30) not null,
    ProductCode varchar(30),
    Price numeric(18, 2) not null default 0,
    OperationType varchar(20),
    State integer not null default 0,
    UserName varchar(50),
    Remark varchar(500),
    PresentPoint integer not null default 0,
    CreateTime timestamp not null default localtimestamp,
    ExamineResult integer,
    ExamineRemark varchar(500),
    ExamineTime timestamp
);

-- 快递公司 (包裹单)
create table DeliveryCompany (
    DeliveryCompanyID serial primary key,
    DeliveryCompanyName varchar(100) not null,
    CreateBy varchar(50),
    CreateTime timestamp not null default localtimestamp,
    UpdateBy varchar(50),
    UpdateTime timestamp
);

-- 包裹单: PaymentType 0 客付, 1 到付; Status -1 已删除, 0 新建, 1 已制单, 2 已入库
create table Parcel (
    ParcelListNo varchar(30) primary key,
    HouseCode varchar(20),
    DeliveryCompanyID integer not null,
    PaymentType integer not null default 0,
    DeliveryTime timestamp,
    ByPeople varchar(50),
    Phone varchar(50),
    MobilePhone varchar(50),
    Remark varchar(500),
    Status integer not null default 0,
    MakeBillBy varchar(50),
    MakeBillTime timestamp,
    InStoreBy varchar(50),
    InStoreTime timestamp,
    TransferFee numeric(18, 2),
    IsUnClear boolean not null default false,
    IsRefund boolean not null default false,
    RefundOrderId varchar(30),
    ServiceRemark varchar(500),
    UpdateBy varchar(50),
    UpdateTime timestamp
);

create table ParcelDetail (
    DetailID serial primary key,
    ParcelListNo varchar(30) not null,
    ProductCode varchar(30) not null,
    ProductName varchar(100),
    Size varchar(20),
    Unit varchar(10),
    Amount integer not null default 0,
    DisposedAmount integer not null default 0,
    Status integer not null default 0,
    UnitPrice numeric(18, 2) not null default 0
);

create table ParcelLog (
    LogID serial primary key,
    ParcelListNo varchar(30) not null,
    Oper varchar(50),
    IP varchar(50),
    LogTxt varchar(200),
    LogTime timestamp not null default localtimestamp
);

insert into StatusCode(CodeType, Code, CodeName) values
('ParcelStatus', -1, '已删除'),
('ParcelStatus', 0, '新建'),
('ParcelStatus', 1, '已制单'),
('ParcelStatus', 2, '已入库');

-- 订单配送及时率: PromiseTime 应发货时间, IsDelay 空为未计算/未到期, 1 延时, 0 及时
create table OrderFormDelay (
    FormCode bigint primary key,
    HouseCode varchar(20) not null,
    ExpressCompanyID integer not null default 0,
    PostTime timestamp not null,
    PromiseTime timestamp not null,
    TransferTime timestamp,
    CancelTime timestamp,
    CloseTime timestamp,
    IsContractCancaled boolean not null default false,
    IsSplitOrderCanceled boolean not null default false,
    IsDelay integer
);

-- 订单自动调拨: Status 0 待调拨, 1 完成, -1 取消
create table OrderRedeploy (
    ID serial primary key,
    RedeployCode varchar(30) not null,
    FormCode bigint not null,
    ProductCode varchar(30) not null,
    Amount integer not null,
    FromHouse varchar(20) not null,
    ToHouse varchar(20) not null,
    Status integer not null default 0,
    CreateTime timestamp not null default localtimestamp,
    FinishTime timestamp
);

-- 订单批次: 头 Status 0 活动, 1 待仓库确认, 2 作废, 3 已发货; 行 Status 0 待处理, 1 已领用, 2 已发货. 一张订单只在一个批次中

create table OrderBatchHead (
    BatchNo varchar(30) primary key,
    HouseCode varchar(20) not null,
    IsRedeploy boolean not null default false,
    Status integer not null default 0,
    Creator varchar(50),
    CreateTime timestamp not null default localtimestamp,
    UpdateBy varchar(50),
    UpdateTime timestamp,
    SendTime timestamp,
    SendMailCount integer not null default 0,
    Remark varchar(500)
);

create table OrderBatchDetail (
    FormCode bigint primary key,
    BatchNo varchar(30) not null references OrderBatchHead(BatchNo),
    Status integer not null default 0,
    SendTime timestamp,
    Oper varchar(50),
    UpdateTime timestamp
);

-- 程序异常通知邮箱
insert into Config(ConfigID, ConfigValue) values
('BugMailServer', 'localhost'),
('BugMailAccount', 'bug'),
('BugMailPassword', ''),
('BugMailTo', 'erp-bugs@selnotec.com'),
('BugMailFrom', 'erp@selnotec.com');
