#!/usr/bin/env bash
# The start: Redis, the MongoDB stand-in, a new SQLite database with the schema laid on it, then the host
# serving the requests of a file (one JSON object a line; default host/example.jsonl) in one process.
# Usage: ./start.sh [REQUESTS] [SIGNUP_SQL]
set -euo pipefail
cd "$(dirname "$0")"
requests=${1:-host/example.jsonl}
signup=${2:-host/example-signup.sql}
dotnet build host/Host.csproj -v q -nologo >/dev/null
dotnet build stubs/MongoServer/MongoServer.csproj -v q -nologo >/dev/null
dotnet build stubs/RdVatService/RdVatService.csproj -v q -nologo >/dev/null
out=host/bin/Debug/net10.0

# Redis where the RedisConnection setting points (by default 127.0.0.1:6379); company 1's caches of an earlier start
# would not match the new database laid below. RedisClusterConnection (the bank, dashboard and product-account
# caches) points at the same Redis unless it is set.
redis=${RedisConnection:-127.0.0.1:6379}
export RedisClusterConnection=${RedisClusterConnection:-$redis}
command -v redis-server >/dev/null || { apt-get update -qq && apt-get install -y -qq redis-server >/dev/null; }
redis-cli -p "${redis##*:}" ping >/dev/null 2>&1 || redis-server --port "${redis##*:}" --bind 127.0.0.1 --save '' --appendonly no --daemonize yes
until redis-cli -p "${redis##*:}" flushdb >/dev/null 2>&1; do sleep 0.2; done

work=$(mktemp -d)
dotnet stubs/MongoServer/bin/Debug/net10.0/MongoServer.dll 0 > "$work/mongo.log" &
mongo=$!
# The Revenue Department VAT service's stand-in, for the tax-id lookup.
dotnet stubs/RdVatService/bin/Debug/net10.0/RdVatService.dll 0 > "$work/rdvat.log" &
rdvat=$!
trap 'kill $mongo $rdvat 2>/dev/null; rm -rf "$work"' EXIT
until grep -qs listening "$work/mongo.log"; do sleep 0.2; done
export MongodbConnectionString="mongodb://127.0.0.1:$(grep -o '[0-9]*$' "$work/mongo.log")"
export GLMongodbConnectionString="$MongodbConnectionString"
until grep -qs listening "$work/rdvat.log"; do sleep 0.2; done
export RdWebServiceUrl="http://127.0.0.1:$(grep -o '[0-9]*$' "$work/rdvat.log")/serviceRD3/vatserviceRD3.asmx"

# A new database file: the schema, its views and reference data, then the sign-up service's rows (the first
# user and company; sign-in and sign-up are a service that is not rebuilt).
python3 - "$work/dallanix.sqlite" "$out/Dallanix.Data/Schema" "$signup" <<'PY'
import sqlite3, sys, os
db = sqlite3.connect(sys.argv[1])
for name in ("schema.sql", "views.sql", "seed.sql"):
    db.executescript(open(os.path.join(sys.argv[2], name), encoding="utf-8").read())
if os.path.exists(sys.argv[3]):
    db.executescript(open(sys.argv[3], encoding="utf-8").read())
db.commit()
PY
export InvoicingEntities="Data Source=$work/dallanix.sqlite;Foreign Keys=True"
dotnet "$out/Dallanix.Host.dll" "$requests"
