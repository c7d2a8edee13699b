-- 第三方配送与委外加工(分包)

-- 委外单据号
create sequence SubcontractSeq;

-- 分包出货单: Status 0 新建 1 已审核 2 已驳回 3 已出库 4 已关闭
create table SubcontractOutForm (
    Id varchar(30) primary key,
    SupplierId varchar(30) not null,
    HouseCode varchar(30) not null,
    Status integer not null default 0,
    Remark varchar(500),
    RejectReason varchar(500),
    CreateBy varchar(50) not null,
    CreateTime timestamp not null default localtimestamp,
    OperateBy varchar(50),
    OperateTime timestamp
);

create table SubcontractOutDetail (
    Id bigserial primary key,
    OutFormId varchar(30) not null references SubcontractOutForm(Id) on delete cascade,
    ProductId varchar(30) not null,
    ProductCode varchar(50),
    Amount integer not null,
    SingleLossPrice numeric(18, 2) not null default 0,
    CreateBy varchar(50),
    CreateTime timestamp not null default localtimestamp
);

-- 分包退货单: Status 0 新建 1 已审核 2 已驳回 3 已出库
create table SubcontractBackToFactoryForm (
    Id varchar(30) primary key,
    SupplierId varchar(30) not null,
    HouseCode varchar(30) not null,
    OutFormId varchar(30),
    Status integer not null default 0,
    Remark varchar(500),
    CreateBy varchar(50) not null,
    CreateTime timestamp not null default localtimestamp,
    OperateBy varchar(50),
    OperateTime timestamp
);

create table SubcontractBackToFactoryDetail (
    Id bigserial primary key,
    BackToFactoryFormId varchar(30) not null references SubcontractBackToFactoryForm(Id),
    ProductId varchar(30) not null,
    ProductCode varchar(50),
    Amount integer not null
);

-- 委外入库计划: Status 0 新建 1 已排程 2 已完成
create table SubcontractInStorePlan (
    Id varchar(30) primary key,
    SupplierId varchar(30) not null,
    HouseCode varchar(30) not null,
    OutFormId varchar(30),
    Status integer not null default 0,
    PlanDate timestamp,
    Remark varchar(500),
    CreateBy varchar(50) not null,
    CreateTime timestamp not null default localtimestamp,
    OperateBy varchar(50),
    OperateTime timestamp
);

create table SubcontractInStorePlanDetail (
    Id bigserial primary key,
    InStorePlanId varchar(30) not null references SubcontractInStorePlan(Id),
    OutFormId varchar(30),
    OutProductId varchar(30),
    ProductId varchar(30) not null,
    ProductCode varchar(50),
    ProductBarId varchar(50),
    Amount integer not null
);

create table SubcontractInStoreForm (
    Id varchar(30) primary key,
    InStorePlanId varchar(30) references SubcontractInStorePlan(Id),
    OutFormId varchar(30),
    HouseCode varchar(30),
    CreateBy varchar(50),
    CreateTime timestamp not null default localtimestamp
);

create table SubcontractInStoreDetail (
    Id bigserial primary key,
    InStoreFormId varchar(30) not null references SubcontractInStoreForm(Id),
    InStorePlanId varchar(30),
    OutFormId varchar(30),
    OutProductId varchar(30),
    ProductId varchar(30) not null,
    ProductCode varchar(50),
    Amount integer not null,
    CreateBy varchar(50),
    CreateTime timestamp not null default localtimestamp
);

-- 单据明细之间的关联
create table SubcontractDetailRelation (
    Id bigserial primary key,
    FormId varchar(30) not null,
    DetailId bigint not null default 0,
    RelationFormId varchar(30) not null,
    RelationDetailId bigint not null default 0,
    Amount integer not null default 0
);

