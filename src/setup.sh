#!/bin/sh
# 一度だけ実行するセットアップ: MonoGame の実行とコンテンツビルドに要る Debian パッケージを入れる
set -e
SUDO=""; [ "$(id -u)" = 0 ] || SUDO=sudo
$SUDO apt-get update
$SUDO apt-get install -y libsdl2-2.0-0 libopenal-dev libgl1-mesa-dri xvfb xauth \
    libfreeimage-dev libfreetype6 ffmpeg fonts-dejavu-core
# コンテンツビルダー 3.8.3 は音声変換に mgcb-ffmpeg / mgcb-ffprobe を PATH から探す
$SUDO ln -sf "$(command -v ffmpeg)" /usr/local/bin/mgcb-ffmpeg
$SUDO ln -sf "$(command -v ffprobe)" /usr/local/bin/mgcb-ffprobe
