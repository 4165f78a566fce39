/* Stand-in for the TWAIN source manager twain_32.dll (ordinal #1, DSM_Entry) with one scanner source, and for
 * the kernel32 calls GlobalAlloc/GlobalLock/GlobalUnlock/GlobalFree and the user32 calls GetMessagePos/
 * GetMessageTime that Twain.cs makes. Only the triplets TELMENO sends. The source's pages are the .bmp files of the
 * folder named by the environment variable TELMENO_SCAN_PAGES, in name order, re-read at each EnableDS; without
 * the feeder one page is served per EnableDS, with it all (at most XferCount when that is positive). Each page is
 * handed over as a packed DIB whose pels-per-metre come from the X/Y resolution set. Structures mirror
 * TwainDefs.cs (Pack=2, 64-bit pointers). Build: gcc -shared -fPIC -O2 -o libtelmenotwain.so twain_stub.c */
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>

#pragma pack(push, 2)
typedef struct { short Major, Minor, Language, Country; char Info[34]; } TwVersion;
typedef struct {
    void *Id; TwVersion Version; short ProtocolMajor, ProtocolMinor; int SupportedGroups;
    char Manufacturer[34], ProductFamily[34], ProductName[34];
} TwIdentity;
typedef struct { short Cap, ConType; void *Handle; } TwCapability;
typedef struct { unsigned short ItemType; unsigned int Item; } TwOneValue;
typedef struct { void *EventPtr; short TWMessage; } TwEvent;
typedef struct { short Count; int EOJ; } TwPendingXfers;
typedef struct { short ConditionCode, Reserved; } TwStatus;
#pragma pack(pop)
_Static_assert(sizeof(TwIdentity) == 160 && sizeof(TwVersion) == 42 && sizeof(TwCapability) == 12 &&
               sizeof(TwOneValue) == 6 && sizeof(TwEvent) == 10 && sizeof(TwPendingXfers) == 6, "layout");

enum { SUCCESS, FAILURE, DSEVENT = 4, NOTDSEVENT, XFERDONE };

static int dsm_open, feeder, xfercount = -1, duplex, pixeltype, autorotate, xfer_ready, npages, next;
static double xres, yres;
static char **pages;

void *GlobalAlloc(int flags, int size) { (void)flags; return calloc(1, size > 0 ? size : 1); }
void *GlobalLock(void *h) { return h; }
int GlobalUnlock(void *h) { (void)h; return 1; }
void *GlobalFree(void *h) { free(h); return NULL; }
int GetMessagePos(void) { return 0; }
int GetMessageTime(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return (int)(t.tv_sec * 1000 + t.tv_nsec / 1000000);
}

static void drop_pages(void)
{
    for (int i = 0; i < npages; i++) free(pages[i]);
    free(pages);
    pages = NULL;
    npages = next = xfer_ready = 0;
}

static int by_name(const void *a, const void *b) { return strcmp(*(char *const *)a, *(char *const *)b); }

static void load_pages(void)
{
    const char *dir = getenv("TELMENO_SCAN_PAGES");
    DIR *d = dir ? opendir(dir) : NULL;
    struct dirent *e;
    drop_pages();
    xfer_ready = 1;
    if (!d) return;
    while ((e = readdir(d))) {
        size_t n = strlen(e->d_name);
        if (n < 5 || strcasecmp(e->d_name + n - 4, ".bmp")) continue;
        pages = realloc(pages, (npages + 1) * sizeof *pages);
        pages[npages] = malloc(strlen(dir) + n + 2);
        sprintf(pages[npages++], "%s/%s", dir, e->d_name);
    }
    closedir(d);
    qsort(pages, npages, sizeof *pages, by_name);
    while (npages > (feeder ? (xfercount > 0 ? xfercount : npages) : 1)) free(pages[--npages]);
}

static int rd32(const unsigned char *p) { return p[0] | p[1] << 8 | p[2] << 16 | (unsigned)p[3] << 24; }
static void wr32(unsigned char *p, int v) { for (int i = 0; i < 4; i++) p[i] = (unsigned char)(v >> 8 * i); }

