-- 客户判断首购、老顾客所读的订单表(订单区域的表尚未合入时建立)
create table if not exists OrderForm (
    FormCode bigint primary key,
    UserID integer not null,
    Status integer not null default 0
);

create table if not exists OrderDetail (
    FormCode bigint not null,
    ProductCode varchar(50) not null
);
