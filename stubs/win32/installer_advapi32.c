/* Stand-in for advapi32.dll as the installer calls it: the service control manager of IBM.Selnetec.Interop's
 * ServiceManager (open, create, change, query, delete services), the LSA calls of its Account (granting the log-on
 * right), and LogonUserW of ServiceCredentialChecker. Services are this machine's service database: one file per
 * service in win32/services/<name> with "key=value" lines (type, start, error, binary, group, account, display,
 * description, delayed, dependencies joined with ';'); nothing is started. Account rights granted are appended to
 * win32/rights. LogonUserW checks the password of the accounts of installer_netapi32.c and gives as the token the uid
 * of the Unix account of that name (nobody's for an account only the stand-in knows). Strings are UTF-16; errors go
 * to errno (Mono's GetLastWin32Error). */
#include <errno.h>
#include <pwd.h>
#include <unistd.h>
#include "installer_common.h"

enum { ERROR_ACCESS_DENIED = 5, ERROR_INVALID_HANDLE = 6, ERROR_INSUFFICIENT_BUFFER = 122,
       ERROR_SERVICE_DOES_NOT_EXIST = 1060, ERROR_SERVICE_EXISTS = 1073, ERROR_LOGON_FAILURE = 1326 };
enum { SERVICE_CONFIG_DESCRIPTION = 1, SERVICE_CONFIG_FAILURE_ACTIONS = 2, SERVICE_CONFIG_DELAYED_AUTO_START_INFO = 3 };
#define SERVICE_NO_CHANGE 0xffffffffu
#define INSTALLER_SC_TAG 0x4D435353u

typedef struct { uint32_t tag; char name[256]; } installer_sc_handle;

typedef struct
{
    unsigned type, start, error, delayed;
    char binary[2048], group[256], account[512], display[512], description[2048], dependencies[2048];
} installer_service;

int installer_check_password(const char *name, const char *password);

static void installer_service_path(const char *name, char *path, size_t size)
{
    char folder[1200];
    installer_state_path("services", folder, sizeof(folder));
    mkdir(folder, 0755);
    snprintf(path, size, "%s/%s", folder, name);
}

static int installer_load_service(const char *name, installer_service *s)
{
    char path[1600], line[4096];
    memset(s, 0, sizeof(*s));
    installer_service_path(name, path, sizeof(path));
    FILE *f = fopen(path, "r");
    if (!f) return 0;
    while (fgets(line, sizeof(line), f))
    {
        char *eq = strchr(line, '='), *nl = strchr(line, '\n');
        if (nl) *nl = '\0';
        if (!eq) continue;
        *eq++ = '\0';
        if (!strcmp(line, "type")) s->type = (unsigned)strtoul(eq, NULL, 0);
        else if (!strcmp(line, "start")) s->start = (unsigned)strtoul(eq, NULL, 0);
        else if (!strcmp(line, "error")) s->error = (unsigned)strtoul(eq, NULL, 0);
        else if (!strcmp(line, "delayed")) s->delayed = (unsigned)strtoul(eq, NULL, 0);
        else if (!strcmp(line, "binary")) snprintf(s->binary, sizeof(s->binary), "%s", eq);
        else if (!strcmp(line, "group")) snprintf(s->group, sizeof(s->group), "%s", eq);
        else if (!strcmp(line, "account")) snprintf(s->account, sizeof(s->account), "%s", eq);
        else if (!strcmp(line, "display")) snprintf(s->display, sizeof(s->display), "%s", eq);
        else if (!strcmp(line, "description")) snprintf(s->description, sizeof(s->description), "%s", eq);
        else if (!strcmp(line, "dependencies")) snprintf(s->dependencies, sizeof(s->dependencies), "%s", eq);
    }
    fclose(f);
    return 1;
}

static int installer_save_service(const char *name, const installer_service *s)
{
    char path[1600];
    installer_service_path(name, path, sizeof(path));
    FILE *f = fopen(path, "w");
    if (!f) return 0;
    fprintf(f, "type=0x%x\nstart=%u\nerror=%u\ndelayed=%u\nbinary=%s\ngroup=%s\naccount=%s\ndisplay=%s\ndescription=%s\ndependencies=%s\n",
            s->type, s->start, s->error, s->delayed, s->binary, s->group, s->account, s->display, s->description, s->dependencies);
    fclose(f);
    return 1;
}

