# Sourced by test.sh and start.sh: installs what this machine lacks, builds the solution and the
# native stand-in, and puts that on LD_LIBRARY_PATH.
set -e
root=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)

missing=()
command -v mono >/dev/null || missing+=(mono-complete)
command -v Xvfb >/dev/null || missing+=(xvfb)
command -v xauth >/dev/null || missing+=(xauth)
command -v gcc >/dev/null || missing+=(gcc)
if [ ${#missing[@]} -gt 0 ]; then
    apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q "${missing[@]}"
fi

dotnet build "$root/SolmeRex.slnx" -nologo -v q -clp:ErrorsOnly
mkdir -p "$root/stubs/win32/bin"
gcc -shared -fPIC -O2 -o "$root/stubs/win32/bin/libuser32.dll.so" "$root/stubs/win32/win32.c"
export LD_LIBRARY_PATH="$root/stubs/win32/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
