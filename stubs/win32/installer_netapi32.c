/* Stand-in for netapi32.dll's account calls as the installer makes them (IBM.Selnetec.Interop UserAccount: the
 * account list of FormUserAccount's Browse, FormNewUser's Create; ServiceCredentialChecker): the machine's local
 * accounts kept in win32/users ("name<TAB>password<TAB>privilege<TAB>flags<TAB>comment<TAB>home<TAB>script" lines;
 * privilege 0 guest, 1 user, 2 administrator), started with the built-in Administrator and Guest, and the local group
 * members in win32/groups ("group<TAB>DOMAIN\name"). Administrators members list with the administrator privilege.
 * This machine is joined to no domain (NetGetJoinInformation is the agent's), so no domain controller is found.
 * Buffers are one malloc block, released by NetApiBufferFree. */
#include <ctype.h>
#include <strings.h>
#include "installer_common.h"

enum { NERR_Success = 0, ERROR_INVALID_LEVEL = 124, NERR_GroupNotFound = 2220, NERR_UserNotFound = 2221,
       NERR_UserExists = 2224, NERR_DCNotFound = 2453 };

typedef struct
{
    uint16_t *name, *password;
    uint32_t passwordAge, privilege;
    uint16_t *homeDir, *comment;
    uint32_t flags;
    uint16_t *scriptPath;
} installer_user_info_1;

typedef struct { char name[256], password[256], comment[512], home[512], script[512]; unsigned privilege, flags; } installer_user;

static void installer_users_path(char *path, size_t size)
{
    installer_state_path("users", path, size);
    FILE *f = fopen(path, "r");
    if (f) { fclose(f); return; }
    f = fopen(path, "w");
    if (!f) return;
    fprintf(f, "Administrator\t\t2\t%u\tBuilt-in account for administering the computer/domain\t\t\n", 0x201u);
    fprintf(f, "Guest\t\t0\t%u\tBuilt-in account for guest access to the computer/domain\t\t\n", 0x203u);
    fclose(f);
}

static void installer_field(char **cursor, char *dst, size_t size)
{
    char *tab = strpbrk(*cursor, "\t\n");
    size_t n = tab ? (size_t)(tab - *cursor) : strlen(*cursor);
    if (n >= size) n = size - 1;
    memcpy(dst, *cursor, n);
    dst[n] = '\0';
    *cursor += n + (tab && *tab == '\t' ? 1 : 0);
}

/* Reads the accounts; returns how many were read (at most max). */
static int installer_read_users(installer_user *users, int max)
{
    char path[1200], line[3000], number[32];
    int count = 0;
    installer_users_path(path, sizeof(path));
    FILE *f = fopen(path, "r");
    if (!f) return 0;
    while (count < max && fgets(line, sizeof(line), f))
    {
        char *c = line;
        installer_user *u = &users[count];
        if (!*line || *line == '\n') continue;
        installer_field(&c, u->name, sizeof(u->name));
        installer_field(&c, u->password, sizeof(u->password));
        installer_field(&c, number, sizeof(number)); u->privilege = (unsigned)atoi(number);
        installer_field(&c, number, sizeof(number)); u->flags = (unsigned)strtoul(number, NULL, 0);
        installer_field(&c, u->comment, sizeof(u->comment));
        installer_field(&c, u->home, sizeof(u->home));
        installer_field(&c, u->script, sizeof(u->script));
        count++;
    }
    fclose(f);
    return count;
}

/* Index of a local account in win32/users (for LookupAccountNameW), or -1. */
int installer_find_user(const char *name)
{
    static installer_user users[256];
    int count = installer_read_users(users, 256);
    for (int i = 0; i < count; i++)
        if (strcasecmp(users[i].name, name) == 0) return i;
    return -1;
}