static void installer_dependencies(const uint16_t *list, char *dst, size_t size)
{
    char item[512];
    dst[0] = '\0';
    while (list && *list)
    {
        installer_from_utf16(list, item, sizeof(item));
        if (dst[0]) strncat(dst, ";", size - strlen(dst) - 1);
        strncat(dst, item, size - strlen(dst) - 1);
        while (*list) list++;
        list++;
    }
}

static installer_sc_handle *installer_handle(const char *name)
{
    installer_sc_handle *h = calloc(1, sizeof(*h));
    if (!h) return NULL;
    h->tag = INSTALLER_SC_TAG;
    snprintf(h->name, sizeof(h->name), "%s", name);
    return h;
}

void *OpenSCManagerW(const uint16_t *machine, const uint16_t *database, uint32_t access)
{
    (void)machine; (void)database; (void)access;
    return installer_handle("");
}

void *OpenServiceW(installer_sc_handle *scm, const uint16_t *serviceName, uint32_t access)
{
    char name[256];
    installer_service s;
    (void)access;
    if (!scm || scm->tag != INSTALLER_SC_TAG) { errno = ERROR_INVALID_HANDLE; return NULL; }
    installer_from_utf16(serviceName, name, sizeof(name));
    if (!installer_load_service(name, &s)) { errno = ERROR_SERVICE_DOES_NOT_EXIST; return NULL; }
    return installer_handle(name);
}

void *CreateServiceW(installer_sc_handle *scm, const uint16_t *serviceName, const uint16_t *displayName, uint32_t access,
                     uint32_t type, uint32_t start, uint32_t error, const uint16_t *binary, const uint16_t *group,
                     uint32_t *tag, const uint16_t *dependencies, const uint16_t *account, const uint16_t *password)
{
    char name[256];
    installer_service s;
    (void)access; (void)password;
    if (!scm || scm->tag != INSTALLER_SC_TAG) { errno = ERROR_INVALID_HANDLE; return NULL; }
    installer_from_utf16(serviceName, name, sizeof(name));
    if (!name[0] || strchr(name, '/')) { errno = 123; return NULL; } /* ERROR_INVALID_NAME */
    if (installer_load_service(name, &s)) { errno = ERROR_SERVICE_EXISTS; return NULL; }
    memset(&s, 0, sizeof(s));
    s.type = type; s.start = start; s.error = error;
    installer_from_utf16(binary, s.binary, sizeof(s.binary));
    installer_from_utf16(group, s.group, sizeof(s.group));
    installer_from_utf16(account ? account : (const uint16_t *)u"LocalSystem", s.account, sizeof(s.account));
    installer_from_utf16(displayName ? displayName : serviceName, s.display, sizeof(s.display));
    installer_dependencies(dependencies, s.dependencies, sizeof(s.dependencies));
    if (tag) *tag = s.group[0] ? 1 : 0;
    if (!installer_save_service(name, &s)) { errno = ERROR_ACCESS_DENIED; return NULL; }
    return installer_handle(name);
}

int DeleteService(installer_sc_handle *h)
{
    char path[1600];
    if (!h || h->tag != INSTALLER_SC_TAG || !h->name[0]) { errno = ERROR_INVALID_HANDLE; return 0; }
    installer_service_path(h->name, path, sizeof(path));
    if (unlink(path) != 0) { errno = ERROR_SERVICE_DOES_NOT_EXIST; return 0; }
    return 1;
}

int CloseServiceHandle(installer_sc_handle *h)
{
    if (!h || h->tag != INSTALLER_SC_TAG) { errno = ERROR_INVALID_HANDLE; return 0; }
    h->tag = 0;
    free(h);
    return 1;
}

