/*
 * Stand-in for the Windows native APIs the program imports (kernel32, advapi32, user32 and the
 * Tools.dll helper), built with gcc into libwinstandin.so and mapped to those DLL names by the
 * <dllmap> entries of stubs/dllmap.config. Only the imported functions are exported, each with
 * the signature its C# declaration marshals, doing the plain thing Linux can:
 * - a fixed disk, no short names, no WOW64;
 * - UI language and OS version from the machine description (the file named by the
 *   THININSTALLER_MACHINE environment variable);
 * - registry values read and written in Mono's registry store, so Microsoft.Win32.Registry sees
 *   them;
 * - a reboot request is recorded (a line in "<machine description>.reboots" and on stderr),
 *   never performed;
 * - window calls do nothing and report failure.
 * Strings: CharSet.Unicode arrives as UTF-16, Ansi/Auto as UTF-8.
 */
#include <ctype.h>
#include <dirent.h>
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_PARAMETER 87
#define ERROR_MORE_DATA 234
#define DRIVE_FIXED 3
#define REG_SZ 1
#define REG_EXPAND_SZ 2
#define REG_BINARY 3
#define REG_DWORD 4
#define VER_PLATFORM_WIN32_NT 2
#define PROCESSOR_ARCHITECTURE_INTEL 0
#define PROCESSOR_ARCHITECTURE_AMD64 9

/* ---- machine description ---------------------------------------------------------------- */

static char *read_file(const char *path)
{
    FILE *f = fopen(path, "rb");
    if (!f)
        return NULL;
    fseek(f, 0, SEEK_END);
    long n = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *text = malloc(n + 1);
    if (text && fread(text, 1, n, f) != (size_t)n) {
        free(text);
        text = NULL;
    }
    if (text)
        text[n] = 0;
    fclose(f);
    return text;
}

/* Replaces the five XML entities in place. */
static void xml_unescape(char *s)
{
    static const char *names[] = { "&amp;", "&lt;", "&gt;", "&quot;", "&apos;" };
    static const char chars[] = { '&', '<', '>', '"', '\'' };
    char *out = s;
    while (*s) {
        int done = 0;
        for (int i = 0; i < 5 && *s == '&'; i++) {
            size_t n = strlen(names[i]);
            if (strncmp(s, names[i], n) == 0) {
                *out++ = chars[i];
                s += n;
                done = 1;
                break;
            }
        }
        if (!done)
            *out++ = *s++;
    }
    *out = 0;
}

/* Copies attribute attr of the first element named element of the machine description;
   returns 0 when there is no description, element or attribute. */
static int machine_value(const char *element, const char *attr, char *out, size_t size)
{
    const char *path = getenv("THININSTALLER_MACHINE");
    char *text = path ? read_file(path) : NULL;
    if (!text)
        return 0;
    int found = 0;
    size_t elen = strlen(element), alen = strlen(attr);
    for (char *p = strchr(text, '<'); p && !found; p = strchr(p + 1, '<')) {
        if (strncmp(p + 1, element, elen) != 0 || !isspace((unsigned char)p[1 + elen]))
            continue;
        char *end = strchr(p, '>');
        for (char *a = p + 1 + elen; end && a < end; a++) {
            if (isspace((unsigned char)a[-1]) && strncmp(a, attr, alen) == 0 && a[alen] == '=' && a[alen + 1] == '"') {
                char *v = a + alen + 2, *q = strchr(v, '"');
                if (q && (size_t)(q - v) < size) {
                    memcpy(out, v, q - v);
                    out[q - v] = 0;
                    xml_unescape(out);
                    found = 1;
                }
                break;
            }
        }
        break;
    }
    free(text);
    return found;
}

static long machine_number(const char *element, const char *attr, int base)
{
    char value[64];
    return machine_value(element, attr, value, sizeof value) ? strtol(value, NULL, base) : 0;
}

/* ---- kernel32 ----------------------------------------------------------------------------- */

int GetDriveType(const uint16_t *root)
{
    return DRIVE_FIXED;
}

/* Linux has no short (8.3) names: the path as given. Returns the length copied, or the size
   needed (with the terminating zero) when the buffer is too small. */
static uint32_t same_path(const char *path, char *buffer, uint32_t size)
{
    size_t n = strlen(path);
    if (!buffer || n + 1 > size)
        return n + 1;
    memcpy(buffer, path, n + 1);
    return n;
}

