#!/usr/bin/env bash
# Starts the SQL Server stand-in (databases made anew from 002_ERPServerControllers/Database) and the
# program on 127.0.0.1; Ctrl+C stops both.
set -euo pipefail
cd "$(dirname "$0")"
DB=002_ERPServerControllers/Database
scripts=()
for f in "$DB"/master*.sql; do scripts+=(--script "ERPMaster=$f"); done
for f in "$DB"/company*.sql; do scripts+=(--script "ERPCompany=$f"); done
dotnet build stubs/SqlServerStandIn -v q
dotnet run --no-build --project stubs/SqlServerStandIn -- --port 14333 --data "${DATA:-/tmp/erpserver-data}" "${scripts[@]}" &
STANDIN=$!
trap 'kill $STANDIN' EXIT
cd 002_ERPServerControllers
dotnet run --urls "${URLS:-http://127.0.0.1:5000}"
