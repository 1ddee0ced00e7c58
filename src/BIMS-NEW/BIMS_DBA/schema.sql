-- BIMS 数据库表结构(本地数据库与中心数据库共用)
-- 员工的考核记录表(table_check_ + 工号)由 PermissionBLL.AddEmployeeAssessTable 在运行时创建

CREATE TABLE IF NOT EXISTS table_employee (
    WorkID VARCHAR(32) PRIMARY KEY,
    IfCheck INT NOT NULL DEFAULT 1
);
