#!/usr/bin/env bash
# Stand-in for the ticket printer and its spooler on Linux: starts CUPS if it is not running
# and adds a cups-pdf queue named Ticket (jobs become PDFs under $HOME/PDF), then builds the
# winspool.Drv stand-in (winspool.c beside this file) where Mono's DllImport finds it.
set -e
here=$(cd "$(dirname "$0")" && pwd)
running() { lpstat -r 2>/dev/null | grep -qx 'scheduler is running'; }
if ! running; then
  cupsd
  for _ in $(seq 50); do running && break; sleep 0.2; done
fi
lpstat -p Ticket >/dev/null 2>&1 || lpadmin -p Ticket -E -v cups-pdf:/ -m lsb/usr/cups-pdf/CUPS-PDF_noopt.ppd
cupsenable Ticket
cupsaccept Ticket
gcc -shared -fPIC -O2 -o /usr/lib/libwinspool.Drv.so "$here/winspool.c"
