/* Stand-in for kernel32.dll's MoveFileExW and CloseHandle as the installer (IBM.Selnetec.Interop MoveFile, TokenHandle)
 * calls them. A move or delete with MOVEFILE_DELAY_UNTIL_REBOOT is recorded, as Windows does, in the list of pending
 * file operations (win32/PendingFileRenameOperations: "source<TAB>target" lines, an empty target = delete) to be carried
 * out at the next restart; other moves and deletes are done at once (backslashes read as '/'). Errors go to errno
 * (Mono's GetLastWin32Error). */
#include <errno.h>
#include <unistd.h>
#include "installer_common.h"

enum { MOVEFILE_REPLACE_EXISTING = 1, MOVEFILE_DELAY_UNTIL_REBOOT = 4 };
enum { ERROR_FILE_NOT_FOUND = 2, ERROR_ACCESS_DENIED = 5, ERROR_ALREADY_EXISTS = 183 };

static void installer_unix_path(const uint16_t *src, char *dst, size_t size)
{
    installer_from_utf16(src, dst, size);
    for (char *p = dst; *p; p++)
        if (*p == '\\') *p = '/';
}

int MoveFileExW(const uint16_t *existing, const uint16_t *newName, uint32_t flags)
{
    char from[4096], to[4096];
    struct stat st;

    if (flags & MOVEFILE_DELAY_UNTIL_REBOOT)
    {
        char path[1200];
        installer_from_utf16(existing, from, sizeof(from));
        installer_from_utf16(newName, to, sizeof(to));
        installer_state_path("PendingFileRenameOperations", path, sizeof(path));
        FILE *f = fopen(path, "a");
        if (!f) { errno = ERROR_ACCESS_DENIED; return 0; }
        fprintf(f, "%s\t%s\n", from, newName ? to : "");
        fclose(f);
        return 1;
    }

    installer_unix_path(existing, from, sizeof(from));
    if (stat(from, &st) != 0) { errno = ERROR_FILE_NOT_FOUND; return 0; }
    if (!newName)
    {
        if ((S_ISDIR(st.st_mode) ? rmdir(from) : unlink(from)) != 0) { errno = ERROR_ACCESS_DENIED; return 0; }
        return 1;
    }
    installer_unix_path(newName, to, sizeof(to));
    if (!(flags & MOVEFILE_REPLACE_EXISTING) && stat(to, &st) == 0) { errno = ERROR_ALREADY_EXISTS; return 0; }
    if (rename(from, to) != 0) { errno = ERROR_ACCESS_DENIED; return 0; }
    return 1;
}

/* The handles the stand-ins give out (logon tokens, which are Unix uids) hold nothing to free. */
int CloseHandle(void *handle)
{
    (void)handle;
    return 1;
}
