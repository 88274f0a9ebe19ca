/* Helpers shared by the installer's Win32 stand-ins (installer_*.c): UTF-16 <-> UTF-8 strings and the folder where
 * the stand-ins keep this machine's state (services, accounts, pending file operations): $MONO_REGISTRY_PATH/win32,
 * the run's own registry folder, or /tmp/win32 when it is not set. */
#ifndef INSTALLER_COMMON_H
#define INSTALLER_COMMON_H
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

static inline void installer_from_utf16(const uint16_t *src, char *dst, size_t size)
{
    size_t n = 0;
    for (; src && *src && n + 4 < size; src++)
    {
        uint32_t c = *src;
        if (c < 0x80) dst[n++] = (char)c;
        else if (c < 0x800) { dst[n++] = (char)(0xC0 | (c >> 6)); dst[n++] = (char)(0x80 | (c & 0x3F)); }
        else { dst[n++] = (char)(0xE0 | (c >> 12)); dst[n++] = (char)(0x80 | ((c >> 6) & 0x3F)); dst[n++] = (char)(0x80 | (c & 0x3F)); }
    }
    dst[n] = '\0';
}

/* Writes s as UTF-16 (with its terminator) at dst when dst is not NULL; returns the number of code units written. */
static inline size_t installer_to_utf16(const char *s, uint16_t *dst)
{
    size_t n = 0;
    const unsigned char *p = (const unsigned char *)s;
    while (*p)
    {
        uint32_t c = *p++;
        if (c >= 0xE0 && p[0] && p[1]) { c = ((c & 0x0F) << 12) | ((p[0] & 0x3F) << 6) | (p[1] & 0x3F); p += 2; }
        else if (c >= 0xC0 && p[0]) { c = ((c & 0x1F) << 6) | (p[0] & 0x3F); p += 1; }
        if (dst) dst[n] = (uint16_t)c;
        n++;
    }
    if (dst) dst[n] = 0;
    return n + 1;
}

static inline void installer_state_path(const char *name, char *path, size_t size)
{
    const char *root = getenv("MONO_REGISTRY_PATH");
    char folder[1024];
    snprintf(folder, sizeof(folder), "%s/win32", root && *root ? root : "/tmp");
    for (char *p = folder + 1; *p; p++)
        if (*p == '/') { *p = '\0'; mkdir(folder, 0755); *p = '/'; }
    mkdir(folder, 0755);
    snprintf(path, size, "%s/%s", folder, name);
}
#endif
