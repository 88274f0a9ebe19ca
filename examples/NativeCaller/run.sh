#!/bin/bash
# Runs the NativeCaller example against a running ConfigurationAgent, in a run folder of its own ($1, default
# /tmp/nativecaller-run): the agent's INI and a device log from data/, a Mono registry that points the agent at
# that INI, and the agent installed and started as the local agent service through the service-manager stand-in
# (stubs/ServiceManager). Prints the example's output and the agent's INI afterwards, then stops the agent.
# Build first: dotnet build examples/NativeCaller/NativeCaller.csproj
set -e
here="$(cd "$(dirname "$0")" && pwd)"
repo="$(cd "$here/../.." && pwd)"
bin="$here/bin/Debug/net48"
run="${1:-/tmp/nativecaller-run}"
service=IBMActivityMonitorAgentSvc   # Branding.Strings.ConfigurationAgentServiceName

rm -rf "$run"; mkdir -p "$run/logs" "$run/registry/LocalMachine/software/ibm/selnetec/activitymonitor"
sed "s|RUN|$run|" "$here/data/MonitoredHosts.ini" > "$run/MonitoredHosts.ini"
cp "$here/data/logs/"*.tsv "$run/logs/"
# Mono's file registry: HKLM\Software\IBM\Selnetec\ActivityMonitor ConfigPath = the agent's INI.
printf '<values>\n<value name="ConfigPath"\ntype="string">%s</value>\n</values>\n' "$run/MonitoredHosts.ini" \
    > "$run/registry/LocalMachine/software/ibm/selnetec/activitymonitor/values.xml"

export MONO_REGISTRY_PATH="$run/registry" SERVICE_MANAGER="$repo/stubs/ServiceManager/servicemanager"
export SERVICE_MANAGER_ROOT="$run/services"
"$SERVICE_MANAGER" create "$service" "$bin/ConfigurationAgent.exe"
"$SERVICE_MANAGER" start "$service"
trap '"$SERVICE_MANAGER" stop "$service" >/dev/null 2>&1 || true' EXIT
for i in $(seq 100); do (exec 3<>/dev/tcp/127.0.0.1/16025) 2>/dev/null && break; sleep 0.2; done
sleep 2

cd "$run"   # Agents.ini (NativeCaller.exe.config: AgentsIniFilePath=./Agents.ini) and the unexpanded search results folder go here
mono "$bin/NativeCaller.exe" unity1.example '\\docs\\' "$run/search.proj"
echo "--- the agent's INI after the change:"
iconv -f UTF-16 -t UTF-8 "$run/MonitoredHosts.ini" | grep -A3 '^\['
