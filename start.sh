#!/usr/bin/env bash
# Starts the SQL Server stand-in (databases made anew from 002_ERPServerControllers/Database), the mail
# server stand-in and the program on 127.0.0.1; Ctrl+C stops them.
set -euo pipefail
cd "$(dirname "$0")"
DB=002_ERPServerControllers/Database
export LC_COLLATE=C # scripts run in ordinal name order, as in the tests
scripts=()
for f in "$DB"/master*.sql; do scripts+=(--script "ERPMaster=$f"); done
for f in "$DB"/company*.sql; do scripts+=(--script "ERPCompany=$f"); done
dotnet build stubs/SqlServerStandIn -v q
dotnet build stubs/SmtpStandIn -v q
dotnet run --no-build --project stubs/SqlServerStandIn -- --port 14333 --data "${DATA:-/tmp/erpserver-data}" "${scripts[@]}" &
STANDIN=$!
CERT=/tmp/erpserver-smtp.pem
rm -f "$CERT"
dotnet run --no-build --project stubs/SmtpStandIn -- --port 2525 --mail "${MAIL:-/tmp/erpserver-mail}" --cert "$CERT" &
SMTP=$!
trap 'kill $STANDIN $SMTP' EXIT
while [ ! -s "$CERT" ]; do sleep 0.2; done
# The program sends mail to the stand-in and trusts its certificate.
export Smtp__Host=127.0.0.1 Smtp__Port=2525 SSL_CERT_FILE="$CERT"
mkdir -p /home/ims/FTPSFILES || true # api/priceMasterUpload saves price files here, where the user may write
cd 002_ERPServerControllers
dotnet run --urls "${URLS:-http://127.0.0.1:5000}"
