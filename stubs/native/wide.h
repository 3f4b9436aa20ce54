/* Shared by the stand-ins: Mono passes CharSet.Unicode strings as UTF-16; this turns one
   into UTF-8 for comparing with X11 window names and for printing. */
#include <stdint.h>
#include <stddef.h>

static void wide_to_utf8(const uint16_t *w, char *out, size_t size)
{
    size_t n = 0;

    while (w != NULL && *w != 0 && n + 5 < size)
    {
        uint32_t c = *w++;
        if (c >= 0xD800 && c < 0xDC00 && *w >= 0xDC00 && *w < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*w++ - 0xDC00);
        if (c < 0x80)
            out[n++] = c;
        else if (c < 0x800)
        {
            out[n++] = 0xC0 | c >> 6;
            out[n++] = 0x80 | (c & 0x3F);
        }
        else if (c < 0x10000)
        {
            out[n++] = 0xE0 | c >> 12;
            out[n++] = 0x80 | (c >> 6 & 0x3F);
            out[n++] = 0x80 | (c & 0x3F);
        }
        else
        {
            out[n++] = 0xF0 | c >> 18;
            out[n++] = 0x80 | (c >> 12 & 0x3F);
            out[n++] = 0x80 | (c >> 6 & 0x3F);
            out[n++] = 0x80 | (c & 0x3F);
        }
    }
    out[n] = 0;
}
