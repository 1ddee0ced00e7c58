-- BIMS 数据库表结构(本地数据库与中心数据库共用)
-- 员工的考核记录表(table_check_ + 工号)由 PermissionBLL.AddEmployeeAssessTable 在运行时创建

CREATE TABLE IF NOT EXISTS table_employee (
    WorkID VARCHAR(32) PRIMARY KEY,
    IfCheck INT NOT NULL DEFAULT 1
);

CREATE TABLE IF NOT EXISTS table_employee_standard (
    WorkID VARCHAR(32) PRIMARY KEY
);

CREATE TABLE IF NOT EXISTS table_idbinding (
    CodeID VARCHAR(64) PRIMARY KEY,
    WorkID VARCHAR(32) NOT NULL
);

CREATE TABLE IF NOT EXISTS table_employee_faceinfo (
    WorkID VARCHAR(32) PRIMARY KEY,
    FaceFeature BLOB
);

-- 员工、考评标准、卡号绑定、人脸信息表的最后修改时间：更新后数据更新服务重新加载
CREATE TABLE IF NOT EXISTS table_modifytime (
    TabName VARCHAR(64) PRIMARY KEY,
    ModifyTime DATETIME NOT NULL
);
INSERT IGNORE INTO table_modifytime VALUES
    ('table_employee', NOW()), ('table_employee_standard', NOW()), ('table_idbinding', NOW()), ('table_employee_faceinfo', NOW());

CREATE TABLE IF NOT EXISTS table_card (
    CardID VARCHAR(64) PRIMARY KEY,
    StationIP VARCHAR(64),
    CardImage MEDIUMBLOB
);

CREATE TABLE IF NOT EXISTS table_servermonitor_station (
    StationIP VARCHAR(64) PRIMARY KEY,
    ServerHostClientStatus INT,
    FTServerHostClientStatus INT,
    Descb VARCHAR(32)
);

-- 待重新执行的SQL语句(按目标数据库地址 Sql_IP 查询)
CREATE TABLE IF NOT EXISTS table_failed_sql (
    OnlyKey INT AUTO_INCREMENT PRIMARY KEY,
    Sql_IP VARCHAR(64),
    Sql_DBName VARCHAR(64),
    Sql_DBUser VARCHAR(64),
    Sql_DBPassword VARCHAR(64),
    Sql_StrDetail TEXT
);

CREATE TABLE IF NOT EXISTS table_stdvideo_backup (
    OnlyKey INT AUTO_INCREMENT PRIMARY KEY,
    cCode VARCHAR(64),
    WorkID VARCHAR(32),
    WorkName VARCHAR(64),
    OldPath VARCHAR(255),
    BackupPath VARCHAR(255),
    Flag INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS table_worknumbercard (
    NeedUpdateFlag INT,
    BackgroundImageDATA MEDIUMBLOB,
    CreatedTime DATETIME,
    ADVideoDATA LONGBLOB,
    ShowTypeFlag INT,
    ADContentText VARCHAR(255),
    MonitorHotline VARCHAR(64),
    ADTextEndTime DATETIME
);
