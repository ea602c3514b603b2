#!/usr/bin/env bash
# Builds everything, runs all tests under Xvfb (a 240x320 screen like the device's) and prints "N passed, N failed".
set -eu
cd "$(dirname "$0")/.."
dotnet build tests/Tests.csproj -nologo -v q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
rm -f tests/bin/results.xml
timeout 1200 xvfb-run -a -s "-screen 0 240x320x24" mono "$runner" tests/bin/Debug/net48/Tests.dll -parallel none -noappdomain -xml tests/bin/results.xml "$@" || true
python3 - <<'PY'
import sys, xml.etree.ElementTree as ET
try:
    a = ET.parse('tests/bin/results.xml').getroot().find('assembly')
    passed, failed = int(a.get('passed')), int(a.get('failed')) + int(a.get('errors', 0))
except Exception:
    passed, failed = 0, 1
print(f'{passed} passed, {failed} failed')
sys.exit(1 if failed or not passed else 0)
PY
