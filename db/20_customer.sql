-- 客户与地区

-- 用户来源类型
create table UserSourceType (
    Source smallint primary key,
    SourceText varchar(50) not null,
    IsNet boolean not null default true,
    AllowCsOrder boolean not null default true,
    AllowChange boolean not null default true,
    AllowReturn boolean not null default true,
    AllowGiftPoint boolean not null default true,
    AllowVIP boolean not null default true,
    AllowProtectivePrice boolean not null default true,
    AllowRefund boolean not null default true,
    ValidAfterCheck boolean not null default true,
    AllowSendMsg boolean not null default true,
    AllowChangePassword boolean not null default true,
    AllowPrintPrice boolean not null default true
);

insert into UserSourceType(Source, SourceText, IsNet, AllowCsOrder, AllowVIP, AllowChangePassword, AllowPrintPrice) values
(0, '网站', true, true, true, true, true),
(1, '呼叫中心', false, true, true, true, true),
(2, '淘宝B2C', true, false, false, false, false),
(3, '淘宝个人', true, false, false, false, false),
(5, '联盟代理', true, true, false, true, false);

create table UserType (
    UserType integer primary key,
    TypeName varchar(50) not null,
    UserTypeLevel integer not null default 0,
    UserTypeLevelName varchar(50) not null
);

insert into UserType(UserType, TypeName, UserTypeLevel, UserTypeLevelName) values
(0, '个人用户', 0, '普通'),
(1, '企业用户', 1, '企业'),
(2, '员工', 2, '内部');

-- 会员等级
create table UserLevel (
    LevelID integer primary key,
    LevelName varchar(50) not null,
    Discount numeric(18, 4) not null default 1
);

insert into UserLevel(LevelID, LevelName, Discount) values
(1, '银卡会员', 0.95),
(2, '金卡会员', 0.9);

create table Country (
    CountryID varchar(10) primary key,
    Country varchar(50) not null
);

insert into Country(CountryID, Country) values ('CN', '中国');

-- 媒体来源
create table MediaSource (
    SourceID varchar(20) primary key,
    MediaSourceName varchar(50) not null
);

insert into MediaSource(SourceID, MediaSourceName) values ('0', '直接访问'), ('101', '搜索引擎');

create table EduLevel (
    EduLevelID integer primary key,
    EduLevelName varchar(50) not null
);

insert into EduLevel(EduLevelID, EduLevelName) values
(1, '高中及以下'), (2, '大专'), (3, '本科'), (4, '硕士及以上');

create table Vocation (
    VocationID serial primary key,
    VocationName varchar(50) not null
);

insert into Vocation(VocationName) values ('IT'), ('教师'), ('公务员');

create table Users (
    UserID serial primary key,
    UserName varchar(50) not null unique,
    UserPwd varchar(50) not null,
    TrueName varchar(50),
    Email varchar(100),
    Phone varchar(50),
    Mobile varchar(50),
    Address varchar(200),
    Postalcode varchar(10),
    Question varchar(100),
    Answer varchar(100),
    RegTime timestamp not null default localtimestamp,
    LastLogin timestamp,
    LastIP varchar(50),
    Source smallint not null default 0 references UserSourceType(Source),
    UserType integer not null default 0 references UserType(UserType),
    EduLevel varchar(50),
    Vocation varchar(50),
    CountryID varchar(10) not null default 'CN' references Country(CountryID),
    Province varchar(50),
    City varchar(50),
    Area varchar(50),
    SourceID varchar(20),
    NewID integer not null default 0,
    NewUserName varchar(50) not null default '',
    FirstShopping timestamp,
    Sex integer not null default 0,
    IsOld boolean not null default false,
    LevelID integer references UserLevel(LevelID),
    IsBlacklist boolean not null default false,
    BlackReason varchar(200),
    IsReturnBlack boolean not null default false,
    ReturnBlackReason varchar(200),
    SendOrderMsg integer not null default 1,
    SendPromotionMsg integer not null default 1,
    SendOrderEmail integer not null default 1,
    SendPromotionEmail integer not null default 1,
    SiteType integer not null default 0,
    WebSourceUserName varchar(50)
);

create index IX_Users_Email on Users(lower(Email));

-- 预存款与积分
create table Bank (
    UserID integer primary key references Users(UserID),
    UserMoney numeric(18, 2) not null default 0,
    Points integer not null default 0
);

