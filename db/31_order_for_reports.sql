-- 报表读取的订单与售后表: 订单区 (30_order.sql) 未建的表和列在此补上
create table if not exists OrderForm (FormCode bigint primary key);
alter table OrderForm
    add column if not exists UserID integer default 0,
    add column if not exists Province varchar(50),
    add column if not exists City varchar(50),
    add column if not exists Price numeric(18, 2) default 0,
    add column if not exists TransferPrice numeric(18, 2) default 0,
    add column if not exists Status integer default 0,
    add column if not exists HouseCode varchar(20),
    add column if not exists PostTime timestamp default localtimestamp,
    add column if not exists SendTime timestamp;

create table if not exists OrderDetail (AutoID serial primary key);
alter table OrderDetail
    add column if not exists FormCode bigint,
    add column if not exists ProductCode varchar(30),
    add column if not exists ProductName varchar(100),
    add column if not exists OrderAmount integer default 0,
    add column if not exists SellPrice numeric(18, 2) default 0,
    add column if not exists CostPrice numeric(18, 2) default 0,
    add column if not exists Size varchar(20);

-- 退换货单 (ReturnsType: 0 退货, 1 换货, 2 拒收)
create table if not exists ReturnsForm (ReturnsCode varchar(30) primary key);
alter table ReturnsForm
    add column if not exists FormCode bigint,
    add column if not exists ReturnsType integer,
    add column if not exists ReturnMoney numeric(18, 2) default 0,
    add column if not exists CanReturnMoney numeric(18, 2) default 0,
    add column if not exists CreateTime timestamp default localtimestamp,
    add column if not exists InTime timestamp;

alter table ReturnsForm
    add column if not exists NewFormCode bigint,
    add column if not exists Operator varchar(50);

create table if not exists ReturnsDetail (ID serial primary key);
alter table ReturnsDetail
    add column if not exists ReturnsCode varchar(30),
    add column if not exists ProductCode varchar(30),
    add column if not exists ProductName varchar(100),
    add column if not exists Amount integer default 0;

-- 退换货原因
create table if not exists ReturnReason (ReasonID serial primary key);
alter table ReturnReason
    add column if not exists ReasonName varchar(50),
    add column if not exists IsUse boolean default true;

-- 订单号与订单表同型
create table if not exists OrderSuit as select FormCode, 0 as SuitRowNo, cast('' as varchar(30)) as SuitCode from OrderForm with no data;
alter table OrderSuit
    add column if not exists SuitName varchar(100),
    add column if not exists Price numeric(18, 2) default 0;

create table if not exists GiftCard (CardID varchar(50) primary key);
alter table GiftCard
    add column if not exists CardSum numeric(18, 2) default 0,
    add column if not exists Balance numeric(18, 2) default 0,
    add column if not exists BatchID varchar(50),
    add column if not exists EndTime timestamp;
