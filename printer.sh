#!/usr/bin/env bash
# Starts Debian's CUPS with the cups-pdf printer "PDF" (what the label printer stands in as);
# printed pages land as PDF files in /var/spool/cups-pdf/ANONYMOUS (or ~/PDF), each named with its
# job id ("job_N-...", cups-pdf's Label 1), so no print overwrites another.
set -eu
need=""
for p in cups printer-driver-cups-pdf libzint2.11 poppler-utils; do dpkg -s $p >/dev/null 2>&1 || need="$need $p"; done
if [ -n "$need" ]; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null
fi
sed -i 's/^#\?Label [0-9]$/Label 1/' /etc/cups/cups-pdf.conf
pgrep -x cupsd >/dev/null || /usr/sbin/cupsd
for i in $(seq 50); do lpstat -r >/dev/null 2>&1 && break; sleep 0.2; done
lpstat -p PDF >/dev/null 2>&1 || lpadmin -p PDF -E -v cups-pdf:/ -m lsb/usr/cups-pdf/CUPS-PDF_noopt.ppd
