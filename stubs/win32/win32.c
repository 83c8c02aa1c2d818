/*
 * Stand-in for the Windows system libraries that SolmeRex calls through P/Invoke and that don't
 * exist outside Windows. Built as libuser32.dll.so, libgdi32.dll.so, libfwpuclnt.dll.so and
 * libIphlpapi.dll.so, Mono runs the project's own, unchanged [DllImport] declarations against it
 * (SolmeRex.exe.config maps gdi32.dll to libgdi32.dll.so, in place of Mono's libgdiplus).
 *
 * user32: RegisterWindowMessageW gives each message name its own number in the range Windows
 * uses for registered messages (0xC000 to 0xFFFF), the same number for the same name.
 * PostMessageW has no other process's windows to reach here; it accepts the message.
 * GetDC gives one handle, for the screen; ReleaseDC accepts it back.
 */
#include <net/if.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t WCHAR;

static WCHAR *registered[0x4000];
static unsigned registered_count;

static size_t wide_length(const WCHAR *s)
{
    size_t n = 0;
    while (s[n]) n++;
    return n;
}

unsigned RegisterWindowMessageW(const WCHAR *name)
{
    size_t size;
    unsigned i;

    if (name == NULL || name[0] == 0) return 0;
    size = (wide_length(name) + 1) * sizeof(WCHAR);
    for (i = 0; i < registered_count; i++)
        if (memcmp(registered[i], name, size) == 0) return 0xC000 + i;
    if (registered_count == sizeof registered / sizeof registered[0]) return 0;
    registered[registered_count] = malloc(size);
    memcpy(registered[registered_count], name, size);
    return 0xC000 + registered_count++;
}

int PostMessageW(void *hwnd, unsigned msg, uintptr_t wparam, intptr_t lparam)
{
    (void)hwnd; (void)msg; (void)wparam; (void)lparam;
    return 1;
}

void *GetDC(void *hwnd)
{
    (void)hwnd;
    return (void *)1;
}

int ReleaseDC(void *hwnd, void *hdc)
{
    (void)hwnd; (void)hdc;
    return 1;
}

static void emit(const char *library, const char *line)
{
    FILE *out = getenv("FWP_STANDIN_LOG") ? fopen(getenv("FWP_STANDIN_LOG"), "a") : stderr;

    if (out == NULL) return;
    fprintf(out, "%s: %s\n", library, line);
    if (out != stderr) fclose(out);
}

/*
 * gdi32: SetROP2 keeps the drawing mode and MoveToEx the position; LineTo writes the line, from
 * the position to its point, with the mode, as one line to stderr or to the file that
 * FWP_STANDIN_LOG names, and moves the position to its point.
 */
static int draw_mode = 13, position_x, position_y;

int SetROP2(void *hdc, int mode)
{
    int before = draw_mode;
    (void)hdc;
    draw_mode = mode;
    return before;
}

int MoveToEx(void *hdc, int x, int y, void *point)
{
    (void)hdc; (void)point;
    position_x = x;
    position_y = y;
    return 1;
}

int LineTo(void *hdc, int x, int y)
{
    char line[80];

    snprintf(line, sizeof line, "line from=%d,%d to=%d,%d mode=%d", position_x, position_y, x, y, draw_mode);
    emit("gdi32", line);
    return MoveToEx(hdc, x, y, NULL);
}

/*
 * fwpuclnt (the Windows Filtering Platform's management API): each engine keeps its providers,
 * sublayers and filters in memory. Ids are counted up; a second add of the same key gives
 * FWP_E_ALREADY_EXISTS, an unknown key or id an error; an aborted transaction keeps nothing.
 * Each filter add and delete that is kept is written as one line to stderr, or to the file that
 * FWP_STANDIN_LOG names.
 */
#define FWP_E_FILTER_NOT_FOUND 0x80320003u
#define FWP_E_PROVIDER_NOT_FOUND 0x80320005u
#define FWP_E_SUBLAYER_NOT_FOUND 0x80320007u
#define FWP_E_ALREADY_EXISTS 0x80320009u
#define FWP_E_TXN_IN_PROGRESS 0x8032000Bu
#define FWP_E_NO_TXN_IN_PROGRESS 0x8032000Du
#define FWP_E_OUT_OF_BOUNDS 0x80320014u
#define MAX_KEYS 64
#define MAX_FILTERS 512

