/* Stand-in for ntdll.dll's RtlGetVersion: fills OSVERSIONINFOW with the Windows version this
   client targets (10.0), as the real call does; the caller's struct holds a 128-wchar CSDVersion. */
#include <stdint.h>
#include <string.h>

typedef struct {
    uint32_t size, major, minor, build, platform;
    uint16_t csd_version[128];
} os_version_info;

uint32_t RtlGetVersion(os_version_info *info)
{
    memset(info->csd_version, 0, sizeof info->csd_version);
    info->major = 10;
    info->minor = 0;
    info->build = 19045;
    info->platform = 2; /* VER_PLATFORM_WIN32_NT */
    return 0;           /* STATUS_SUCCESS */
}
