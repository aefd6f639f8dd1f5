#!/usr/bin/env bash
# Stand-in of the product's SQL Server: starts the local MariaDB when it is not running, sets
# sql_mode=MSSQL globally, creates the databases and the user that src/App.config names, and loads
# the schema. Re-runnable. Run as root.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
if ! mysqladmin ping --silent >/dev/null 2>&1; then
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  [ -d /var/lib/mysql/mysql ] || mysql_install_db --user=mysql >/dev/null
  (mysqld_safe --user=mysql >/dev/null 2>&1 &)
  for _ in $(seq 60); do mysqladmin ping --silent >/dev/null 2>&1 && break; sleep 1; done
fi
mysql -uroot <<SQL
SET GLOBAL sql_mode = 'MSSQL';
SOURCE $here/schema.sql;
CREATE USER IF NOT EXISTS 'qualara'@'localhost' IDENTIFIED BY 'qualara';
CREATE USER IF NOT EXISTS 'qualara'@'127.0.0.1' IDENTIFIED BY 'qualara';
GRANT ALL ON QUALARA.* TO 'qualara'@'localhost';
GRANT ALL ON QUALARA.* TO 'qualara'@'127.0.0.1';
GRANT ALL ON Udpsys.* TO 'qualara'@'localhost';
GRANT ALL ON Udpsys.* TO 'qualara'@'127.0.0.1';
SQL
mkdir -p /tmp/qualara-mail
