/* Stand-in for advapi32.dll's LookupAccountNameW / LookupAccountSidW as ConfigurationAgent.exe calls them
 * (advapi32.ResolveName/ResolveSid: AgentService.ResolveAccount, the machine SID of GetStatus, the search's user filter).
 * Accounts are this machine's: the Unix users and groups of /etc/passwd and /etc/group under the machine's domain
 * S-1-5-21-<from /etc/machine-id> with Samba's algorithmic RIDs (user 1000+2*uid, group 1001+2*gid), plus the
 * well-known BUILTIN / NT AUTHORITY accounts, and the local accounts of win32/users (installer_netapi32.c) as RIDs 500+. Strings are UTF-16; errors go to errno (Mono's GetLastWin32Error). */
#include <ctype.h>
#include <errno.h>
#include <grp.h>
#include <pwd.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

enum { SidTypeUser = 1, SidTypeGroup, SidTypeDomain, SidTypeAlias, SidTypeWellKnownGroup };
enum { ERROR_INSUFFICIENT_BUFFER = 122, ERROR_NONE_MAPPED = 1332 };

typedef struct { uint8_t authority; int count; uint32_t sub[6]; } agent_sid;

static const struct { const char *domain, *name; agent_sid sid; int use; } agent_well_known[] = {
    { "BUILTIN", "Administrators", { 5, 2, { 32, 544 } }, SidTypeAlias },
    { "BUILTIN", "Users", { 5, 2, { 32, 545 } }, SidTypeAlias },
    { "NT AUTHORITY", "SYSTEM", { 5, 1, { 18 } }, SidTypeWellKnownGroup },
    { "NT AUTHORITY", "LOCAL SERVICE", { 5, 1, { 19 } }, SidTypeWellKnownGroup },
    { "NT AUTHORITY", "NETWORK SERVICE", { 5, 1, { 20 } }, SidTypeWellKnownGroup },
    { "", "Everyone", { 1, 1, { 0 } }, SidTypeWellKnownGroup },
};

static void agent_machine_name(char *name, size_t size)
{
    if (gethostname(name, size - 1) != 0) strcpy(name, "localhost");
    name[size - 1] = '\0';
    char *dot = strchr(name, '.');
    if (dot) *dot = '\0';
}

static agent_sid agent_machine_sid(void)
{
    agent_sid sid = { 5, 4, { 21, 0, 0, 0 } };
    char id[64] = "";
    FILE *f = fopen("/etc/machine-id", "r");
    if (f) { if (!fgets(id, sizeof(id), f)) id[0] = '\0'; fclose(f); }
    if (strlen(id) < 24) { snprintf(id, sizeof(id), "%08lx%016lx", (unsigned long)gethostid(), 0ul); }
    for (int i = 0; i < 3; i++)
    {
        char part[9];
        memcpy(part, id + 8 * i, 8); part[8] = '\0';
        sscanf(part, "%x", &sid.sub[1 + i]);
    }
    return sid;
}

static void agent_from_utf16(const uint16_t *src, char *dst, size_t size)
{
    size_t n = 0;
    for (; src && *src && n < size - 1; src++) dst[n++] = *src < 0x80 ? (char)*src : '?';
    dst[n] = '\0';
}

/* Writes s as UTF-16 into dst when it fits (with its terminator); *cch gets the length (without) or the size needed. */
static int agent_to_utf16(const char *s, uint16_t *dst, uint32_t *cch)
{
    uint32_t len = (uint32_t)strlen(s);
    if (!dst || *cch < len + 1) { *cch = len + 1; return 0; }
    for (uint32_t i = 0; i <= len; i++) dst[i] = (uint8_t)s[i];
    *cch = len;
    return 1;
}

static int agent_sid_equal(const agent_sid *a, const agent_sid *b)
{
    return a->authority == b->authority && a->count == b->count && memcmp(a->sub, b->sub, sizeof(uint32_t) * a->count) == 0;
}

static int agent_sid_read(const uint8_t *p, agent_sid *sid)
{
    if (!p || p[0] != 1 || p[1] > 6) return 0;
    sid->count = p[1];
    sid->authority = p[7];
    for (int i = 0; i < sid->count; i++)
        sid->sub[i] = p[8 + 4 * i] | p[9 + 4 * i] << 8 | p[10 + 4 * i] << 16 | (uint32_t)p[11 + 4 * i] << 24;
    return 1;
}

static uint32_t agent_sid_size(const agent_sid *sid) { return 8 + 4 * sid->count; }

static void agent_sid_write(const agent_sid *sid, uint8_t *p)
{
    memset(p, 0, 8);
    p[0] = 1; p[1] = (uint8_t)sid->count; p[7] = sid->authority;
    for (int i = 0; i < sid->count; i++)
        for (int b = 0; b < 4; b++) p[8 + 4 * i + b] = (uint8_t)(sid->sub[i] >> (8 * b));
}

