/* Stand-in for kernel32.dll's GetUserDefaultUILanguage: the user's UI language as a Windows
   LANGID, taken from the locale environment (LC_ALL, LC_MESSAGES, LANG) as the desktop sets it:
   German (de_*) gives de-DE, anything else en-US. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

uint16_t GetUserDefaultUILanguage(void)
{
    const char *names[] = { "LC_ALL", "LC_MESSAGES", "LANG" };
    for (int i = 0; i < 3; i++) {
        const char *value = getenv(names[i]);
        if (value && *value)
            return strncmp(value, "de", 2) == 0 ? 0x0407 : 0x0409;
    }
    return 0x0409;
}