typedef struct { uint32_t Data1; uint16_t Data2, Data3; uint8_t Data4[8]; } GUID;
typedef struct { WCHAR *name, *description; } FWPM_DISPLAY_DATA0;
typedef struct { uint32_t type; union { uint8_t uint8; void *pointer; }; } FWP_VALUE0;
typedef struct { uint32_t size; uint8_t *data; } FWP_BYTE_BLOB;

/* FWPM_PROVIDER0 and FWPM_SUBLAYER0 both begin with their key. */
typedef struct { GUID key; } KEYED0;

typedef struct {
    GUID filterKey;
    FWPM_DISPLAY_DATA0 displayData;
    uint32_t flags;
    GUID *providerKey;
    FWP_BYTE_BLOB providerData;
    GUID layerKey;
    GUID subLayerKey;
    FWP_VALUE0 weight;
    uint32_t numFilterConditions;
    void *filterCondition;
    struct { uint32_t type; GUID key; } action;
    union { uint64_t rawContext; GUID providerContextKey; };
    GUID *reserved;
    uint64_t filterId;
    FWP_VALUE0 effectiveWeight;
} FWPM_FILTER0;

typedef struct {
    uint64_t id;
    GUID key;
    char line[256];
} Filter;

typedef struct {
    GUID providers[MAX_KEYS], sublayers[MAX_KEYS];
    int provider_count, sublayer_count;
    Filter filters[MAX_FILTERS];
    int filter_count;
} State;

typedef struct {
    State state, saved;
    int in_transaction;
    char pending[MAX_FILTERS * 2][300];
    int pending_count;
} Engine;

static uint64_t next_filter_id = 1;
static const GUID no_key;

static void write_line(Engine *engine, const char *verb, const char *line)
{
    char text[sizeof engine->pending[0]];

    snprintf(text, sizeof text, "%s filter %s", verb, line);
    if (!engine->in_transaction)
        emit("fwpuclnt", text);
    else if (engine->pending_count < MAX_FILTERS * 2)
        strcpy(engine->pending[engine->pending_count++], text);
}

static int find_key(const GUID *keys, int count, const GUID *key)
{
    int i;
    for (i = 0; i < count; i++)
        if (memcmp(&keys[i], key, sizeof *key) == 0) return i;
    return -1;
}

static unsigned add_key(GUID *keys, int *count, const GUID *key)
{
    if (find_key(keys, *count, key) >= 0) return FWP_E_ALREADY_EXISTS;
    if (*count == MAX_KEYS) return FWP_E_OUT_OF_BOUNDS;
    keys[(*count)++] = *key;
    return 0;
}

static unsigned delete_key(GUID *keys, int *count, const GUID *key, unsigned not_found)
{
    int i = find_key(keys, *count, key);
    if (i < 0) return not_found;
    keys[i] = keys[--*count];
    return 0;
}

unsigned FwpmEngineOpen0(const WCHAR *server, unsigned authn, void *identity, const void *session, void **handle)
{
    (void)server; (void)authn; (void)identity; (void)session;
    *handle = calloc(1, sizeof(Engine));
    return *handle == NULL;
}

unsigned FwpmEngineClose0(Engine *engine)
{
    free(engine);
    return 0;
}

unsigned FwpmTransactionBegin0(Engine *engine, unsigned flags)
{
    (void)flags;
    if (engine->in_transaction) return FWP_E_TXN_IN_PROGRESS;
    engine->saved = engine->state;
    engine->pending_count = 0;
    engine->in_transaction = 1;
    return 0;
}

unsigned FwpmTransactionCommit0(Engine *engine)
{
    int i;

    if (!engine->in_transaction) return FWP_E_NO_TXN_IN_PROGRESS;
    engine->in_transaction = 0;
    for (i = 0; i < engine->pending_count; i++) emit("fwpuclnt", engine->pending[i]);
    return 0;
}

unsigned FwpmTransactionAbort0(Engine *engine)
{
    if (!engine->in_transaction) return FWP_E_NO_TXN_IN_PROGRESS;
    engine->state = engine->saved;
    engine->in_transaction = 0;
    return 0;
}