int ChangeServiceConfigW(installer_sc_handle *h, uint32_t type, uint32_t start, uint32_t error, const uint16_t *binary,
                         const uint16_t *group, uint32_t *tag, const uint16_t *dependencies, const uint16_t *account,
                         const uint16_t *password, const uint16_t *displayName)
{
    installer_service s;
    (void)tag; (void)password;
    if (!h || h->tag != INSTALLER_SC_TAG || !installer_load_service(h->name, &s)) { errno = ERROR_INVALID_HANDLE; return 0; }
    if (type != SERVICE_NO_CHANGE) s.type = type;
    if (start != SERVICE_NO_CHANGE) s.start = start;
    if (error != SERVICE_NO_CHANGE) s.error = error;
    if (binary) installer_from_utf16(binary, s.binary, sizeof(s.binary));
    if (group) installer_from_utf16(group, s.group, sizeof(s.group));
    if (dependencies) installer_dependencies(dependencies, s.dependencies, sizeof(s.dependencies));
    if (account) installer_from_utf16(account, s.account, sizeof(s.account));
    if (displayName) installer_from_utf16(displayName, s.display, sizeof(s.display));
    return installer_save_service(h->name, &s) ? 1 : (errno = ERROR_ACCESS_DENIED, 0);
}

int ChangeServiceConfig2W(installer_sc_handle *h, uint32_t level, void *info)
{
    installer_service s;
    if (!h || h->tag != INSTALLER_SC_TAG || !installer_load_service(h->name, &s)) { errno = ERROR_INVALID_HANDLE; return 0; }
    if (level == SERVICE_CONFIG_DESCRIPTION && info)
    {
        const uint16_t *text = *(const uint16_t **)info;
        if (text) installer_from_utf16(text, s.description, sizeof(s.description));
    }
    else if (level == SERVICE_CONFIG_DELAYED_AUTO_START_INFO && info)
        s.delayed = *(const int32_t *)info != 0;
    else if (level != SERVICE_CONFIG_FAILURE_ACTIONS)
    {
        errno = 124; /* ERROR_INVALID_LEVEL */
        return 0;
    }
    return installer_save_service(h->name, &s) ? 1 : (errno = ERROR_ACCESS_DENIED, 0);
}

typedef struct
{
    uint32_t type, start, error;
    uint16_t *binary, *group;
    uint32_t tag;
    uint16_t *dependencies, *account, *display;
} installer_query_service_config;

int QueryServiceConfigW(installer_sc_handle *h, installer_query_service_config *config, uint32_t size, uint32_t *needed)
{
    installer_service s;
    char deps[2048];
    if (!h || h->tag != INSTALLER_SC_TAG || !installer_load_service(h->name, &s)) { errno = ERROR_INVALID_HANDLE; return 0; }
    snprintf(deps, sizeof(deps), "%s", s.dependencies);
    size_t units = installer_to_utf16(s.binary, NULL) + installer_to_utf16(s.group, NULL) + installer_to_utf16(deps, NULL) + 1
                 + installer_to_utf16(s.account, NULL) + installer_to_utf16(s.display, NULL);
    *needed = (uint32_t)(sizeof(*config) + 2 * units);
    if (!config || size < *needed) { errno = ERROR_INSUFFICIENT_BUFFER; return 0; }

    uint16_t *text = (uint16_t *)(config + 1);
    config->type = s.type; config->start = s.start; config->error = s.error; config->tag = s.group[0] ? 1 : 0;
    config->binary = text; text += installer_to_utf16(s.binary, text);
    config->group = text; text += installer_to_utf16(s.group, text);
    config->dependencies = text;
    for (char *item = strtok(deps, ";"); item; item = strtok(NULL, ";"))
        text += installer_to_utf16(item, text);
    *text++ = 0;
    config->account = text; text += installer_to_utf16(s.account, text);
    config->display = text; text += installer_to_utf16(s.display, text);
    return 1;
}

