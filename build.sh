#!/usr/bin/env bash
# Builds NCInterop and runs it in a 32-bit Mono (the module keeps native pointers in 4-byte slots).
#   ./build.sh                 set up (once), build
#   ./build.sh test            ... then run the xunit tests
#   ./build.sh example [args]  ... then run the example
set -euo pipefail
cd "$(dirname "$0")"

case "$(dpkg --print-architecture)" in
    arm64) arch=armhf; cross=arm-linux-gnueabihf; emulator=qemu-arm ;;
    amd64) arch=i386; cross=i686-linux-gnu; emulator=qemu-i386 ;;
    *) echo "build.sh: no 32-bit runtime known for $(dpkg --print-architecture)" >&2; exit 1 ;;
esac
runtime=.mono32

packages=(mono-devel "gcc-$cross" "libc6-dev-$arch-cross" "libc6:$arch" "libgcc-s1:$arch" "zlib1g:$arch" "libgssapi-krb5-2:$arch")
if ! dpkg -s "${packages[@]}" >/dev/null 2>&1; then
    dpkg --add-architecture "$arch"
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y "${packages[@]}"
fi

if [ ! -x "$runtime/usr/bin/mono-sgen" ]; then
    rm -rf "$runtime" && mkdir -p "$runtime/debs"
    (cd "$runtime/debs" && apt-get download "mono-runtime-sgen:$arch" "mono-runtime-common:$arch")
    for deb in "$runtime"/debs/*.deb; do dpkg -x "$deb" "$runtime"; done
    sed "s#\$mono_libdir/libmono-native.so#$PWD/$runtime/usr/lib/libmono-native.so#" /etc/mono/config > "$runtime/config"
fi
mono=("$runtime/usr/bin/mono-sgen" --config "$runtime/config")
if ! "${mono[@]}" --version >/dev/null 2>&1; then
    command -v "$emulator" >/dev/null || DEBIAN_FRONTEND=noninteractive apt-get install -y qemu-user
    mono=("$emulator" -L / "${mono[@]}")
fi

dotnet build tests/NCInterop.Tests -nologo -v q
dotnet build example -nologo -v q
for out in tests/NCInterop.Tests/bin/Debug/net48 example/bin/Debug/net48; do
    "$cross-gcc" -shared -fPIC -O2 -Wall -o "$out/libNCNative.so" stubs/NCNative.c
done

case "${1:-}" in
    test)
        runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
        "${mono[@]}" "$runner" tests/NCInterop.Tests/bin/Debug/net48/NCInterop.Tests.dll -noshadow ;;
    example)
        shift
        "${mono[@]}" example/bin/Debug/net48/NCInterop.Example.exe "$@" ;;
esac
