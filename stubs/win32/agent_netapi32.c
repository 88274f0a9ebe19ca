/* Stand-in for netapi32.dll as ConfigurationAgent.exe calls it (AgentService.GetStatus -> NetApi32.GetDomainName):
 * NetGetJoinInformation reports this machine's NIS/DNS domain (getdomainname) as the joined domain, or the workgroup
 * "WORKGROUP" when it has none. Strings come back as UTF-8, which is what Mono's Marshal.PtrToStringAuto reads on Unix. */
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

enum { NetSetupUnknownStatus = 0, NetSetupUnjoined, NetSetupWorkgroupName, NetSetupDomainName };

int NetGetJoinInformation(const void *server, char **name, int *status)
{
    char domain[256] = "";
    (void)server;
    if (getdomainname(domain, sizeof(domain) - 1) != 0 || domain[0] == '\0' || strcmp(domain, "(none)") == 0)
    {
        *name = strdup("WORKGROUP");
        *status = NetSetupWorkgroupName;
    }
    else
    {
        *name = strdup(domain);
        *status = NetSetupDomainName;
    }
    return *name ? 0 : 8; /* NERR_Success, ERROR_NOT_ENOUGH_MEMORY */
}

int NetApiBufferFree(void *buffer)
{
    free(buffer);
    return 0;
}
