/*
 * Stand-in for Windows' setupapi.dll on Linux (built as libsetupapi.dll.so, which .NET loads for
 * DllImport("setupapi.dll")). Only the calls the code makes:
 *  - INF files: SetupOpenInfFile, SetupCloseInfFile, SetupFindFirstLine, SetupFindNextLine,
 *    SetupGetLineCount, SetupGetFieldCount, SetupGetStringField, read as Windows reads INF files
 *    (sections, key = fields, ';' comments, quoted strings, '\' line continuation, %token% from
 *    [Strings], lines without a key; UTF-16 or UTF-8 files).
 *  - Devices: SetupDiGetClassDevsW, SetupDiEnumDeviceInfo, SetupDiDestroyDeviceInfoList,
 *    SetupDiGetDevicePropertyW and the driver lists (SetupDiBuildDriverInfoList,
 *    SetupDiEnumDriverInfoW, SetupDiGetDriverInfoDetailW), served from the file that the
 *    environment variable SETUPAPI_STUB_DEVICES names, written in INF syntax: each section is one
 *    device, whose lines name its properties (see the table `props`), and the section [DriverStore]
 *    lists the driver store as `published-name = path of the INF in the store`.
 *  - The driver store: SetupGetInfDriverStoreLocation, SetupGetInfPublishedNameW from [DriverStore].
 * Signatures follow the code's declarations on Linux: strings are UTF-16 except where the code lets
 * CharSet.Auto marshal them (UTF-8 there); INFCONTEXT goes by value where the code passes it so.
 * The last error is handed back through errno, which .NET reads for SetLastError = true.
 */
#include <errno.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef uint16_t WCHAR;
typedef int32_t BOOL;
typedef uint32_t DWORD;
#define API __attribute__((visibility("default")))
#define INVALID ((void *)(intptr_t)-1)

enum {
    ERROR_FILE_NOT_FOUND = 2, ERROR_INVALID_HANDLE = 6, ERROR_INVALID_PARAMETER = 87, ERROR_INSUFFICIENT_BUFFER = 122,
    ERROR_NO_MORE_ITEMS = 259, ERROR_INVALID_FLAGS = 1004, ERROR_NOT_FOUND = 1168,
    ERROR_INVALID_USER_BUFFER = 1784
};
#define ERROR_EXPECTED_SECTION_NAME 0xE0000000
#define ERROR_BAD_SECTION_NAME_LINE 0xE0000001
#define ERROR_GENERAL_SYNTAX 0xE0000003
#define ERROR_WRONG_INF_STYLE 0xE0000100
#define ERROR_LINE_NOT_FOUND 0xE0000102
#define ERROR_CLASS_MISMATCH 0xE0000201
#define ERROR_NO_SUCH_DEVINST 0xE000020B

static BOOL fail(DWORD code) { errno = (int)code; return 0; }
static BOOL ok(void) { errno = 0; return 1; }

/* ---- wide strings ---- */
static size_t wlen(const WCHAR *s) { size_t n = 0; while (s[n]) n++; return n; }
static WCHAR lower(WCHAR c) { return c >= 'A' && c <= 'Z' ? c + 32 : c; }
static int wieqn(const WCHAR *a, const WCHAR *b, size_t n) /* a[0..n) == b, ignoring ASCII case */
{
    size_t i = 0;
    for (; i < n && b[i]; i++) if (lower(a[i]) != lower(b[i])) return 0;
    return i == n && !b[i];
}
static int wieq(const WCHAR *a, const WCHAR *b) { return a && b && wieqn(a, b, wlen(a)); }
static int wieqa(const WCHAR *a, const char *b)
{
    if (!a) return 0;
    for (; *a && *b; a++, b++) if (lower(*a) != lower((WCHAR)(unsigned char)*b)) return 0;
    return !*a && !*b;
}
static WCHAR *wdupn(const WCHAR *s, size_t n)
{
    WCHAR *d = malloc((n + 1) * sizeof *d);
    memcpy(d, s, n * sizeof *d);
    d[n] = 0;
    return d;
}

typedef struct { WCHAR *p; size_t n, cap; } Buf;
static void put(Buf *b, WCHAR c)
{
    if (b->n + 1 >= b->cap) b->p = realloc(b->p, (b->cap = b->cap * 2 + 64) * sizeof(WCHAR));
    b->p[b->n++] = c;
    b->p[b->n] = 0;
}
static void puts_w(Buf *b, const WCHAR *s, size_t n) { for (size_t i = 0; i < n; i++) put(b, s[i]); }

