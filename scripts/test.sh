#!/usr/bin/env bash
# The README's test command: starts the throwaway PostgreSQL with schema VAS, builds everything
# and runs all tests.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/pg.sh
dotnet test
