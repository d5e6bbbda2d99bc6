/*
 * Stand-in for the Windows spooler's raw API (winspool.Drv), for Linux and Mono only.
 * It exports just the entry points that RawPrinterHelper imports. No printer is driven:
 * each raw job's bytes are appended to $WINSPOOL_DIR/<printer name>.raw
 * (default /tmp/winspool), so a test or a person can read what the drawer was sent.
 * Build: gcc -shared -fPIC -o /usr/lib/libwinspool.Drv.so stubs/winspool.c
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef struct {
    char name[256];
    FILE *job;
} printer_t;

typedef struct {
    const char *pDocName;
    const char *pOutputFile;
    const char *pDatatype;
} DOC_INFO_1;

int OpenPrinterA(const char *name, void **handle, void *defaults)
{
    (void)defaults;
    if (name == NULL || *name == '\0' || strchr(name, '/') != NULL || strlen(name) >= 256)
        return 0;
    printer_t *p = calloc(1, sizeof(printer_t));
    if (p == NULL)
        return 0;
    strcpy(p->name, name);
    *handle = p;
    return 1;
}

unsigned int StartDocPrinterA(void *handle, unsigned int level, DOC_INFO_1 *info)
{
    printer_t *p = handle;
    const char *dir = getenv("WINSPOOL_DIR");
    char path[1024];

    if (p == NULL || level != 1 || p->job != NULL)
        return 0;
    if (info != NULL && info->pDatatype != NULL && strcmp(info->pDatatype, "RAW") != 0)
        return 0;
    if (dir == NULL || *dir == '\0')
        dir = "/tmp/winspool";
    mkdir(dir, 0777);
    snprintf(path, sizeof path, "%s/%s.raw", dir, p->name);
    p->job = fopen(path, "ab");
    return p->job != NULL ? 1 : 0;
}

int StartPagePrinter(void *handle)
{
    printer_t *p = handle;
    return p != NULL && p->job != NULL;
}

int WritePrinter(void *handle, const void *bytes, unsigned int count, unsigned int *written)
{
    printer_t *p = handle;
    if (p == NULL || p->job == NULL)
        return 0;
    *written = (unsigned int)fwrite(bytes, 1, count, p->job);
    return *written == count;
}

int EndPagePrinter(void *handle)
{
    printer_t *p = handle;
    return p != NULL && p->job != NULL && fflush(p->job) == 0;
}

int EndDocPrinter(void *handle)
{
    printer_t *p = handle;
    if (p == NULL || p->job == NULL)
        return 0;
    int ok = fclose(p->job) == 0;
    p->job = NULL;
    return ok;
}

int ClosePrinter(void *handle)
{
    printer_t *p = handle;
    if (p == NULL)
        return 0;
    if (p->job != NULL)
        fclose(p->job);
    free(p);
    return 1;
}
