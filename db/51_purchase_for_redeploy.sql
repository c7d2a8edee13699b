-- 进货单(其它区域的表): 按进货单分发调拨所读的列
create table if not exists Purchase (
    PurchaseCode varchar(30) primary key
);
alter table Purchase add column if not exists HouseCode varchar(20);

create table if not exists PurchaseDetail (
    PurchaseCode varchar(30) not null,
    ProductCode varchar(30) not null
);
alter table PurchaseDetail add column if not exists ProductName varchar(100);
alter table PurchaseDetail add column if not exists Unit varchar(10);
alter table PurchaseDetail add column if not exists Size varchar(20);
alter table PurchaseDetail add column if not exists Quality integer not null default 0;
