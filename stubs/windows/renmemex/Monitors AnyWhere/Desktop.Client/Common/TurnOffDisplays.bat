#!/bin/sh
# Stand-in for the agent's TurnOffDisplays.bat, which turns the displays off.
# It only records what it was asked to do: one line in $RENMEMEX_STUB_RECORD
# (default ${TMPDIR:-/tmp}/renmemex-stubs.log).
printf '%s %s %s\n' "$(date '+%F %T')" "TurnOffDisplays.bat" "$*" >> "${RENMEMEX_STUB_RECORD:-${TMPDIR:-/tmp}/renmemex-stubs.log}"
