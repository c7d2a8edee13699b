-- 订单及其明细、套装、付款、日志、作废记录
create table OrderForm (
    FormCode bigint primary key,
    UserID integer not null default 0,
    UserName varchar(50),
    Addressee varchar(50),
    Province varchar(50),
    City varchar(50),
    Area varchar(50),
    AreaID varchar(20),
    Address varchar(200),
    Postalcode varchar(20),
    Phone varchar(50),
    MobilePhone varchar(50),
    Email varchar(100),
    Price numeric(18, 2) not null default 0,
    TransferPrice numeric(18, 2) not null default 0,
    AdditionalPrice numeric(18, 2) not null default 0,
    PaidPrice numeric(18, 2) not null default 0,
    Status integer not null default 0,
    OrderType integer not null default 0,
    HouseCode varchar(20),
    WebSourceUserName varchar(50),
    PostTime timestamp not null default localtimestamp,
    PayTime timestamp,
    UpdateTime timestamp,
    FinishTime timestamp
);

create table OrderDetail (
    AutoID serial primary key,
    FormCode bigint not null references OrderForm(FormCode),
    ProductCode varchar(30) not null,
    ProductName varchar(100),
    Unit varchar(10),
    OrderAmount integer not null default 0,
    SellPrice numeric(18, 2) not null default 0,
    Discount numeric(18, 3) not null default 0,
    Size varchar(20),
    SuitCode varchar(30) not null default '0',
    SuitRowNo integer not null default 1,
    Points integer not null default 0,
    PresentPoint integer not null default 0,
    DistributeAmount integer not null default 0,
    ProductType varchar(20)
);
create index IX_OrderDetail_FormCode on OrderDetail(FormCode);

create view vOrderDetail as
select d.*, o.UserID, o.Status, o.OrderType, o.Province, o.City, o.Area, o.HouseCode, o.PostTime
from OrderDetail d inner join OrderForm o on o.FormCode = d.FormCode;

create table OrderSuit (
    FormCode bigint not null references OrderForm(FormCode),
    SuitRowNo integer not null,
    SuitCode varchar(30) not null,
    SuitName varchar(100),
    VPrice numeric(18, 2) not null default 0,
    Price numeric(18, 2) not null default 0,
    primary key (FormCode, SuitRowNo, SuitCode)
);

create table OrderLog (
    LogID serial primary key,
    FormCode bigint not null,
    Operater varchar(50),
    IP varchar(50),
    LogTxt varchar(2000),
    LogType integer,
    LogTime timestamp not null default localtimestamp
);
create index IX_OrderLog_FormCode on OrderLog(FormCode);

-- 作废订单
create table DisuseOrder (
    FormCode bigint primary key references OrderForm(FormCode),
    Status integer not null,
    DisuseFlow integer not null default 0,
    UserName varchar(50),
    DisuseTime timestamp not null default localtimestamp
);

-- 支付方式: CardType 为卡支付的卡类型, CanReturn 为可退款
create table PaymentType (
    PaymentTypeID varchar(10) primary key,
    PaymentType varchar(50) not null,
    CardType varchar(5),
    CanReturn boolean not null default true
);

create table OrderPayment (
    AutoID serial primary key,
    FormCode bigint not null references OrderForm(FormCode),
    PaymentTypeID varchar(10) not null references PaymentType(PaymentTypeID),
    PaymentBank varchar(50),
    PaymentComment varchar(500),
    PaymentSum numeric(18, 2) not null,
    PaymentTime timestamp not null default localtimestamp,
    CardNum varchar(50),
    MoneyType varchar(10) not null default 'CNY',
    InputMan varchar(50),
    ByPeople varchar(50),
    IsCancel boolean not null default false
);
create index IX_OrderPayment_FormCode on OrderPayment(FormCode);

insert into PaymentType(PaymentTypeID, PaymentType, CardType, CanReturn) values
('1', '货到付款', null, true),
('2', '邮局汇款', null, true),
('3', '银行转账', null, true),
('11', '账户余额', null, true),
('21', '礼品卡', 'A', false),
('22', '储值卡', 'B', false),
('23', '储值卡(二期)', 'B2', false),
('24', '代金卡', 'C', false),
('31', '招行电话支付', null, true),
('41', '财付通', null, true),
('42', '财付通快捷', null, true);

-- 订单使用的礼品卡及其日志
create table GiftCard (
    CardID varchar(50) primary key,
    CardPass varchar(50),
    UserID integer not null default 0,
    CardSum numeric(18, 2) not null default 0,
    Balance numeric(18, 2) not null default 0,
    NeedSum numeric(18, 2) not null default 0,
    BeginTime timestamp not null default localtimestamp,
    EndTime timestamp not null,
    Status integer not null default 0
);

create table GiftCardLog (
    LogID serial primary key,
    CardID varchar(50) not null references GiftCard(CardID),
    UserID integer not null default 0,
    FormCode bigint,
    Amount numeric(18, 2) not null,
    Operater varchar(50),
    IP varchar(50),
    Remark varchar(500),
    LogTime timestamp not null default localtimestamp
);
