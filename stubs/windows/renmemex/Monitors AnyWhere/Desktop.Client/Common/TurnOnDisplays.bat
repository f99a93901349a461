#!/bin/sh
# Stand-in for the agent's TurnOnDisplays.bat, which turns the displays on.
# It only records what it was asked to do: one line in $RENMEMEX_STUB_RECORD
# (default ${TMPDIR:-/tmp}/renmemex-stubs.log).
printf '%s %s %s\n' "$(date '+%F %T')" "TurnOnDisplays.bat" "$*" >> "${RENMEMEX_STUB_RECORD:-${TMPDIR:-/tmp}/renmemex-stubs.log}"