static WCHAR *from_utf8(const unsigned char *s, size_t n) /* bytes that are not UTF-8 count as Latin-1 */
{
    Buf b = {0};
    put(&b, 0), b.n = 0;
    for (size_t i = 0; i < n;) {
        unsigned c = s[i], len = c >= 0xF0 ? 4 : c >= 0xE0 ? 3 : c >= 0xC0 ? 2 : 1, k;
        for (k = 1; k < len && i + k < n && (s[i + k] & 0xC0) == 0x80; k++) c = (c << 6) | (s[i + k] & 0x3F);
        if (len == 1 || k < len) { put(&b, s[i++]); continue; }
        c &= len == 2 ? 0x7FF : len == 3 ? 0xFFFF : 0x1FFFFF;
        if (c >= 0x10000) put(&b, 0xD800 + ((c - 0x10000) >> 10)), put(&b, 0xDC00 + (c & 0x3FF));
        else put(&b, c);
        i += len;
    }
    return b.p;
}
static char *to_utf8(const WCHAR *s)
{
    size_t n = wlen(s), o = 0;
    char *d = malloc(n * 3 + 1);
    for (size_t i = 0; i < n; i++) {
        unsigned c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) d[o++] = c;
        else if (c < 0x800) d[o++] = 0xC0 | c >> 6, d[o++] = 0x80 | (c & 0x3F);
        else if (c < 0x10000) d[o++] = 0xE0 | c >> 12, d[o++] = 0x80 | ((c >> 6) & 0x3F), d[o++] = 0x80 | (c & 0x3F);
        else d[o++] = 0xF0 | c >> 18, d[o++] = 0x80 | ((c >> 12) & 0x3F), d[o++] = 0x80 | ((c >> 6) & 0x3F), d[o++] = 0x80 | (c & 0x3F);
    }
    d[o] = 0;
    return d;
}
/* Hands a string back, Windows style. A size-only query (no buffer) succeeds for
 * SetupGetStringField and fails with ERROR_INSUFFICIENT_BUFFER for the driver-store calls. */
static BOOL give(const WCHAR *s, WCHAR *buf, DWORD size, DWORD *req, int query_ok)
{
    DWORD n = (DWORD)wlen(s) + 1;
    if (req) *req = n;
    if (!buf && (size || !req)) return fail(ERROR_INVALID_PARAMETER);
    if (!buf && query_ok) return ok();
    if (size < n) return fail(ERROR_INSUFFICIENT_BUFFER);
    memcpy(buf, s, n * sizeof *s);
    return ok();
}

/* ---- INF files ---- */
typedef struct { WCHAR *key; int nf; WCHAR **f; } Line; /* key NULL: a line without key */
typedef struct { WCHAR *name; int n; Line *l; } Sect;
typedef struct { int n; Sect *s; uint32_t live; char *path; } Inf; /* live: open, not yet closed */
#define LIVE 0x464E49u
#define OPEN(inf) ((inf) && (inf) != INVALID && (inf)->live == LIVE)
typedef struct { void *Inf, *CurrentInf; DWORD Section, Line; } INFCONTEXT;

static int find_sect(const Inf *inf, const WCHAR *name, size_t n)
{
    for (int i = 0; i < inf->n; i++) if (wieqn(name, inf->s[i].name, n)) return i;
    return -1;
}

static void end_field(Buf *b, size_t keep, Line *l)
{
    l->f = realloc(l->f, (l->nf + 1) * sizeof *l->f);
    static const WCHAR empty[1] = {0};
    l->f[l->nf++] = wdupn(b->p ? b->p : empty, keep);
    b->n = 0;
}

/* Parses one line from *pp (a key/value line; sections are found by the caller). */
static void parse_line(const WCHAR **pp, Line *l, int *lineno)
{
    const WCHAR *p = *pp;
    Buf b = {0};
    size_t keep = 0; /* length without trailing blanks */
    int started = 0, haskey = 0;
    memset(l, 0, sizeof *l);
    for (;;) {
        WCHAR c = *p;
        if (!c || c == '\r' || c == '\n' || c == ';') break;
        if (c == '"') {
            for (p++; *p && *p != '\r' && *p != '\n'; p++) {
                if (*p == '"') { if (p[1] != '"') { p++; break; } p++; }
                put(&b, *p);
            }
            keep = b.n, started = 1;
            continue;
        }
        if (c == '\\') {
            const WCHAR *q = p + 1;
            while (*q == ' ' || *q == '\t') q++;
            if (!*q || *q == '\r' || *q == '\n' || *q == ';') { /* continuation */
                while (*q && *q != '\r' && *q != '\n') q++;
                if (*q == '\r') q++;
                if (*q == '\n') q++;
                (*lineno)++;
                p = q;
                continue;
            }
        }
        p++;
        if (c == ',' || (c == '=' && !haskey && !l->nf)) {
            end_field(&b, keep, l);
            if (c == '=') l->key = l->f[--l->nf], haskey = 1;
            keep = 0, started = 0;
            continue;
        }
        if ((c == ' ' || c == '\t') && !started) continue;
        put(&b, c), started = 1;
        if (c != ' ' && c != '\t') keep = b.n;
    }
    end_field(&b, keep, l);
    free(b.p);
    if (!haskey && l->nf == 1) l->key = wdupn(l->f[0], wlen(l->f[0])); /* "ab" alone: key and field 1 */
    while (*p && *p != '\r' && *p != '\n') p++;
    *pp = p;
}