unsigned FwpmProviderAdd0(Engine *engine, const KEYED0 *provider, void *sd)
{
    (void)sd;
    return add_key(engine->state.providers, &engine->state.provider_count, &provider->key);
}

unsigned FwpmProviderDeleteByKey0(Engine *engine, const GUID *key)
{
    return delete_key(engine->state.providers, &engine->state.provider_count, key, FWP_E_PROVIDER_NOT_FOUND);
}

unsigned FwpmSubLayerAdd0(Engine *engine, const KEYED0 *sublayer, void *sd)
{
    (void)sd;
    return add_key(engine->state.sublayers, &engine->state.sublayer_count, &sublayer->key);
}

unsigned FwpmSubLayerDeleteByKey0(Engine *engine, const GUID *key)
{
    return delete_key(engine->state.sublayers, &engine->state.sublayer_count, key, FWP_E_SUBLAYER_NOT_FOUND);
}

unsigned FwpmFilterAdd0(Engine *engine, const FWPM_FILTER0 *filter, void *sd, uint64_t *id)
{
    State *state = &engine->state;
    Filter *added;
    char name[128] = "";
    const GUID *l = &filter->layerKey;
    size_t i;
    int j;

    (void)sd;
    if (memcmp(&filter->filterKey, &no_key, sizeof no_key) != 0)
        for (j = 0; j < state->filter_count; j++)
            if (memcmp(&state->filters[j].key, &filter->filterKey, sizeof no_key) == 0) return FWP_E_ALREADY_EXISTS;
    if (state->filter_count == MAX_FILTERS) return FWP_E_OUT_OF_BOUNDS;

    for (i = 0; filter->displayData.name && filter->displayData.name[i] && i < sizeof name - 1; i++)
        name[i] = filter->displayData.name[i] < 128 ? (char)filter->displayData.name[i] : '?';
    name[i] = 0;

    added = &state->filters[state->filter_count++];
    added->id = *id = next_filter_id++;
    added->key = filter->filterKey;
    snprintf(added->line, sizeof added->line,
             "id=%llu name=%s layer=%08x-%04x-%04x-%02x%02x-%02x%02x%02x%02x%02x%02x action=%s weight=%u conditions=%u",
             (unsigned long long)added->id, name, l->Data1, l->Data2, l->Data3, l->Data4[0], l->Data4[1], l->Data4[2],
             l->Data4[3], l->Data4[4], l->Data4[5], l->Data4[6], l->Data4[7],
             filter->action.type == 0x1002 ? "permit" : filter->action.type == 0x1001 ? "block" : "other",
             filter->weight.type == 1 ? filter->weight.uint8 : 0, filter->numFilterConditions);
    write_line(engine, "add", added->line);
    return 0;
}

unsigned FwpmFilterDeleteById0(Engine *engine, uint64_t id)
{
    State *state = &engine->state;
    int i;

    for (i = 0; i < state->filter_count; i++) {
        if (state->filters[i].id != id) continue;
        write_line(engine, "delete", state->filters[i].line);
        state->filters[i] = state->filters[--state->filter_count];
        return 0;
    }
    return FWP_E_FILTER_NOT_FOUND;
}

/* The application id is a blob of the file name as given, in UTF-16 with its terminator. */
unsigned FwpmGetAppIdFromFileName0(const WCHAR *file, FWP_BYTE_BLOB **id)
{
    size_t size = (wide_length(file) + 1) * sizeof(WCHAR);

    *id = malloc(sizeof **id + size);
    if (*id == NULL) return 1;
    (*id)->size = (uint32_t)size;
    (*id)->data = (uint8_t *)(*id + 1);
    memcpy((*id)->data, file, size);
    return 0;
}

/*
 * Iphlpapi: the LUID of this machine's interface with that index: the index, and the type
 * software loopback (24) for lo, ethernet (6) for the others.
 */
unsigned ConvertInterfaceIndexToLuid(unsigned index, uint64_t *luid)
{
    char name[IF_NAMESIZE];

    if (if_indextoname(index, name) == NULL) return 2;
    *luid = ((uint64_t)(strcmp(name, "lo") == 0 ? 24 : 6) << 48) | ((uint64_t)index << 24);
    return 0;
}
