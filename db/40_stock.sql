-- 仓储: 库房, 库存, 货位, 调拨/其它出入库/领借用/库存调整单据

-- 库房: HouseType 0 整库 1 零库 2 低价库 3 原料库 4 样衣库; 前两位为城市(物理仓)代码
create table Storehouse (
    HouseCode varchar(10) primary key,
    ParentNo varchar(10) not null default '',
    HouseType smallint not null default 0,
    HouseName varchar(50) not null,
    Address varchar(200) not null default '',
    Postalcode varchar(10) not null default '',
    Manager varchar(50) not null default '',
    Phone varchar(50) not null default '',
    Fax varchar(50) not null default '',
    Email varchar(100) not null default '',
    IsCancelled boolean not null default false
);

-- 库房管理权限
create table StorehouseManager (
    EmployeeNo varchar(20) not null,
    HouseCode varchar(10) not null references Storehouse(HouseCode) on delete cascade,
    primary key (EmployeeNo, HouseCode)
);

-- 物理仓
create table StockDistrict (
    DistrictCode varchar(10) primary key,
    DistrictName varchar(50) not null
);

-- 单据流水号: 前缀+库房+日期 每天从 1 起
create table VoucherSerialNumber (
    NumberPrefix varchar(10) not null,
    HouseCode varchar(10) not null,
    SerialDate date not null,
    LastNumber integer not null,
    primary key (NumberPrefix, HouseCode, SerialDate)
);

create or replace function VoucherSerialNumber_Get(p_prefix varchar, p_house varchar, p_length integer) returns varchar language sql as $$
    insert into VoucherSerialNumber(NumberPrefix, HouseCode, SerialDate, LastNumber) values (p_prefix, p_house, current_date, 1)
    on conflict (NumberPrefix, HouseCode, SerialDate) do update set LastNumber = VoucherSerialNumber.LastNumber + 1
    returning p_prefix || p_house || to_char(SerialDate, 'YYMMDD') || lpad(LastNumber::text, p_length, '0')
$$;

-- 库存: ProductCode 为 SKU(货品全编码)
create table Storage (
    HouseCode varchar(10) not null,
    ProductCode varchar(30) not null,
    ProductName varchar(100) not null default '',
    Unit varchar(10) not null default '件',
    Size varchar(20) not null default '',
    Quality integer not null default 0,
    QualityPos varchar(20) not null default '',
    Broken integer not null default 0,
    BrokenPos varchar(20) not null default '',
    ForOrder integer not null default 0,
    OnWay integer not null default 0,
    BrokenOnWay integer not null default 0,
    Unrepaired integer not null default 0,
    LowerLimit integer not null default 0,
    BoxCapability integer not null default 0,
    IsRedeploy integer not null default 0,
    primary key (HouseCode, ProductCode)
);

-- 订单占用的库存
create table StorageOccupy (
    HouseCode varchar(10) not null,
    ProductCode varchar(30) not null,
    OrderID bigint not null,
    LineID bigint not null,
    Amount integer not null,
    OccupyTime timestamp not null default localtimestamp,
    primary key (HouseCode, LineID)
);

-- 包装箱及订单出库用箱
create table PackageBox (
    BoxCode varchar(10) primary key,
    BoxName varchar(50) not null unique
);

create table OrderBoxConsume (
    ID serial primary key,
    OrderID bigint not null,
    HouseCode varchar(10) not null,
    BoxCode varchar(10) not null references PackageBox(BoxCode),
    Amount integer not null default 1,
    OutTime timestamp not null default localtimestamp
);

-- 直发城市
create table DirectSendHouse (
    AreaID varchar(20) not null,
    HouseCode varchar(10) not null references Storehouse(HouseCode) on delete cascade,
    Sort integer not null default 0,
    primary key (AreaID, HouseCode)
);

-- 货位: LocationType 0 整货位 1 零货位; Locked 不能移入移出
create table Location (
    LocationNo varchar(20) primary key,
    HouseCode varchar(10) not null references Storehouse(HouseCode),
    DistrictCode varchar(10) not null,
    BelongTo varchar(20) not null default '',
    LocationType integer not null default 0,
    Locked boolean not null default false
);