static Inf *parse(const WCHAR *t, DWORD *errline, DWORD *err)
{
    Inf *inf = calloc(1, sizeof *inf);
    Sect *cur = NULL;
    int lineno = 1;
    for (const WCHAR *p = t; *p;) {
        while (*p == ' ' || *p == '\t' || *p == 0x1A) p++;
        if (*p == '[') {
            const WCHAR *e = p + 1;
            while (*e && *e != ']' && *e != '\r' && *e != '\n') e++;
            if (*e != ']') { *err = ERROR_BAD_SECTION_NAME_LINE; goto bad; }
            const WCHAR *s = p + 1;
            while (*s == ' ' || *s == '\t') s++;
            const WCHAR *z = e;
            while (z > s && (z[-1] == ' ' || z[-1] == '\t')) z--;
            int i = find_sect(inf, s, z - s);
            if (i < 0) {
                inf->s = realloc(inf->s, (inf->n + 1) * sizeof *inf->s);
                inf->s[i = inf->n++] = (Sect){wdupn(s, z - s), 0, NULL};
            }
            cur = &inf->s[i];
            for (p = e; *p && *p != '\r' && *p != '\n'; p++) ;
        } else if (*p == ';') {
            while (*p && *p != '\r' && *p != '\n') p++;
        } else if (*p && *p != '\r' && *p != '\n') {
            if (!cur) { *err = ERROR_EXPECTED_SECTION_NAME; goto bad; }
            cur->l = realloc(cur->l, (cur->n + 1) * sizeof *cur->l);
            parse_line(&p, &cur->l[cur->n++], &lineno);
        }
        if (*p == '\r') p++;
        if (*p == '\n') p++;
        lineno++;
    }
    return inf;
bad:
    if (errline) *errline = lineno;
    return NULL; /* the half-built tree is left behind: a failed open is rare and small */
}

static Inf *load(const char *path, DWORD *errline, DWORD *err)
{
    FILE *f = fopen(path, "rb");
    if (!f) { *err = ERROR_FILE_NOT_FOUND; return NULL; }
    fseek(f, 0, SEEK_END);
    long n = ftell(f);
    fseek(f, 0, SEEK_SET);
    unsigned char *raw = malloc(n + 2);
    n = (long)fread(raw, 1, n, f);
    fclose(f);
    raw[n] = raw[n + 1] = 0;
    WCHAR *t;
    int nul; /* a NUL inside the text: not an INF */
    if (n >= 2 && raw[0] == 0xFF && raw[1] == 0xFE) {
        t = malloc((n / 2 + 1) * sizeof *t);
        for (long i = 2; i + 1 < n + 1; i += 2) t[i / 2 - 1] = raw[i] | raw[i + 1] << 8;
        t[(n - 2) / 2] = 0;
        nul = wlen(t) < (size_t)(n - 2) / 2;
    } else {
        int bom = n >= 3 && raw[0] == 0xEF && raw[1] == 0xBB && raw[2] == 0xBF;
        t = from_utf8(raw + 3 * bom, n - 3 * bom);
        nul = memchr(raw, 0, n) != NULL;
    }
    free(raw);
    Inf *inf = nul ? (*err = ERROR_GENERAL_SYNTAX, NULL) : parse(t, errline, err);
    free(t);
    if (inf) inf->path = strdup(path), inf->live = LIVE;
    return inf;
}

static Line *line_at(const Inf *inf, DWORD s, DWORD l)
{
    return OPEN(inf) && s < (DWORD)inf->n && l < (DWORD)inf->s[s].n ? &inf->s[s].l[l] : NULL;
}

static Line *find_key(const Inf *inf, int s, const WCHAR *key)
{
    for (int i = 0; s >= 0 && i < inf->s[s].n; i++) if (wieq(inf->s[s].l[i].key, key)) return &inf->s[s].l[i];
    return NULL;
}

/* A field with its %token%s replaced from [Strings] (%% is a percent sign; unknown tokens stay). */
static WCHAR *subst(const Inf *inf, const WCHAR *s)
{
    static const WCHAR strings[] = {'S', 't', 'r', 'i', 'n', 'g', 's', 0};
    int st = find_sect(inf, strings, 7);
    Buf b = {0};
    put(&b, 0), b.n = 0;
    for (const WCHAR *p = s; *p;) {
        const WCHAR *e = *p == '%' ? p + 1 : NULL;
        while (e && *e && *e != '%') e++;
        if (!e || !*e) { put(&b, *p++); continue; }
        if (e == p + 1) put(&b, '%');
        else {
            Line *l = NULL;
            for (int i = 0; st >= 0 && i < inf->s[st].n && !l; i++)
                if (inf->s[st].l[i].key && inf->s[st].l[i].nf && wieqn(p + 1, inf->s[st].l[i].key, e - p - 1)) l = &inf->s[st].l[i];
            if (l) puts_w(&b, l->f[0], wlen(l->f[0]));
            else puts_w(&b, p, e - p + 1);
        }
        p = e + 1;
    }
    return b.p;
}

static WCHAR *value(const Inf *inf, const char *sect, const char *key) /* first field of sect's key, substituted */
{
    WCHAR ws[64], wk[64];
    size_t i;
    for (i = 0; sect[i]; i++) ws[i] = sect[i];
    ws[i] = 0;
    for (i = 0; key[i]; i++) wk[i] = key[i];
    wk[i] = 0;
    Line *l = find_key(inf, find_sect(inf, ws, wlen(ws)), wk);
    return l && l->nf ? subst(inf, l->f[0]) : NULL;
}

API void SetupCloseInfFile(Inf *inf);

