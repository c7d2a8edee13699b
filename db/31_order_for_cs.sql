-- 客服工单读写的订单列 (订单表属于 30_order.sql; 尚未合入时在此建立, 只补工单用到的列)
create table if not exists OrderForm (
    FormCode varchar(20) primary key
);
alter table OrderForm add column if not exists UserID integer not null default 0;
alter table OrderForm add column if not exists Addressee varchar(50);
alter table OrderForm add column if not exists Address varchar(200);
alter table OrderForm add column if not exists Phone varchar(50);
alter table OrderForm add column if not exists Status integer not null default 0;
alter table OrderForm add column if not exists TotalPrice numeric(18,2);
alter table OrderForm add column if not exists PostTime timestamp not null default localtimestamp;
-- 订单的客服工单状态
alter table OrderForm add column if not exists TaskStatus integer;
