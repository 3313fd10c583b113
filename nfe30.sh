#!/usr/bin/env bash
# Start: lays the working folder ($NFE30_PASTA, default ~/nfe30/trabalho) with the config, the
# schemas and a test certificate if the store has none for the config's CNPJ, starts the stand-in
# SEFAZ (stubs/Sefaz) if it isn't running, and runs the COM client's part (examples/Cliente)
# with the arguments given, e.g.: ./nfe30.sh Disponibilidade
set -e
raiz=$(cd "$(dirname "$0")" && pwd)
saida=bin/Debug/net48
[ -f "$raiz/examples/Cliente/$saida/Cliente.exe" ] && [ -f "$raiz/stubs/Sefaz/$saida/Sefaz.exe" ] ||
    dotnet build "$raiz/NFe.slnx" -v q -nologo >&2
pasta=${NFE30_PASTA:-$HOME/nfe30/trabalho}
mkdir -p "$pasta" && cd "$pasta"
# Under Mono a backslash is part of a file name: each name is laid as the code composes it.
config='c:\temp\var\nfconfig.xml'
[ -f "$config" ] || cp "$raiz/src/ClassLibrary/nfconfig.xml" "$config"
for x in "$raiz"/src/ClassLibrary/xsd/*.xsd; do cp "$x" "$pasta\\xsd\\${x##*/}"; done
cnpj=$(sed -n 's:.*<CNPJ>\(.*\)</CNPJ>.*:\1:p' "$config")
porta=$(sed -n 's|.*<NFeStatusServico>http://127.0.0.1:\([0-9]*\)/.*|\1|p' "$config")
if ! certmgr -list -c My 2>/dev/null | grep -q "$cnpj"; then
    openssl req -x509 -newkey rsa:2048 -nodes -keyout cert.key -out cert.crt -days 365 -subj "/CN=EMPRESA TESTE:$cnpj" 2>/dev/null
    openssl pkcs12 -export -legacy -in cert.crt -inkey cert.key -out cert.pfx -passout pass:nfe30
    certmgr -add -c -p nfe30 My cert.pfx >/dev/null
fi
if [ -n "$porta" ] && ! (exec 3<>"/dev/tcp/127.0.0.1/$porta") 2>/dev/null; then
    nohup mono "$raiz/stubs/Sefaz/$saida/Sefaz.exe" "$porta" 11222333000181 >sefaz.log 2>&1 &
    for i in $(seq 50); do (exec 3<>"/dev/tcp/127.0.0.1/$porta") 2>/dev/null && break; sleep 0.2; done
fi
exec mono "$raiz/examples/Cliente/$saida/Cliente.exe" "$@"
