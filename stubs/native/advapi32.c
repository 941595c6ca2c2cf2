/* Stand-in for advapi32.dll's credential store (CredWriteW, CredReadW, CredDeleteW, CredFree):
   each credential is a line of credentials.txt in the STUBS_STATE folder: target, type,
   user name, secret in hex, persist. */
#include "state.h"

#define ERROR_NOT_FOUND 1168

typedef struct {
    DWORD dwLowDateTime, dwHighDateTime;
} FILETIME;

typedef struct {
    DWORD Flags, Type;
    WCHAR *TargetName, *Comment;
    FILETIME LastWritten;
    DWORD CredentialBlobSize;
    uint8_t *CredentialBlob;
    DWORD Persist, AttributeCount;
    void *Attributes;
    WCHAR *TargetAlias, *UserName;
} CREDENTIALW;

int CredWriteW(const CREDENTIALW *cred, DWORD flags)
{
    char *target = utf8(cred->TargetName), *user = utf8(cred->UserName);
    drop("credentials.txt", target);
    FILE *f = state("credentials.txt", "a");
    fprintf(f, "%s\t%u\t%s\t", target, cred->Type, user);
    for (DWORD i = 0; i < cred->CredentialBlobSize; i++)
        fprintf(f, "%02x", cred->CredentialBlob[i]);
    fprintf(f, "\t%u\n", cred->Persist);
    fclose(f);
    free(target);
    free(user);
    return 1;
}

/* Hands out the credential in one block of memory, which CredFree releases. */
int CredReadW(const WCHAR *target, DWORD type, DWORD flags, CREDENTIALW **credential)
{
    char line[8192], *key = utf8(target);
    FILE *f = state("credentials.txt", "r");
    int found = 0;
    while (f && !found && fgets(line, sizeof line, f)) {
        char *rest = line, *name = strsep(&rest, "\t"), *kind = strsep(&rest, "\t");
        char *user = strsep(&rest, "\t"), *secret = strsep(&rest, "\t");
        if (!rest || strcasecmp(name, key) != 0 || strtoul(kind, NULL, 10) != type)
            continue;
        size_t names = strlen(name) + 1, users = strlen(user) + 1, bytes = strlen(secret) / 2;
        CREDENTIALW *c = calloc(1, sizeof *c + 2 * (names + users) + bytes);
        c->Type = type;
        c->Persist = strtoul(rest, NULL, 10);
        c->TargetName = (WCHAR *)(c + 1);
        c->UserName = c->TargetName + names;
        c->CredentialBlob = (uint8_t *)(c->UserName + users);
        c->CredentialBlobSize = bytes;
        utf16(name, c->TargetName);
        utf16(user, c->UserName);
        for (size_t i = 0; i < bytes; i++)
            sscanf(secret + 2 * i, "%2hhx", &c->CredentialBlob[i]);
        *credential = c;
        found = 1;
    }
    if (f)
        fclose(f);
    free(key);
    if (!found)
        errno = ERROR_NOT_FOUND;
    return found;
}

int CredDeleteW(const WCHAR *target, DWORD type, DWORD flags)
{
    char *key = utf8(target);
    int removed = drop("credentials.txt", key);
    free(key);
    if (!removed)
        errno = ERROR_NOT_FOUND;
    return removed > 0;
}

void CredFree(void *buffer)
{
    free(buffer);
}