int NetUserEnum(const uint16_t *server, uint32_t level, uint32_t filter, void **buffer, uint32_t maxLength,
                uint32_t *entriesRead, uint32_t *totalEntries, uint32_t *resumeHandle)
{
    static installer_user users[256];
    size_t size;
    (void)filter; (void)maxLength;
    *buffer = NULL;
    *entriesRead = *totalEntries = 0;
    if (server && *server) return NERR_DCNotFound;
    if (level != 1) return ERROR_INVALID_LEVEL;

    int count = installer_read_users(users, 256);
    size = count * sizeof(installer_user_info_1);
    for (int i = 0; i < count; i++)
        size += 2 * (installer_to_utf16(users[i].name, NULL) + installer_to_utf16(users[i].comment, NULL)
                     + installer_to_utf16(users[i].home, NULL) + installer_to_utf16(users[i].script, NULL));

    installer_user_info_1 *info = malloc(size ? size : 1);
    if (!info) return 8;
    uint16_t *text = (uint16_t *)(info + count);
    for (int i = 0; i < count; i++)
    {
        memset(&info[i], 0, sizeof(info[i]));
        info[i].name = text; text += installer_to_utf16(users[i].name, text);
        info[i].comment = text; text += installer_to_utf16(users[i].comment, text);
        info[i].homeDir = text; text += installer_to_utf16(users[i].home, text);
        info[i].scriptPath = text; text += installer_to_utf16(users[i].script, text);
        info[i].privilege = users[i].privilege;
        info[i].flags = users[i].flags;
    }
    *buffer = info;
    *entriesRead = *totalEntries = (uint32_t)count;
    if (resumeHandle) *resumeHandle = 0;
    return NERR_Success;
}

int NetUserAdd(const uint16_t *server, uint32_t level, const installer_user_info_1 *info, uint32_t *parmError)
{
    static installer_user users[256];
    char name[256], password[256], comment[512], home[512], script[512], path[1200];
    if (parmError) *parmError = 0;
    if (server && *server) return NERR_DCNotFound;
    if (level != 1) return ERROR_INVALID_LEVEL;

    installer_from_utf16(info->name, name, sizeof(name));
    installer_from_utf16(info->password, password, sizeof(password));
    installer_from_utf16(info->comment, comment, sizeof(comment));
    installer_from_utf16(info->homeDir, home, sizeof(home));
    installer_from_utf16(info->scriptPath, script, sizeof(script));
    int count = installer_read_users(users, 256);
    for (int i = 0; i < count; i++)
        if (strcasecmp(users[i].name, name) == 0) return NERR_UserExists;

    installer_users_path(path, sizeof(path));
    FILE *f = fopen(path, "a");
    if (!f) return 5;
    fprintf(f, "%s\t%s\t%u\t%u\t%s\t%s\t%s\n", name, password, info->privilege, info->flags, comment, home, script);
    fclose(f);
    return NERR_Success;
}

/* Level 3 members are given as DOMAIN\name; a member of Administrators or Guests gets that group's privilege. */
int NetLocalGroupAddMembers(const uint16_t *server, const uint16_t *group, uint32_t level, uint16_t **members, uint32_t count)
{
    static installer_user users[256];
    char groupName[256], member[512], path[1200];
    if (server && *server) return NERR_DCNotFound;
    if (level != 3) return ERROR_INVALID_LEVEL;
    installer_from_utf16(group, groupName, sizeof(groupName));
    unsigned privilege = strcasecmp(groupName, "Administrators") == 0 ? 2 : strcasecmp(groupName, "Guests") == 0 ? 0
                       : strcasecmp(groupName, "Users") == 0 ? 1 : 99;
    if (privilege == 99) return NERR_GroupNotFound;

    int n = installer_read_users(users, 256);
    for (uint32_t m = 0; m < count; m++)
    {
        installer_from_utf16(members[m], member, sizeof(member));
        const char *name = strrchr(member, '\\') ? strrchr(member, '\\') + 1 : member;
        int found = 0;
        for (int i = 0; i < n; i++)
            if (strcasecmp(users[i].name, name) == 0) { found = 1; users[i].privilege = privilege; }
        if (!found) return NERR_UserNotFound;

        installer_state_path("groups", path, sizeof(path));
        FILE *g = fopen(path, "a");
        if (g) { fprintf(g, "%s\t%s\n", groupName, member); fclose(g); }
    }

    installer_users_path(path, sizeof(path));
    FILE *f = fopen(path, "w");
    if (!f) return 5;
    for (int i = 0; i < n; i++)
        fprintf(f, "%s\t%s\t%u\t%u\t%s\t%s\t%s\n", users[i].name, users[i].password, users[i].privilege, users[i].flags,
                users[i].comment, users[i].home, users[i].script);
    fclose(f);
    return NERR_Success;
}

int NetGetDCName(const uint16_t *server, const uint16_t *domain, void **buffer)
{
    (void)server; (void)domain;
    *buffer = NULL;
    return NERR_DCNotFound;
}

/* LogonUserW (advapi32) checks a password against the same accounts. */
int installer_check_password(const char *name, const char *password)
{
    static installer_user users[256];
    int n = installer_read_users(users, 256);
    for (int i = 0; i < n; i++)
        if (strcasecmp(users[i].name, name) == 0)
            return users[i].password[0] != '\0' && strcmp(users[i].password, password) == 0;
    return 0;
}
