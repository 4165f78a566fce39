#!/bin/bash
# Builds TELMENO, starts the stand-in server (stubs/server) and runs the program under Mono on
# $DISPLAY. Pages of the stand-in scanners: TELMENO_SCAN_PAGES, else three pages made here.
set -e
cd "$(dirname "$0")"
[ -n "$DISPLAY" ] || { echo "DISPLAY no está definido (p. ej. Xvfb :99 & export DISPLAY=:99)"; exit 1; }
dotnet build src/TELMENO/TELMENO.csproj -c Release -nologo -v q
OUT="$PWD/src/TELMENO/bin/Release/net48"
RUN=/TMP/TELMENO
mkdir -p "$RUN/TEMP" "$RUN/perfil" "$RUN/paginas"
export TEMP="$RUN/TEMP" USERPROFILE="$RUN/perfil" USERNAME="${USER:-telmeno}"
if [ -z "$TELMENO_SCAN_PAGES" ]; then
  export TELMENO_SCAN_PAGES="$RUN/paginas"
  python3 - "$TELMENO_SCAN_PAGES" <<'PY'
import struct, sys
w, h = 848, 1100  # A carta a 100 ppp (filas múltiplo de 4 bytes)
for n, tinta in (("1", True), ("2", False), ("3", True)):
    fila = bytearray(b"\xff" * (w * 3))
    datos = bytearray()
    for y in range(h):
        r = bytearray(fila)
        if tinta and y % 40 < 12 and 100 < y < 1000: r[300:2250] = b"\x00" * 1950
        datos += r
    cab = struct.pack("<IiiHHIIiiII", 40, w, h, 1, 24, 0, len(datos), 3937, 3937, 0, 0)
    with open(sys.argv[1] + "/pagina_" + n + ".bmp", "wb") as f:
        f.write(b"BM" + struct.pack("<IHHI", 54 + len(datos), 0, 0, 54) + cab + datos)
PY
fi
# Program.Main lee <carpeta del .exe> + "\hzenbevik.ini": en Linux, un único nombre de fichero
[ -f "$OUT\\hzenbevik.ini" ] || cp src/TELMENO/hzenbevik.ini "$OUT\\hzenbevik.ini"
python3 stubs/server/server.py "$RUN/telmeno.db" --port 8765 --share "$RUN/share" 2>"$RUN/server.log" &
SERVER=$!
trap 'kill $SERVER 2>/dev/null || true' EXIT
sleep 1
mono "$OUT/TELMENO.exe"
