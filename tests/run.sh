#!/usr/bin/env bash
# One test a job of ../shared/jobs.md, each run through the stand-ins and the layout of stubs/start.sh.
source "$(dirname "$0")/../stubs/start.sh"
build || exit 1
export TMPDIR=$(mktemp -d)
serve && trap 'kill $server; rm -rf "$TMPDIR"' EXIT
passed=0 failed=0
check() { if eval "$2"; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAIL: $1"; fi; }
holds() { [ "$(cat bin/app/X360.dll bin/app/KV.bin)" = "$(printf '%s X360\n%s KV' $1 $1)" ]; }

layout
out=$(cd bin/app && mono LFLiveUpdater.exe 2>&1)
check "parent check" '[ -z "$out" ] && holds old'

layout && pack
out=$(run "$port")
want=$(printf '%s\n' "parent started" "Downloading update..." "Ending $name..." "Backing up files" \
    "Updating $name.exe..." "Updating X360.dll..." "Updating KV.bin..." "Starting $name" "parent started")
check "update" '[ "$out" = "$want" ] && holds new && ! ls bin/app/*.bak "$TMPDIR"/*.zip 2>/dev/null'

layout
out=$(run $((port + 1)))
check "download failure" '[[ $out == *"Error: Please download manually"* ]] && holds old'

layout && rm "bin/update/$name App/KV.bin" && pack
out=$(run "$port" 2>/dev/null)
# Mono's Process.Start on the zip throws next (its shell-execute hands no document to an opener): what comes before is checked
check "install failure" '[[ $out == *"Error: Please replace manually"* ]] && [ "$(cat bin/app/X360.dll.bak)" = "old X360" ] &&
    [ "$(cat bin/app/KV.bin)" = "old KV" ]'

echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