create table LocationStorage (
    LocationNo varchar(20) not null references Location(LocationNo),
    ProductCode varchar(30) not null,
    Amount integer not null default 0,
    primary key (LocationNo, ProductCode)
);

create table LocationMoveLog (
    ID serial primary key,
    ProductCode varchar(30) not null,
    LocationOut varchar(20) not null,
    LocationOutAmount integer not null,
    LocationOutBelongTo varchar(20) not null default '',
    LocationIn varchar(20) not null,
    LocationInAmount integer not null,
    LocationInBelongTo varchar(20) not null default '',
    MoveAmount integer not null,
    MoveMan varchar(50) not null,
    DistrictCode varchar(10) not null default '',
    MoveTime timestamp not null default localtimestamp
);

-- 货位移库: 1 完成 0 仅校验通过 -1 移入货位不存在 -2 移出货位不存在 -3 移出货位无此商品 -4 数量不足 -6 不同城市 -7 货位锁定
create or replace function Location_Move(p_real boolean, p_product varchar, p_in varchar, p_out varchar, p_amount integer, p_man varchar) returns integer language plpgsql as $$
declare
    lin Location%rowtype;
    lout Location%rowtype;
    have integer;
    inHave integer;
begin
    select * into lin from Location where LocationNo = p_in;
    if not found then return -1; end if;
    select * into lout from Location where LocationNo = p_out;
    if not found then return -2; end if;
    select Amount into have from LocationStorage where LocationNo = p_out and ProductCode = p_product;
    if not found or have <= 0 then return -3; end if;
    if p_amount is null then p_amount := have; end if;
    if have < p_amount then return -4; end if;
    if lin.DistrictCode <> lout.DistrictCode then return -6; end if;
    if lin.Locked or lout.Locked or p_in = p_out or p_amount <= 0 then return -7; end if;
    if not p_real then return 0; end if;
    update LocationStorage set Amount = Amount - p_amount where LocationNo = p_out and ProductCode = p_product;
    insert into LocationStorage(LocationNo, ProductCode, Amount) values (p_in, p_product, p_amount)
    on conflict (LocationNo, ProductCode) do update set Amount = LocationStorage.Amount + p_amount;
    select Amount into inHave from LocationStorage where LocationNo = p_in and ProductCode = p_product;
    insert into LocationMoveLog(ProductCode, LocationOut, LocationOutAmount, LocationOutBelongTo, LocationIn, LocationInAmount, LocationInBelongTo, MoveAmount, MoveMan, DistrictCode)
    values (p_product, p_out, have - p_amount, lout.BelongTo, p_in, inHave, lin.BelongTo, p_amount, p_man, lin.DistrictCode);
    return 1;
end $$;

-- 拣货异常(缺货单)
create table PickingException (
    ID serial primary key,
    FormCode bigint not null,
    ProductCode varchar(30) not null,
    Status varchar(20) not null,
    CreateBy varchar(50) not null,
    CreateTime timestamp not null default localtimestamp,
    UpdateBy varchar(50) not null default '',
    UpdateTime timestamp,
    IsHandled boolean not null default false,
    HandlerUserID varchar(50),
    HandleTime timestamp
);

-- 调拨单: Status -1 取消 0 制单 1 经理审核 2 已出库 3 在途 4 已收货 5 已入库
--         RedeployType 0 主动 1 进货分发 2 订单需求 3 整->零自动 4 整->零手动 5 零->整手动
create table Redeploy (
    RedeployCode varchar(30) primary key,
    RedeployType integer not null default 0,
    RedeployTime timestamp,
    FromWhere varchar(10) not null,
    ToWhere varchar(10) not null,
    Remark varchar(200) not null default '',
    Status integer not null default 0,
    Maker varchar(50) not null default '',
    Manager varchar(50) not null default '',
    HouseAdmin varchar(50) not null default '',
    ByPeople varchar(50) not null default '',
    MakeTime timestamp not null default localtimestamp,
    PassTime timestamp,
    ConfirmTime timestamp,
    SendMan varchar(50) not null default '',
    SendTime timestamp,
    ReceiveMan varchar(50) not null default '',
    ReceiveTime timestamp,
    ExpressNote varchar(50) not null default '',
    DistrictCode varchar(10) not null default '',
    PrintCount integer not null default 0,
    DownMan varchar(50) not null default '',
    DownTime timestamp,
    DeleteReason varchar(200) not null default '',
    CancelBy varchar(50) not null default ''
);

