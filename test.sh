#!/usr/bin/env bash
# Builds the solution and runs the tests with xunit's console runner under Mono and Xvfb.
# Standard input is empty: a certificate tool that a test starts reads its password from it.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Security.sln -nologo -v q
runner=tests/SecurityConfigurator.Tests/bin/Debug/net48/xunit.console.exe
MONO_IOMAP=all xvfb-run -a mono "$runner" tests/SecurityConfigurator.Tests/bin/Debug/net48/SecurityConfigurator.Tests.dll </dev/null
