-- 发货读取的其他区域的表和列 (属 30_order、33_orderform、35_aftersales、40_stock、45_delivery、47_purchase; 尚未合入时在此补上) 及发货单视图
create table if not exists OrderForm (
    FormCode bigint primary key
);
alter table OrderForm add column if not exists UserID integer not null default 0;
alter table OrderForm add column if not exists UserName varchar(50);
alter table OrderForm add column if not exists Addressee varchar(50);
alter table OrderForm add column if not exists Province varchar(50);
alter table OrderForm add column if not exists City varchar(50);
alter table OrderForm add column if not exists Area varchar(50);
alter table OrderForm add column if not exists Address varchar(200);
alter table OrderForm add column if not exists Postalcode varchar(20);
alter table OrderForm add column if not exists Phone varchar(50);
alter table OrderForm add column if not exists MobilePhone varchar(50);
alter table OrderForm add column if not exists Price numeric(18, 2) not null default 0;
alter table OrderForm add column if not exists TransferPrice numeric(18, 2) not null default 0;
alter table OrderForm add column if not exists PaidPrice numeric(18, 2) not null default 0;
alter table OrderForm add column if not exists Status integer not null default 0;
alter table OrderForm add column if not exists HouseCode varchar(20);
alter table OrderForm add column if not exists PostTime timestamp not null default localtimestamp;
alter table OrderForm add column if not exists MoneyType varchar(10) not null default 'CNY';
alter table OrderForm add column if not exists TransferID varchar(20);
alter table OrderForm add column if not exists CallBefore boolean not null default false;
alter table OrderForm add column if not exists ReceiveTime varchar(200);
alter table OrderForm add column if not exists NeedInvoice boolean not null default false;
alter table OrderForm add column if not exists PaymentTypeID varchar(10);
alter table OrderForm add column if not exists BatchNo varchar(50);

create table if not exists OrderDetail (
    FormCode bigint not null
);
alter table OrderDetail add column if not exists ProductCode varchar(30) not null default '';
alter table OrderDetail add column if not exists ProductName varchar(100);
alter table OrderDetail add column if not exists Unit varchar(10);
alter table OrderDetail add column if not exists Size varchar(20);
alter table OrderDetail add column if not exists OrderAmount integer not null default 0;
alter table OrderDetail add column if not exists SellPrice numeric(18, 2) not null default 0;
alter table OrderDetail add column if not exists SuitCode varchar(30) not null default '0';
alter table OrderDetail add column if not exists SuitRowNo integer not null default 1;

create table if not exists OrderSuit (
    FormCode bigint not null,
    SuitRowNo integer not null,
    SuitCode varchar(30) not null,
    SuitName varchar(100),
    VPrice numeric(18, 2) not null default 0,
    Price numeric(18, 2) not null default 0
);

create table if not exists OrderLog (
    LogID serial primary key,
    FormCode bigint not null,
    Operater varchar(50),
    IP varchar(50),
    LogTxt varchar(2000),
    LogType integer,
    LogTime timestamp not null default localtimestamp
);

create table if not exists PaymentType (
    PaymentTypeID varchar(10) primary key,
    PaymentType varchar(50) not null
);

-- 售后通知单 (换货发货单取其订单和地区)
create table if not exists Notice (
    NoticeCode varchar(20) primary key,
    FormCode bigint not null,
    UserID integer not null default 0,
    HouseCode varchar(20),
    MoneyType varchar(10) not null default 'CNY',
    Province varchar(50),
    City varchar(50),
    Area varchar(50),
    Postalcode varchar(20)
);

-- 库存: 可用 = 正品 - 订单占用
create table if not exists Storage (
    HouseCode varchar(10) not null,
    ProductCode varchar(30) not null,
    ClothesCode varchar(30)
);
alter table Storage add column if not exists Quality integer not null default 0;
alter table Storage add column if not exists ForOrder integer not null default 0;

create table if not exists ExpressCompany (
    ExpressCompanyID serial primary key
);
alter table ExpressCompany add column if not exists CompanyName varchar(100);

-- 退货批次中的包裹单
create table if not exists ReturnBatchDetail (
    BatchNo varchar(30) not null,
    ParcelListNo varchar(30) not null
);

create view View_SendForm as
select s.*, t.TransferWay, p.PaymentType, e.CompanyName
from SendForm s
left join Transfer t on t.TransferID = s.TransferID
left join PaymentType p on p.PaymentTypeID = s.PaymentTypeID
left join ExpressCompany e on e.ExpressCompanyID = s.ExpressCompanyID;
