#!/usr/bin/env bash
# wisper 的构建、测试与启动脚本（Debian，dotnet SDK + Mono）
#   bash run.sh install                 只安装缺少的 Debian 包
#   bash run.sh test                    安装缺少的包，构建全部项目和 stubs/，在虚拟显示上运行全部测试
#   bash run.sh start [--floating-demo] 构建后启动 stubs/ 里的替身和程序本身
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$(pwd)
APP_DIR="$ROOT/bin/Debug/net48"
STUB_LIB_DIR="$ROOT/stubs/bin"
PACKAGES="mono-devel libgdiplus xvfb xdotool libx11-dev libxtst-dev fonts-wqy-microhei"
PIDS=()

cleanup() {
    for pid in "${PIDS[@]}"; do kill "$pid" 2>/dev/null || true; done
}
trap cleanup EXIT

install_packages() {
    local missing=()
    for pkg in $PACKAGES; do
        dpkg -s "$pkg" >/dev/null 2>&1 || missing+=("$pkg")
    done
    if [ ${#missing[@]} -gt 0 ]; then
        echo "安装缺少的包: ${missing[*]}"
        apt-get update -q
        DEBIAN_FRONTEND=noninteractive apt-get install -y -q "${missing[@]}"
    fi
}

build() {
    dotnet build wisper.sln -nologo -v q
    mkdir -p "$STUB_LIB_DIR"
    gcc -shared -fPIC -O2 -Wall -o "$STUB_LIB_DIR/libuser32.so" stubs/user32/user32.c -lX11 -lXtst -lpthread
    gcc -shared -fPIC -O2 -Wall -o "$STUB_LIB_DIR/libwinmm.so" stubs/winmm/winmm.c -lpthread -lm
}

# 没有 DISPLAY 时启动自己的 Xvfb
ensure_display() {
    if [ -z "${DISPLAY:-}" ]; then
        local n=90
        while [ -e "/tmp/.X11-unix/X$n" ] || [ -e "/tmp/.X$n-lock" ]; do n=$((n + 1)); done
        Xvfb ":$n" -noreset -screen 0 1280x1024x24 >/dev/null 2>&1 &
        PIDS+=($!)
        export DISPLAY=":$n"
        for _ in $(seq 50); do [ -e "/tmp/.X11-unix/X$n" ] && break; sleep 0.1; done
        echo "虚拟显示: $DISPLAY"
    fi
}

export LD_LIBRARY_PATH="$STUB_LIB_DIR${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
export MONO_IOMAP=all

case "${1:-}" in
    install)
        install_packages
        ;;
    test)
        install_packages
        build
        ensure_display
        dotnet test tests/wisper.Tests.csproj --no-build -nologo
        ;;
    start)
        shift
        install_packages
        build
        ensure_display
        mkdir -p "$APP_DIR/Storage/Logs"
        port="${WISPER_SERVER_PORT:-18080}"
        server_log="$APP_DIR/Storage/Logs/server.log"
        mono stubs/server/bin/Debug/net48/wisper-server.exe "$port" "${WISPER_LATEST_VERSION:-1.1.0.0}" >>"$server_log" 2>&1 &
        PIDS+=($!)
        for _ in $(seq 100); do (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.1; done
        export WISPER_API_BASE_URL="http://127.0.0.1:$port"
        echo "服务器替身: $WISPER_API_BASE_URL ，短信验证码见 $server_log"
        echo "程序日志: $APP_DIR/Storage/Logs/"
        cd "$APP_DIR"
        mono wisper.exe "$@"
        ;;
    *)
        echo "用法: bash run.sh install | test | start [--floating-demo]" >&2
        exit 2
        ;;
esac
