-- 客户判断首购、老顾客所读的订单表和列 (表属订单 30_order.sql, 其未定义时在此补上)
create table if not exists OrderForm (
    FormCode bigint primary key
);
alter table OrderForm add column if not exists UserID integer not null default 0;
alter table OrderForm add column if not exists Status integer not null default 0;

create table if not exists OrderDetail (
    FormCode bigint not null
);
alter table OrderDetail add column if not exists ProductCode varchar(50) not null default '';
