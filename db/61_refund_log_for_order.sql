-- 退款单日志 (表属财务 60_finance.sql, 其未定义时在此补上)
create table if not exists RefundLog (
    LogID serial primary key,
    RefundID integer not null,
    Operater varchar(50),
    LogTxt varchar(500),
    IP varchar(50),
    LogTime timestamp not null default localtimestamp
);