-- 资金流水
create table BankIO (
    AutoID serial primary key,
    UserID integer not null references Users(UserID),
    FormCode bigint not null default 0,
    MoneySum numeric(18, 2) not null,
    Direction boolean not null,
    OperTime timestamp not null default localtimestamp,
    PaymentTypeID varchar(20),
    GiftSum numeric(18, 2) not null default 0,
    InputMan varchar(50),
    ByPeople varchar(50),
    Remark varchar(500),
    IP varchar(50)
);

-- 积分流水
create table PointsIO (
    AutoID serial primary key,
    UserID integer not null references Users(UserID),
    Points integer not null,
    RelateCode varchar(50),
    InputMan varchar(50),
    Remark varchar(500),
    IP varchar(50),
    Price numeric(18, 2) not null default 0,
    OperTime timestamp not null default localtimestamp
);

-- 客服与用户的关系
create table CSToUser (
    ID serial primary key,
    CSID varchar(50) not null,
    CSName varchar(50) not null,
    UserID integer not null references Users(UserID),
    AddTime timestamp not null default localtimestamp
);

-- 会员卡
create table VIPCard (
    CardID varchar(50) primary key,
    LevelID integer not null references UserLevel(LevelID),
    UserID integer references Users(UserID),
    ActiveTime timestamp,
    ActiveCS varchar(50),
    ExpireTime timestamp not null
);

-- 会员保价
create table ProtectivePrice (
    ProtectivePriceID serial primary key,
    UserID integer not null references Users(UserID),
    FormCode bigint not null,
    ProductCode varchar(50) not null,
    OldPrice numeric(18, 2) not null,
    NewPrice numeric(18, 2) not null,
    Status integer not null default 0,
    CreateTime timestamp not null default localtimestamp
);

create table ProtectivePriceLog (
    LogID serial primary key,
    ProtectivePriceID integer not null references ProtectivePrice(ProtectivePriceID),
    Oper varchar(50) not null,
    Content varchar(500) not null,
    LogTime timestamp not null default localtimestamp
);

create view vw_Users as
select u.UserID, u.UserName, u.UserPwd, u.TrueName, u.Email, u.Phone, u.Mobile, u.Address, u.Postalcode, u.Question, u.Answer,
    u.RegTime, u.LastLogin, u.LastIP, u.Source, u.UserType, t.TypeName, t.UserTypeLevel, t.UserTypeLevelName, u.EduLevel, u.Vocation,
    u.CountryID, c.Country, u.Province, u.City, u.Area, u.SourceID, m.MediaSourceName, u.NewID, u.NewUserName, u.FirstShopping,
    coalesce(b.UserMoney, 0) as UserMoney, b.Points, u.Sex, u.IsOld, u.LevelID, l.LevelName, l.Discount,
    u.IsBlacklist, u.BlackReason, u.IsReturnBlack, u.ReturnBlackReason,
    u.SendOrderMsg, u.SendPromotionMsg, u.SendOrderEmail, u.SendPromotionEmail, u.SiteType, u.WebSourceUserName
from Users u
join UserType t on t.UserType = u.UserType
join Country c on c.CountryID = u.CountryID
left join MediaSource m on m.SourceID = u.SourceID
left join Bank b on b.UserID = u.UserID
left join UserLevel l on l.LevelID = u.LevelID;

-- 注册: -1 用户名已注册, -2 Email 已注册, 否则返回新用户编号
create or replace function Users_Add(pUserName varchar, pUserPwd varchar, pTrueName varchar, pEmail varchar, pPhone varchar, pMobile varchar,
    pAddress varchar, pPostalcode varchar, pQuestion varchar, pAnswer varchar, pLastIP varchar, pSource smallint, pUserType integer,
    pEduLevel varchar, pVocation varchar, pProvince varchar, pCity varchar, pArea varchar, pSourceID varchar, pSex integer,
    pSendOrderMsg integer, pSendPromotionMsg integer, pSendOrderEmail integer, pSendPromotionEmail integer, pSiteType integer, pWebSourceUserName varchar)
returns integer language plpgsql as $$
declare
    vUserID integer;
