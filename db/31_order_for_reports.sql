-- 报表读取的订单表: 订单区 (30_order.sql) 未建的表和列在此补上
create table if not exists OrderForm (FormCode bigint primary key);
alter table OrderForm
    add column if not exists UserID integer,
    add column if not exists CreateTime timestamp default localtimestamp,
    add column if not exists SendTime timestamp,
    add column if not exists Status integer default 0,
    add column if not exists OrderSum numeric(18, 2) default 0,
    add column if not exists Freight numeric(18, 2) default 0;
