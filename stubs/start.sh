#!/bin/bash
# Starts what LmsDal needs on this machine (run as root from the project's root): installs
# mariadb-server when it is missing, starts MariaDB, creates the database LMS afresh with the
# stand-in's login, loads db/LMS.sql, then builds the SQL Server stand-in (stubs/Program.cs) and
# starts it in the background, returning once it listens on 127.0.0.1 (LMS_TDS_PORT, default 1433).
set -euo pipefail
cd "$(dirname "$0")/.."
if ! command -v mariadbd > /dev/null; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q mariadb-server
fi
service mariadb start
mariadb -e "DROP DATABASE IF EXISTS LMS; CREATE DATABASE LMS CHARACTER SET utf8mb4;
    CREATE USER IF NOT EXISTS 'lms'@'localhost' IDENTIFIED BY 'lms';
    GRANT ALL ON LMS.* TO 'lms'@'localhost';"
mariadb LMS < db/LMS.sql
dotnet build stubs/SqlServerStandIn.csproj -c Release -o stubs/bin/out -v q -nologo
if pkill -f SqlServerStandIn.dll; then sleep 1; fi
setsid nohup dotnet stubs/bin/out/SqlServerStandIn.dll > /tmp/lms-standin.log 2>&1 < /dev/null &
pid=$!
for i in $(seq 60); do
    if grep -q listening /tmp/lms-standin.log; then exit 0; fi
    if ! kill -0 $pid 2> /dev/null; then break; fi
    sleep 1
done
cat /tmp/lms-standin.log
exit 1
