#!/usr/bin/env bash
# Builds the launcher and runs it under mono, as a user does, from install folders laid out in a
# temporary folder. Needs a display (xvfb-run) for the error dialog.
set -u
cd "$(dirname "$0")/.."
dotnet build src -o out -v q > /dev/null || exit 1
T=$(mktemp -d)
export XDG_DATA_HOME=$T/data
P="$XDG_DATA_HOME/Calleto Browser Native/User Data"
pass=0 fail=0
check() { if eval "$2"; then pass=$((pass + 1)); else fail=$((fail + 1)); echo "FAIL: $1"; fi; }
# lay POINTER DIR: a new install folder $T/i with a fresh profile, the stand-in in DIR
lay() {
  rm -rf "$T/i" "$XDG_DATA_HOME"; mkdir -p "$T/i/$2"; cp out/InstalledLauncher.exe* "$T/i"; cp stubs/* "$T/i/$2"
  [ -z "$1" ] || echo "$1" > "$T/i/current-app.txt"
}
run() { out=$(timeout 20 mono "$T/i/InstalledLauncher.exe"); code=$?; }
started() { # exit 0 and the stand-in ran in $1 with the launcher's arguments
  [ $code = 0 ] && [ "$out" = "$(printf '%s\n' "$1" "--user-data-dir=$P" \
    "--load-extension=$1/apps/excel,$1/apps/calleto-adblock" --no-default-browser-check)" ]
}
refused() { # the error dialog comes, is closed, the exit code is 1 and no browser ran
  mono "$T/i/InstalledLauncher.exe" > "$T/log" & pid=$!
  win=$(timeout 20 xdotool search --sync --onlyvisible --name '^Calleto Browser$' | head -1)
  if [ -n "$win" ]; then xdotool key --window "$win" Return 2> /dev/null; else kill $pid; fi
  wait $pid; code=$?
  check "$1" '[ -n "$win" ] && [ $code = 1 ] && [ ! -s "$T/log" ]'
}

lay '  App-2 ' App-2; run
check "pointer file" 'started "$T/i/App-2"'
lay '' ''; run
check "no pointer file" 'started "$T/i"'
I="$P/Default/Calleto Profile.ico"
check "no icon before the profile" '[ -d "$P/Default" ] && [ ! -e "$I" ]'
echo old > "$I"; run
check "icon refreshed" 'cmp -s "$I" "$T/i/Calleto Browser.ico"'
lay Other Other; refused "pointer without App-"
lay App-2/../App-2 App-2; refused "pointer with a directory part"
lay App-3 ''; mkdir "$T/i/App-3"; refused "missing installation"

rm -rf "$T"
echo "$pass passed, $fail failed"
[ $fail = 0 ]
