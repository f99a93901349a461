/*
 * Stand-in for Windows's shlwapi.dll, built as libshlwapi.so beside the programs that import it.
 * Only the entry point the code imports: IsOS, by its ordinal #437. This machine is no Windows
 * server.
 */
int IsOS(int os) __asm__("\"#437\"");

int IsOS(int os) { return 0; }
