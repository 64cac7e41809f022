#!/usr/bin/env bash
# Starts the stand-ins in the background: pcscd with the virtual reader (vsmartcard-vpcd) and the two
# signing cards, the remote signing server on 127.0.0.1:35990 and the shop's article API on
# 127.0.0.1:35991 (secret geheim). Waits until the signing server lists both cards.
set -eu
cd "$(dirname "$0")/.."
if [ "$(dpkg-query -W -f='${db:Status-Status} ' pcscd vsmartcard-vpcd 2>/dev/null)" != "installed installed " ]; then
  apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y pcscd vsmartcard-vpcd
fi
pgrep -x pcscd >/dev/null || pcscd
dotnet build stubs/StandIns -o stubs/bin >/dev/null
dotnet build example >/dev/null
pkill -f "stubs/bin/StandIns.dll" || true
mkdir -p stubs/cards
nohup dotnet stubs/bin/StandIns.dll card stubs/cards >stubs/cards/card.log 2>&1 </dev/null &
nohup dotnet stubs/bin/StandIns.dll signserver 35990 >stubs/cards/signserver.log 2>&1 </dev/null &
nohup dotnet stubs/bin/StandIns.dll api 35991 geheim >stubs/cards/api.log 2>&1 </dev/null &
for i in $(seq 60); do
  dotnet example/bin/Debug/net10.0/Example.dll seriennummern 127.0.0.1 35990 | grep -q '|' && exit 0
  sleep 1
done
echo "the stand-in cards did not come up" >&2
exit 1
