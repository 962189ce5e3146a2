/* Stand-in for the kernel32.dll calls of the VPN library's certificate PIN handling: an event
   object (CreateEventW, WaitForSingleObject) and an anonymous file mapping
   (CreateFileMappingW, backed by zeroed memory). Handles are pointers to the objects. */
#include <stdint.h>
#include <stdlib.h>
#include <time.h>

typedef struct { int manual_reset; volatile int signaled; } win_event;

void *CreateEventW(void *attributes, int manual_reset, int initial_state, const uint16_t *name)
{
    win_event *e = calloc(1, sizeof *e);
    if (e) {
        e->manual_reset = manual_reset;
        e->signaled = initial_state;
    }
    return e;
}

/* WAIT_OBJECT_0 once the event is signalled, WAIT_TIMEOUT after ms milliseconds. */
uint32_t WaitForSingleObject(void *handle, uint32_t ms)
{
    win_event *e = handle;
    struct timespec tick = { 0, 1000000 };
    for (uint32_t waited = 0; !e->signaled; waited++) {
        if (waited >= ms)
            return 0x102;
        nanosleep(&tick, NULL);
    }
    if (!e->manual_reset)
        e->signaled = 0;
    return 0;
}

void *CreateFileMappingW(void *file, void *attributes, uint32_t protect, uint32_t size_high,
                         uint32_t size_low, const uint16_t *name)
{
    return calloc(1, size_low);
}
