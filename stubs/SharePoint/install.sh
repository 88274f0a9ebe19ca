#!/bin/sh
# Installs the SharePoint stand-in on this machine, the way a farm server's setup would leave it for SharePointMonitor:
# the registry values of SharePoint 2016 (in Mono's file registry under $MONO_REGISTRY_PATH), Microsoft.SharePoint.dll
# as <location>/ISAPI\Microsoft.SharePoint.dll (the ISAPI folder under MONO_IOMAP=all, else one file name with a
# backslash: both are written) and beside the host exe (the plug-in loads it by assembly name). With a user name and a
# password it also adds the farm account to this machine's accounts (win32/users of the stubs/win32 stand-ins under
# $MONO_REGISTRY_PATH), which the plug-in's logon (advapi32 LogonUserW) checks.
# usage: MONO_REGISTRY_PATH=<dir> install.sh <location dir> <host exe dir> [<user> <password>]
set -e
: "${MONO_REGISTRY_PATH:?set MONO_REGISTRY_PATH to the run's own registry folder}"
here=$(cd "$(dirname "$0")" && pwd)
location=$(mkdir -p "$1" && cd "$1" && pwd)
dll="$here/bin/Debug/net48/Microsoft.SharePoint.dll"
key="$MONO_REGISTRY_PATH/LocalMachine/software/microsoft/shared tools/web server extensions/16.0"
mkdir -p "$key"
cat > "$key/values.xml" <<XML
<values>
<value name="SharePoint" type="string">Installed</value>
<value name="Version" type="string">16.0.4351.1000</value>
<value name="Location" type="string">$location</value>
</values>
XML
mkdir -p "$location/ISAPI"
cp "$dll" "$location/ISAPI/Microsoft.SharePoint.dll"
cp "$dll" "$location/ISAPI\\Microsoft.SharePoint.dll"
cp "$dll" "$2/"
if [ -n "$3" ]; then
  mkdir -p "$MONO_REGISTRY_PATH/win32"
  users="$MONO_REGISTRY_PATH/win32/users"
  [ -f "$users" ] || printf 'Administrator\t\t2\t513\tBuilt-in account for administering the computer/domain\t\t\nGuest\t\t0\t515\tBuilt-in account for guest access to the computer/domain\t\t\n' > "$users"
  grep -q "^$3	" "$users" || printf '%s\t%s\t1\t513\tSharePoint farm account\t\t\n' "$3" "$4" >> "$users"
fi
