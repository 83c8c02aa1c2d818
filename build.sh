# Sourced by test.sh and start.sh: installs what this machine lacks, builds the solution and the
# native stand-in, and puts that on LD_LIBRARY_PATH.
set -e
root=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)

missing=()
for tool in mono:mono-complete cert-sync:mono-complete Xvfb:xvfb xauth:xauth gcc:gcc openssl:openssl curl:curl xdg-open:xdg-utils; do
    command -v "${tool%%:*}" >/dev/null || missing+=("${tool#*:}")
done
if [ ${#missing[@]} -gt 0 ]; then
    apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q "${missing[@]}"
fi

dotnet build "$root/SolmeRex.slnx" -nologo -v q -clp:ErrorsOnly
mkdir -p "$root/stubs/win32/bin"
for library in user32 gdi32 fwpuclnt Iphlpapi; do
    gcc -shared -fPIC -O2 -o "$root/stubs/win32/bin/lib$library.dll.so" "$root/stubs/win32/win32.c"
done
export LD_LIBRARY_PATH="$root/stubs/win32/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
# The crash report file's path is written with backslashes.
export MONO_IOMAP=all

# For this HOME: starts the account service stand-in on port $1 unless something answers there,
# makes Mono trust its certificate, writes a settings file that points at it when there is none
# yet, and makes the registry's Run key that every Windows has.
setup_home() {
    local port=$1 dir="$root/stubs/AccountService" settings="$HOME/.config/.pelrerex/settings"
    mkdir -p "$dir/bin/cert"
    [ -f "$dir/bin/cert/localhost.pem" ] || openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=localhost \
        -addext subjectAltName=DNS:localhost -keyout "$dir/bin/cert/localhost.key" -out "$dir/bin/cert/localhost.pem" 2>/dev/null
    cert-sync --quiet --user "$dir/bin/cert/localhost.pem" >/dev/null
    if ! curl -sk -o /dev/null "https://localhost:$port/"; then
        (cd "$dir" && exec dotnet bin/Debug/net10.0/AccountService.dll "$port" bin/cert/localhost.pem bin/cert/localhost.key >/dev/null 2>&1) &
        account_service_pid=$!
        for _ in $(seq 100); do curl -sk -o /dev/null "https://localhost:$port/" && break; sleep 0.2; done
    fi
    if [ ! -f "$settings" ]; then
        mkdir -p "$(dirname "$settings")"
        echo "{\"servers\":[{\"address\":\"localhost:$port\",\"distance\":1.0}]}" > "$settings"
    fi
    mkdir -p "$HOME/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/run"
}
