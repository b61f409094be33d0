#!/bin/sh
# Stand-in for the application that NewEraSetting configures, which is not to be had here.
#   install: leaves its install key, SOFTWARE\Zalritra\Kouteizu under HKLM in Mono's registry
#   run:     starts a process named KOUTEIZU in the background, which runs until it is ended
case "$1" in
  install) mkdir -p "${MONO_REGISTRY_PATH:-/etc/mono/registry}/LocalMachine/software/zalritra/kouteizu" ;;
  run) dir=$(mktemp -d); cp /bin/sleep "$dir/KOUTEIZU"; "$dir/KOUTEIZU" infinity & ;;
  *) echo "usage: $0 install|run" >&2; exit 2 ;;
esac
