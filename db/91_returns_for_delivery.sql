-- 退换货配送读取的退换货单、其明细和退货原因 (表属退换货与售后; 尚未定义时在此建立, 只补用到的列)
create table if not exists ReturnsForm (
    ReturnsCode varchar(50) primary key,
    FormCode bigint not null
);
alter table ReturnsForm add column if not exists ReturnMoney numeric(18, 2) not null default 0;

create table if not exists ReturnsDetail (
    ReturnsCode varchar(50) not null,
    ProductCode varchar(30) not null
);
alter table ReturnsDetail add column if not exists ReasonID varchar(20);

create table if not exists ReturnReason (
    ReasonID varchar(20) primary key,
    Reason varchar(100) not null
);
