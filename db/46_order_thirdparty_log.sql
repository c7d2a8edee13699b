-- 订单的第三方配送日志 (表属第三方配送, 其文件未定义时在此补上)
create table if not exists OrderThirdPartyLog (
    LogID serial primary key,
    FormCode bigint not null,
    Operater varchar(50),
    IP varchar(50),
    LogTxt varchar(2000),
    StatusID integer,
    LogTime timestamp not null default localtimestamp
);
