#!/bin/bash
# Runs the PlanSwift host stand-in on the sample files: PlanSwift.exe loads EstimaDLL.dll and calls XMLStructCompute.
cd "$(dirname "$0")"
dotnet build PlanSwift.csproj -nologo -v q >/dev/null || exit 1
MONO_IOMAP=all xvfb-run -a mono bin/Debug/net48/PlanSwift.exe "${1:-2}" "${2:-2}" samples/GroupStructure.xml samples/XMLStruct.xml samples/FolDigitizerData.xml