API void *SetupOpenInfFile(const WCHAR *name, const WCHAR *cls, DWORD style, DWORD *errline)
{
    DWORD err = 0;
    if (errline) *errline = 0;
    if (!name) return fail(ERROR_INVALID_PARAMETER), INVALID;
    char *path = to_utf8(name);
    Inf *inf = load(path, errline, &err);
    free(path);
    if (!inf) return fail(err), INVALID;
    WCHAR *sig = value(inf, "Version", "Signature"), *c = cls ? value(inf, "Version", "Class") : NULL;
    int win4 = wieqa(sig, "$Windows NT$") || wieqa(sig, "$Chicago$") || wieqa(sig, "$Windows 95$");
    free(sig);
    err = !win4 && !(style & 1) ? ERROR_WRONG_INF_STYLE : cls && !wieq(c, cls) ? ERROR_CLASS_MISMATCH : 0;
    free(c);
    if (err) return SetupCloseInfFile(inf), fail(err), INVALID;
    ok();
    return inf;
}

API void SetupCloseInfFile(Inf *inf)
{
    if (!OPEN(inf)) return;
    inf->live = 0;
    for (int s = 0; s < inf->n; s++) {
        for (int l = 0; l < inf->s[s].n; l++) {
            for (int f = 0; f < inf->s[s].l[l].nf; f++) free(inf->s[s].l[l].f[f]);
            free(inf->s[s].l[l].f);
            free(inf->s[s].l[l].key);
        }
        free(inf->s[s].l);
        free(inf->s[s].name);
    }
    free(inf->s);
    free(inf->path);
    free(inf);
}

API int SetupGetLineCount(Inf *inf, const WCHAR *section)
{
    int s = OPEN(inf) && section ? find_sect(inf, section, wlen(section)) : -1;
    if (s < 0) return fail(OPEN(inf) ? ERROR_LINE_NOT_FOUND : ERROR_INVALID_HANDLE), -1;
    ok();
    return inf->s[s].n;
}

API BOOL SetupFindFirstLine(Inf *inf, const WCHAR *section, const WCHAR *key, INFCONTEXT *ctx)
{
    int s = OPEN(inf) && section ? find_sect(inf, section, wlen(section)) : -1;
    for (int l = 0; s >= 0 && l < inf->s[s].n; l++) {
        if (key && !wieq(inf->s[s].l[l].key, key)) continue;
        *ctx = (INFCONTEXT){inf, inf, (DWORD)s, (DWORD)l};
        return ok();
    }
    return fail(OPEN(inf) ? ERROR_LINE_NOT_FOUND : ERROR_INVALID_HANDLE);
}

API BOOL SetupFindNextLine(const INFCONTEXT *in, INFCONTEXT *out)
{
    INFCONTEXT c = *in;
    if (!line_at(c.Inf, c.Section, c.Line + 1)) return fail(ERROR_LINE_NOT_FOUND);
    c.Line++;
    *out = c;
    return ok();
}

/* The code passes INFCONTEXT by value to these two (Windows declares a pointer; on x64 Windows
 * both reach the callee the same way). */
API int SetupGetFieldCount(INFCONTEXT ctx)
{
    Line *l = line_at(ctx.Inf, ctx.Section, ctx.Line);
    if (!l) return fail(ERROR_LINE_NOT_FOUND), 0;
    ok();
    return l->nf;
}

API BOOL SetupGetStringField(INFCONTEXT ctx, DWORD index, WCHAR *buf, DWORD size, DWORD *req)
{
    Line *l = line_at(ctx.Inf, ctx.Section, ctx.Line);
    if (!l) return fail(ERROR_LINE_NOT_FOUND);
    const WCHAR *f = index == 0 ? l->key : index <= (DWORD)l->nf ? l->f[index - 1] : NULL;
    if (!f) return fail(ERROR_INVALID_PARAMETER);
    WCHAR *s = subst(ctx.Inf, f);
    BOOL r = give(s, buf, size, req, 1);
    int e = errno;
    free(s);
    errno = e;
    return r;
}

/* ---- devices and the driver store, from the file SETUPAPI_STUB_DEVICES names ---- */
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;
typedef struct { GUID fmtid; DWORD pid; } DEVPROPKEY;
typedef struct { DWORD cbSize; GUID ClassGuid; DWORD DevInst; uintptr_t Reserved; } SP_DEVINFO_DATA;
enum { T_UINT32 = 7, T_GUID = 0x0D, T_BOOLEAN = 0x11, T_STRING = 0x12, T_LIST = 0x2012 };