int GetShortPathName(const char *path, char *shortPath, int size)
{
    return same_path(path, shortPath, size);
}

uint32_t GetLongPathName(const char *shortName, char *longName, uint32_t size)
{
    return same_path(shortName, longName, size);
}

int GetSystemDefaultUILanguage(void)
{
    return machine_number("Language", "UILanguage", 16);
}

/* One language, written as MUI_LANGUAGE_ID asks: four hex digits, in a double-zero list. */
int GetSystemPreferredUILanguages(uint32_t flags, uint64_t *count, uint16_t *buffer, uint64_t *size)
{
    char id[16];
    if (!machine_value("Language", "UILanguage", id, sizeof id))
        return 0;
    size_t n = strlen(id);
    *count = 1;
    if (!buffer || *size < n + 2) {
        *size = n + 2;
        return buffer == NULL;
    }
    for (size_t i = 0; i < n; i++)
        buffer[i] = (uint16_t)id[i];
    buffer[n] = 0;
    buffer[n + 1] = 0;
    *size = n + 2;
    return 1;
}

/* No WOW64: a process never runs under it, and there is no redirection to turn off. */
int IsWow64Process(int process, int32_t *wow64)
{
    *wow64 = 0;
    return 1;
}

int GetCurrentProcess(void)
{
    return -1;
}

int Wow64DisableWow64FsRedirection(void *oldValue)
{
    return 0;
}

int Wow64RevertWow64FsRedirection(void *oldValue)
{
    return 0;
}

uint32_t GetSystemWow64Directory(const char *path, uint32_t size)
{
    return 0;
}

/* The layout of OperatingSystemInfo.OSVERSIONINFOEX (ByValTStr is UTF-8 under Mono). */
struct os_version_info {
    int32_t size, major, minor, build, platform;
    char servicePack[128];
    int16_t servicePackMajor, servicePackMinor, suiteMask;
    uint8_t productType, reserved;
};

/* From the machine description's Win32_OperatingSystem. */
int GetVersionEx(struct os_version_info *info)
{
    char version[64];
    if (!machine_value("Win32_OperatingSystem", "Version", version, sizeof version))
        return 0;
    info->major = info->minor = info->build = 0;
    sscanf(version, "%d.%d.%d", &info->major, &info->minor, &info->build);
    info->platform = VER_PLATFORM_WIN32_NT;
    info->servicePack[0] = 0;
    machine_value("Win32_OperatingSystem", "CSDVersion", info->servicePack, sizeof info->servicePack);
    info->servicePackMajor = machine_number("Win32_OperatingSystem", "ServicePackMajorVersion", 10);
    info->servicePackMinor = machine_number("Win32_OperatingSystem", "ServicePackMinorVersion", 10);
    info->suiteMask = machine_number("Win32_OperatingSystem", "SuiteMask", 10);
    info->productType = machine_number("Win32_OperatingSystem", "ProductType", 10);
    return 1;
}

/* The Windows SYSTEM_INFO layout, as SystemArchitecture.SYSTEM_INFO declares it. */
struct system_info {
    uint16_t processorArchitecture, reserved;
    uint32_t pageSize;
    void *minimumAddress, *maximumAddress;
    uintptr_t activeProcessorMask;
    uint32_t numberOfProcessors, processorType, allocationGranularity;
    uint16_t processorLevel, processorRevision;
};

/* Architecture from Win32_OperatingSystem.OSArchitecture, processors from
   Win32_ComputerSystem.NumberOfProcessors; the rest stays as the caller set it. */
void GetSystemInfo(struct system_info *info)
{
    char architecture[32];
    if (machine_value("Win32_OperatingSystem", "OSArchitecture", architecture, sizeof architecture))
        info->processorArchitecture = strstr(architecture, "64") ? PROCESSOR_ARCHITECTURE_AMD64 : PROCESSOR_ARCHITECTURE_INTEL;
    info->numberOfProcessors = machine_number("Win32_ComputerSystem", "NumberOfProcessors", 10);
}

/* ---- advapi32: Mono's registry store ------------------------------------------------------
   A key is a folder (names in lower case) holding values.xml; the current user's hive lives
   under ~/.mono/registry/CurrentUser, the others under <Mono config dir>/mono/registry
   (or $MONO_REGISTRY_PATH). A key handle is the malloc'd path of the key's folder. */

