-- 客服报表读取的工单表: 客服区 (70_cs_mail.sql) 未建的表和列在此补上
create table if not exists OrderTask (TaskID bigserial primary key);
alter table OrderTask
    add column if not exists ToDept varchar(20),
    add column if not exists InputMan varchar(20),
    add column if not exists CreateTime timestamp default localtimestamp,
    add column if not exists OffTime timestamp;
