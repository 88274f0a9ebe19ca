/* Stand-in for kernel32.dll's GetDiskFreeSpaceExW as ConfigurationAgent.exe calls it (DiskSpaceValidator): the free,
 * total and total-free bytes of the file system holding the given folder, from statvfs. The path is UTF-16. */
#include <errno.h>
#include <stdint.h>
#include <sys/statvfs.h>

static void agent_utf16_to_utf8(const uint16_t *src, char *dst, int size)
{
    int n = 0;
    for (; src && *src && n < size - 4; src++)
    {
        uint32_t c = *src;
        if (c < 0x80) dst[n++] = (char)c;
        else if (c < 0x800) { dst[n++] = (char)(0xC0 | (c >> 6)); dst[n++] = (char)(0x80 | (c & 0x3F)); }
        else { dst[n++] = (char)(0xE0 | (c >> 12)); dst[n++] = (char)(0x80 | ((c >> 6) & 0x3F)); dst[n++] = (char)(0x80 | (c & 0x3F)); }
    }
    dst[n] = '\0';
}

int GetDiskFreeSpaceExW(const uint16_t *directory, uint64_t *freeAvailable, uint64_t *total, uint64_t *totalFree)
{
    char path[4096];
    struct statvfs st;
    agent_utf16_to_utf8(directory, path, sizeof(path));
    if (statvfs(path[0] ? path : ".", &st) != 0)
        return 0; /* errno is what Mono's Marshal.GetLastWin32Error reports */
    if (freeAvailable) *freeAvailable = (uint64_t)st.f_bavail * st.f_frsize;
    if (total) *total = (uint64_t)st.f_blocks * st.f_frsize;
    if (totalFree) *totalFree = (uint64_t)st.f_bfree * st.f_frsize;
    return 1;
}