int QueryServiceConfig2W(installer_sc_handle *h, uint32_t level, uint8_t *buffer, uint32_t size, uint32_t *needed)
{
    installer_service s;
    if (!h || h->tag != INSTALLER_SC_TAG || !installer_load_service(h->name, &s)) { errno = ERROR_INVALID_HANDLE; return 0; }
    if (level == SERVICE_CONFIG_DESCRIPTION)
    {
        *needed = (uint32_t)(sizeof(void *) + 2 * installer_to_utf16(s.description, NULL));
        if (!buffer || size < *needed) { errno = ERROR_INSUFFICIENT_BUFFER; return 0; }
        uint16_t *text = (uint16_t *)(buffer + sizeof(void *));
        *(uint16_t **)buffer = text;
        installer_to_utf16(s.description, text);
        return 1;
    }
    if (level == SERVICE_CONFIG_FAILURE_ACTIONS)
    {
        /* reset period, reboot message, command, action count, actions: no failure actions are kept */
        *needed = 5 * sizeof(void *);
        if (!buffer || size < *needed) { errno = ERROR_INSUFFICIENT_BUFFER; return 0; }
        memset(buffer, 0, *needed);
        return 1;
    }
    if (level == SERVICE_CONFIG_DELAYED_AUTO_START_INFO)
    {
        *needed = 4;
        if (!buffer || size < *needed) { errno = ERROR_INSUFFICIENT_BUFFER; return 0; }
        *(int32_t *)buffer = (int32_t)s.delayed;
        return 1;
    }
    errno = 124;
    return 0;
}

/* SERVICE_STATUS_PROCESS of a registered service: it is never started here, so it is stopped with no process. */
int QueryServiceStatusEx(installer_sc_handle *h, uint32_t level, uint32_t *buffer, uint32_t size, uint32_t *needed)
{
    installer_service s;
    (void)level;
    if (!h || h->tag != INSTALLER_SC_TAG || !installer_load_service(h->name, &s)) { errno = ERROR_INVALID_HANDLE; return 0; }
    *needed = 9 * 4;
    if (!buffer || size < *needed) { errno = ERROR_INSUFFICIENT_BUFFER; return 0; }
    memset(buffer, 0, *needed);
    buffer[0] = s.type;
    buffer[1] = 1; /* SERVICE_STOPPED */
    return 1;
}

int LsaOpenPolicy(void *systemName, void *attributes, uint32_t access, void **handle)
{
    (void)systemName; (void)attributes; (void)access;
    *handle = installer_handle("lsa");
    return 0;
}

int LsaClose(installer_sc_handle *h)
{
    if (h && h->tag == INSTALLER_SC_TAG) { h->tag = 0; free(h); }
    return 0;
}

int LsaNtStatusToWinError(int status)
{
    return status;
}

typedef struct { uint16_t length, maximumLength; uint16_t *buffer; } installer_lsa_string;

int LsaAddAccountRights(void *policy, const uint8_t *sid, const installer_lsa_string *rights, uint32_t count)
{
    char path[1200], right[256];
    (void)policy;
    installer_state_path("rights", path, sizeof(path));
    FILE *f = fopen(path, "a");
    if (!f) return (int)0xC0000022; /* STATUS_ACCESS_DENIED */
    for (uint32_t i = 0; i < count; i++)
    {
        installer_from_utf16(rights[i].buffer, right, sizeof(right));
        fprintf(f, "S-%u-%u", sid[0], sid[7]);
        for (int a = 0; a < sid[1]; a++)
            fprintf(f, "-%u", *(const uint32_t *)(sid + 8 + 4 * a));
        fprintf(f, "\t%s\n", right);
    }
    fclose(f);
    return 0;
}

int LogonUserW(const uint16_t *user, const uint16_t *domain, const uint16_t *password, uint32_t type, uint32_t provider, void **token)
{
    char name[256], secret[256];
    (void)domain; (void)type; (void)provider;
    *token = NULL;
    installer_from_utf16(user, name, sizeof(name));
    installer_from_utf16(password, secret, sizeof(secret));
    if (!installer_check_password(name, secret)) { errno = ERROR_LOGON_FAILURE; return 0; }
    struct passwd *pw = getpwnam(name);
    *token = (void *)(intptr_t)(pw ? pw->pw_uid : 65534); /* Mono's WindowsIdentity reads the token as a uid */
    return 1;
}
