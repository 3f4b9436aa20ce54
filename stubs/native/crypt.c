/* Stand-in for advapi32.dll and ncrypt.dll (DllImport "Advapi32" and "Ncrypt" in CloudData.cs):
   opening a cryptographic provider by name. A provider opens when its stand-in library loads:
   the name without spaces, as CloudData.cs names the file ("X CSP" is XCSP.dll), gives
   libXCSP.so, looked for beside this library, then on the library path; it must export
   RegisterCertificate. The handle is the library's. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include "wide.h"

#define NTE_BAD_PROVIDER 0x80090013u

static void *open_provider(const char *name)
{
    char file[1024], path[2048];
    Dl_info self;
    const char *slash;
    void *lib;
    size_t n = 0;
    int dir;

    for (; *name != 0 && n + 8 < sizeof(file); name++)
        if (*name != ' ')
            file[n++] = *name;
    file[n] = 0;
    dladdr((void *)open_provider, &self);
    slash = strrchr(self.dli_fname, '/');
    dir = slash == NULL ? 0 : slash - self.dli_fname + 1;
    snprintf(path, sizeof(path), "%.*slib%s.so", dir, self.dli_fname, file);
    lib = dlopen(path, RTLD_NOW);
    if (lib == NULL)
        lib = dlopen(path + dir, RTLD_NOW);
    if (lib != NULL && dlsym(lib, "RegisterCertificate") == NULL)
    {
        dlclose(lib);
        lib = NULL;
    }
    return lib;
}

int CryptAcquireContextA(void **prov, const char *container, const char *name, uint32_t type, uint32_t flags)
{
    *prov = open_provider(name);
    return *prov != NULL;
}

int CryptAcquireContextW(void **prov, const uint16_t *container, const uint16_t *name, uint32_t type, uint32_t flags)
{
    char utf8[1024];

    wide_to_utf8(name, utf8, sizeof(utf8));
    return CryptAcquireContextA(prov, NULL, utf8, type, flags);
}

int CryptReleaseContext(void *prov, uint32_t flags)
{
    return dlclose(prov) == 0;
}

uint32_t NCryptOpenStorageProvider(void **prov, const uint16_t *name, uint32_t flags)
{
    char utf8[1024];

    wide_to_utf8(name, utf8, sizeof(utf8));
    *prov = open_provider(utf8);
    return *prov != NULL ? 0 : NTE_BAD_PROVIDER;
}

uint32_t NCryptFreeObject(void *prov)
{
    dlclose(prov);
    return 0;
}
