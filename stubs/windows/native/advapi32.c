/*
 * Stand-in for Windows's advapi32.dll, built as libadvapi32.so beside the programs that import
 * it. Only the entry points the code imports: a token is passed on as it is, and a process
 * started "as the user" is started as this user, detached, from its command line (one quoted or
 * plain path; Windows backslashes become slashes; a program the system cannot run is run by mono).
 */
#include <stdint.h>
#include <string.h>
#include <unistd.h>
#include <sys/wait.h>

typedef struct { void *process, *thread; int32_t processId, threadId; } PROCESS_INFORMATION;

int DuplicateTokenEx(void *existing, uint32_t access, void *attributes, int level, int type, void **token)
{
    *token = existing;
    return 1;
}

int CreateProcessAsUser(void *token, const uint16_t *applicationName, const uint16_t *commandLine,
    void *processAttributes, void *threadAttributes, int inheritHandles, uint32_t flags,
    void *environment, const uint16_t *currentDirectory, void *startupInfo, PROCESS_INFORMATION *information)
{
    char path[4096];
    size_t n = 0;
    for (const uint16_t *c = commandLine; c && *c && n < sizeof path - 1; c++)
    {
        if (*c != '"')
            path[n++] = *c == '\\' ? '/' : (char)*c;
    }
    path[n] = 0;
    memset(information, 0, sizeof *information);
    pid_t child = fork();
    if (child < 0)
        return 0;
    if (child == 0)
    {
        if (fork() == 0)
        {
            setsid();
            execl(path, path, (char *)0);
            execlp("mono", "mono", path, (char *)0);
        }
        _exit(0);
    }
    waitpid(child, 0, 0);
    information->processId = child;
    return 1;
}
