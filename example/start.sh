#!/usr/bin/env bash
# The start: the stand-in game server on 127.0.0.1, then the app with its stored __api_url__ pointed at it.
# Arguments go to the app (--size WxH); ports: HTTP_PORT (8080), GAME_PORT (8081); SERVER_ARGS go to the server,
# SERVER_INPUT (a file or FIFO) is its standard input; the server logs to $TMPDIR/gre-server.log.
set -e
cd "$(dirname "$0")/.."
http=${HTTP_PORT:-8080}
game=${GAME_PORT:-8081}
dotnet build stubs/Server/Server.csproj -nologo -v q >&2
dotnet build example/GinRummyExtra.Example.csproj -nologo -v q >&2
dotnet stubs/Server/bin/Debug/net10.0/StandInServer.dll --http "$http" --game "$game" $SERVER_ARGS < "${SERVER_INPUT:-/dev/null}" > "${TMPDIR:-/tmp}/gre-server.log" 2>&1 &
server=$!
trap 'kill $server' EXIT
sleep 1
dotnet example/bin/Debug/net10.0/GinRummyExtra.Example.dll --api "//127.0.0.1:$http" "$@"
