#!/usr/bin/env bash
# Starts the machine's PostgreSQL 15 (cluster 15/main) and sets the password of the default
# connection string (GALREMEX_DB unset: postgres/postgres on localhost). Safe to run twice.
set -e
pg_ctlcluster 15 main start 2>/dev/null || pg_lsclusters | grep -q '15 *main.*online'
for i in $(seq 1 30); do pg_isready -q -h localhost && break; sleep 1; done
su postgres -c "psql -q -c \"ALTER USER postgres PASSWORD 'postgres';\""