static const struct { const char *name, *fmtid; DWORD pid, type; } props[] = {
    {"DeviceDesc", "{a45c254e-df1c-4efd-8020-67d146a850e0}", 2, T_STRING},
    {"HardwareIds", "{a45c254e-df1c-4efd-8020-67d146a850e0}", 3, T_LIST},
    {"CompatibleIds", "{a45c254e-df1c-4efd-8020-67d146a850e0}", 4, T_LIST},
    {"Service", "{a45c254e-df1c-4efd-8020-67d146a850e0}", 6, T_STRING},
    {"Class", "{a45c254e-df1c-4efd-8020-67d146a850e0}", 9, T_STRING},
    {"ClassGuid", "{a45c254e-df1c-4efd-8020-67d146a850e0}", 10, T_GUID},
    {"Driver", "{a45c254e-df1c-4efd-8020-67d146a850e0}", 11, T_STRING},
    {"Manufacturer", "{a45c254e-df1c-4efd-8020-67d146a850e0}", 13, T_STRING},
    {"FriendlyName", "{a45c254e-df1c-4efd-8020-67d146a850e0}", 14, T_STRING},
    {"InstanceId", "{78c34fc8-104a-4aca-9ea4-524d52996e57}", 256, T_STRING},
    {"ProblemCode", "{4340a6c5-93fa-4706-972c-7b648008a5a7}", 3, T_UINT32},
    {"DriverVersion", "{a8b865dd-2e3d-4094-ad97-e593a70c75d6}", 3, T_STRING},
    {"DriverDesc", "{a8b865dd-2e3d-4094-ad97-e593a70c75d6}", 4, T_STRING},
    {"DriverInfPath", "{a8b865dd-2e3d-4094-ad97-e593a70c75d6}", 5, T_STRING},
    {"DriverInfSection", "{a8b865dd-2e3d-4094-ad97-e593a70c75d6}", 6, T_STRING},
    {"MatchingDeviceId", "{a8b865dd-2e3d-4094-ad97-e593a70c75d6}", 8, T_STRING},
    {"DriverProvider", "{a8b865dd-2e3d-4094-ad97-e593a70c75d6}", 9, T_STRING},
    {"Present", "{540b947e-8b40-45bc-a8a2-6a0b894cbda2}", 5, T_BOOLEAN},
    {"ExtendedConfigurationIds", "{540b947e-8b40-45bc-a8a2-6a0b894cbda2}", 15, T_LIST},
};
#define NPROPS (int)(sizeof props / sizeof *props)

static int parse_guid(const char *s, GUID *g)
{
    unsigned a[11];
    memset(g, 0, sizeof *g);
    if (!s || sscanf(s, " {%8x-%4x-%4x-%2x%2x-%2x%2x%2x%2x%2x%2x}", &a[0], &a[1], &a[2], &a[3], &a[4], &a[5], &a[6], &a[7], &a[8], &a[9], &a[10]) != 11) return 0;
    g->d1 = a[0], g->d2 = a[1], g->d3 = a[2];
    for (int i = 0; i < 8; i++) g->d4[i] = a[3 + i];
    return 1;
}

typedef struct { int kind; DWORD type; int inf; int line; } Drv; /* a driver node: store INF, Models line */
typedef struct { Inf *file; int n; int *dev; Inf **store; int nstore; Drv *drv; int ndrv; char **storepaths; } Set;

static Inf *devices_file(DWORD *err)
{
    const char *path = getenv("SETUPAPI_STUB_DEVICES");
    DWORD line;
    if (!path || !*path) { *err = 0; return NULL; }
    return load(path, &line, err);
}

static Line *prop(const Set *set, int dev, const char *name)
{
    WCHAR w[64];
    size_t i;
    for (i = 0; name[i]; i++) w[i] = name[i];
    w[i] = 0;
    return find_key(set->file, set->dev[dev], w);
}
static char *prop8(const Set *set, int dev, const char *name)
{
    Line *l = prop(set, dev, name);
    return l && l->nf ? to_utf8(l->f[0]) : NULL;
}

static int is_store(const Inf *f, int s)
{
    return wieqa(f->s[s].name, "DriverStore");
}

/* The store's INF path of a [DriverStore] line, relative paths taken from the devices file's folder. */
static char *store_path(const Inf *f, const Line *l)
{
    char *p = to_utf8(l->f[0]), *slash = strrchr(f->path, '/');
    if (p[0] == '/' || !slash) return p;
    char *r = malloc(strlen(p) + (slash - f->path) + 2);
    sprintf(r, "%.*s/%s", (int)(slash - f->path), f->path, p);
    free(p);
    return r;
}

API Set *SetupDiGetClassDevsW(const GUID *cls, const WCHAR *enumerator, void *hwnd, DWORD flags)
{
    DWORD err = 0;
    Set *set = calloc(1, sizeof *set);
    set->file = devices_file(&err);
    if (err) return free(set), fail(err), INVALID;
    for (int s = 0; set->file && s < set->file->n; s++) {
        if (is_store(set->file, s)) continue;
        set->dev = realloc(set->dev, (set->n + 1) * sizeof *set->dev);
        set->dev[set->n] = s;
        char *g = prop8(set, set->n, "ClassGuid"), *id = prop8(set, set->n, "InstanceId"), *pr = prop8(set, set->n, "Present");
        GUID guid;
        parse_guid(g, &guid);
        int keep = (!cls || (flags & 4) || !memcmp(cls, &guid, sizeof guid))
            && (!(flags & 2) || !pr || strtoul(pr, NULL, 0) != 0);
        if (keep && enumerator) {
            char *e = to_utf8(enumerator);
            size_t n = strlen(e);
            keep = id && !strncasecmp(id, e, n) && (!id[n] || id[n] == '\\');
            free(e);
        }
        set->n += keep;
        free(g), free(id), free(pr);
    }
    ok();
    return set;
}

API BOOL SetupDiEnumDeviceInfo(Set *set, DWORD index, SP_DEVINFO_DATA *data)
{
    if (!set || set == INVALID || !data) return fail(ERROR_INVALID_PARAMETER);
    if (data->cbSize != sizeof *data) return fail(ERROR_INVALID_USER_BUFFER);
    if (index >= (DWORD)set->n) return fail(ERROR_NO_MORE_ITEMS);
    char *g = prop8(set, index, "ClassGuid");
    parse_guid(g, &data->ClassGuid);
    free(g);
    data->DevInst = index + 1;
    data->Reserved = (uintptr_t)set;
    return ok();
}

