-- 售后: 退换货通知单及其明细、来电记录、退换原因、收款单及其异常、售后申请、退货差异、退换货预处理

-- T-SQL 的 datediff(d, 开始, 结束): 相隔的天数 (SqlCommand 把 d 改写为 'd')
create or replace function datediff(part text, startTime timestamp, endTime timestamp) returns integer
language sql immutable as $$ select case when lower(part) = 'd' then endTime::date - startTime::date end $$;

-- 员工 (通知单的制单人)
create table if not exists Employee (
    EmployeeNo varchar(20) primary key
);
alter table Employee add column if not exists EmployeeName varchar(50);
insert into Employee(EmployeeNo, EmployeeName) values ('SH001', '售后专员') on conflict do nothing;

-- 通知单状态
create table NoticeStatus (
    Status integer primary key,
    StatusName varchar(50) not null
);
insert into NoticeStatus(Status, StatusName) values
(-1, '无效'), (11, '退货录入'), (12, '退货打印'), (13, '退货入库'), (14, '退换货完成'),
(21, '换货录入'), (22, '换货打印'), (23, '换货入库'), (24, '换货等待出库'), (25, '换货出库'),
(31, '补发录入'), (32, '补发审核'), (33, '补发等待物流出库'), (34, '补发出库'),
(35, '待分配'), (36, '待短信发送'), (37, '待配送'), (38, '在途'), (39, '已入库'), (40, '已作废'), (41, '无法配送');

-- 退换货通知单: 编号 TZ + 日期 + 4 位流水
create sequence NoticeSeq maxvalue 9999 cycle;
create table Notice (
    NoticeCode varchar(20) primary key default 'TZ' || to_char(localtimestamp, 'YYMMDD') || lpad(nextval('NoticeSeq')::text, 4, '0'),
    NoticeType smallint not null default 1,
    FormCode bigint not null,
    UserID integer not null default 0,
    HouseCode varchar(20),
    MoneyType varchar(10) not null default 'CNY',
    CountryID varchar(10),
    Province varchar(50),
    City varchar(50),
    Area varchar(50),
    Addressee varchar(50),
    Phone varchar(50),
    MobilePhone varchar(50),
    Address varchar(200),
    Postalcode varchar(20),
    TransferID varchar(20),
    PaymentTypeID varchar(20),
    CallBefore boolean not null default false,
    ReceiveTime varchar(50),
    Remark varchar(500),
    Paid numeric(18, 2) not null default 0,
    TotalSum numeric(18, 2) not null default 0,
    AdditionalPrice numeric(18, 2) not null default 0,
    Maker varchar(50),
    CreateTime timestamp not null default localtimestamp,
    UpdateTime timestamp not null default localtimestamp,
    InTime timestamp,
    OutTime timestamp,
    Status integer not null,
    ReasonID varchar(20),
    Reason varchar(200),
    RefundType integer not null default 1,
    GetType integer not null default 1,
    ExpressCompanyID integer not null default 0,
    PrintTime timestamp,
    DeliverMan varchar(50),
    DistributeStatus integer not null default 0,
    DistributeRemark varchar(200),
    NewFormCode bigint
);
create index IX_Notice_FormCode on Notice(FormCode);

create view vNotice as
select n.*, u.UserName, u.TrueName, s.StatusName
from Notice n left join Users u on u.UserID = n.UserID left join NoticeStatus s on s.Status = n.Status;

create table NoticeDetail (
    NoticeCode varchar(20) not null references Notice(NoticeCode),
    ProductCode varchar(30) not null,
    SuitCode varchar(30) not null default '0',
    SuitRowNo integer not null default 0,
    ProductName varchar(100),
    Unit varchar(10),
    Amount integer not null default 0,
    SellPrice numeric(18, 2) not null default 0,
    Size varchar(20),
    Direction integer not null default 0,
    Remark varchar(200),
    ReasonID varchar(20)
);
create index IX_NoticeDetail_NoticeCode on NoticeDetail(NoticeCode);

create table NoticeLog (
    LogID serial primary key,
    NoticeCode varchar(20) not null,
    Operator varchar(50),
    IP varchar(50),
    LogText varchar(500),
    LogTime timestamp not null default localtimestamp
);

-- 来电记录: Status 0 未处理, 1 已处理, -1 取消
create table PhoneLog (
    LogID bigserial primary key,
    TypeID integer not null,
    FormCode bigint not null default 0,
    UserID integer not null default 0,
    UserName varchar(50),
    TrueName varchar(50),
    Phone varchar(50),
    Mobile varchar(50),
    Address varchar(200),
    Postalcode varchar(20),
    LogText varchar(2000),
    InputMan varchar(50),
    ByDept varchar(50),
    ByPeople varchar(50),
    InputTime timestamp not null default localtimestamp,
    UpdateTime timestamp not null default localtimestamp,
    Result varchar(2000),
    Status integer not null default 0,
    UpdateLog text not null default '',
    MediaCode varchar(50),
    SalesType integer
);

create view vPhoneLog as
select l.*, t.TypeName from PhoneLog l left join PhoneLogType t on t.TypeID = l.TypeID;