begin
    if exists (select 1 from Users where lower(UserName) = lower(pUserName)) then
        return -1;
    end if;
    if coalesce(pEmail, '') <> '' and exists (select 1 from Users where lower(Email) = lower(pEmail)) then
        return -2;
    end if;
    insert into Users(UserName, UserPwd, TrueName, Email, Phone, Mobile, Address, Postalcode, Question, Answer, LastIP, Source, UserType,
        EduLevel, Vocation, Province, City, Area, SourceID, Sex, SendOrderMsg, SendPromotionMsg, SendOrderEmail, SendPromotionEmail, SiteType, WebSourceUserName)
    values (lower(pUserName), pUserPwd, pTrueName, pEmail, pPhone, pMobile, pAddress, pPostalcode, pQuestion, pAnswer, pLastIP, pSource, pUserType,
        pEduLevel, pVocation, pProvince, pCity, pArea, pSourceID, pSex, pSendOrderMsg, pSendPromotionMsg, pSendOrderEmail, pSendPromotionEmail, pSiteType, pWebSourceUserName)
    returning UserID into vUserID;
    insert into Bank(UserID) values (vUserID);
    return vUserID;
end $$;

-- 登录: -1 无此用户, -2 密码错误, 否则返回用户编号
create or replace function Users_Login(pUserName varchar, pUserPwd varchar, pUserIP varchar)
returns integer language plpgsql as $$
declare
    vUserID integer;
    vPwd varchar;
begin
    select UserID, UserPwd into vUserID, vPwd from Users where UserName = lower(pUserName);
    if vUserID is null then
        return -1;
    end if;
    if vPwd <> pUserPwd then
        return -2;
    end if;
    update Users set LastLogin = localtimestamp, LastIP = pUserIP where UserID = vUserID;
    return vUserID;
end $$;

-- 会员卡激活: 1 成功, 0 卡号错误, -1 已使用, -2 用户错误, -3 已是会员
create or replace function Users_ActiveToVIP(pCardID varchar, pUserID integer, pCSNO varchar)
returns integer language plpgsql as $$
declare
    vCard VIPCard%rowtype;
begin
    select * into vCard from VIPCard where CardID = pCardID;
    if not found then
        return 0;
    end if;
    if vCard.UserID is not null then
        return -1;
    end if;
    if not exists (select 1 from Users where UserID = pUserID) then
        return -2;
    end if;
    if exists (select 1 from Users where UserID = pUserID and LevelID is not null) then
        return -3;
    end if;
    update VIPCard set UserID = pUserID, ActiveTime = localtimestamp, ActiveCS = pCSNO where CardID = pCardID;
    update Users set LevelID = vCard.LevelID where UserID = pUserID;
    return 1;
end $$;

-- 收件人(地址簿)
create table Addressee (
    AddresseeID serial primary key,
    UserID integer not null references Users(UserID),
    Addressee varchar(50),
    Province varchar(50),
    City varchar(50),
    Area varchar(50),
    Address varchar(200),
    Postalcode varchar(10),
    Phone varchar(50),
    MobilePhone varchar(50),
    Email varchar(100),
    IM varchar(50)
);

-- 配送信息变更日志
create table DeliverInfoLog (
    LogID serial primary key,
    InfoID integer not null,
    InfoType varchar(50) not null,
    LogTime timestamp not null default localtimestamp
);

-- 用户营销标签与许可
create table UserMarketing (
    UserID integer primary key references Users(UserID),
    EmailValidName varchar(50),
    SMSValidName varchar(50),
    AddresseeID integer,
    TrueName varchar(50),
    Province varchar(50),
    City varchar(50),
    Area varchar(50),
    Address varchar(200),
    Postalcode varchar(10),
    AddressValidName varchar(50),
    Label1 varchar(50), Label2 varchar(50), Label3 varchar(50), Label4 varchar(50), Label5 varchar(50),
    Label6 varchar(50), Label7 varchar(50), Label8 varchar(50), Label9 varchar(50), Label10 varchar(50),
    UnionUser varchar(50),
    Memo varchar(500),
    UpdateTime timestamp not null default localtimestamp
);

-- 老顾客专享裤子的商品编码
insert into Config(ConfigID, ConfigValue) values ('OldUserTrousers', 'TR1001,TR1002');

-- 清空电话后的变更记录
create table PhoneClearLog (
    LogID serial primary key,
    FormCode varchar(50) not null,
    ChangeType varchar(50) not null,
    RefundPrice numeric(18, 2) not null default 0,
    LogTime timestamp not null default localtimestamp
);

-- 地区的发货仓
create table AreaStorehouse (
    AreaID varchar(20) primary key,
    HouseCode varchar(20) not null
);

