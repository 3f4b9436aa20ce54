/* Stand-in for cryptui.dll (DllImport "Cryptui" in CloudData.cs): CryptUIDlgViewCertificateW.
   There is no certificate viewer here: it prints the dialog's title and, when the certificate
   handle is Mono's BoringSSL certificate (its default), the subject and issuer. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include "wide.h"

/* CloudData.CRYPTUI_VIEWCERTIFICATE_STRUCT, as far as it is read. */
struct view_info
{
    int32_t size;
    void *parent;
    int32_t flags;
    const uint16_t *title;
    void *cert;
};

int CryptUIDlgViewCertificateW(const struct view_info *info, int *properties_changed)
{
    void *btls = dlopen("libmono-btls-shared.so", RTLD_LAZY | RTLD_NOLOAD);
    int (*subject)(void *, char *, int);
    int (*issuer)(void *, char *, int);
    char text[1024];

    wide_to_utf8(info->title, text, sizeof(text));
    printf("%s\n", text);
    if (btls != NULL && info->cert != NULL)
    {
        subject = dlsym(btls, "mono_btls_x509_get_subject_name_string");
        issuer = dlsym(btls, "mono_btls_x509_get_issuer_name_string");
        if (subject(info->cert, text, sizeof(text)) > 0)
            printf("Subject: %s\n", text);
        if (issuer(info->cert, text, sizeof(text)) > 0)
            printf("Issuer: %s\n", text);
        dlclose(btls);
    }
    fflush(stdout);
    return 1;
}
