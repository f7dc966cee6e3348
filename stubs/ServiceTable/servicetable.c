/* Stand-in for the Windows service control manager (advapi32) and kernel32 GetModuleFileNameA,
   reached from V1ServiceMgr.Win32if through Mono's dllmap (DbCapComms.exe.config). The service
   database is a text file, one service a line, tab-separated:
     name, display name, binary path, start type, account, description, state
   at $SERVICE_TABLE, else /var/lib/servicetable/services.tsv (read by ServiceTable.cs too).
   No process is started or stopped here: a stop control records the state. Errors are Win32 codes
   left in errno, which Marshal.GetLastWin32Error returns. */
#include <errno.h>
#include <limits.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <unistd.h>

enum { F_NAME, F_DISPLAY, F_PATH, F_START, F_ACCOUNT, F_DESC, F_STATE, NF };
enum { ERROR_INVALID_HANDLE = 6, ERROR_ACCESS_DENIED = 5, ERROR_INVALID_NAME = 123,
       ERROR_INVALID_LEVEL = 124, ERROR_INVALID_SERVICE_CONTROL = 1052,
       ERROR_SERVICE_DOES_NOT_EXIST = 1060, ERROR_SERVICE_NOT_ACTIVE = 1062,
       ERROR_SERVICE_EXISTS = 1073 };
enum { SERVICE_STOPPED = 1, SERVICE_RUNNING = 4, SERVICE_CONTROL_STOP = 1 };

typedef struct { unsigned type, state, accepted, exitcode, specificexitcode, checkpoint, waithint; } SERVICE_STATUS;

#define MAXROWS 256
#define LINE 4096
static char rows[MAXROWS][NF][LINE / 4];
static int nrows;
static char *handles[64];   /* handle n is slot n-1: "" for the manager, else the service name */

static const char *table(void)
{
    const char *p = getenv("SERVICE_TABLE");
    return p && *p ? p : "/var/lib/servicetable/services.tsv";
}

static void load(void)
{
    char line[LINE];
    FILE *f = fopen(table(), "r");
    nrows = 0;
    if (!f)
        return;
    while (nrows < MAXROWS && fgets(line, sizeof line, f)) {
        char *s = line, *t;
        int i;
        line[strcspn(line, "\r\n")] = 0;
        if (!*line)
            continue;
        for (i = 0; i < NF; i++) {
            t = s ? strchr(s, '\t') : NULL;
            if (t)
                *t = 0;
            snprintf(rows[nrows][i], sizeof rows[0][0], "%s", s ? s : "");
            s = t ? t + 1 : NULL;
        }
        nrows++;
    }
    fclose(f);
}

static int save(void)
{
    char dir[PATH_MAX], *slash;
    FILE *f;
    int i, k;
    snprintf(dir, sizeof dir, "%s", table());
    if ((slash = strrchr(dir, '/')) && slash != dir) {
        *slash = 0;
        mkdir(dir, 0755);
    }
    if (!(f = fopen(table(), "w")))
        return errno = ERROR_ACCESS_DENIED, 0;
    for (i = 0; i < nrows; i++)
        for (k = 0; k < NF; k++)
            fprintf(f, "%s%c", rows[i][k], k == NF - 1 ? '\n' : '\t');
    fclose(f);
    return 1;
}

/* Tabs and line ends would split a row, so they are kept as spaces. */
static void set(int row, int field, const char *value)
{
    char *p = rows[row][field];
    snprintf(p, sizeof rows[0][0], "%s", value ? value : "");
    for (; *p; p++)
        if (*p == '\t' || *p == '\n' || *p == '\r')
            *p = ' ';
}

static int find(const char *name)
{
    int i;
    load();
    for (i = 0; name && i < nrows; i++)
        if (strcasecmp(rows[i][F_NAME], name) == 0)
            return i;
    return -1;
}

static void *open_handle(const char *name)
{
    int i;
    for (i = 0; i < 64; i++)
        if (!handles[i]) {
            handles[i] = strdup(name);
            return (void *)(long)(i + 1);
        }
    return errno = ERROR_ACCESS_DENIED, NULL;
}

static const char *handle_name(void *h)
{
    long n = (long)h;
    return n > 0 && n <= 64 ? handles[n - 1] : NULL;
}

/* The service row of a service handle, or -1 with the error set. */
static int service_row(void *h)
{
    const char *name = handle_name(h);
    int row;
    if (!name || !*name)
        return errno = ERROR_INVALID_HANDLE, -1;
    if ((row = find(name)) < 0)
        errno = ERROR_SERVICE_DOES_NOT_EXIST;
    return row;
}

static int is_manager(void *h)
{
    const char *name = handle_name(h);
    return name && !*name;
}

void *OpenSCManagerA(const char *machine, const char *database, unsigned access)
{
    return open_handle("");
}

