#!/usr/bin/env bash
# Starts the stand-ins on 127.0.0.1:
# - MariaDB, when it isn't running, for the MySQL server (database dcdb) and the Oracle SFC servers
#   (fksfcdb3, xsfcdb1, inddb01), with the schema src/GalriDex.sql and the users
#   and passwords that the code passes;
# - stubs/servers.py, started anew, for the MES and the ATE information system, on port
#   GALRIDEX_SERVER_PORT (18080), recording what it accepts in stubs/received.jsonl.
set -e
here=$(cd "$(dirname "$0")" && pwd)
port=${GALRIDEX_SERVER_PORT:-18080}

mariadb -e 'SELECT 1' >/dev/null 2>&1 || service mariadb start
for db in dcdb fksfcdb3 xsfcdb1 inddb01; do
    mariadb -e "CREATE DATABASE IF NOT EXISTS $db"
    mariadb "$db" < "$here/../src/GalriDex.sql"
done
mariadb <<'SQL'
CREATE USER IF NOT EXISTS '<db-user>'@'%' IDENTIFIED VIA
    mysql_native_password USING PASSWORD('<db-password>') OR
    mysql_native_password USING PASSWORD('<db-password-in>');
GRANT ALL ON dcdb.* TO '<db-user>'@'%';
GRANT ALL ON fksfcdb3.* TO '<db-user>'@'%';
GRANT ALL ON xsfcdb1.* TO '<db-user>'@'%';
GRANT ALL ON inddb01.* TO '<db-user>'@'%';
SQL

pkill -f "servers.py $port " && while pgrep -f "servers.py $port " >/dev/null; do sleep 0.1; done
nohup python3 "$here/servers.py" "$port" "$here/received.jsonl" >/dev/null 2>&1 &
for i in $(seq 50); do
    (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break
    sleep 0.1
done
echo "stand-ins running: MariaDB on 127.0.0.1:3306, servers.py on 127.0.0.1:$port"
