#!/usr/bin/env bash
# The start: builds, lays out the application folder bin/app and the update folder bin/update, serves
# bin/update with the server stand-in and runs the parent stand-in with "update" in bin/app.
# tests/run.sh sources it for its steps.
cd "$(dirname "${BASH_SOURCE[0]}")/.." || exit 1
name="Le Fluffie"
port=${PORT:-8642}
build() { dotnet build -nologo -v q >/dev/null && gcc -o bin/parent stubs/parent.c; }
layout() {
    rm -rf bin/app bin/update && mkdir -p bin/app "bin/update/$name App" || return 1
    cp bin/Debug/net48/LFLiveUpdater.exe bin/Debug/net48/ICSharpCode.SharpZipLib.dll bin/app
    cp bin/parent "bin/app/$name.exe" && cp bin/parent "bin/update/$name App/$name.exe"
    echo old X360 > bin/app/X360.dll && echo old KV > bin/app/KV.bin
    echo new X360 > "bin/update/$name App/X360.dll" && echo new KV > "bin/update/$name App/KV.bin"
    printf '2\nhttp://updates.example/update.zip\n' > "bin/update/$name.txt"
}
pack() { (cd bin/update && python3 -m zipfile -c update.zip "$name App"); }
serve() {
    python3 stubs/updateserver.py "$port" bin/update 2>/dev/null & server=$!
    until (: > "/dev/tcp/127.0.0.1/$port") 2>/dev/null; do sleep 0.1; done
}
# the updater outlives the parent that it ends: cat waits for every process that shares the output
run() { (cd bin/app && http_proxy=http://127.0.0.1:$1 "./$name.exe" update </dev/null | cat); }
[ "$0" = "${BASH_SOURCE[0]}" ] || return 0
build && layout && pack && serve || exit 1
run "$port"
kill "$server"
