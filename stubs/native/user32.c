/* Stand-in for the user32.dll window calls the client's second-instance path makes. Mono hands
   out no Win32 window handles for other processes (MainWindowHandle is 0 there), so no call
   reaches a window: each reports that it did nothing, as user32 does for a handle it can't use. */
#include <stdint.h>

int32_t ShowWindow(void *hwnd, int32_t cmd_show)
{
    return 0; /* window was not visible before */
}

int32_t SetForegroundWindow(void *hwnd)
{
    return 0; /* not brought to the foreground */
}

int32_t IsIconic(void *hwnd)
{
    return 0; /* not minimized */
}
