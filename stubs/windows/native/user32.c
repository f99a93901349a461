/*
 * Stand-in for Windows's user32.dll (windows, input, display settings), built as libuser32.so
 * beside the programs that import it. Only the entry points the code imports. There are no
 * Windows windows here: enumerations are empty, window calls succeed without effect, the cursor
 * is the position last set, and display settings are the X screen's (Xinerama head) size.
 * Cursor moves, mouse and key input are appended to $AGENT_STUB_RECORD when it is set.
 */
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <X11/Xlib.h>
#include <X11/extensions/Xinerama.h>

typedef int BOOL;
typedef void *HWND;
typedef uint16_t WCHAR;
typedef struct { int32_t x, y; } POINT;
typedef struct { int32_t left, top, right, bottom; } RECT;
typedef BOOL (*WNDENUMPROC)(HWND, int);

/* DEVMODEW as the caller declares it. */
typedef struct
{
    WCHAR dmDeviceName[32];
    int16_t dmSpecVersion, dmDriverVersion, dmSize, dmDriverExtra;
    int32_t dmFields, dmPositionX, dmPositionY, dmDisplayOrientation, dmDisplayFixedOutput;
    int16_t dmColor, dmDuplex, dmYResolution, dmTTOption, dmCollate;
    WCHAR dmFormName[32];
    int16_t dmLogPixels;
    int32_t dmBitsPerPel, dmPelsWidth, dmPelsHeight, dmDisplayFlags, dmDisplayFrequency;
    int32_t dmICMMethod, dmICMIntent, dmMediaType, dmDitherType, dmReserved1, dmReserved2;
    int32_t dmPanningWidth, dmPanningHeight;
} DEVMODEW;

static POINT cursor;

static void Record(const char *format, ...)
{
    const char *path = getenv("AGENT_STUB_RECORD");
    FILE *file = path ? fopen(path, "a") : NULL;
    if (file)
    {
        va_list arguments;
        va_start(arguments, format);
        fputs("user32 ", file);
        vfprintf(file, format, arguments);
        fputc('\n', file);
        va_end(arguments);
        fclose(file);
    }
}

void mouse_event(uint32_t flags, int dx, int dy, int data, uintptr_t extra)
{
    Record("mouse_event flags=0x%x at %d,%d data=%d", flags, cursor.x, cursor.y, data);
}

void keybd_event(uint8_t vk, uint8_t scan, uint32_t flags, uintptr_t extra)
{
    Record("keybd_event vk=%d flags=0x%x", vk, flags);
}
HWND FindWindow(const char *className, const char *windowName) { return 0; }
HWND FindWindowEx(HWND parent, HWND childAfter, const WCHAR *className, const WCHAR *windowName) { return 0; }
intptr_t SendMessage(HWND hWnd, uint32_t msg, intptr_t wParam, intptr_t lParam) { return 0; }
BOOL PostMessage(HWND hWnd, uint32_t msg, intptr_t wParam, intptr_t lParam) { return 1; }
BOOL SetWindowPos(HWND hWnd, int after, int x, int y, int cx, int cy, int flags) { return 1; }
BOOL ShowWindow(HWND hWnd, int cmd) { return 1; }
BOOL ShowWindowAsync(HWND hWnd, int cmd) { return 1; }
int GetSystemMetrics(int index) { return 0; }
int GetWindowLong(HWND hWnd, int index) { return 0; }
int SetWindowLong(HWND hWnd, int index, int value) { return 0; }
HWND GetForegroundWindow(void) { return 0; }
BOOL SetForegroundWindow(HWND hWnd) { return 1; }
HWND GetWindow(HWND hWnd, int cmd) { return 0; }
BOOL BringWindowToTop(HWND hWnd) { return 1; }
BOOL AttachThreadInput(uint32_t attach, uint32_t attachTo, BOOL doAttach) { return 1; }
BOOL BlockInput(BOOL block) { return 1; }
HWND GetShellWindow(void) { return 0; }
BOOL EnumWindows(WNDENUMPROC proc, int lParam) { return 1; }
BOOL IsWindowVisible(HWND hWnd) { return 0; }
BOOL IsIconic(HWND hWnd) { return 0; }
int GetWindowTextLength(HWND hWnd) { return 0; }
BOOL SystemParametersInfo(uint32_t action, uint32_t param, const WCHAR *value, uint32_t winIni) { return 1; }

uint32_t GetWindowThreadProcessId(HWND hWnd, uint32_t *processId)
{
    if (processId)
        *processId = 0;
    return 0;
}

int GetWindowText(HWND hWnd, WCHAR *text, int maxCount)
{
    if (text && maxCount > 0)
        text[0] = 0;
    return 0;
}

BOOL GetWindowRect(HWND hWnd, RECT *rect)
{
    memset(rect, 0, sizeof *rect);
    return 0;
}

BOOL GetCursorPos(POINT *point)
{
    *point = cursor;
    return 1;
}

BOOL SetCursorPos(int x, int y)
{
    cursor.x = x;
    cursor.y = y;
    Record("SetCursorPos %d,%d", x, y);
    return 1;
}

/* The device is named "Display N" (Mono's Windows Forms) or "\\.\DISPLAYN" (Windows, from 1). */
BOOL EnumDisplaySettings(const WCHAR *deviceName, int mode, DEVMODEW *devMode)
{
    int index = 0, digits = 0, count = 0, found = 0;
    const WCHAR *c;
    for (c = deviceName; c && *c; c++)
    {
        if (*c >= '0' && *c <= '9')
        {
            index = (digits ? index * 10 : 0) + (*c - '0');
            digits = 1;
        }
        else
            digits = 0;
    }
    if (deviceName && deviceName[0] == '\\')
        index--;
    Display *display = XOpenDisplay(0);
    if (!display)
        return 0;
    int eventBase, errorBase;
    XineramaScreenInfo *heads = XineramaQueryExtension(display, &eventBase, &errorBase) && XineramaIsActive(display)
        ? XineramaQueryScreens(display, &count) : 0;
    if (heads && index >= 0 && index < count)
    {
        devMode->dmPositionX = heads[index].x_org;
        devMode->dmPositionY = heads[index].y_org;
        devMode->dmPelsWidth = heads[index].width;
        devMode->dmPelsHeight = heads[index].height;
        found = 1;
    }
    else if (!heads && index == 0)
    {
        devMode->dmPositionX = devMode->dmPositionY = 0;
        devMode->dmPelsWidth = DisplayWidth(display, DefaultScreen(display));
        devMode->dmPelsHeight = DisplayHeight(display, DefaultScreen(display));
        found = 1;
    }
    if (found)
        devMode->dmBitsPerPel = DefaultDepth(display, DefaultScreen(display));
    if (heads)
        XFree(heads);
    XCloseDisplay(display);
    return found;
}
