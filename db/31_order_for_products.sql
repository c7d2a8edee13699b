-- 商品与呼叫中心统计读取的订单列 (订单表属 30_order.sql; 尚未合入时在此建立)
create table if not exists OrderForm (
    FormCode varchar(20) primary key
);
alter table OrderForm add column if not exists Price numeric(18, 2) not null default 0;
alter table OrderForm add column if not exists PostTime timestamp not null default localtimestamp;
alter table OrderForm add column if not exists FormType integer not null default 2;
alter table OrderForm add column if not exists ExpressCompanyID integer;

create table if not exists OrderDetail (
    FormCode varchar(20) not null
);
alter table OrderDetail add column if not exists ProductCode varchar(20) not null default '';
alter table OrderDetail add column if not exists ProductName varchar(100);
alter table OrderDetail add column if not exists Size varchar(20);
alter table OrderDetail add column if not exists OrderAmount integer not null default 0;
alter table OrderDetail add column if not exists SellPrice numeric(18, 2) not null default 0;
