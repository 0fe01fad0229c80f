#!/bin/sh
# Stand-in for a Windows machine, for running the tools off Windows under Mono.
# stubs/windows.sh DIR COMMAND... lays out a bare Windows in DIR where it is not
# there yet, then runs COMMAND in DIR with WINDIR, MONO_REGISTRY_PATH and HOME
# pointing into DIR. As the tools see it:
#   HKEY_LOCAL_MACHINE     DIR/registry/LocalMachine (one folder a key, lower-cased)
#   HKEY_CURRENT_USER      DIR/home/.mono/registry/CurrentUser
#   %WINDIR%\inf           the folder 'Windows\inf' in DIR
#   %WINDIR%\system32\X    the file 'Windows\system32\X' in DIR
#   {ProgramFiles}\X       the folder '\X' in DIR
# pnputil.exe is started from DIR/Windows/system32.
set -e
mkdir -p "$1"
dir=$(cd "$1" && pwd)
shift
mkdir -p "$dir/registry/LocalMachine/software/microsoft/windows/currentversion/uninstall" \
         "$dir/home" "$dir/Windows\\inf" "$dir/Windows/system32"
cp "$(dirname "$0")/pnputil.exe" "$dir/Windows/system32/pnputil.exe"
cd "$dir"
WINDIR="$dir/Windows" MONO_REGISTRY_PATH="$dir/registry" HOME="$dir/home" exec "$@"
