/* Stand-in for mpr.dll's network connections (WNetAddConnection2W, WNetCancelConnection2W):
   each connection is a line of connections.txt in the STUBS_STATE folder: remote name, user name. */
#include "state.h"

#define ERROR_NOT_CONNECTED 2250

typedef struct {
    DWORD dwScope, dwType, dwDisplayType, dwUsage;
    WCHAR *lpLocalName, *lpRemoteName, *lpComment, *lpProvider;
} NETRESOURCEW;

DWORD WNetAddConnection2W(const NETRESOURCEW *resource, const WCHAR *password, const WCHAR *username, DWORD flags)
{
    char *remote = utf8(resource->lpRemoteName), *user = utf8(username);
    drop("connections.txt", remote);
    FILE *f = state("connections.txt", "a");
    fprintf(f, "%s\t%s\n", remote, user);
    fclose(f);
    free(remote);
    free(user);
    return 0;
}

DWORD WNetCancelConnection2W(const WCHAR *name, DWORD flags, int force)
{
    char *remote = utf8(name);
    int removed = drop("connections.txt", remote);
    free(remote);
    return removed ? 0 : ERROR_NOT_CONNECTED;
}