create table RedeployDetail (
    RedeployCode varchar(30) not null references Redeploy(RedeployCode),
    ProductCode varchar(30) not null,
    ProductName varchar(100) not null default '',
    Unit varchar(10) not null default '',
    Size varchar(20) not null default '',
    Quality integer not null default 0,
    Broken integer not null default 0,
    LocationNo varchar(20) not null default '',
    LocationNoNew varchar(20) not null default '',
    UpQuantity integer not null default 0,
    primary key (RedeployCode, ProductCode)
);

create or replace function Redeploy_Add(p_time timestamp, p_from varchar, p_to varchar, p_remark varchar, p_maker varchar, p_by varchar, p_status integer) returns varchar language sql as $$
    insert into Redeploy(RedeployCode, RedeployTime, FromWhere, ToWhere, Remark, Maker, ByPeople, Status)
    values (VoucherSerialNumber_Get('DB', p_from, 4), p_time, p_from, p_to, coalesce(p_remark, ''), coalesce(p_maker, ''), coalesce(p_by, ''), p_status)
    returning RedeployCode
$$;

-- 调拨明细: 1 成功 0 调出库库存不足; 带回调出库可用正品和残品
create or replace function RedeployDetail_Add(p_code varchar, p_product varchar, p_name varchar, p_unit varchar, p_size varchar, p_quality integer, p_broken integer,
    out result integer, out curQuality integer, out curBroken integer) language plpgsql as $$
begin
    select coalesce(s.ForOrder, 0), coalesce(s.Broken, 0) into curQuality, curBroken
    from Redeploy r left join Storage s on s.HouseCode = r.FromWhere and s.ProductCode = p_product where r.RedeployCode = p_code;
    if curQuality is null or curQuality < p_quality or curBroken < p_broken then
        result := 0;
        return;
    end if;
    insert into RedeployDetail(RedeployCode, ProductCode, ProductName, Unit, Size, Quality, Broken)
    values (p_code, p_product, coalesce(p_name, ''), coalesce(p_unit, ''), coalesce(p_size, ''), p_quality, p_broken)
    on conflict (RedeployCode, ProductCode) do update set Quality = excluded.Quality, Broken = excluded.Broken;
    result := 1;
end $$;

-- 调出: 扣调出库库存, 记调入库在途; 状态不在 p_from_status 内或库存不足返回 false
create or replace function Redeploy_Out(p_code varchar, p_admin varchar, p_from_status integer[]) returns boolean language plpgsql as $$
declare
    r Redeploy%rowtype;
begin
    select * into r from Redeploy where RedeployCode = p_code for update;
    if not found or not (r.Status = any(p_from_status)) then return false; end if;
    if exists (select 1 from RedeployDetail d left join Storage s on s.HouseCode = r.FromWhere and s.ProductCode = d.ProductCode
               where d.RedeployCode = p_code and (s.ProductCode is null or s.Quality < d.Quality or s.ForOrder < d.Quality or s.Broken < d.Broken)) then
        return false;
    end if;
    update Storage s set Quality = s.Quality - d.Quality, ForOrder = s.ForOrder - d.Quality, Broken = s.Broken - d.Broken
    from RedeployDetail d where d.RedeployCode = p_code and s.HouseCode = r.FromWhere and s.ProductCode = d.ProductCode;
    insert into Storage(HouseCode, ProductCode, ProductName, Unit, Size, OnWay, BrokenOnWay)
    select r.ToWhere, d.ProductCode, d.ProductName, d.Unit, d.Size, d.Quality, d.Broken from RedeployDetail d where d.RedeployCode = p_code
    on conflict (HouseCode, ProductCode) do update set OnWay = Storage.OnWay + excluded.OnWay, BrokenOnWay = Storage.BrokenOnWay + excluded.BrokenOnWay;
    update Redeploy set Status = 2, HouseAdmin = p_admin, ConfirmTime = localtimestamp where RedeployCode = p_code;
    return true;
end $$;

