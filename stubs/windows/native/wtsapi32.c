/*
 * Stand-in for Windows's wtsapi32.dll, built as libwtsapi32.so beside the programs that import
 * it. Only the entry point the code imports: the console user's token is a plain non-zero token.
 */
#include <stdint.h>

int WTSQueryUserToken(uint32_t sessionId, void **token)
{
    *token = (void *)1;
    return 1;
}
