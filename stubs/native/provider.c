/* Stand-in for the two crypto-provider DLLs of CloudData.cs (the CSP and the KSP, which put
   certificates into the Windows certificate store). The store is a folder:
   $CLOUDSERVICE_CERTSTORE, else $TMPDIR/cloudservice-certstore (TMPDIR defaults to /tmp).
   A registered certificate is the DER file KIND-<FNV-1a 64 of the DER>.der, KIND being CSP or
   KSP (set by build.sh), so both providers' registrations can be seen. */
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

static const char *store(void)
{
    static char dir[1024];
    const char *tmp = getenv("TMPDIR");

    if (getenv("CLOUDSERVICE_CERTSTORE") != NULL)
        snprintf(dir, sizeof(dir), "%s", getenv("CLOUDSERVICE_CERTSTORE"));
    else
        snprintf(dir, sizeof(dir), "%s/cloudservice-certstore", tmp != NULL ? tmp : "/tmp");
    mkdir(dir, 0700);
    return dir;
}

static void cert_path(const unsigned char *cert, int len, char *path, size_t size)
{
    uint64_t hash = 14695981039346656037ull;
    int i;

    for (i = 0; i < len; i++)
        hash = (hash ^ cert[i]) * 1099511628211ull;
    snprintf(path, size, "%s/%s-%016llx.der", store(), KIND, (unsigned long long)hash);
}

void RegisterCertificate(const unsigned char *cert, int len)
{
    char path[1200];
    FILE *f;

    cert_path(cert, len, path, sizeof(path));
    f = fopen(path, "wb");
    if (f != NULL)
    {
        fwrite(cert, 1, len, f);
        fclose(f);
    }
}

void UnregisterCertificate(const unsigned char *cert, int len)
{
    char path[1200];

    cert_path(cert, len, path, sizeof(path));
    unlink(path);
}

void UnregisterAllCerts(void)
{
    const char *dir = store();
    DIR *d = opendir(dir);
    struct dirent *e;
    char path[1400];

    if (d == NULL)
        return;
    while ((e = readdir(d)) != NULL)
    {
        if (strncmp(e->d_name, KIND "-", strlen(KIND) + 1) == 0)
        {
            snprintf(path, sizeof(path), "%s/%s", dir, e->d_name);
            unlink(path);
        }
    }
    closedir(d);
}