-- 调入: 在途转为库存
create or replace function Redeploy_In(p_code varchar, p_admin varchar, p_by varchar, p_remark varchar) returns boolean language plpgsql as $$
declare
    r Redeploy%rowtype;
begin
    select * into r from Redeploy where RedeployCode = p_code for update;
    if not found or r.Status not in (2, 3, 4) then return false; end if;
    update Storage s set Quality = s.Quality + d.Quality, ForOrder = s.ForOrder + d.Quality, Broken = s.Broken + d.Broken,
        OnWay = s.OnWay - d.Quality, BrokenOnWay = s.BrokenOnWay - d.Broken
    from RedeployDetail d where d.RedeployCode = p_code and s.HouseCode = r.ToWhere and s.ProductCode = d.ProductCode;
    update Redeploy set Status = 5, HouseAdmin = coalesce(p_admin, HouseAdmin), ByPeople = coalesce(p_by, ByPeople),
        Remark = coalesce(p_remark, Remark), ReceiveTime = coalesce(ReceiveTime, localtimestamp) where RedeployCode = p_code;
    return true;
end $$;

-- 按进货单分发: 新调拨单(进货库 -> 目的库), 数量为进货正品数 * 百分比
create or replace function Redeploy_AddByPurchase(p_purchase varchar, p_to varchar, p_percentage numeric, p_maker varchar) returns varchar language plpgsql as $$
declare
    v_from varchar;
    v_code varchar;
begin
    select HouseCode into v_from from Purchase where PurchaseCode = p_purchase;
    if v_from is null then return ''; end if;
    v_code := Redeploy_Add(localtimestamp, v_from, p_to, '进货单' || p_purchase, p_maker, '', 0);
    update Redeploy set RedeployType = 1 where RedeployCode = v_code;
    insert into RedeployDetail(RedeployCode, ProductCode, ProductName, Unit, Size, Quality)
    select v_code, ProductCode, ProductName, Unit, Size, trunc(Quality * p_percentage)::integer
    from PurchaseDetail where PurchaseCode = p_purchase and trunc(Quality * p_percentage) > 0;
    return v_code;
end $$;

-- 逐个提交: index 0 且 ifDelete = 1 时先清空原明细; 1 成功 -1 单据不存在或不可改 -2 调出库库存不足
create or replace function Redeploy_InsertOne(p_index integer, p_code varchar, p_product varchar, p_quality integer, p_staff varchar, p_location varchar, p_delete integer) returns integer language plpgsql as $$
declare
    r Redeploy%rowtype;
    s Storage%rowtype;
begin
    select * into r from Redeploy where RedeployCode = p_code;
    if not found or r.Status not in (0, 1) then return -1; end if;
    select * into s from Storage where HouseCode = r.FromWhere and ProductCode = p_product;
    if not found or s.ForOrder < p_quality then return -2; end if;
    if p_index = 0 and p_delete = 1 then
        delete from RedeployDetail where RedeployCode = p_code;
    end if;
    insert into RedeployDetail(RedeployCode, ProductCode, ProductName, Unit, Size, Quality, LocationNo)
    values (p_code, p_product, s.ProductName, s.Unit, s.Size, p_quality, coalesce(nullif(p_location, ''), s.QualityPos))
    on conflict (RedeployCode, ProductCode) do update set Quality = excluded.Quality, LocationNo = excluded.LocationNo;
    update Redeploy set ByPeople = p_staff where RedeployCode = p_code;
    return 1;
end $$;

-- 出库前修改调拨数量: 1 成功 -1 无此明细 -2 调出库库存不足 -3 调拨类型不符
create or replace function Redeploy_QualityModify(p_type integer, p_code varchar, p_product varchar, p_quality integer, p_location varchar, p_location_new varchar, p_oper varchar) returns integer language plpgsql as $$
declare
    r Redeploy%rowtype;
    have integer;
begin
    select * into r from Redeploy where RedeployCode = p_code;
    if not found or not exists (select 1 from RedeployDetail where RedeployCode = p_code and ProductCode = p_product) then return -1; end if;
    if r.RedeployType <> p_type then return -3; end if;
    select ForOrder into have from Storage where HouseCode = r.FromWhere and ProductCode = p_product;
    if coalesce(have, 0) < p_quality then return -2; end if;
    update RedeployDetail set Quality = p_quality, LocationNo = p_location, LocationNoNew = p_location_new where RedeployCode = p_code and ProductCode = p_product;
    update Redeploy set HouseAdmin = p_oper where RedeployCode = p_code;
    return 1;