-- 供应商处库存: 已出库的出货 - 已出库的退货 - 已入库(按出货单的原料)
create view SubcontractStorage as
select SupplierId, HouseCode, ProductId, max(ProductCode) as ProductCode, sum(Amount)::integer as Amount
from (
    select f.SupplierId, f.HouseCode, d.ProductId, d.ProductCode, d.Amount
    from SubcontractOutForm f join SubcontractOutDetail d on d.OutFormId = f.Id where f.Status in (3, 4)
    union all
    select f.SupplierId, f.HouseCode, d.ProductId, d.ProductCode, -d.Amount
    from SubcontractBackToFactoryForm f join SubcontractBackToFactoryDetail d on d.BackToFactoryFormId = f.Id where f.Status = 3
    union all
    select o.SupplierId, o.HouseCode, d.OutProductId, null, -d.Amount
    from SubcontractInStoreDetail d join SubcontractOutForm o on o.Id = d.OutFormId
) s
group by SupplierId, HouseCode, ProductId;

-- 配送站(第三方配送公司): ParentID 为 0 是一级站点, 否则为其二级分站; 密码以 md5 保存
create table ExpressCompany (
    ExpressCompanyID serial primary key,
    ParentID integer not null default 0,
    CompanyName varchar(100) not null,
    CompanyAllName varchar(200),
    LinkName varchar(50),
    PostCode varchar(20),
    Tel varchar(50),
    Email varchar(100),
    Province varchar(50),
    City varchar(50),
    Address varchar(200),
    UserID varchar(50),
    PassWord varchar(50),
    Earnest numeric(18, 2) not null default 0,
    IsLikeWindGo boolean not null default false,
    IsDeleted boolean not null default false,
    CreateBy varchar(50),
    CreateTime timestamp not null default localtimestamp
);

-- 站点子账号
create table ExpressCompanySubUser (
    SubUserID serial primary key,
    ExpressCompanyID integer not null references ExpressCompany(ExpressCompanyID),
    UserName varchar(50) not null unique,
    PassWord varchar(50) not null,
    RealName varchar(50)
);

create table DMSLoginLog (
    ID serial primary key,
    UserID varchar(50),
    LoginIp varchar(50),
    Operation varchar(100),
    Success boolean not null,
    LogTime timestamp not null default localtimestamp
);

-- 地区与快递公司的配送时限(小时)
create table AreaExpress (
    AreaID varchar(30) not null,
    ExpressCompanyID integer not null,
    LimitTime integer not null,
    primary key (AreaID, ExpressCompanyID)
);

insert into ExpressCompany(ExpressCompanyID, CompanyName, CompanyAllName, Province, City, UserID, PassWord, Earnest, IsLikeWindGo) values
(1, '北京站', '北京第三方配送站', '北京', '北京', 'bjstation', md5('bj123'), 5000, false),
(2, '上海站', '上海第三方配送站', '上海', '上海', 'shstation', md5('sh123'), 3000, true),
(3, '风行快递', '风行快递有限公司', '广东', '广州', 'likewind', md5('lw123'), 0, true);
select setval('expresscompany_expresscompanyid_seq', 100);
insert into ExpressCompanySubUser(ExpressCompanyID, UserName, PassWord, RealName) values (1, 'bj_zhang', md5('zh123'), '张三');

-- 交第三方配送的订单: Status 见 StatusCode 'OrderThirdParty'(0 未处理 1 已接收 2 已配送 3 已拒收);
-- ReplaceType 0 普通 1 退货 2 换货; TransferStatus 见 'OrderThirdPartyTransfer'; CheckStatus 0 未筛选 1 筛选通过 2 筛选不通过
create table OrderThirdParty (
    ID serial primary key,
    FormCode bigint not null,
    OrigFormCode bigint not null default 0,
    DispatchNo varchar(50),
    ExpressCompanyID integer not null,
    SubExpressCompanyID integer not null default 0,
    DeliveryManID integer not null default 0,
    Status integer not null default 0,
    AcceptType varchar(20),
    ReplaceType integer not null default 0,
    HouseCode varchar(30),
    Province varchar(50),
    City varchar(50),
    Area varchar(50),
    Addressee varchar(50),
    Address varchar(200),
    Mobile varchar(50),
    ReceiveMoney numeric(18, 2) not null default 0,
    Freight numeric(18, 2) not null default 0,
    RejectReason varchar(100),
    ResortReason varchar(100),
    RejectReasonDesc varchar(500),
    ResortReasonDesc varchar(500),
    IsPrint boolean not null default false,
    PrintCount integer not null default 0,
    IsReject boolean not null default false,
    FinanceEnsure boolean not null default false,
    FinanceTime timestamp,
    InHouseStatus integer not null default 0,
    InHouseTime timestamp,
    CheckStatus integer not null default 0,
    TransferStatus integer not null default 0,
    TransferFromStation integer not null default 0,
    TransferToStation integer not null default 0,
    TransferReason varchar(200),
    TransferTime timestamp,
    SendTime timestamp,
    AcceptTime timestamp,
    AssignTime timestamp,
    DeliverTime timestamp,
    ReturnTime timestamp,
    CreateTime timestamp not null default localtimestamp
);
create index ix_OrderThirdParty_FormCode on OrderThirdParty(FormCode);

