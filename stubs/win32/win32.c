/*
 * Stand-in for the Windows system libraries that SolmeRex calls through P/Invoke and that don't
 * exist outside Windows. Built as libuser32.dll.so, Mono runs the project's own, unchanged
 * [DllImport("user32.dll")] declarations against it.
 *
 * user32: RegisterWindowMessageW gives each message name its own number in the range Windows
 * uses for registered messages (0xC000 to 0xFFFF), the same number for the same name.
 * PostMessageW has no other process's windows to reach here; it accepts the message.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t WCHAR;

static WCHAR *registered[0x4000];
static unsigned registered_count;

static size_t wide_length(const WCHAR *s)
{
    size_t n = 0;
    while (s[n]) n++;
    return n;
}

unsigned RegisterWindowMessageW(const WCHAR *name)
{
    size_t size;
    unsigned i;

    if (name == NULL || name[0] == 0) return 0;
    size = (wide_length(name) + 1) * sizeof(WCHAR);
    for (i = 0; i < registered_count; i++)
        if (memcmp(registered[i], name, size) == 0) return 0xC000 + i;
    if (registered_count == sizeof registered / sizeof registered[0]) return 0;
    registered[registered_count] = malloc(size);
    memcpy(registered[registered_count], name, size);
    return 0xC000 + registered_count++;
}

int PostMessageW(void *hwnd, unsigned msg, uintptr_t wparam, intptr_t lparam)
{
    (void)hwnd; (void)msg; (void)wparam; (void)lparam;
    return 1;
}
