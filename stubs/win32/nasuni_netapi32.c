/* Stand-in for netapi32.dll NetShareEnum as NasuniMonitor.dll calls it (NetworkShares.EnumNetShares2, level 2,
 * from Filer init and GetSharePath). This machine publishes no Windows shares to the plug-in, so every server
 * enumerates to an empty list (NERR_Success, no buffer); Filer.GetSharePath then falls back to the share name.
 * NetApiBufferFree is in agent_netapi32.c. */
#include <stddef.h>

int NetShareEnum(const void *server, unsigned level, void **bufptr, unsigned prefmaxlen,
                 unsigned *entriesread, unsigned *totalentries, unsigned *resume)
{
    (void)server; (void)level; (void)prefmaxlen; (void)resume;
    *bufptr = NULL;
    *entriesread = 0;
    *totalentries = 0;
    return 0; /* NERR_Success */
}
