#!/bin/bash
# Walks the installer wizard as a user would, under its own Xvfb (needs xvfb, xdotool, x11-apps, imagemagick):
#   tests/Installer.Tests/wizard-walkthrough.sh [FAMforNASinstaller|FAMforSPinstaller|FDECforNASinstaller|FDECforSPinstaller]
# Each page in turn; Next is tried first where a page must refuse it (EULA not accepted, a folder that is not empty,
# no NAS/SharePoint choice, an empty appliance address). Prints the installer's log and what was installed; a
# screenshot of the user-account page is left in the work folder.
if [ -z "$DISPLAY" ]; then exec xvfb-run -a -s "-screen 0 1024x768x24" "$0" "$@"; fi
EXE=${1:-FAMforNASinstaller}; PROD=${EXE%installer}
OUT=$(cd "$(dirname "$0")/../../005_FamForNasAndSharePointInstaller/bin/Debug/net48" && pwd)
WORK=$(mktemp -d); RUN=$WORK/run; mkdir -p $RUN $WORK/tmp $WORK/taken/IBM/$PROD
cp -r $OUT/. $RUN/; mkdir -p $RUN/$PROD/bin; echo demo > $RUN/$PROD/readme.txt; echo x > $RUN/$PROD/bin/a.dll
echo busy > $WORK/taken/IBM/$PROD/existing.txt
cd $RUN
TMPDIR=$WORK/tmp MONO_REGISTRY_PATH=$WORK/registry MONO_IOMAP=all mono $EXE.exe &
P=$!
LOG=$WORK/tmp/${PROD}Install.log
# pages are centred on the 1024x768 screen (no window manager); coordinates follow their designer layouts
typ() { local s="$1" i c; for ((i=0;i<${#s};i++)); do c=${s:i:1}; case $c in /) xdotool key slash;; .) xdotool key period;; -) xdotool key minus;; _) xdotool key underscore;; *) xdotool key $c;; esac; done; }
step() { sleep 2; echo "--- $1: $(tail -1 $LOG 2>/dev/null | cut -c25-)"; }
sleep 6
xdotool key Return; step "welcome, Next"
xdotool key Return; step "eula, Next before accepting (refused)"
xdotool mousemove 202 442 click 1; sleep 1; xdotool key Return; step "eula accepted, Next"
xdotool mousemove 338 458 click 1; typ $WORK/taken; xdotool key Return; step "location not empty (refused)"
xdotool mousemove 338 458 click 1; xdotool key End; xdotool key --repeat 80 BackSpace; typ $WORK/dest; xdotool key Return; step "location $WORK/dest, Next"
xwd -root -silent | convert xwd:- $WORK/useraccount.png
xdotool key Return; step "user account Local System, Next"
xdotool mousemove 685 541 click 1; step "option nothing chosen (refused)"
xdotool mousemove 240 324 click 1; sleep 1; xdotool mousemove 685 541 click 1; step "option NAS, Next"
xdotool key Return; step "appliance address empty (refused)"
xdotool mousemove 568 386 click 1; typ 127.0.0.1; xdotool key Return; step "appliance address 127.0.0.1, Next"
xdotool key Return; step "launch option, Install"
wait $P; echo "exit code $?"
echo "=== log"; cat $LOG; echo "=== installed"; find $WORK/dest -type f; find $WORK/registry -type f