end $$;

-- 其它出入库单类型: IOFlag 1 入库 -1 出库; HouseType 为空时所有库房可见; NeedForOrder 须指定负责人
create table OtherType (
    TypeID integer primary key,
    TypeName varchar(50) not null,
    IOFlag integer not null,
    HouseType smallint,
    NeedForOrder boolean not null default false
);

-- 其它出入库单: Status 0 制单 1 已审核 2 已执行 -1 取消
create table OtherForm (
    OtherCode varchar(30) primary key,
    HouseCode varchar(10) not null,
    TypeID integer not null references OtherType(TypeID),
    ForOrder varchar(50) not null default '',
    Maker varchar(50) not null,
    CreateTime timestamp not null default localtimestamp,
    Auditer varchar(50) not null default '',
    AuditTime timestamp,
    Executer varchar(50) not null default '',
    ExecuteTime timestamp,
    Remark varchar(200) not null default '',
    Status integer not null default 0
);

-- ProductType 0 其它 1 正品 2 报损 3 待维修 4 维修中
create table OtherFormDetail (
    OtherCode varchar(30) not null references OtherForm(OtherCode),
    ProductCode varchar(30) not null,
    ProductName varchar(100) not null default '',
    Size varchar(20) not null default '',
    Amount integer not null,
    ProductType integer not null default 1,
    primary key (OtherCode, ProductCode, ProductType)
);

-- 建单: -6 无明细 -5 未指定负责人 -4 数量不对 -3 商品不存在 -2 库存不足 -1 库房不存在 1 成功
create or replace function OtherForm_Create(p_house varchar, p_type integer, p_for_order varchar, p_maker varchar, p_remark varchar,
    p_products text[], p_names text[], p_sizes text[], p_amounts integer[], p_types integer[], out result integer, out code varchar) language plpgsql as $$
declare
    t OtherType%rowtype;
    k integer;
begin
    code := '';
    if not exists (select 1 from Storehouse where HouseCode = p_house) then result := -1; return; end if;
    if coalesce(array_length(p_products, 1), 0) = 0 then result := -6; return; end if;
    select * into t from OtherType where TypeID = p_type;
    if t.NeedForOrder and coalesce(p_for_order, '') = '' then result := -5; return; end if;
    for k in 1 .. array_length(p_products, 1) loop
        if p_amounts[k] <= 0 then result := -4; return; end if;
        if t.IOFlag < 0 then
            if not exists (select 1 from Storage where HouseCode = p_house and ProductCode = p_products[k]) then result := -3; return; end if;
            if exists (select 1 from Storage where HouseCode = p_house and ProductCode = p_products[k]
                       and (case when p_types[k] = 2 then Broken when p_types[k] in (3, 4) then Unrepaired else ForOrder end) < p_amounts[k]) then
                result := -2; return;
            end if;
        end if;
    end loop;
    code := VoucherSerialNumber_Get('QT', p_house, 4);
    insert into OtherForm(OtherCode, HouseCode, TypeID, ForOrder, Maker, Remark) values (code, p_house, p_type, coalesce(p_for_order, ''), p_maker, coalesce(p_remark, ''));
    insert into OtherFormDetail(OtherCode, ProductCode, ProductName, Size, Amount, ProductType)
    select code, p_products[i], coalesce(p_names[i], ''), coalesce(p_sizes[i], ''), p_amounts[i], p_types[i] from generate_subscripts(p_products, 1) i;
    result := 1;
end $$;

-- 执行: -2 库存不足 -1 库房不存在 0 未审核 1 成功
create or replace function OtherForm_Execute(p_code varchar, p_executer varchar) returns integer language plpgsql as $$
declare
    f OtherForm%rowtype;
    flag integer;
