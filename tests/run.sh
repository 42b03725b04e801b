#!/bin/bash
# Builds the uninstaller and runs the real exe under Mono in game folders made here, answering
# its dialogs with xdotool. Needs a display: xvfb-run -a bash tests/run.sh
cd "$(dirname "$0")/.." || exit 1
dotnet build -nologo -v q || exit 1
export PATH=$PWD/stubs:$PATH
tmp=$(mktemp -d -p "$PWD/obj")
W=FSD/Binaries/Win64 P=FSD/Content/Paks/~mods
mod=($W/dwmapi.dll $W/ue4ss/ue4ss.dll $W/ue4ss/Mods/mods.txt $P/HServerClientMod_P.pak)
own=($W/FSD-Win64-Shipping.exe FSD/Content/Paks/FSD-WindowsNoEditor.pak)
pass=0 fail=0

# game NAME FILE...: a game folder holding the given files and the built exe
game() {
  g=$tmp/$1; shift
  for f in "$@"; do mkdir -p "$g/${f%/*}"; echo x > "$g/$f"; done
  cp bin/Debug/net48/Uninstaller.exe "$g/"
}
# answer KEYS...: waits for a dialog other than the last one answered and sends it the keys
answer() {
  for i in $(seq 100); do
    id=$(xdotool search --name "Uninstall HServer Client Mod" | grep -vx "$last" | head -1)
    [ -n "$id" ] && break; sleep 0.2
  done
  sleep 0.5; xdotool key --window "$id" "$@"; last=$id
}
# run ANSWER...: runs the exe in $g, one argument a dialog; sets code, then waits for self-delete
run() {
  mono "$g/Uninstaller.exe" & pid=$! last=0
  for a; do answer $a; done 2>/dev/null
  wait $pid; code=$?; sleep 3
}
there() { for f; do [ -e "$g/$f" ] || return 1; done; }
gone() { for f; do [ ! -e "$g/$f" ] || return 1; done; }
check() {
  if "${@:2}"; then echo "ok: $1"; pass=$((pass + 1)); else echo "FAIL: $1 (exit $code)"; fail=$((fail + 1)); fi
}

uninstall() { game $FUNCNAME "${mod[@]}" "${own[@]}"; run Return Return
  [ $code = 0 ] && gone $W/dwmapi.dll $W/ue4ss $P/HServerClientMod_P.pak Uninstaller.exe && there "${own[@]}"; }
partly() { game $FUNCNAME $P/HServerClientMod_P.pak "${own[@]}"; run Return Return
  [ $code = 0 ] && gone $P/HServerClientMod_P.pak Uninstaller.exe && there "${own[@]}"; }
cancel() { game $FUNCNAME "${mod[@]}"; run "Tab Return"
  [ $code = 0 ] && there "${mod[@]}" Uninstaller.exe; }
failure() { game $FUNCNAME "${mod[@]}"; chattr +i $g/$W/ue4ss/ue4ss.dll; run Return Return
  chattr -i $g/$W/ue4ss/ue4ss.dll
  [ $code = 1 ] && gone $W/dwmapi.dll $P/HServerClientMod_P.pak && there $W/ue4ss/ue4ss.dll Uninstaller.exe; }

check "uninstall removes the mod, keeps the game's files and deletes the exe" uninstall
check "partly installed: a target already gone is skipped" partly
check "cancel leaves everything" cancel
check "failure warns, exits 1, removes the rest and keeps the exe" failure
rm -rf "$tmp"
echo "$pass passed, $fail failed"
[ $fail = 0 ]