void *CreateServiceA(void *scm, const char *name, const char *display, unsigned access, unsigned type,
                     unsigned start, unsigned errorcontrol, const char *path, const char *group,
                     void *tagid, const char *dependencies, const char *account, const char *password)
{
    char num[16];
    if (!is_manager(scm))
        return errno = ERROR_INVALID_HANDLE, NULL;
    if (!name || !*name || strpbrk(name, "/\\\t\n"))
        return errno = ERROR_INVALID_NAME, NULL;
    if (find(name) >= 0 || nrows == MAXROWS)
        return errno = ERROR_SERVICE_EXISTS, NULL;
    snprintf(num, sizeof num, "%u", start);
    set(nrows, F_NAME, name);
    set(nrows, F_DISPLAY, display && *display ? display : name);
    set(nrows, F_PATH, path);
    set(nrows, F_START, num);
    set(nrows, F_ACCOUNT, account && *account ? account : "LocalSystem");
    set(nrows, F_DESC, "");
    snprintf(num, sizeof num, "%d", SERVICE_STOPPED);
    set(nrows++, F_STATE, num);
    return save() ? open_handle(name) : NULL;
}

void *OpenServiceA(void *scm, const char *name, unsigned access)
{
    if (!is_manager(scm))
        return errno = ERROR_INVALID_HANDLE, NULL;
    if (find(name) < 0)
        return errno = ERROR_SERVICE_DOES_NOT_EXIST, NULL;
    return open_handle(name);
}

static void fill(int row, SERVICE_STATUS *status)
{
    memset(status, 0, sizeof *status);
    status->type = 0x10;
    status->state = (unsigned)atoi(rows[row][F_STATE]);
    status->accepted = status->state == SERVICE_RUNNING ? 1 : 0;
}

int QueryServiceStatus(void *h, SERVICE_STATUS *status)
{
    int row = service_row(h);
    if (row < 0)
        return 0;
    fill(row, status);
    return 1;
}

int ControlService(void *h, unsigned control, SERVICE_STATUS *status)
{
    char num[16];
    int row = service_row(h);
    if (row < 0)
        return 0;
    if (control != SERVICE_CONTROL_STOP)
        return errno = ERROR_INVALID_SERVICE_CONTROL, 0;
    if (atoi(rows[row][F_STATE]) == SERVICE_STOPPED)
        return errno = ERROR_SERVICE_NOT_ACTIVE, 0;
    snprintf(num, sizeof num, "%d", SERVICE_STOPPED);
    set(row, F_STATE, num);
    fill(row, status);
    return save();
}

int DeleteService(void *h)
{
    int row = service_row(h);
    if (row < 0)
        return 0;
    memmove(rows[row], rows[row + 1], sizeof rows[0] * (size_t)(nrows - row - 1));
    nrows--;
    return save();
}

/* Only SERVICE_CONFIG_DESCRIPTION (1): info points at a SERVICE_DESCRIPTION { char *lpDescription }. */
int ChangeServiceConfig2A(void *h, unsigned level, void *info)
{
    int row = service_row(h);
    if (row < 0)
        return 0;
    if (level != 1)
        return errno = ERROR_INVALID_LEVEL, 0;
    set(row, F_DESC, *(const char **)info);
    return save();
}

int CloseServiceHandle(void *h)
{
    long n = (long)h;
    if (!handle_name(h))
        return errno = ERROR_INVALID_HANDLE, 0;
    free(handles[n - 1]);
    handles[n - 1] = NULL;
    return 1;
}

/* The running program: the first argument after mono's own options, past mono-service.exe and
   its options when it hosts the program, made absolute. */
int GetModuleFileNameA(void *module, char *buffer, unsigned size)
{
    char args[8192], full[PATH_MAX], *arg, *program = NULL;
    size_t n;
    FILE *f = fopen("/proc/self/cmdline", "r");
    if (!f)
        return errno = ERROR_INVALID_HANDLE, 0;
    n = fread(args, 1, sizeof args - 1, f);
    fclose(f);
    args[n] = 0;
    for (arg = args + strlen(args) + 1; arg < args + n; arg += strlen(arg) + 1) {
        const char *base = strrchr(arg, '/');
        if (*arg == '-' || strcmp(base ? base + 1 : arg, "mono-service.exe") == 0)
            continue;
        program = arg;
        break;
    }
    /* A program path joined with '\' (loaded through MONO_IOMAP, e.g. 005's services folder) is a '/' path. */
    for (arg = program; arg && *arg; arg++)
        if (*arg == '\\')
            *arg = '/';
    if (!program || size == 0 || !realpath(program, full))
        return errno = ERROR_INVALID_HANDLE, 0;
    snprintf(buffer, size, "%s", full);
    return (int)strlen(buffer);
}