static int device_of(const Set *set, const SP_DEVINFO_DATA *d)
{
    return d && d->DevInst >= 1 && d->DevInst <= (DWORD)set->n ? (int)d->DevInst - 1 : -1;
}

API BOOL SetupDiGetDevicePropertyW(Set *set, const SP_DEVINFO_DATA *data, const DEVPROPKEY *key, DWORD *type,
                                   uint8_t *buf, DWORD size, DWORD *req, DWORD flags)
{
    if (!set || set == INVALID || !key || !type || (!buf && size)) return fail(ERROR_INVALID_PARAMETER);
    if (flags) return fail(ERROR_INVALID_FLAGS);
    int dev = device_of(set, data), p;
    if (dev < 0) return fail(ERROR_NO_SUCH_DEVINST);
    for (p = 0; p < NPROPS; p++) {
        GUID g;
        parse_guid(props[p].fmtid, &g);
        if (!memcmp(&g, &key->fmtid, sizeof g) && props[p].pid == key->pid) break;
    }
    Line *l = p < NPROPS ? prop(set, dev, props[p].name) : NULL;
    if (!l) return fail(ERROR_NOT_FOUND);
    Buf v = {0};
    char *s8 = l->nf ? to_utf8(l->f[0]) : NULL;
    if (props[p].type == T_STRING || props[p].type == T_LIST) {
        int nf = props[p].type == T_LIST ? l->nf : l->nf > 0;
        for (int i = 0; i < nf; i++) {
            WCHAR *s = subst(set->file, l->f[i]);
            puts_w(&v, s, wlen(s) + 1);
            free(s);
        }
        if (props[p].type == T_LIST) put(&v, 0);
        v.n *= sizeof(WCHAR);
    } else {
        uint8_t raw[16];
        uint32_t u = s8 ? (uint32_t)strtoul(s8, NULL, 0) : 0;
        v.n = props[p].type == T_GUID ? 16 : props[p].type == T_BOOLEAN ? 1 : 4;
        if (props[p].type == T_GUID) parse_guid(s8, (GUID *)raw);
        else if (props[p].type == T_BOOLEAN) raw[0] = u ? 0xFF : 0;
        else memcpy(raw, &u, 4);
        v.p = malloc(16);
        memcpy(v.p, raw, v.n);
    }
    free(s8);
    *type = props[p].type;
    if (req) *req = (DWORD)v.n;
    BOOL r = size < v.n ? fail(ERROR_INSUFFICIENT_BUFFER) : (memcpy(buf, v.p, v.n), ok());
    int e = errno;
    free(v.p);
    errno = e;
    return r;
}

API BOOL SetupDiDestroyDeviceInfoList(Set *set)
{
    if (!set || set == INVALID) return fail(ERROR_INVALID_PARAMETER);
    for (int i = 0; i < set->nstore; i++) SetupCloseInfFile(set->store[i]), free(set->storepaths[i]);
    SetupCloseInfFile(set->file);
    free(set->store), free(set->storepaths), free(set->drv), free(set->dev), free(set);
    return ok();
}

/* The driver store: published name <-> path, from the [DriverStore] lines. by_name: match FileName
 * (a published name, alone or with a folder, or a store path) and give the store path; else match a
 * store path and give the published name. */
static BOOL store_lookup(const char *name, int by_name, WCHAR *buf, DWORD size, DWORD *req)
{
    DWORD err = 0;
    Inf *f = name ? devices_file(&err) : NULL;
    BOOL r = fail(name ? ERROR_NOT_FOUND : ERROR_INVALID_PARAMETER);
    const char *base = name ? strrchr(name, '/') : NULL, *bs = name ? strrchr(name, '\\') : NULL;
    base = bs > base ? bs + 1 : base ? base + 1 : name;
    int found = 0;
    for (int s = 0; f && s < f->n; s++) {
        for (int i = 0; is_store(f, s) && i < f->s[s].n && !found; i++) {
            Line *l = &f->s[s].l[i];
            char *key = to_utf8(l->key), *path = store_path(f, l);
            if ((found = by_name ? !strcasecmp(base, key) || !strcmp(name, path) : !strcmp(name, path))) {
                WCHAR *w = by_name ? from_utf8((unsigned char *)path, strlen(path)) : wdupn(l->key, wlen(l->key));
                r = give(w, buf, size, req, 0);
                free(w);
            }
            free(key), free(path);
        }
    }
    err = errno;
    SetupCloseInfFile(f);
    errno = err;
    return r;
}

/* FileName and LocaleName: the code declares them CharSet.Auto, which is UTF-8 here. */
API BOOL SetupGetInfDriverStoreLocation(const char *name, void *alt, const char *locale, WCHAR *buf, DWORD size, DWORD *req)
{
    return store_lookup(name, 1, buf, size, req);
}

API BOOL SetupGetInfPublishedNameW(const WCHAR *path, WCHAR *buf, DWORD size, DWORD *req)
{
    char *p = path ? to_utf8(path) : NULL;
    BOOL r = store_lookup(p, 0, buf, size, req);
    int e = errno;
    free(p);
    errno = e;
    return r;
}

/* ---- driver lists: the Models entries of the store's INFs (all of them for the class list, those
 * naming one of the device's hardware or compatible ids for a device's compatible list) ---- */
