-- 售后读取的客户列 (客户表属 20_customer.sql; 尚未合入时在此建立)
create table if not exists Users (
    UserID serial primary key
);
alter table Users add column if not exists UserName varchar(50);
alter table Users add column if not exists TrueName varchar(50);

create table if not exists Bank (
    UserID integer primary key
);
alter table Bank add column if not exists Points integer not null default 0;
