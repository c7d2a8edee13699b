-- 进货、报残、退供、报废与退换货所读的库存表和列 (表属 40_stock.sql; 其未定义时在此补上)
create table if not exists Storehouse (
    HouseCode varchar(10) primary key,
    HouseName varchar(50) not null
);
alter table Storehouse add column if not exists ParentNo varchar(10) not null default '';

create table if not exists Storage (
    HouseCode varchar(10) not null,
    ProductCode varchar(30) not null,
    primary key (HouseCode, ProductCode)
);
alter table Storage add column if not exists ProductName varchar(100) not null default '';
alter table Storage add column if not exists Unit varchar(10) not null default '件';
alter table Storage add column if not exists Size varchar(20) not null default '';
alter table Storage add column if not exists Quality integer not null default 0;
alter table Storage add column if not exists QualityPos varchar(20) not null default '';
alter table Storage add column if not exists Broken integer not null default 0;
alter table Storage add column if not exists BrokenPos varchar(20) not null default '';
alter table Storage add column if not exists OnWay integer not null default 0;
alter table Storage add column if not exists BrokenOnWay integer not null default 0;
alter table Storage add column if not exists Unrepaired integer not null default 0;
-- 供应商报表 (49_purchase_for_supplier.sql) 所读的单品列
alter table Storage add column if not exists ClothesCode varchar(30);

create table if not exists VoucherSerialNumber (
    NumberPrefix varchar(10) not null,
    HouseCode varchar(10) not null,
    SerialDate date not null,
    LastNumber integer not null,
    primary key (NumberPrefix, HouseCode, SerialDate)
);

do $$
begin
    if to_regprocedure('VoucherSerialNumber_Get(varchar, varchar, integer)') is null then
        create function VoucherSerialNumber_Get(p_prefix varchar, p_house varchar, p_length integer) returns varchar language sql as $f$
            insert into VoucherSerialNumber(NumberPrefix, HouseCode, SerialDate, LastNumber) values (p_prefix, p_house, current_date, 1)
            on conflict (NumberPrefix, HouseCode, SerialDate) do update set LastNumber = VoucherSerialNumber.LastNumber + 1
            returning p_prefix || p_house || to_char(SerialDate, 'YYMMDD') || lpad(LastNumber::text, p_length, '0')
        $f$;
    end if;
end $$;