/* The BMP file as a DIB in global memory: 40-byte BITMAPINFOHEADER, palette, bits; NULL if unreadable. */
static void *read_dib(const char *path)
{
    FILE *f = fopen(path, "rb");
    unsigned char *b = NULL, *dib = NULL;
    long n = 0;
    if (f && !fseek(f, 0, SEEK_END) && (n = ftell(f)) >= 54 && (b = malloc(n)) && !fseek(f, 0, SEEK_SET) &&
        fread(b, 1, n, f) == (size_t)n && b[0] == 'B' && b[1] == 'M') {
        int off = rd32(b + 10), hsize = rd32(b + 14), w = rd32(b + 18), h = rd32(b + 22);
        int bits = b[28] | b[29] << 8, used = rd32(b + 46);
        int ncol = used ? used : bits <= 8 ? 1 << bits : 0;
        long image = ((long)w * bits + 31) / 32 * 4 * (h < 0 ? -h : h);
        if (14 + hsize + ncol * 4L <= off && off + image <= n && (dib = GlobalAlloc(0x42, 40 + ncol * 4 + image))) {
            memcpy(dib, b + 14, 40);
            wr32(dib, 40);
            wr32(dib + 20, (int)image);
            if (xres > 0) wr32(dib + 24, (int)(xres / 0.0254 + 0.5));
            if (yres > 0) wr32(dib + 28, (int)(yres / 0.0254 + 0.5));
            memcpy(dib + 40, b + 14 + hsize, ncol * 4);
            memcpy(dib + 40 + ncol * 4, b + off, image);
        }
    }
    if (f) fclose(f);
    free(b);
    return dib;
}

static int set_cap(TwCapability *c)
{
    TwOneValue *v;
    if (c->ConType != 5 || !(v = GlobalLock(c->Handle))) return FAILURE;
    int i = (short)v->Item;
    double fix = (short)(v->Item & 0xffff) + (v->Item >> 16) / 65536.0;
    switch ((unsigned short)c->Cap) {
    case 0x0001: xfercount = i; break;
    case 0x0101: pixeltype = i; break;
    case 0x1002: feeder = i != 0; break;
    case 0x1013: duplex = i != 0; break;
    case 0x1118: xres = v->ItemType == 7 ? fix : i; break;
    case 0x1119: yres = v->ItemType == 7 ? fix : i; break;
    case 0x1152: autorotate = i != 0; break;
    }
    GlobalUnlock(c->Handle);
    return SUCCESS;
}

unsigned short DSM_Entry(void *origin, void *dest, unsigned int dg, unsigned short dat, unsigned short msg, void *data)
{
    TwIdentity *id = data;
    (void)dest;
    switch (dg << 16 | dat) {
    case 0x10004: /* DAT_PARENT */
        if (msg == 0x301) { ((TwIdentity *)origin)->Id = (void *)1; dsm_open = 1; return SUCCESS; }
        if (msg == 0x302) { dsm_open = 0; drop_pages(); return SUCCESS; }
        break;
    case 0x10003: /* DAT_IDENTITY */
        if (!dsm_open) return FAILURE;
        if (msg == 0x003 || msg == 0x403) {
            memset(id, 0, sizeof *id);
            id->Id = (void *)2;
            id->Version = (TwVersion){1, 0, 13, 1, "1.0"};
            id->ProtocolMajor = 1, id->ProtocolMinor = 9, id->SupportedGroups = 3;
            strcpy(id->Manufacturer, "TELMENO");
            strcpy(id->ProductFamily, "Stand-in");
            strcpy(id->ProductName, "TELMENO stand-in scanner");
            return SUCCESS;
        }
        if (msg == 0x401) return SUCCESS;
        if (msg == 0x402) { drop_pages(); return SUCCESS; }
        break;
    case 0x10001: /* DAT_CAPABILITY */
        if (msg == 0x006) return set_cap(data);
        break;
    case 0x10008: /* DAT_STATUS */
        if (msg == 0x001) { ((TwStatus *)data)->ConditionCode = 0; return SUCCESS; }
        break;
    case 0x10009: /* DAT_USERINTERFACE */
        if (msg == 0x502) { load_pages(); return SUCCESS; }
        if (msg == 0x501) { drop_pages(); return SUCCESS; }
        break;
    case 0x10002: /* DAT_EVENT */
        if (msg != 0x601) break;
        if (!xfer_ready) return NOTDSEVENT;
        xfer_ready = 0;
        ((TwEvent *)data)->TWMessage = 0x101;
        return DSEVENT;
    case 0x20104: /* DAT_IMAGENATIVEXFER */
        if (msg != 0x001 || next >= npages) break;
        if (!(*(void **)data = read_dib(pages[next++]))) return FAILURE;
        return XFERDONE;
    case 0x10005: /* DAT_PENDINGXFERS */
        if (msg == 0x701) { ((TwPendingXfers *)data)->Count = (short)(npages - next); return SUCCESS; }
        if (msg == 0x007) { drop_pages(); ((TwPendingXfers *)data)->Count = 0; return SUCCESS; }
        break;
    }
    return FAILURE;
}
