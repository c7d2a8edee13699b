-- 报表读取的仓库表: 仓储区未建的表和列在此补上
create table if not exists Storehouse (HouseCode varchar(20) primary key);
alter table Storehouse
    add column if not exists HouseName varchar(50);
