/*
 * Stands in for msi.dll, the Windows Installer, for the installer's custom actions (BRINENIA.CustomAction) run
 * through the real DTF (Microsoft.Deployment.WindowsInstaller). Only the entry points DTF reaches
 * for what the actions call: session properties (CustomActionData and the others), records and
 * messages. Properties are what the caller set with MsiSetPropertyW; log lines and messages are
 * written to standard output. Built as libmsi.so beside the exe, the name Mono probes for msi.dll.
 *
 * Handles: records get handles from RECORD_BASE on; any other non-zero handle is the install
 * session that the caller handed to Session.FromHandle (one property table per process).
 * Strings are UTF-16, as DTF declares them (CharSet.Unicode).
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t WCHAR;
typedef uint32_t UINT;
typedef uint32_t MSIHANDLE;

#define ERROR_SUCCESS 0
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define ERROR_MORE_DATA 234
#define RECORD_BASE 0x1000
#define MAX_RECORDS 1024

typedef struct
{
    int Used;
    UINT FieldCount;
    WCHAR **Fields;
} Record;

typedef struct Property
{
    WCHAR *Name;
    WCHAR *Value;
    struct Property *Next;
} Property;

static Record Records[MAX_RECORDS];
static Property *Properties;

static size_t WideLength(const WCHAR *text)
{
    size_t length = 0;
    while (text && text[length])
    {
        length++;
    }
    return length;
}

static WCHAR *WideCopy(const WCHAR *text)
{
    size_t length = WideLength(text);
    WCHAR *copy = malloc((length + 1) * sizeof(WCHAR));
    if (length)
    {
        memcpy(copy, text, length * sizeof(WCHAR));
    }
    copy[length] = 0;
    return copy;
}

static int WideEqual(const WCHAR *left, const WCHAR *right)
{
    size_t length = WideLength(left);
    return length == WideLength(right) && memcmp(left, right, length * sizeof(WCHAR)) == 0;
}

/* Writes UTF-16 text to standard output as UTF-8. */
static void PrintWide(const WCHAR *text)
{
    for (size_t i = 0; text && text[i]; i++)
    {
        uint32_t c = text[i];
        if (c >= 0xD800 && c < 0xDC00 && text[i + 1] >= 0xDC00 && text[i + 1] < 0xE000)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (text[++i] - 0xDC00);
        }
        if (c < 0x80)
        {
            putchar((int)c);
        }
        else if (c < 0x800)
        {
            putchar(0xC0 | (c >> 6));
            putchar(0x80 | (c & 0x3F));
        }
        else if (c < 0x10000)
        {
            putchar(0xE0 | (c >> 12));
            putchar(0x80 | ((c >> 6) & 0x3F));
            putchar(0x80 | (c & 0x3F));
        }
        else
        {
            putchar(0xF0 | (c >> 18));
            putchar(0x80 | ((c >> 12) & 0x3F));
            putchar(0x80 | ((c >> 6) & 0x3F));
            putchar(0x80 | (c & 0x3F));
        }
    }
}

static Record *FindRecord(MSIHANDLE handle)
{
    if (handle < RECORD_BASE || handle >= RECORD_BASE + MAX_RECORDS || !Records[handle - RECORD_BASE].Used)
    {
        return NULL;
    }
    return &Records[handle - RECORD_BASE];
}

MSIHANDLE MsiCreateRecord(UINT fieldCount)
{
    for (int i = 0; i < MAX_RECORDS; i++)
    {
        if (!Records[i].Used)
        {
            Records[i].Used = 1;
            Records[i].FieldCount = fieldCount;
            Records[i].Fields = calloc(fieldCount + 1, sizeof(WCHAR *));
            return RECORD_BASE + i;
        }
    }
    return 0;
}

/* A record's last field; an invalid handle gives -1, as msi.dll does. */
UINT MsiRecordGetFieldCount(MSIHANDLE handle)
{
    Record *record = FindRecord(handle);
    return record ? record->FieldCount : (UINT)-1;
}

UINT MsiRecordSetStringW(MSIHANDLE handle, UINT field, const WCHAR *value)
{
    Record *record = FindRecord(handle);
    if (!record)
    {
        return ERROR_INVALID_HANDLE;
    }
    if (field > record->FieldCount)
    {
        return ERROR_INVALID_PARAMETER;
    }
    free(record->Fields[field]);
    record->Fields[field] = value && value[0] ? WideCopy(value) : NULL;
    return ERROR_SUCCESS;
}

UINT MsiCloseHandle(MSIHANDLE handle)
{
    Record *record = FindRecord(handle);
    if (record)
    {
        for (UINT i = 0; i <= record->FieldCount; i++)
        {
            free(record->Fields[i]);
        }
        free(record->Fields);
        record->Used = 0;
    }
    return ERROR_SUCCESS;
}

/* Writes the record's text (its field 0) to standard output under the message type's name. */
int MsiProcessMessage(MSIHANDLE install, UINT messageType, MSIHANDLE handle)
{
    static const char *Names[] = { "FatalExit", "Error", "Warning", "User", "Info" };
    Record *record = FindRecord(handle);
    UINT type = messageType >> 24;
    if (!install || FindRecord(install) || !record)
    {
        return -1;
    }
    if (type < sizeof(Names) / sizeof(Names[0]))
    {
        printf("%s: ", Names[type]);
    }
    else
    {
        printf("Message 0x%08X: ", messageType);
    }
    PrintWide(record->Fields[0]);
    putchar('\n');
    fflush(stdout);
    return 0;
}

UINT MsiSetPropertyW(MSIHANDLE install, const WCHAR *name, const WCHAR *value)
{
    if (!install || FindRecord(install))
    {
        return ERROR_INVALID_HANDLE;
    }
    if (!name || !name[0])
    {
        return ERROR_INVALID_PARAMETER;
    }
    for (Property **link = &Properties; *link; link = &(*link)->Next)
    {
        if (WideEqual((*link)->Name, name))
        {
            Property *found = *link;
            *link = found->Next;
            free(found->Name);
            free(found->Value);
            free(found);
            break;
        }
    }
    if (value && value[0])
    {
        Property *property = malloc(sizeof(Property));
        property->Name = WideCopy(name);
        property->Value = WideCopy(value);
        property->Next = Properties;
        Properties = property;
    }
    return ERROR_SUCCESS;
}

/* An unset property reads as "". *size is the buffer's length in characters, the terminator
   included; on return it holds the value's length without the terminator. */
UINT MsiGetPropertyW(MSIHANDLE install, const WCHAR *name, WCHAR *buffer, UINT *size)
{
    const WCHAR *value = NULL;
    if (!install || FindRecord(install))
    {
        return ERROR_INVALID_HANDLE;
    }
    if (!name || !size)
    {
        return ERROR_INVALID_PARAMETER;
    }
    for (Property *property = Properties; property; property = property->Next)
    {
        if (WideEqual(property->Name, name))
        {
            value = property->Value;
        }
    }
    UINT length = (UINT)WideLength(value);
    UINT capacity = *size;
    *size = length;
    if (!buffer || capacity <= length)
    {
        return ERROR_MORE_DATA;
    }
    if (length)
    {
        memcpy(buffer, value, length * sizeof(WCHAR));
    }
    buffer[length] = 0;
    return ERROR_SUCCESS;
}

/* The stand-in runs every action as an immediate one: not scheduled, rollback or commit. */
int MsiGetMode(MSIHANDLE install, UINT runMode)
{
    (void)install;
    (void)runMode;
    return 0;
}
