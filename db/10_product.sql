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

-- 商品状态
create table ProductStatus (
    StatusID serial primary key,
    StatusName varchar(50) not null
);

-- 商品 (7 位编码: 根分类 + 类别 + 5 位属性)
create table Product (
    ProductCode varchar(20) primary key,
    RootCode varchar(10) not null,
    DirCode varchar(10) not null,
    ProductName varchar(100) not null,
    Image varchar(200),
    Intro text,
    BrandID integer not null default 1,
    Unit varchar(10) not null default '件',
    MoneyType varchar(10) not null default 'CNY',
    VPrice numeric(18, 2) not null default 0,
    Price numeric(18, 2) not null default 0,
    SPrice numeric(18, 2) not null default 0,
    Points integer not null default 0,
    Hits integer not null default 0,
    SalesNum integer not null default 0,
    IsOff boolean not null default true,
    IsShow boolean not null default false,
    AlarmNum integer not null default 0,
    StatusID integer not null default 6,
    IsDuanMa boolean not null default false,
    IsSpe boolean not null default false,
    AddTime timestamp not null default localtimestamp,
    Operator varchar(50),
    OperTime timestamp
);

-- 单件 (8 位编码: 商品编码 + 尺码)
create table Clothes (
    ClothesCode varchar(20) primary key,
    ProductCode varchar(20) not null references Product(ProductCode),
    Materail varchar(50),
    Color varchar(50),
    Size varchar(20),
    Sex varchar(10),
    Tech varchar(50),
    Style varchar(50),
    Spec varchar(50),
    XPrice numeric(18, 2) not null default 0,
    SPrice numeric(18, 2) not null default 0,
    StatusID integer not null default 6,
    IsOff boolean not null default true,
    IsShow boolean not null default false,
    ForOrder integer not null default 0,
    Storage integer not null default 0,
    PurchaseNum integer not null default 0,
    PurchaseTime timestamp,
    SalesFlag integer not null default 0,
    LatestOnTime timestamp,
    LatestOffTime timestamp
);

-- 单件条码: EAN-13, 与 BLL.Product.BarCode.Generate 同一算法
create or replace function ClothesBarCode(code varchar) returns varchar language plpgsql immutable as $$
declare
    c12 varchar := '';
    ch varchar;
    s integer := 0;
    i integer;
begin
    if length(code) <> 8 then
        return null;
    end if;
    for i in 1..8 loop
        ch := substr(code, i, 1);
        if i in (1, 3, 4, 5) then
            c12 := c12 || ch;
        elsif ch between 'A' and 'Z' then
            c12 := c12 || (10 + ascii(ch) - 65)::text;
        else
            c12 := c12 || '0' || ch;
        end if;
    end loop;
    if c12 !~ '^[0-9]{12}$' then
        return null;
    end if;
    for i in 0..11 loop
        s := s + substr(c12, i + 1, 1)::integer * (case when i % 2 = 1 then 3 else 1 end);
    end loop;
    return c12 || ((10 - s % 10) % 10)::text;
end $$;

-- 商品操作日志
create table ProductOperationLog (
    LogID serial primary key,
    ProductCode varchar(20),
    ClothesCode varchar(20),
    OperType integer not null,
    Recorder varchar(50),
    LogTime timestamp not null default localtimestamp,
    Desp varchar(500)
);

-- 商品评价
create table ProductAppraise (
    AssessID serial primary key,
    ProductCode varchar(20) not null,
    ClothesCode varchar(20),
    ATitle varchar(100),
    AText text,
    AOverall integer not null default 0,
    AAppearance integer not null default 0,
    ASnug integer not null default 0,
    ASize integer not null default 0,
    APostTime timestamp not null default localtimestamp,
    AIsGood integer not null default 0,
    Email varchar(100),
    IsDeal boolean not null default false,
    DealOper varchar(50),
    DealTime timestamp
);

-- 商品成本 (按单据)
create table ProductCost (
    ID serial primary key,
    BillCode varchar(30) not null,
    ProductCode varchar(20) not null,
    CostPrice numeric(18, 2) not null,
    RecordTime timestamp not null default localtimestamp
);