typedef struct { DWORD lo, hi; } FILETIME;
typedef struct {
    DWORD cbSize, DriverType;
    uintptr_t Reserved;
    WCHAR Description[256], MfgName[256], ProviderName[256];
    FILETIME DriverDate;
    uint64_t DriverVersion;
} SP_DRVINFO_DATA_V2_W;
typedef struct {
    DWORD cbSize;
    FILETIME InfDate;
    DWORD CompatIDsOffset, CompatIDsLength;
    uintptr_t Reserved;
    WCHAR SectionName[256], InfFileName[260], DrvDescription[256], HardwareID[1];
} SP_DRVINFO_DETAIL_DATA_W;

static void cpy(WCHAR *d, WCHAR *s, size_t cap) /* frees s */
{
    size_t n = s ? wlen(s) : 0;
    if (n >= cap) n = cap - 1;
    if (s) memcpy(d, s, n * sizeof *d);
    d[n] = 0;
    free(s);
}

static FILETIME filetime(long long days, long long secs) /* days since 1970-01-01 */
{
    uint64_t t = ((days + 134774) * 86400 + secs) * 10000000ULL;
    return (FILETIME){(DWORD)t, (DWORD)(t >> 32)};
}

static int matches(const Set *set, int dev, const Line *m) /* a Models line names one of the device's ids */
{
    static const char *ids[] = {"HardwareIds", "CompatibleIds"};
    for (int k = 0; k < 2; k++) {
        Line *l = prop(set, dev, ids[k]);
        for (int i = 0; l && i < l->nf; i++)
            for (int j = 1; j < m->nf; j++) if (wieq(l->f[i], m->f[j])) return 1;
    }
    return 0;
}

/* Models sections of a [Manufacturer] line for this machine: name.NTamd64... or name.NT..., else name. */
static void add_models(Set *set, int si, int mfg, int dev, DWORD type)
{
    const Inf *inf = set->store[si];
    const Line *ml = &inf->s[find_sect(inf, (WCHAR[]){'M', 'a', 'n', 'u', 'f', 'a', 'c', 't', 'u', 'r', 'e', 'r', 0}, 12)].l[mfg];
    if (!ml->nf) return;
    for (int d = ml->nf > 1 ? 1 : 0; d < ml->nf; d++) {
        const WCHAR *dec = ml->f[d];
        if (d && !(wieqn(dec, (WCHAR[]){'N', 'T', 'a', 'm', 'd', '6', '4', 0}, wlen(dec) < 7 ? wlen(dec) : 7)
                   || (wieqn(dec, (WCHAR[]){'N', 'T', 0}, 2) && (!dec[2] || dec[2] == '.')))) continue;
        Buf name = {0};
        puts_w(&name, ml->f[0], wlen(ml->f[0]));
        if (d) put(&name, '.'), puts_w(&name, dec, wlen(dec));
        int s = find_sect(inf, name.p, name.n);
        free(name.p);
        for (int l = 0; s >= 0 && l < inf->s[s].n; l++) {
            if (inf->s[s].l[l].nf < 2 || (type == 2 && !matches(set, dev, &inf->s[s].l[l]))) continue;
            set->drv = realloc(set->drv, (set->ndrv + 1) * sizeof *set->drv);
            set->drv[set->ndrv++] = (Drv){mfg, type, si, s * 65536 + l};
        }
    }
}

API BOOL SetupDiBuildDriverInfoList(Set *set, SP_DEVINFO_DATA *data, DWORD type)
{
    if (!set || set == INVALID || (type != 1 && type != 2)) return fail(ERROR_INVALID_PARAMETER);
    int dev = data ? device_of(set, data) : -1;
    if (data && dev < 0) return fail(ERROR_NO_SUCH_DEVINST);
    if (type == 2 && dev < 0) return fail(ERROR_INVALID_PARAMETER);
    if (!set->store) { /* the store's INFs, read once per set */
        for (int s = 0; set->file && s < set->file->n; s++) {
            for (int i = 0; is_store(set->file, s) && i < set->file->s[s].n; i++) {
                DWORD err, line;
                char *p = store_path(set->file, &set->file->s[s].l[i]);
                Inf *inf = load(p, &line, &err);
                if (!inf) { free(p); continue; }
                set->store = realloc(set->store, (set->nstore + 1) * sizeof *set->store);
                set->storepaths = realloc(set->storepaths, (set->nstore + 1) * sizeof *set->storepaths);
                set->store[set->nstore] = inf, set->storepaths[set->nstore++] = p;
            }
        }
        if (!set->store) set->store = malloc(1);
    }
    int keep = 0; /* a new list replaces the list of the same kind */
    for (int i = 0; i < set->ndrv; i++)
        if (set->drv[i].type != type) set->drv[keep++] = set->drv[i];
    set->ndrv = keep;
    for (int si = 0; si < set->nstore; si++) {
        int m = find_sect(set->store[si], (WCHAR[]){'M', 'a', 'n', 'u', 'f', 'a', 'c', 't', 'u', 'r', 'e', 'r', 0}, 12);
        for (int l = 0; m >= 0 && l < set->store[si]->s[m].n; l++) add_models(set, si, l, dev, type);
    }
    return ok();
}

static int node(const Set *set, DWORD type, DWORD index) /* the index-th node of a list */
{
    for (int i = 0; i < set->ndrv; i++)
        if (set->drv[i].type == type && !index--) return i;
    return -1;
}

