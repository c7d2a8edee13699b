-- 客服工单、邮件、营销

-- 客服部门与人员
create table CSDept (
    DeptNo varchar(20) primary key,
    DeptName varchar(50) not null,
    Manager varchar(20),
    IsMailDept boolean not null default false
);

create table CSEmployee (
    EmployeeNo varchar(20) primary key,
    Name varchar(50) not null,
    DeptNo varchar(20),
    Email varchar(100),
    OnJob boolean not null default true
);

-- 部门小组及组员
create table CSDeptGroup (
    GroupNo varchar(20) primary key,
    GroupName varchar(50) not null,
    DeptNo varchar(20)
);

create table CSDeptGroupEmployee (
    EmployeeNo varchar(20) primary key,
    GroupNo varchar(20) not null,
    CreatorID varchar(20),
    CreateTime timestamp not null default localtimestamp,
    UpdatorID varchar(20),
    UpdateTime timestamp,
    IsDelete boolean not null default false
);

-- 工单类别
create table OrderTaskCategory (
    CategoryID serial primary key,
    CategoryName varchar(100) not null,
    Description varchar(500),
    ParentID integer not null default 0,
    Template text
);

-- 工单
create table OrderTask (
    TaskID bigserial primary key,
    CategoryID integer,
    Title varchar(200),
    Title1 varchar(200),
    FormCode bigint not null default 0,
    Problem text,
    Level integer not null default 1,
    ToDept varchar(20),
    InputMan varchar(20),
    CreateTime timestamp not null default localtimestamp,
    CurrentExecutor varchar(20),
    Distributor varchar(20),
    DistributeTime timestamp,
    LastHandleTime timestamp,
    OffTime timestamp,
    Advice text,
    TaskStatus integer not null default 0,
    ContactWay integer not null default 0,
    OrderType integer not null default 0,
    UpwardType smallint,
    UserName varchar(50),
    TrueName varchar(50),
    Address varchar(200),
    Phone varchar(50),
    CallPhone varchar(50),
    SalesType smallint,
    Sex smallint,
    Email varchar(100),
    TypeId integer not null default 0,
    BackCount integer not null default 0,
    ExeCount integer not null default 0,
    ReplyCount integer not null default 0,
    IsTrace integer not null default 0,
    TraceTime timestamp,
    TraceComment varchar(500),
    TraceResult varchar(500),
    CloseTime timestamp
);

create table OrderTaskLog (
    LogID bigserial primary key,
    TaskID bigint not null,
    Operator varchar(20),
    OperTime timestamp not null default localtimestamp,
    Action varchar(500),
    Comment text,
    IP varchar(50)
);

-- 工单商品回报
create table OrderTaskProductSuggest (
    ID serial primary key,
    TaskID bigint not null,
    ProductCode varchar(50),
    ProductName varchar(100),
    SuitId varchar(50),
    SuitName varchar(100),
    Size varchar(50),
    Remark varchar(500)
);

-- 工单列表视图
create view vOrderTask as
select t.*, c.CategoryName, s.CodeName as StatusName, d.DeptName,
       e.Name as ExecutorName, e.Email as ExecutorMail, i.Name as CreatorName, ds.Email as DistributorMail, x.CodeName as TypeName
from OrderTask t
left join StatusCode x on x.CodeType = 'ExceptionalOrderType' and x.Code = t.TypeId
left join OrderTaskCategory c on c.CategoryID = t.CategoryID
left join StatusCode s on s.CodeType = 'TaskStatus' and s.Code = t.TaskStatus
left join CSDept d on d.DeptNo = t.ToDept
left join CSEmployee e on e.EmployeeNo = t.CurrentExecutor
left join CSEmployee i on i.EmployeeNo = t.InputMan
left join CSEmployee ds on ds.EmployeeNo = t.Distributor;