begin
    select * into f from OtherForm where OtherCode = p_code for update;
    if not found or f.Status <> 1 then return 0; end if;
    if not exists (select 1 from Storehouse where HouseCode = f.HouseCode) then return -1; end if;
    select IOFlag into flag from OtherType where TypeID = f.TypeID;
    insert into Storage(HouseCode, ProductCode, ProductName, Size)
    select f.HouseCode, ProductCode, max(ProductName), max(Size) from OtherFormDetail where OtherCode = p_code group by ProductCode
    on conflict (HouseCode, ProductCode) do nothing;
    update Storage s set
        Quality = s.Quality + flag * d.Good, ForOrder = s.ForOrder + flag * d.Good,
        Broken = s.Broken + flag * d.Bad, Unrepaired = s.Unrepaired + flag * d.Repair
    from (select ProductCode,
                 sum(case when ProductType in (0, 1) then Amount else 0 end) Good,
                 sum(case when ProductType = 2 then Amount else 0 end) Bad,
                 sum(case when ProductType in (3, 4) then Amount else 0 end) Repair
          from OtherFormDetail where OtherCode = p_code group by ProductCode) d
    where s.HouseCode = f.HouseCode and s.ProductCode = d.ProductCode;
    if exists (select 1 from Storage where HouseCode = f.HouseCode and (Quality < 0 or ForOrder < 0 or Broken < 0 or Unrepaired < 0)) then
        raise exception using errcode = 'P0002';
    end if;
    update OtherForm set Status = 2, Executer = p_executer, ExecuteTime = localtimestamp where OtherCode = p_code;
    return 1;
exception when sqlstate 'P0002' then
    return -2;
end $$;

-- 领借用还单: FormType 0 领用 1 借用 2 还回; Status -1 取消 0 未审核 1 已审核未出库 2 已出库未还清 3 已完成
create table LoanForm (
    FormCode varchar(30) primary key,
    FormType integer not null,
    HouseCode varchar(10) not null,
    Borrower varchar(50) not null,
    Remark varchar(200) not null default '',
    Maker varchar(50) not null default '',
    CreateTime timestamp not null default localtimestamp,
    Cashier varchar(50) not null default '',
    PassTime timestamp,
    HouseAdmin varchar(50) not null default '',
    AuditTime timestamp,
    Status integer not null default 0,
    Addressee varchar(50) not null default '',
    AddresseePhone varchar(50) not null default '',
    Address varchar(200) not null default '',
    PostalCode varchar(10) not null default '',
    RelFormCode varchar(30) not null default '',
    DeptNo varchar(20) not null default '',
    PurposeNo varchar(20) not null default '',
    ProductTypeId integer not null default 0,
    PickStatus integer not null default 0,
    Canceller varchar(50) not null default ''
);

create table LoanDetail (
    FormCode varchar(30) not null references LoanForm(FormCode),
    ProductCode varchar(30) not null,
    ProductName varchar(100) not null default '',
    Unit varchar(10) not null default '',
    Amount integer not null,
    Broken integer not null default 0,
    Size varchar(20) not null default '',
    Remark varchar(200) not null default '',
    Price numeric(18, 2) not null default 0,
    ReturnAmount integer not null default 0,
    ReturnBroken integer not null default 0,
    primary key (FormCode, ProductCode)
);

-- 仓储出库: 返回第一个库存不足的商品, 无则扣库存并置为已出库
create or replace function LoanForm_OutStock(p_code varchar, p_admin varchar) returns varchar language plpgsql as $$
declare
    f LoanForm%rowtype;
    sku varchar;
begin
    select * into f from LoanForm where FormCode = p_code for update;
    if not found or f.Status <> 1 then return ''; end if;
    select d.ProductCode into sku from LoanDetail d left join Storage s on s.HouseCode = f.HouseCode and s.ProductCode = d.ProductCode
    where d.FormCode = p_code and (s.ProductCode is null or s.ForOrder < d.Amount or s.Quality < d.Amount) order by d.ProductCode limit 1;
    if sku is not null then return sku; end if;
    update Storage s set Quality = s.Quality - d.Amount, ForOrder = s.ForOrder - d.Amount
    from LoanDetail d where d.FormCode = p_code and s.HouseCode = f.HouseCode and s.ProductCode = d.ProductCode;
    update LoanForm set Status = 2, HouseAdmin = p_admin, AuditTime = localtimestamp where FormCode = p_code;
    return '';