-- 大区
create table District (
    DistrictID integer primary key,
    DistrictName varchar(50) not null
);

insert into District(DistrictID, DistrictName) values (1, '华北'), (2, '华东'), (3, '华南');

-- 省(AreaLevel 1)、市(2)、区县(3), Father 为上级
create table Area (
    AreaID varchar(20) primary key,
    AreaName varchar(50) not null,
    Father varchar(20) references Area(AreaID),
    AreaLevel integer not null,
    IsShow boolean not null default true,
    DistrictID integer references District(DistrictID),
    ExpressCompanyID integer not null default 0,
    IsReplacement integer not null default 0,
    IsPhoneCmbChina integer not null default 0,
    IsPOS integer not null default 0,
    ExpressPrice numeric(18, 2) not null default 0,
    ExpressPercent numeric(18, 4) not null default 0
);

insert into Area(AreaID, AreaName, Father, AreaLevel, DistrictID) values
('110000', '北京市', null, 1, 1), ('310000', '上海市', null, 1, 2), ('440000', '广东省', null, 1, 3);
insert into Area(AreaID, AreaName, Father, AreaLevel) values
('110100', '北京市', '110000', 2), ('310100', '上海市', '310000', 2), ('440100', '广州市', '440000', 2), ('440300', '深圳市', '440000', 2);
insert into Area(AreaID, AreaName, Father, AreaLevel, ExpressCompanyID, IsReplacement, IsPOS) values
('110101', '东城区', '110100', 3, 1, 1, 1), ('110105', '朝阳区', '110100', 3, 5, 1, 0), ('310101', '黄浦区', '310100', 3, 2, 1, 0),
('440106', '天河区', '440100', 3, 3, 0, 0), ('440305', '南山区', '440300', 3, 5, 1, 1);

-- 区县及其所属市、省
create view vw_AreaFull as
select a.AreaID, a.AreaName as Area, c.AreaID as CityID, c.AreaName as City, p.AreaID as ProvinceID, p.AreaName as Province,
    a.ExpressCompanyID, a.IsReplacement, a.IsPhoneCmbChina, a.IsPOS, a.ExpressPrice, a.ExpressPercent
from Area a
join Area c on c.AreaID = a.Father
join Area p on p.AreaID = c.Father
where a.AreaLevel = 3;

-- 如风达的配送商编号
insert into Config(ConfigID, ConfigValue) values ('RuFengDaExpressID', '5');

-- 发货方式
create table Transfer (
    TransferID varchar(20) primary key,
    TransferWay varchar(50) not null,
    TransferPrice numeric(18, 2) not null default 0
);

insert into Transfer(TransferID, TransferWay, TransferPrice) values ('1', '普通快递', 10), ('2', 'EMS', 20), ('3', '上门自提', 0);

-- 地区允许的发货方式
create table AreaTransfer (
    AreaID varchar(20) not null references Area(AreaID),
    TransferID varchar(20) not null references Transfer(TransferID),
    primary key (AreaID, TransferID)
);

-- 地区的发货设置: 仓库、配送商、发货方式、时限、权重、优先级
create table AreaSetting (
    ID serial primary key,
    AreaID varchar(20) not null references Area(AreaID),
    HouseCode varchar(20) not null,
    ExpressCompanyID integer not null,
    TransferID varchar(20) not null,
    LimitTime integer,
    Weight integer not null default 0,
    Seq integer not null default 0,
    BeginTime varchar(20),
    EndTime varchar(20),
    Remark varchar(500),
    Oper varchar(50),
    IP varchar(50),
    UpdateTime timestamp not null default localtimestamp,
    unique (AreaID, HouseCode, ExpressCompanyID, TransferID)
);

-- 地区配送商新增(新版设置)
create table AreaSettingNew (like AreaSetting including all);

create table AreaSettingLog (
    LogID serial primary key,
    AreaID varchar(20) not null,
    Content varchar(500) not null,
    Oper varchar(50),
    IP varchar(50),
    LogTime timestamp not null default localtimestamp
);

-- 地区的揽件仓
create table AreaWarehouse (
    AreaID varchar(20) not null references Area(AreaID),
    HouseCode varchar(20) not null,
    OrderBy integer not null default 0,
    Oper varchar(50),
    AddTime timestamp not null default localtimestamp,
    primary key (AreaID, HouseCode)
);

create table AreaWarehouseNew (like AreaWarehouse including all);
