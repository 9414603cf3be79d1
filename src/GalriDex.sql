-- Tables that GalriDex reads and writes.
-- MySQL database dcdb: the software versions reported by each machine.
CREATE TABLE IF NOT EXISTS ate_sw_monitor_log (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    SoftWareName VARCHAR(128),
    SoftWareVer VARCHAR(64),
    SoftWareType VARCHAR(16),
    EquipNumber VARCHAR(64),
    CreateTime VARCHAR(14),
    InstallPath VARCHAR(512),
    State VARCHAR(16)
);

-- SFC databases (fksfcdb3, xsfcdb1, inddb01): the factory's register of machines.
CREATE TABLE IF NOT EXISTS FPC_ET_EQUIP_NUMBER (
    EquipNumber VARCHAR(64),
    LicType VARCHAR(16),
    EquipMac VARCHAR(17),
    EquipId VARCHAR(64)
);
