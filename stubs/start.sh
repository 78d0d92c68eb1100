#!/usr/bin/env bash
# Starts the stand-ins: PostgreSQL with the tlog database (stubs/setup.sql, src/RPTMailer/schema.sql)
# and, once everything is built, the mail web service on http://localhost:8085/. Re-runnable.
set -e
cd "$(dirname "$0")/.."
if ! pg_lsclusters -h 15 main | grep -qw online; then
    # a server that did not shut down leaves its socket's lock behind, and the PID in it may be taken again
    rm -f /var/run/postgresql/.s.PGSQL.5432.lock
    pg_ctlcluster 15 main start
fi
cat stubs/setup.sql src/RPTMailer/schema.sql | su postgres -c "psql -q -v ON_ERROR_STOP=1"
dotnet build -nologo -v q
if ! (exec 3<>/dev/tcp/127.0.0.1/8085) 2>/dev/null; then
    nohup mono stubs/MailService/bin/Debug/net48/MailService.exe "$PWD/stubs/MailService/outbox" >stubs/MailService/mail.log 2>&1 &
    for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/8085) 2>/dev/null && break; sleep 0.2; done
fi
