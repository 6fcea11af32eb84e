#!/bin/bash
# Starts the service as run.sh does, on a fresh northwind database, calls each web method
# over SOAP as a caller would, stops the service, and ends with 'N passed, N failed'.
cd "$(dirname "$0")/.."
url=http://127.0.0.1:8080/SampleService.asmx
service postgresql start > /dev/null 2>&1 && su postgres -c 'dropdb --if-exists --force northwind' 2> /dev/null
bash run.sh & pid=$!
for i in $(seq 300); do curl -sf "$url?wsdl" > /dev/null && break; kill -0 $pid 2> /dev/null || break; sleep 2; done

ns=$(curl -s "$url?wsdl" | grep -o 'targetNamespace="[^"]*"' | head -1 | cut -d'"' -f2)
soap() { # method, its parameters as XML
  curl -s -H 'Content-Type: text/xml; charset=utf-8' -H "SOAPAction: \"$ns/$1\"" "$url" \
    -d "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><$1 xmlns=\"$ns\">$2</$1></soap:Body></soap:Envelope>"
}
passed=0 failed=0
check() { # name, answer, a pattern that it must match
  if [[ $2 =~ $3 ]]; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAIL: $1: $2"; fi
}
all='<filter></filter>'
uk="<filter>Country = 'UK'</filter>"

check "GetIDList lists every customer" "$(soap GetIDList "$all")" \
  '<GetIDListResult><string>ALFKI</string><string>ANATR</string><string>AROUT</string><string>BERGS</string></GetIDListResult>'
check "GetItemFields gives each field's value" "$(soap GetItemFields "<id>ALFKI</id>$all")" \
  '&lt;items&gt;&lt;item name="CompanyName"&gt;Alfreds Futterkiste&lt;/item&gt;&lt;item name="ContactName"&gt;Maria Anders&lt;/item&gt;&lt;item name="City"&gt;Berlin&lt;/item&gt;&lt;item name="Country"&gt;Germany&lt;/item&gt;&lt;/items&gt;'
check "GetItemName gives the CompanyName" "$(soap GetItemName "<id>ALFKI</id>$all")" '<GetItemNameResult>Alfreds Futterkiste</GetItemNameResult>'
check "GetFieldNames gives the Fields setting" "$(soap GetFieldNames)" '<GetFieldNamesResult>CompanyName,ContactName,City,Country</GetFieldNamesResult>'

check "a filter narrows GetIDList" "$(soap GetIDList "$uk")" '<GetIDListResult><string>AROUT</string></GetIDListResult>'
check "a filter narrows GetItemFields" "$(soap GetItemFields "<id>ALFKI</id>$uk")" '<GetItemFieldsResult>&lt;items /&gt;</GetItemFieldsResult>'
check "a filter narrows GetItemName" "$(soap GetItemName "<id>ALFKI</id>$uk")" '<GetItemNameResult />'
check "an unknown id has an empty items document" "$(soap GetItemFields "<id>ZZZZZ</id>$all")" '<GetItemFieldsResult>&lt;items /&gt;</GetItemFieldsResult>'
check "an unknown id has an empty name" "$(soap GetItemName "<id>ZZZZZ</id>$all")" '<GetItemNameResult />'

soap Update "<id>AROUT</id><updateString>City = 'Paris'</updateString>" > /dev/null
check "Update sets the City" "$(soap GetItemFields "<id>AROUT</id>$all")" 'City"&gt;Paris&lt;'
check "Update leaves another customer's City" "$(soap GetItemFields "<id>ALFKI</id>$all")" 'City"&gt;Berlin&lt;'
soap Insert "<id>NEWCO</id><addfields>CompanyName</addfields><addvalues>'New Company'</addvalues>" > /dev/null
soap Insert "<id>XYZ</id><addfields>CompanyName</addfields><addvalues>'Short Id'</addvalues>" > /dev/null
ids=$(soap GetIDList "$all")
check "Insert keeps a five-character id whole" "$ids" '<string>NEWCO</string>'
check "Insert takes an id shorter than four characters" "$ids" '<string>XYZ</string>'
soap Delete '<id>ALFKI</id>' > /dev/null
check "Delete removes the customer" "$(soap GetIDList "$all")" '<GetIDListResult>(<string>(ANATR|AROUT|BERGS|NEWCO|XYZ)</string>)+</GetIDListResult>'
check "Delete keeps its orders, with CustomerID NULL" \
  "$(PGPASSWORD=northwind psql -h localhost -U northwind -Atc 'SELECT OrderID FROM Orders WHERE CustomerID IS NULL ORDER BY 1' northwind)" '^10643.10692$'

kill $pid
wait $pid
echo "$passed passed, $failed failed"
[ $failed = 0 ]