-- 商品辅料
create table ProductMaterial (
    ID serial primary key,
    CodePrefix varchar(6) not null,
    MaterialCode varchar(30) not null,
    MaterialName varchar(100),
    Amount integer not null default 1
);

-- 套装
create table Suit (
    SuitCode varchar(20) primary key,
    SuitName varchar(100) not null,
    MoneyType varchar(10) not null default 'CNY',
    VPrice numeric(18, 2) not null default 0,
    Price numeric(18, 2) not null default 0,
    BrandID integer not null default 1,
    Image varchar(200),
    Intro text,
    AddTime timestamp not null default localtimestamp,
    IsShow boolean not null default false
);

create table SuitProduct (
    SuitCode varchar(20) not null references Suit(SuitCode),
    ProductCode varchar(20) not null,
    ProductName varchar(100),
    Unit varchar(10),
    Amount integer not null default 1,
    OrgPrice numeric(18, 2) not null default 0,
    NewPrice numeric(18, 2) not null default 0,
    primary key (SuitCode, ProductCode)
);

-- 自选套装
create table SelfSuit (
    SelfCode varchar(20) primary key,
    SelfName varchar(100) not null unique,
    Amount integer not null default 0,
    Discount numeric(18, 4) not null default 0,
    BeginTime timestamp,
    EndTime timestamp,
    IsTrue boolean not null default false,
    QuotaPrice numeric(18, 2) not null default 0,
    CreateTime timestamp not null default localtimestamp
);

create table SelfSuitDetail (
    ID serial primary key,
    SelfCode varchar(20) not null references SelfSuit(SelfCode) on delete cascade,
    ProductCode varchar(20) not null,
    ProductName varchar(100),
    MustNum integer not null default 0,
    OrderBy integer not null default 0,
    ProductList varchar(500),
    ClassType varchar(20)
);

-- 编码字典: 产品类 (根分类), 类别, 属性标题, 属性值
create table DictProduct (
    ProductCode varchar(10) primary key,
    ProductName varchar(50) not null
);

create table DictCategory (
    CategoryCode varchar(10) not null,
    RootCode varchar(10) not null,
    CategoryName varchar(50) not null,
    primary key (RootCode, CategoryCode)
);

create table DictPropTitle (
    RootCode varchar(10) not null,
    CategoryCode varchar(10) not null,
    ParaNo integer not null,
    PropName varchar(50) not null,
    primary key (RootCode, CategoryCode, ParaNo)
);

create table DictProp (
    RootCode varchar(10) not null,
    CategoryCode varchar(10) not null,
    ParaNo integer not null,
    PropCode varchar(10) not null,
    PropName varchar(50) not null,
    primary key (RootCode, CategoryCode, ParaNo, PropCode)
);

-- 积分兑换商品
create table Awards (
    ProductCode varchar(20) primary key,
    Points integer not null,
    Price numeric(18, 2) not null default 0,
    CreateTime timestamp not null default localtimestamp,
    IsCancel boolean not null default false,
    BeginTime timestamp,
    EndTime timestamp
);

insert into ProductStatus(StatusName) values
('已审专员待设置'), ('已设未审专员待审核'), ('已审专员已设未审主管待审核'),
('设置主管已审待审核'), ('审核完成'), ('专员取消设置种类部门未取消'), ('设置种类部门已取消');

insert into DictProduct(ProductCode, ProductName) values ('0', '赠品'), ('1', '服装');

insert into DictCategory(CategoryCode, RootCode, CategoryName) values
('A', '1', '衬衫'), ('B', '1', '裤子'), ('T', '1', 'T恤'), ('G', '0', '赠品');

insert into DictPropTitle(RootCode, CategoryCode, ParaNo, PropName) values
('1', 'A', 3, '面料'), ('1', 'A', 4, '工艺'), ('1', 'A', 5, '款式'), ('1', 'A', 6, '货号'), ('1', 'A', 7, '颜色'), ('1', 'A', 8, '尺码');