-- 第三方配送日志(操作日志与导入的物流动作)
create table OrderThirdPartyLog (
    LogID serial primary key,
    FormCode bigint not null,
    ExpressCompanyID integer not null default 0,
    Type integer not null default 0,
    StatusID integer,
    LogTxt varchar(2000),
    Operater varchar(50),
    IP varchar(50),
    LogTime timestamp not null default localtimestamp
);

-- 追加的配送单号
create table DispatchOrderMatch (
    ID serial primary key,
    FormCode bigint not null,
    DispatchNo varchar(50) not null,
    CreateBy varchar(50),
    Ip varchar(50),
    CreateTime timestamp not null default localtimestamp
);

-- 配送员
create table DeliveryMan (
    DeliveryManID serial primary key,
    ExpressCompanyID integer not null,
    DeliveryManName varchar(50) not null,
    Sex integer not null default 0,
    Tel varchar(50),
    Email varchar(100),
    Type integer not null default 0,
    IsDeleted boolean not null default false,
    CreateBy varchar(50),
    CreateTime timestamp not null default localtimestamp
);

-- 订单出站日统计: 明细与按收款方式的汇总
create table DMSPostedDailyDetail (
    PostDate date not null,
    ExpressCompanyID integer not null,
    FormCode bigint not null,
    AcceptType varchar(20),
    ReceiveMoney numeric(18, 2) not null,
    Freight numeric(18, 2) not null
);

create table DMSPostedDailySum (
    ID serial primary key,
    PostDate date not null,
    ExpressCompanyID integer not null,
    AcceptType varchar(20),
    OrderCount integer not null,
    ReceiveMoney numeric(18, 2) not null,
    Freight numeric(18, 2) not null,
    FinanceEnsure boolean not null default false
);

-- 站点订单查验
create table OrderThirdPartyStationCheck (
    ID serial primary key,
    FormCode bigint not null,
    StationID integer not null,
    AcceptType varchar(20),
    Status varchar(20),
    Remark varchar(200),
    CreateMan varchar(50),
    CreateTime timestamp not null default localtimestamp
);

insert into StatusCode(CodeType, Code, CodeName) values
('OrderThirdPartyTransfer', 8, '转站申请中'),
('OrderThirdPartyTransfer', 9, '转站中'),
('OrderThirdPartyTransfer', 10, '同意接收'),
('DMSReplaceType', 0, '普通'),
('DMSReplaceType', 1, '退货'),
('DMSReplaceType', 2, '换货'),
('DMSOrderStatus', 0, '未处理'),
('DMSOrderStatus', 1, '未处理'),
('DMSOrderStatus', 2, '已接收'),
('DMSOrderStatus', 3, '已配送'),
('DMSOrderStatus', 4, '已拒收');

-- 未发货退回的订单: Status 见 StatusCode 'OrderNoSendBack'
create table OrderNoSendBack (
    FormCode bigint primary key,
    Status integer not null default 0,
    RemarkLog varchar(500),
    RemarkHouse varchar(500),
    BackLoger varchar(50),
    InnHouser varchar(50),
    ServiceMan varchar(50),
    BackTime timestamp,
    InHouseTime timestamp,
    ServiceTime timestamp
);

insert into StatusCode(CodeType, Code, CodeName) values
('OrderNoSendBack', 0, '待入库'),
('OrderNoSendBack', 1, '已入库'),
('OrderNoSendBack', 2, '已处理');
