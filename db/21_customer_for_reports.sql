-- 报表读取的客户表: 客户区 (20_customer.sql) 未建的表和列在此补上
create table if not exists Users (UserID serial primary key);
alter table Users
    add column if not exists UserName varchar(50),
    add column if not exists UserPwd varchar(50),
    add column if not exists RegTime timestamp default localtimestamp,
    add column if not exists Source smallint default 0,
    add column if not exists UserType integer default 0;
