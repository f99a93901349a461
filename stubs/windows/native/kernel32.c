/*
 * Stand-in for Windows's kernel32.dll, built as libkernel32.so beside the programs that import
 * it. Only the entry points the code imports. Handles here are Mono's, not Windows's: closing
 * and terminating by handle succeed without effect.
 */
#define _GNU_SOURCE
#include <stdint.h>
#include <unistd.h>

typedef int BOOL;

uint32_t GetCurrentThreadId(void) { return (uint32_t)gettid(); }
uint32_t GetCurrentProcessId(void) { return (uint32_t)getpid(); }
BOOL TerminateProcess(void *process, uint32_t exitCode) { return 1; }
BOOL CloseHandle(void *handle) { return 1; }

/* The session of the user at the console: this one. */
uint32_t WTSGetActiveConsoleSessionId(void) { return 1; }
