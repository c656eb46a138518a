#!/bin/bash
# Starts the site, empties the tables and checks each job with real requests; prints "N passed, N failed" last.
cd "$(dirname "$0")/.."
./start.sh > /dev/null || exit 1
mysql indexportfolio -e "DELETE FROM IndexPortfolioDetails; DELETE FROM IndexPortfolioMaster"
log=src/App_Data/log.txt
passed=0
failed=0
get() {
    local args=()
    for p in "$@"; do args+=(--data-urlencode "$p"); done
    curl -sG "${args[@]}" http://127.0.0.1:8080/indexportfolio.aspx
}
check() {
    if [ "$2" == "$3" ]; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAIL $1: got [$2], want [$3]"; fi
}
failures() { grep -c "| Page_Load | FE |" "$log"; }

check "add scrip" "$(get Operation=1 ProfileName=P1 LastUpdateTime=100 MarketSegment=1 Token=22 DealerId=D1)" ""
get Operation=1 ProfileName=P1 LastUpdateTime=100 MarketSegment=1 Token=33 DealerId=D1
get Operation=1 ProfileName=P2 LastUpdateTime=150 MarketSegment=2 Token=44 DealerId=D1
check "added scrip listed" "$(get Operation=0 ProfileName=P1 LastUpdateTime=0)" $'P1|1|22|100|A|\r\nP1|1|33|100|A|'
get Operation=2 ProfileName=P1 LastUpdateTime=200 MarketSegment=1 Token=22
check "delete scrip" "$(get Operation=0 ProfileName=P1 LastUpdateTime=150)" "P1|1|22|200|D|"
get Operation=3 ProfileName=P2 LastUpdateTime=300 MarketSegment= Token=
check "delete portfolio" "$(get Operation=0 LastUpdateTime=150)" $'P1|1|22|200|D|\r\nP2|2|44|300|D|'
check "latest master time" "$(get Operation=4)" "300|"
check "all masters" "$(get Operation=5)" $'P1|100|A|\r\nP2|300|D|'
get Operation=6 ProfileName=P1 LastUpdateTime=400
check "stamp master" "$(get Operation=5 ProfileName=P1)" "P1|400|A|"

check "plain with type=1" "$(get type=1 Operation=5 ProfileName=P1)" "P1|400|A|"
check "base64 with type=1" "$(get type=1 enct=$(printf 'Operation=5&ProfileName=P1' | base64))" "P1|400|A|"
key=$(sed -n 's/.*"WAVE_API_KEY" value="\([^"]*\)".*/\1/p' src/web.config)
enct=$(printf 'Operation=5&ProfileName=P1' | openssl enc -des-ede -nosalt -base64 -A -K "$(printf '%s' "$key" | md5sum | cut -c1-32)")
check "TripleDES with type=2" "$(get type=2 enct=$enct)" "P1|400|A|"
check "colsep and rowsep" "$(get Operation=5 colsep=, rowsep=$'\n')" $'P1,400,A,\nP2,300,D,'

get Operation=5 ProfileName=P1 DBPWD=secret-pwd > /dev/null
check "password masked in log" "$(tail -1 $log | grep -o 'DBPWD=[^&]*')" "DBPWD=****"
before=$(failures)
check "unknown Operation" "$(get Operation=9)" ""
check "failure logged" "$(failures)" "$((before + 1))"
check "bad base64 enct" "$(get type=1 enct=%%%)" ""
check "bad base64 logged as failure" "$(failures)" "$((before + 2))"
check "no rows" "$(get Operation=0 LastUpdateTime=999)" ""

echo "$passed passed, $failed failed"
[ "$failed" == 0 ]
