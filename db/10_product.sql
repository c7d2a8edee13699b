-- 品牌
create table Brand (
    BrandID serial primary key,
    Name varchar(50) not null,
    Rate numeric(18, 4) not null default 0,
    Discount numeric(18, 4) not null default 1
);

create table BrandParameters (
    ID serial primary key,
    BrandID integer not null references Brand(BrandID),
    Rate numeric(18, 4) not null,
    Discount numeric(18, 4) not null,
    Recorder varchar(50) not null,
    RecordTime timestamp not null default localtimestamp
);
