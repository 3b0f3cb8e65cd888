#!/usr/bin/env bash
# Starts a throwaway PostgreSQL on 127.0.0.1:5433 (user postgres, trust auth, data in a temp
# folder) unless one is up already; installs PostgreSQL where its binaries are missing.
set -euo pipefail
bin=$(ls -d /usr/lib/postgresql/*/bin 2>/dev/null | sort -V | tail -n 1 || true)
if [ -z "$bin" ]; then
    apt-get update -qq && apt-get install -y -qq postgresql >/dev/null
    bin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
fi
if "$bin/pg_isready" -q -h 127.0.0.1 -p 5433; then
    exit 0
fi
data=${TMPDIR:-/tmp}/backend-pgdata
rm -rf "$data" && mkdir -p "$data" && chown postgres "$data"
runuser -u postgres -- "$bin/initdb" -A trust -U postgres -D "$data" >/dev/null
runuser -u postgres -- "$bin/pg_ctl" -s -w -D "$data" -l "$data/server.log" -o "-p 5433 -k /tmp -h 127.0.0.1" start