-- 收件箱
create table MailReceive (
    MailID serial primary key,
    MailTo varchar(100),
    MailFrom varchar(100),
    Subject varchar(500),
    SendDate timestamp,
    BodyText text,
    MailStatus integer not null default 0,
    MailType integer not null default 0,
    CreatePerson varchar(20),
    CreateTime timestamp not null default localtimestamp,
    MessageID varchar(200),
    HandledPerson varchar(20),
    HandledTime timestamp,
    AllocatePerson varchar(20),
    AllocatePersonName varchar(50),
    AllocateTime timestamp,
    IsDelete boolean not null default false
);

create table MailReceiveAttach (
    FileID serial primary key,
    MailID integer not null,
    FileSavedName varchar(200),
    FileName varchar(200),
    FileDirectory varchar(500),
    FileExt varchar(20),
    UserCode varchar(20),
    CreateTime timestamp not null default localtimestamp
);

create table MailLog (
    LogID serial primary key,
    MailID integer not null,
    MailSendID integer,
    Action varchar(50),
    UserCode varchar(20),
    UserName varchar(50),
    LogTime timestamp not null default localtimestamp
);

create table MailSend (
    MailSendID serial primary key,
    MailID integer not null default 0,
    MailFrom varchar(100),
    MailFromName varchar(50),
    MailTo varchar(500),
    Subject varchar(500),
    BodyText text,
    CustomerType varchar(20),
    TemplateID integer,
    TaskID integer,
    CreatePerson varchar(20),
    CreateTime timestamp not null default localtimestamp,
    Bcc varchar(500),
    BccBodyText text,
    MailStatus integer not null default 0,
    IsDelete boolean not null default false
);

create table MailSetting (
    SettingID serial primary key,
    Pop3Server varchar(100),
    SmtpServer varchar(100),
    UserCode varchar(100),
    Password varchar(100),
    MailFrom varchar(100),
    MailFromName varchar(50),
    MailCount integer
);

create table MailTemplateType (
    CategoryID serial primary key,
    CategoryName varchar(100) not null,
    Desp varchar(500),
    ParentID integer not null default 0
);

create table MailTemplate (
    TemplateID serial primary key,
    TemplateName varchar(100) not null,
    TemplateContent text,
    CategoryID integer
);

-- 礼品卡批次及卡
create table GiftCardBatch (
    BatchID serial primary key,
    CardBatchID varchar(50) not null,
    CardSum numeric(18,2) not null,
    CardType varchar(20),
    CardNumber integer not null,
    BeginTime timestamp,
    EndTime timestamp,
    NeedSum numeric(18,2),
    UserType varchar(20),
    IsMulti varchar(10),
    AllowExp varchar(10),
    AllowSpe varchar(10),
    AllowTrans varchar(10),
    Accounting integer,
    DeptNO varchar(20),
    NeedCommission varchar(10),
    Applicant varchar(50),
    Remarks varchar(500),
    CreatePerson varchar(20),
    CreateTime timestamp not null default localtimestamp,
    Memo varchar(500),
    IsImport boolean not null default false
);

create table BatchGiftCard (
    CardID varchar(50) primary key,
    BatchID integer not null
);

-- 媒介
create table XMedia (
    AutoID serial primary key,
    MediaCode varchar(50) not null,
    MediaName varchar(100) not null,
    PegCode varchar(50),
    IsExpire boolean not null default false,
    Source varchar(50)
);

create table XMediaURL (
    AutoID integer primary key,
    URL varchar(500),
    Name varchar(100),
    Title varchar(200)
);

-- 活动及其规则
create table Campaign (
    CampaignId serial primary key,
    Name varchar(100) not null,
    Description varchar(500),
    DeptNo varchar(20),
    StartTime timestamp,
    EndTime timestamp,
    Amount numeric(18,2) not null default 0,
    CreateBy varchar(20),
    CreateTime timestamp not null default localtimestamp
);