end $$;

-- 还回明细: 记入还单, 正品/破损回库, 累计到借出单, 借出单全部还清则完成
create or replace function LoanDetail_AddIn(p_code varchar, p_product varchar, p_name varchar, p_unit varchar, p_amount integer, p_broken integer, p_size varchar, p_remark varchar, p_price numeric) returns void language plpgsql as $$
declare
    f LoanForm%rowtype;
begin
    select * into f from LoanForm where FormCode = p_code;
    insert into LoanDetail(FormCode, ProductCode, ProductName, Unit, Amount, Broken, Size, Remark, Price)
    values (p_code, p_product, coalesce(p_name, ''), coalesce(p_unit, ''), p_amount, p_broken, coalesce(p_size, ''), coalesce(p_remark, ''), p_price);
    update Storage set Quality = Quality + p_amount - p_broken, ForOrder = ForOrder + p_amount - p_broken, Broken = Broken + p_broken
    where HouseCode = f.HouseCode and ProductCode = p_product;
    update LoanDetail set ReturnAmount = ReturnAmount + p_amount where FormCode = f.RelFormCode and ProductCode = p_product;
    update LoanForm set Status = 3 where FormCode = f.RelFormCode
        and not exists (select 1 from LoanDetail where FormCode = f.RelFormCode and ReturnAmount < Amount);
end $$;

-- 库存调整单: 明细 TypeNo 1 盘盈 2 盘亏
create table StockError (
    StockErrorID varchar(30) primary key,
    HouseCode varchar(10) not null,
    Maker varchar(50) not null,
    ByPeople varchar(50) not null default '',
    CreateTime timestamp not null default localtimestamp,
    Status integer not null default 0,
    Remark varchar(200) not null default ''
);

create table StockErrorDetail (
    ID serial primary key,
    StockErrorID varchar(30) not null references StockError(StockErrorID),
    ProductCode varchar(30) not null,
    ProductName varchar(100) not null default '',
    Unit varchar(10) not null default '',
    Size varchar(20) not null default '',
    Amount integer not null,
    Remark varchar(200) not null default '',
    TypeNo integer not null,
    Reason varchar(200) not null default '',
    RedStockErrorID varchar(30) not null default ''
);

-- 非本店商品退回
create table ReturnNotSelnotecProduct (
    ID bigserial primary key,
    ReturnsID varchar(30) not null,
    OrderID bigint not null,
    ReturnType integer not null,
    ProductCode varchar(30) not null,
    ProductName varchar(100) not null default '',
    Qty integer not null,
    Oper varchar(50) not null,
    AcceptCode varchar(30) not null default '',
    HouseCode varchar(10) not null,
    CreateTime timestamp not null default localtimestamp
);

insert into StockDistrict(DistrictCode, DistrictName) values ('01', '北京'), ('02', '上海'), ('03', '广州');

insert into Storehouse(HouseCode, ParentNo, HouseType, HouseName, Address) values
('0100', '', 0, '北京整库', '北京'),
('0101', '0100', 1, '北京零库', '北京'),
('0102', '0100', 2, '北京低价库', '北京'),
('0104', '0100', 4, '北京样衣库', '北京'),
('0200', '', 0, '上海整库', '上海'),
('0201', '0200', 1, '上海零库', '上海'),
('0300', '', 0, '广州整库', '广州'),
('0301', '0300', 1, '广州零库', '广州');

insert into PackageBox(BoxCode, BoxName) values ('B1', '一号箱'), ('B2', '二号箱'), ('B3', '三号箱');

insert into OtherType(TypeID, TypeName, IOFlag, HouseType, NeedForOrder) values
(1, '其它入库', 1, null, false),
(2, '其它出库', -1, null, false),
(3, '报损出库', -1, null, true),
(4, '样衣入库', 1, 4, false);

insert into StatusCode(CodeType, Code, CodeName) values
('Redeploy', -1, '取消'),
('Redeploy', 0, '未确定'),
('Redeploy', 1, '已审核'),
('Redeploy', 2, '已出库'),
('Redeploy', 3, '调拨在途'),
('Redeploy', 4, '已收货'),
('Redeploy', 5, '已入库');
