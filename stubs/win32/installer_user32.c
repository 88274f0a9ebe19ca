/* Stand-in for user32.dll's ExitWindowsEx as the installer calls it (EnvironmentEx.RebootSystem after a deferred file
 * operation). It restarts nothing: the request ("flags reason") is appended to win32/ExitWindowsEx, and the pending
 * file operations stay recorded. */
#include "installer_common.h"

int ExitWindowsEx(uint32_t flags, uint32_t reason)
{
    char path[1200];
    installer_state_path("ExitWindowsEx", path, sizeof(path));
    FILE *f = fopen(path, "a");
    if (!f) return 0;
    fprintf(f, "0x%x 0x%x\n", flags, reason);
    fclose(f);
    return 1;
}