insert into DictProp(RootCode, CategoryCode, ParaNo, PropCode, PropName) values
('1', 'A', 3, '1', '纯棉'), ('1', 'A', 3, '2', '亚麻'), ('1', 'A', 4, '1', '平纹'), ('1', 'A', 5, '1', '修身'),
('1', 'A', 6, '1', '牛津纺'), ('1', 'A', 7, 'W', '白色'), ('1', 'A', 7, 'B', '蓝色'),
('1', 'A', 8, 'S', 'S'), ('1', 'A', 8, 'M', 'M'), ('1', 'A', 8, 'L', 'L');

insert into Product(ProductCode, RootCode, DirCode, ProductName, Image, Intro, VPrice, Price, SPrice, Points, IsOff, IsShow, AlarmNum, StatusID) values
('1A1111W', '1', 'A', '纯棉牛津纺衬衫 白色', 'p/1A1111W.jpg', '纯棉', 120, 100, 90, 10, false, true, 5, 5),
('1A1112B', '1', 'A', '纯棉牛津纺衬衫 蓝色', 'p/1A1112B.jpg', '纯棉', 120, 100, 90, 10, false, true, 0, 5),
('1A2113W', '1', 'A', '亚麻衬衫 白色', 'p/1A2113W.jpg', '亚麻', 150, 130, 120, 10, true, false, 0, 1),
('1B1114B', '1', 'B', '休闲裤 蓝色', 'p/1B1114B.jpg', '休闲', 200, 160, 150, 10, true, false, 0, 1),
('0G1115W', '0', 'G', '帆布袋 白色', 'p/0G1115W.jpg', '赠品', 0, 0, 0, 0, false, false, 0, 5),
('1T1116W', '1', 'T', '圆领T恤 白色', 'p/1T1116W.jpg', 'T恤', 60, 50, 45, 5, false, true, 0, 5),
('1A1117W', '1', 'A', '纯棉修身衬衫 白色', 'p/1A1117W.jpg', '纯棉', 120, 100, 90, 10, true, false, 0, 1);

insert into Clothes(ClothesCode, ProductCode, Materail, Color, Size, Sex, Tech, Style, Spec, XPrice, SPrice, StatusID, IsOff, IsShow, ForOrder, Storage) values
('1A1111WS', '1A1111W', '纯棉', '白色', 'S', '男', '平纹', '修身', 'SH-1111', 100, 90, 5, false, true, 5, 6),
('1A1111WM', '1A1111W', '纯棉', '白色', 'M', '男', '平纹', '修身', 'SH-1111', 100, 90, 5, false, true, 0, 0),
('1A1111WL', '1A1111W', '纯棉', '白色', 'L', '男', '平纹', '修身', 'SH-1111', 100, 90, 5, false, true, 3, 3),
('1A1112BM', '1A1112B', '纯棉', '蓝色', 'M', '男', '平纹', '修身', 'SH-1112', 100, 90, 5, false, true, 8, 8),
('1A2113WM', '1A2113W', '亚麻', '白色', 'M', '男', '平纹', '修身', 'SH-2113', 130, 120, 1, true, false, 0, 0),
('1B1114BM', '1B1114B', '纯棉', '蓝色', 'M', '男', '平纹', '休闲', 'PA-1114', 160, 150, 1, true, false, 0, 0),
('0G1115WM', '0G1115W', '帆布', '白色', 'M', '中性', '平纹', '手提', 'GF-1115', 0, 0, 5, false, false, 100, 100),
('1T1116WM', '1T1116W', '纯棉', '白色', 'M', '男', '针织', '圆领', 'TS-1116', 50, 45, 5, false, true, 20, 20);

insert into ProductCost(BillCode, ProductCode, CostPrice, RecordTime) values
('PO-SEED-01', '1A1111W', 55, '2026-01-01'), ('PO-SEED-01', '1A1111W', 60, '2026-02-01'),
('PO-SEED-01', '1A1112B', 90, '2026-02-01'), ('PO-SEED-01', '1T1116W', 20, '2026-02-01');