API BOOL SetupDiEnumDriverInfoW(Set *set, SP_DEVINFO_DATA *data, DWORD type, DWORD index, SP_DRVINFO_DATA_V2_W *out)
{
    if (!set || set == INVALID || !out) return fail(ERROR_INVALID_PARAMETER);
    if (out->cbSize != sizeof *out) return fail(ERROR_INVALID_USER_BUFFER);
    int i = node(set, type, index);
    if (i < 0) return fail(ERROR_NO_MORE_ITEMS);
    const Drv *d = &set->drv[i];
    const Inf *inf = set->store[d->inf];
    const Line *ml = &inf->s[find_sect(inf, (WCHAR[]){'M', 'a', 'n', 'u', 'f', 'a', 'c', 't', 'u', 'r', 'e', 'r', 0}, 12)].l[d->kind];
    const Line *l = &inf->s[d->line / 65536].l[d->line % 65536];
    out->DriverType = type;
    out->Reserved = i + 1;
    cpy(out->Description, subst(inf, l->key ? l->key : l->f[0]), 256);
    cpy(out->MfgName, subst(inf, ml->key), 256);
    cpy(out->ProviderName, value(inf, "Version", "Provider"), 256);
    WCHAR *dv = NULL;
    Line *ver = find_key(inf, find_sect(inf, (WCHAR[]){'V', 'e', 'r', 's', 'i', 'o', 'n', 0}, 7), (WCHAR[]){'D', 'r', 'i', 'v', 'e', 'r', 'V', 'e', 'r', 0});
    char *date = ver && ver->nf ? to_utf8(dv = subst(inf, ver->f[0])) : NULL, *v = ver && ver->nf > 1 ? to_utf8(ver->f[1]) : NULL;
    int m = 0, dd = 0, y = 0;
    unsigned a = 0, b = 0, c = 0, e = 0;
    if (date && sscanf(date, "%d/%d/%d", &m, &dd, &y) == 3) { /* days from 1970 of a civil date */
        y -= m <= 2;
        long long era = y / 400, yoe = y - era * 400, doy = (153 * (m + (m > 2 ? -3 : 9)) + 2) / 5 + dd - 1;
        out->DriverDate = filetime(era * 146097 + yoe * 365 + yoe / 4 - yoe / 100 + doy - 719468, 0);
    } else out->DriverDate = (FILETIME){0, 0};
    if (v) sscanf(v, "%u.%u.%u.%u", &a, &b, &c, &e);
    out->DriverVersion = (uint64_t)a << 48 | (uint64_t)b << 32 | (uint64_t)c << 16 | e;
    free(dv), free(date), free(v);
    return ok();
}

API BOOL SetupDiGetDriverInfoDetailW(Set *set, SP_DEVINFO_DATA *data, SP_DRVINFO_DATA_V2_W *drv, uint8_t *buf, DWORD size, DWORD *req)
{
    if (!set || set == INVALID || !drv || (!buf && size)) return fail(ERROR_INVALID_PARAMETER);
    int i = (int)drv->Reserved - 1;
    if (i < 0 || i >= set->ndrv) return fail(ERROR_INVALID_PARAMETER);
    const Drv *d = &set->drv[i];
    const Inf *inf = set->store[d->inf];
    const Line *l = &inf->s[d->line / 65536].l[d->line % 65536];
    Buf ids = {0}; /* hardware id, then the compatible ids, as a multi-string */
    for (int k = 1; k < l->nf; k++) puts_w(&ids, l->f[k], wlen(l->f[k]) + 1);
    put(&ids, 0);
    DWORD need = (DWORD)(offsetof(SP_DRVINFO_DETAIL_DATA_W, HardwareID) + ids.n * sizeof(WCHAR));
    if (req) *req = need;
    BOOL r = fail(ERROR_INSUFFICIENT_BUFFER);
    if (buf && ((SP_DRVINFO_DETAIL_DATA_W *)buf)->cbSize != sizeof(SP_DRVINFO_DETAIL_DATA_W)) r = fail(ERROR_INVALID_USER_BUFFER);
    else if (buf && size >= offsetof(SP_DRVINFO_DETAIL_DATA_W, HardwareID)) {
        SP_DRVINFO_DETAIL_DATA_W *o = (SP_DRVINFO_DETAIL_DATA_W *)buf;
        struct stat st;
        o->InfDate = stat(set->storepaths[d->inf], &st) ? (FILETIME){0, 0} : filetime(st.st_mtime / 86400, st.st_mtime % 86400);
        DWORD hw = l->nf > 1 ? (DWORD)wlen(l->f[1]) + 1 : 0;
        o->CompatIDsOffset = hw + (hw == 0);
        o->CompatIDsLength = l->nf > 2 ? (DWORD)ids.n - hw : 0;
        o->Reserved = 0;
        cpy(o->SectionName, wdupn(l->f[0], wlen(l->f[0])), 256);
        cpy(o->InfFileName, from_utf8((unsigned char *)set->storepaths[d->inf], strlen(set->storepaths[d->inf])), 260);
        cpy(o->DrvDescription, subst(inf, l->key ? l->key : l->f[0]), 256);
        if (size >= need) memcpy(o->HardwareID, ids.p, ids.n * sizeof(WCHAR)), r = ok();
    }
    int e = errno;
    free(ids.p);
    errno = e;
    return r;
}