static int hive_folder(uintptr_t hive, char *out, size_t size)
{
    static const char *names[] = { "ClassesRoot", "CurrentUser", "LocalMachine", "Users", NULL, "CurrentConfig" };
    if (hive < 0x80000000u || hive > 0x80000005u || !names[hive - 0x80000000u])
        return 0;
    const char *name = names[hive - 0x80000000u];
    if (hive == 0x80000001u) {
        const char *home = getenv("HOME");
        snprintf(out, size, "%s/.mono/registry/%s", home ? home : "", name);
    } else if (getenv("MONO_REGISTRY_PATH")) {
        snprintf(out, size, "%s/%s", getenv("MONO_REGISTRY_PATH"), name);
    } else {
        const char *(*config_dir)(void) = (const char *(*)(void))dlsym(RTLD_DEFAULT, "mono_get_config_dir");
        snprintf(out, size, "%s/mono/registry/%s", config_dir ? config_dir() : "/etc", name);
    }
    return 1;
}

uint32_t RegOpenKeyEx(uintptr_t hive, const char *subKey, uint32_t options, int32_t access, void **result)
{
    char path[4096];
    struct stat st;
    if (!hive_folder(hive, path, sizeof path))
        return ERROR_INVALID_PARAMETER;
    size_t n = strlen(path);
    path[n++] = '/';
    for (const char *s = subKey ? subKey : ""; *s && n + 2 < sizeof path; s++) {
        if (*s == '\\') {
            if (path[n - 1] != '/')
                path[n++] = '/';
        } else {
            path[n++] = tolower((unsigned char)*s);
        }
    }
    if (path[n - 1] == '/')
        n--;
    path[n] = 0;
    if (stat(path, &st) != 0 || !S_ISDIR(st.st_mode))
        return ERROR_FILE_NOT_FOUND;
    *result = strdup(path);
    return ERROR_SUCCESS;
}

uint32_t RegCloseKey(void *key)
{
    free(key);
    return ERROR_SUCCESS;
}

static char *values_path(void *key)
{
    char *path = malloc(strlen(key) + 16);
    sprintf(path, "%s/values.xml", (char *)key);
    return path;
}

/* Finds the <value name="name" ...>...</value> block of a values.xml text. */
static char *find_value(char *text, const char *name, char **blockEnd)
{
    for (char *p = text ? strstr(text, "<value ") : NULL; p; p = strstr(p + 1, "<value ")) {
        char *end = strstr(p, "</value>");
        char *n = strstr(p, "name=\"");
        if (!end || !n || n > end)
            return NULL;
        char *q = strchr(n + 6, '"');
        char found[1024];
        if (q - (n + 6) < (long)sizeof found) {
            memcpy(found, n + 6, q - (n + 6));
            found[q - (n + 6)] = 0;
            xml_unescape(found);
            if (strcasecmp(found, name) == 0) {
                *blockEnd = end + strlen("</value>");
                return p;
            }
        }
    }
    return NULL;
}

static void write_escaped(FILE *f, const char *s, size_t n)
{
    for (size_t i = 0; i < n; i++) {
        switch (s[i]) {
        case '&': fputs("&amp;", f); break;
        case '<': fputs("&lt;", f); break;
        case '>': fputs("&gt;", f); break;
        case '"': fputs("&quot;", f); break;
        default: fputc(s[i], f);
        }
    }
}