create table CampaignRole (
    CampaignRoleId serial primary key,
    CampaignId integer not null,
    CanExchange boolean not null default true,
    CanInvoice boolean not null default true,
    CanUseGiftCard boolean not null default true,
    CanReject boolean not null default true,
    CanReturn boolean not null default true,
    Enable boolean not null default true,
    FinancePaymentTypeID integer,
    PaymentTypeID integer,
    IsNeedAddresseeStep boolean not null default true,
    IsNeedOrderDetailsStep boolean not null default true,
    IsNeedPaymentStep boolean not null default true,
    IsNeedReceiveTimeStep boolean not null default true,
    IsNeedTransferStep boolean not null default true,
    IsShowInWeb boolean not null default true,
    IsTransferPriceFree boolean not null default false,
    IsUnChangeblePayment boolean not null default false,
    PaymentStyle integer not null default 0,
    ProductEditStyle integer not null default 0,
    PointProportion numeric(18,4) not null default 0,
    PointsJoinNeeded integer not null default 0,
    CreateBy varchar(20),
    CreateTime timestamp not null default localtimestamp
);

create table OrderCampaign (
    OrderId bigint primary key,
    CampaignId integer not null,
    Amount numeric(18,2) not null default 0,
    CreateBy varchar(20),
    CreateTime timestamp not null default localtimestamp
);

insert into StatusCode(CodeType, Code, CodeName) values
('TaskStatus', 0, '新建'),
('TaskStatus', 1, '已分配'),
('TaskStatus', 2, '执行中'),
('TaskStatus', 3, '已处理'),
('TaskStatus', 4, '已解决'),
('MailStatus', 0, '未处理'),
('MailStatus', 1, '已分配'),
('MailStatus', 2, '已回复'),
('MailSendStatus', 0, '已发送'),
('MailSendStatus', 1, '发送失败'),
('ExceptionalOrderType', 1, '缺货'),
('ExceptionalOrderType', 2, '物流超时'),
('ExceptionalOrderType', 3, '地址错误'),
('ExceptionalOrderType', 4, '支付异常');

insert into Config(ConfigID, ConfigValue) values
('MailSmtpServer', 'localhost'),
('MailSmtpPort', '25'),
('MailPickupDirectory', ''),
('SystemMailFrom', 'erp@selnotec.com'),
('XMediaURL', 'http://www.selnotec.com/?source='),
('ExceptionalOrderDept', 'ST01');

insert into CSDept(DeptNo, DeptName, Manager, IsMailDept) values
('CS01', '客服部', 'E001', true),
('CS02', '维权中心', 'E003', true),
('ST01', '仓储部', null, false);

insert into CSEmployee(EmployeeNo, Name, DeptNo, Email, OnJob) values
('E001', '张客服', 'CS01', 'zhang@selnotec.com', true),
('E002', '李客服', 'CS01', 'li@selnotec.com', true),
('E003', '王维权', 'CS02', 'wang@selnotec.com', true),
('E004', '赵离职', 'CS01', null, false),
('E005', '钱仓管', 'ST01', 'qian@selnotec.com', true);

insert into CSDeptGroup(GroupNo, GroupName, DeptNo) values
('G01', '电话销售组', 'CS01'),
('G02', '在线客服组', 'CS01'),
('G03', '维权组', 'CS02');

insert into XMedia(AutoID, MediaCode, MediaName, PegCode, IsExpire, Source) values
(86, 'TB01', '淘宝B2C', 'taobaob2c', false, '淘宝'),
(89, 'TB02', '淘宝集市店', 'taobaoc2c', false, '淘宝'),
(90, 'BD01', '百度推广', 'baidu', true, '搜索');
select setval('xmedia_autoid_seq', 100);

insert into Campaign(CampaignId, Name, Description, DeptNo, StartTime, EndTime, Amount, CreateBy) values
(1, '新年活动', '新年满额赠礼', 'CS01', '2026-01-01', '2026-01-31', 10000, 'E001'),
(2, '积分兑换', '积分兑换商品', 'CS02', null, null, 500, 'E003');
select setval('campaign_campaignid_seq', 10);

insert into CampaignRole(CampaignId, CanExchange, CanInvoice, CanReturn, FinancePaymentTypeID, PaymentTypeID, IsNeedPaymentStep, PaymentStyle, ProductEditStyle, PointProportion, PointsJoinNeeded, CreateBy) values
(1, true, true, true, 11, 1, true, 0, 0, 0, 0, 'E001'),
(2, false, false, false, 12, 5, false, 2, 1, 0.5, 200, 'E003');
