/*
 * Stand-in for Windows's shell32.dll, built as libshell32.so beside the programs that import it.
 * Only the entry point the code imports: the Downloads known folder is Downloads in $HOME.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef struct { uint32_t a; uint16_t b, c; uint8_t d[8]; } GUID;

static const GUID Downloads = { 0x374DE290, 0x123F, 0x4565, { 0x91, 0x64, 0x39, 0xC4, 0x92, 0x5E, 0x46, 0x7B } };

/* The path is UTF-16, allocated for the caller to free. */
int SHGetKnownFolderPath(const GUID *id, uint32_t flags, void *token, uint16_t **path)
{
    const char *home = getenv("HOME");
    if (!home || memcmp(id, &Downloads, sizeof Downloads) != 0)
        return (int)0x80070002; /* HRESULT for "file not found" */
    size_t length = strlen(home) + strlen("/Downloads");
    uint16_t *result = malloc((length + 1) * sizeof *result);
    size_t i = 0;
    for (const char *c = home; *c; c++)
        result[i++] = (unsigned char)*c;
    for (const char *c = "/Downloads"; *c; c++)
        result[i++] = *c;
    result[i] = 0;
    *path = result;
    return 0;
}
