#!/bin/sh
# Stand-in for PnPInstall.exe, Regsvr32.exe and Regasm.exe, copied under each of those names:
# driver installation and COM registration can't be had off Windows. It prints the name it was
# started under and its arguments, and answers success.
echo "$(basename "$0") $*"
