/*
 * Stand-in for Windows's userenv.dll, built as libuserenv.so beside the programs that import it.
 * Only the entry points the code imports: an empty environment block (the started program
 * inherits the caller's environment).
 */
#include <stdint.h>

static uint16_t empty[2];

int CreateEnvironmentBlock(void **environment, void *token, int inherit)
{
    *environment = empty;
    return 1;
}

int DestroyEnvironmentBlock(void *environment) { return 1; }