/* Writes data in base64, as Mono's store keeps a binary value. */
static void write_base64(FILE *f, const unsigned char *data, size_t n)
{
    static const char digits[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
    for (size_t i = 0; i < n; i += 3) {
        uint32_t b = data[i] << 16 | (i + 1 < n ? data[i + 1] << 8 : 0) | (i + 2 < n ? data[i + 2] : 0);
        fputc(digits[b >> 18 & 63], f);
        fputc(digits[b >> 12 & 63], f);
        fputc(i + 1 < n ? digits[b >> 6 & 63] : '=', f);
        fputc(i + 2 < n ? digits[b & 63] : '=', f);
    }
}

/* Rewrites values.xml without the named value and, when data is given, with it as a string,
   a DWORD (int) or binary (bytearray) value of Mono's store. */
static uint32_t rewrite_value(void *key, const char *name, uint32_t type, const char *data, size_t length)
{
    char *path = values_path(key);
    char *text = read_file(path);
    char *blockEnd = NULL;
    char *block = find_value(text, name, &blockEnd);
    if (!data && !block) {
        free(text);
        free(path);
        return ERROR_FILE_NOT_FOUND;
    }
    FILE *f = fopen(path, "w");
    free(path);
    if (!f) {
        free(text);
        return ERROR_FILE_NOT_FOUND;
    }
    fputs("<values>\n", f);
    char *start = text ? strstr(text, "<value ") : NULL;
    char *close = text ? strstr(text, "</values>") : NULL;
    if (start && close && start < close) {
        if (block) {
            fwrite(start, 1, block - start, f);
            fwrite(blockEnd, 1, close - blockEnd, f);
        } else {
            fwrite(start, 1, close - start, f);
        }
    }
    if (data) {
        fputs("<value name=\"", f);
        write_escaped(f, name, strlen(name));
        if (type == REG_DWORD) {
            uint32_t number;
            memcpy(&number, data, sizeof number);
            fprintf(f, "\"\ntype=\"int\">%d", (int32_t)number);
        } else if (type == REG_BINARY) {
            fputs("\"\ntype=\"bytearray\">", f);
            write_base64(f, (const unsigned char *)data, length);
        } else {
            while (length > 0 && data[length - 1] == 0)
                length--;
            fprintf(f, "\"\ntype=\"%s\">", type == REG_EXPAND_SZ ? "expand" : "string");
            write_escaped(f, data, length);
        }
        fputs("</value>\n", f);
    }
    fputs("</values>\n", f);
    fclose(f);
    free(text);
    return ERROR_SUCCESS;
}

/* Strings (REG_SZ, REG_EXPAND_SZ), a DWORD (four bytes) or binary data. */
uint32_t RegSetValueExA(void *key, const char *name, uint32_t reserved, uint32_t type, const char *data, int32_t length)
{
    if ((type != REG_SZ && type != REG_EXPAND_SZ && type != REG_DWORD && type != REG_BINARY)
        || (type == REG_DWORD && (!data || length != 4)))
        return ERROR_INVALID_PARAMETER;
    return rewrite_value(key, name, type, data ? data : "", data ? length : 0);
}

uint32_t RegDeleteValue(void *key, const char *name)
{
    return rewrite_value(key, name, 0, NULL, 0);
}

/* Gives a string value with its terminating zero. */
uint32_t RegQueryValueExA(void *key, const char *name, uint32_t reserved, uint32_t *type, char *data, int32_t *length)
{
    char *path = values_path(key);
    char *text = read_file(path);
    free(path);
    char *blockEnd = NULL;
    char *block = find_value(text, name, &blockEnd);
    if (!block) {
        free(text);
        return ERROR_FILE_NOT_FOUND;
    }
    char *v = strchr(block, '>') + 1;
    size_t n = blockEnd - strlen("</value>") - v;
    memmove(text, v, n);
    text[n] = 0;
    xml_unescape(text);
    n = strlen(text) + 1;
    char *t = strstr(block, "type=\"");
    *type = t && t < v && strncmp(t + 6, "expand", 6) == 0 ? REG_EXPAND_SZ : REG_SZ;
    uint32_t result = ERROR_SUCCESS;
    if (data && (size_t)*length >= n)
        memcpy(data, text, n);
    else if (data)
        result = ERROR_MORE_DATA;
    *length = n;
    free(text);
    return result;
}

/* ---- user32: no window of this process can be brought forward --------------------------- */

void *GetForegroundWindow(void)
{
    return NULL;
}

void *GetWindowThreadProcessId(void *window, void *processId)
{
    return NULL;
}

void *AttachThreadInput(void *attach, void *attachTo, int on)
{
    return NULL;
}

int SetWindowPos(void *window, void *after, int x, int y, int width, int height, uint32_t flags)
{
    return 0;
}

int SetForegroundWindow(void *window)
{
    return 0;
}

/* ---- Tools.dll ------------------------------------------------------------------------------ */

int DoNothing(void)
{
    return 0;
}

/* The reboot is recorded and reported, never performed. */
int RestartSystem(void)
{
    const char *machine = getenv("THININSTALLER_MACHINE");
    fprintf(stderr, "RestartSystem: reboot requested (not performed)\n");
    if (machine) {
        char path[4096];
        snprintf(path, sizeof path, "%s.reboots", machine);
        FILE *f = fopen(path, "a");
        if (f) {
            fprintf(f, "%ld reboot requested by process %d\n", (long)time(NULL), (int)getpid());
            fclose(f);
        }
    }
    return 1;
}
