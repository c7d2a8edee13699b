-- 第三方配送读取的库房列表 (表属库存 40_stock.sql; 尚未合入时在此建立, 只补用到的列)
create table if not exists Storehouse (
    HouseCode varchar(10) primary key,
    HouseName varchar(50) not null
);
alter table Storehouse add column if not exists IsCancelled boolean not null default false;