-- 退换原因: 商品类型 > 原因大类 > 原因 (TypeID '0' 退货原因, '1' 拒收原因)
create table ReturnProductType (
    CodeNo serial primary key,
    CodeName varchar(50) not null,
    Operator varchar(50),
    UpdateTime timestamp not null default localtimestamp,
    IsDeleted boolean not null default false
);

create table ReturnReasonCategory (
    CategoryID serial primary key,
    CategoryName varchar(100) not null,
    ProductType varchar(20) not null
);

-- 退换原因: 字符编号取自 ReturnReasonSeq; IsUse 为报表读取的是否启用
create sequence ReturnReasonSeq start 100;
create table ReturnReason (
    ReasonID varchar(20) primary key default nextval('ReturnReasonSeq')::text,
    IsUse boolean default true,
    TypeID varchar(10) not null default '0',
    Reason varchar(100),
    CategoryID integer references ReturnReasonCategory(CategoryID)
);
insert into ReturnProductType(CodeNo, CodeName, Operator) values (1, '服装', 'system'), (2, '鞋', 'system');
select setval('returnproducttype_codeno_seq', 2);
insert into ReturnReasonCategory(CategoryID, CategoryName, ProductType) values (1, '尺码问题', '1'), (2, '质量问题', '1');
select setval('returnreasoncategory_categoryid_seq', 2);
insert into ReturnReason(ReasonID, TypeID, Reason, CategoryID) values
('1', '0', '尺码偏大', 1), ('2', '0', '开线', 2), ('3', '1', '送货太慢', null);

-- 售后收款单: 应付款、可退款金额、付款状态、是否当地结算、售后赠品 (商品#套装#数量,)
create table AfterSalesReceipt (
    ReturnsCode varchar(50) primary key,
    FormCode bigint not null,
    ProductSum numeric(18, 2) not null default 0,
    PayableAccount numeric(18, 2) not null default 0,
    CanReturnMoney numeric(18, 2) not null default 0,
    PayableStatus integer not null default 0,
    PaymentType varchar(50),
    OnSitePayment boolean not null default true,
    AwardProducts varchar(500),
    CreateTime timestamp not null default localtimestamp,
    UpdateTime timestamp not null default localtimestamp
);

-- 售后单异常: Status 0 待处理, 1 已处理 (不同意商家介入等), -1 已取消
create table ReceiptException (
    ExceptionID serial primary key,
    ReturnsCode varchar(50) not null,
    ExceptionType integer not null default 0,
    Content varchar(500),
    Operator varchar(50),
    Status integer not null default 0,
    CreateTime timestamp not null default localtimestamp,
    UpdateTime timestamp not null default localtimestamp
);

-- 售后申请: StationID 0 待审核, 1 待寄回, 2 已收货, 3 已完成, -1 已取消
create table AfterSalesApplication (
    AcceptCode bigserial primary key,
    FormCode bigint not null,
    ApplyType integer not null default 1,
    StationID integer not null default 0,
    UserID integer not null default 0,
    Remark varchar(500),
    CreateTime timestamp not null default localtimestamp,
    UpdateTime timestamp not null default localtimestamp
);

create table AfterSalesApplicationDetail (
    AcceptCode bigint not null references AfterSalesApplication(AcceptCode),
    ProductCode varchar(30) not null,
    SuitCode varchar(30) not null default '0',
    SuitRowNo integer not null default 1,
    Amount integer not null default 1,
    FaultInfo varchar(500)
);

create table ApplicationLog (
    LogID serial primary key,
    AcceptCode bigint not null,
    StationID integer not null,
    Operator varchar(50),
    IP varchar(50),
    LogTime timestamp not null default localtimestamp
);

insert into Config(ConfigID, ConfigValue) values ('ApplicationAutoCancelDays', '15'), ('LowPriceProductPrice', '1');

-- 退货差异: Qty 负数为退差, 正数为入差
create table ReturnDifference (
    ID serial primary key,
    ReturnsID varchar(50) not null,
    ReturnType integer not null,
    ProductCode varchar(30) not null,
    Qty integer not null,
    Price numeric(18, 2) not null default 0,
    Type integer not null default 0,
    IsComplete boolean not null default false,
    CreateTime timestamp not null default localtimestamp
);

-- 退换货预处理: PreStatus 由客服/经理填写; 明细 PreFrom 0 客服, 1 经理; Direction 0 退回, 1 换出
create table ReturnPretreatment (
    ReturnsCode varchar(50) primary key,
    CSNo varchar(20),
    CSIp varchar(50),
    PreStatus varchar(10),
    Remark varchar(500),
    Refundment varchar(50),
    ReturnType integer,
    DrawTime timestamp,
    UpdateTime timestamp not null default localtimestamp
);

create table ReturnPretreatmentDetail (
    ReturnsCode varchar(50) not null,
    PreFrom integer not null,
    Direction integer not null,
    ProductCode varchar(30) not null,
    SuitCode varchar(30),
    SuitRowNo integer not null default 0,
    Size varchar(20),
    Amount integer not null default 0,
    ReasonID varchar(20)
);

insert into Config(ConfigID, ConfigValue) values ('PretreatmentDrawCount', '5');