/* Answer one lookup: both outputs fit or neither is written. */
static int agent_answer(const char *name, uint16_t *nameBuf, uint32_t *cchName, const char *domain, uint16_t *domainBuf,
                        uint32_t *cchDomain, int use, int *peUse)
{
    uint32_t needName = (uint32_t)strlen(name) + 1, needDomain = (uint32_t)strlen(domain) + 1;
    if ((cchName && *cchName < needName) || *cchDomain < needDomain)
    {
        if (cchName) *cchName = needName;
        *cchDomain = needDomain;
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    if (cchName) agent_to_utf16(name, nameBuf, cchName);
    agent_to_utf16(domain, domainBuf, cchDomain);
    *peUse = use;
    return 1;
}

int LookupAccountSidW(const uint16_t *systemName, const uint8_t *psid, uint16_t *name, uint32_t *cchName,
                      uint16_t *domain, uint32_t *cchDomain, int *peUse)
{
    agent_sid sid, machine = agent_machine_sid();
    char host[256], text[256];
    (void)systemName;
    agent_machine_name(host, sizeof(host));
    if (!agent_sid_read(psid, &sid)) { errno = ERROR_NONE_MAPPED; return 0; }

    for (size_t i = 0; i < sizeof(agent_well_known) / sizeof(agent_well_known[0]); i++)
        if (agent_sid_equal(&sid, &agent_well_known[i].sid))
            return agent_answer(agent_well_known[i].name, name, cchName, agent_well_known[i].domain, domain, cchDomain,
                                agent_well_known[i].use, peUse);

    if (agent_sid_equal(&sid, &machine))
        return agent_answer(host, name, cchName, host, domain, cchDomain, SidTypeDomain, peUse);

    if (sid.count == 5 && memcmp(sid.sub, machine.sub, sizeof(uint32_t) * 4) == 0 && sid.authority == 5 && sid.sub[4] >= 1000)
    {
        uint32_t rid = sid.sub[4] - 1000;
        if (rid % 2 == 0)
        {
            struct passwd *pw = getpwuid(rid / 2);
            if (pw) { snprintf(text, sizeof(text), "%s", pw->pw_name); return agent_answer(text, name, cchName, host, domain, cchDomain, SidTypeUser, peUse); }
        }
        else
        {
            struct group *gr = getgrgid(rid / 2);
            if (gr) { snprintf(text, sizeof(text), "%s", gr->gr_name); return agent_answer(text, name, cchName, host, domain, cchDomain, SidTypeGroup, peUse); }
        }
    }
    errno = ERROR_NONE_MAPPED;
    return 0;
}

int installer_find_user(const char *name);

int LookupAccountNameW(const uint16_t *systemName, const uint16_t *accountName, uint8_t *psid, uint32_t *cbSid,
                       uint16_t *domain, uint32_t *cchDomain, int *peUse)
{
    char full[512], host[256];
    const char *dom = "", *user;
    agent_sid sid = agent_machine_sid();
    const char *answerDomain = host;
    int use = 0;
    (void)systemName;
    agent_machine_name(host, sizeof(host));
    agent_from_utf16(accountName, full, sizeof(full));
    char *slash = strchr(full, '\\');
    if (slash) { *slash = '\0'; dom = full; user = slash + 1; } else user = full;

    for (size_t i = 0; !use && i < sizeof(agent_well_known) / sizeof(agent_well_known[0]); i++)
        if (strcasecmp(user, agent_well_known[i].name) == 0 && (!slash || strcasecmp(dom, agent_well_known[i].domain) == 0))
        {
            sid = agent_well_known[i].sid;
            answerDomain = agent_well_known[i].domain;
            use = agent_well_known[i].use;
        }

    int local = !slash || strcmp(dom, ".") == 0 || strcasecmp(dom, host) == 0;
    if (!use && local)
    {
        struct passwd *pw;
        struct group *gr;
        int index;
        if (strcasecmp(user, host) == 0 && !slash) use = SidTypeDomain;
        else if ((pw = getpwnam(user)) != NULL) { sid.sub[sid.count++] = 1000 + 2 * (uint32_t)pw->pw_uid; use = SidTypeUser; }
        else if ((gr = getgrnam(user)) != NULL) { sid.sub[sid.count++] = 1001 + 2 * (uint32_t)gr->gr_gid; use = SidTypeGroup; }
        else if ((index = installer_find_user(user)) >= 0) { sid.sub[sid.count++] = 500 + (uint32_t)index; use = SidTypeUser; }
    }
    if (!use) { errno = ERROR_NONE_MAPPED; return 0; }

    uint32_t needDomain = (uint32_t)strlen(answerDomain) + 1;
    if (!psid || *cbSid < agent_sid_size(&sid) || *cchDomain < needDomain)
    {
        *cbSid = agent_sid_size(&sid);
        *cchDomain = needDomain;
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    agent_sid_write(&sid, psid);
    *cbSid = agent_sid_size(&sid);
    agent_to_utf16(answerDomain, domain, cchDomain);
    *peUse = use;
    return 1;
}
