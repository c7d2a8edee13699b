-- 售后读取的订单部分 (订单表属 30_order.sql; 尚未合入时在此建立)
create table if not exists PhoneLogType (
    TypeID serial primary key
);
alter table PhoneLogType add column if not exists TypeName varchar(50);
