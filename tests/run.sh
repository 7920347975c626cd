#!/usr/bin/env bash
# Runs the test assembly under Xvfb, one Mono process per test namespace (test folder): Mono's Windows Forms on
# X11 can crash or hang when one process has shown many forms on many threads. A namespace whose process fails
# is run once more; its second result counts. Ends with the totals as "N passed, N failed".
cd "$(dirname "$0")/.."
runner=~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe
passed=0
failed=0
for ns in $(grep -rho '^namespace Tests\.[A-Za-z0-9_]*' tests --include=*.cs | cut -d' ' -f2 | sort -u); do
    for try in 1 2; do
        out=$(xvfb-run -a timeout -k 10 300 mono "$runner" tests/bin/Debug/Tests.dll -parallel none -noshadow -namespace "$ns" 2>&1)
        rc=$?
        [ $rc -eq 0 ] && break
    done
    echo "$out" | grep -E '\[FAIL\]|^\s+(Assert|Expected|Actual)|Total:' | sed "s/^/$ns: /"
    totals=$(echo "$out" | grep -oE 'Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+' | tail -1)
    if [ $rc -ne 0 ] && [ -z "$totals" ]; then
        echo "$ns: the test process ended with code $rc"
        failed=$((failed + 1))
        continue
    fi
    set -- $(echo "$totals" | tr -dc '0-9 ')
    passed=$((passed + $1 - $2 - $3))
    failed=$((failed + $2 + $3))
done
echo "$passed passed, $failed failed"
[ $failed -eq 0 ]
