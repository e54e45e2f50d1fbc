/*
 * Stand-in for Windows Installer (msi.dll), for the tests on Linux only. gcc builds it as
 * libMsi.so, the file .NET loads for DllImport "Msi". It holds just the entry points that
 * MsiApiWrapper calls. MsiInstallProduct opens the package, logs its command line and "installs"
 * each feature named in ADDLOCAL by sending the progress and action messages a real install sends.
 * Strings arrive as UTF-8, except MsiFormatRecord's buffer, which is UTF-16.
 */
#include <iconv.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_FIELDS 3
#define MAX_FEATURES 64
#define MSI_NULL_INTEGER ((int)0x80000000)
#define IDCANCEL 2
#define ERROR_MORE_DATA 234
#define ERROR_INSTALL_USEREXIT 1602
#define ERROR_INSTALL_PACKAGE_OPEN_FAILED 1619
#define INSTALLMESSAGE_ERROR 0x01000000u
#define INSTALLMESSAGE_ACTIONDATA 0x09000000u
#define INSTALLMESSAGE_PROGRESS 0x0A000000u
#define MB_ICONERROR 0x10u

typedef int (*ui_handler)(void *context, unsigned int message_type, void *record);

/* Integer fields 1 to field_count, and the text that MsiFormatRecord gives. */
struct record
{
    unsigned int field_count;
    int fields[MAX_FIELDS + 1];
    const char *text;
};

static int ui_level = 1; /* INSTALLUILEVEL_DEFAULT */
static ui_handler handler;
static int handler_filter;
static void *handler_context;
static char *log_path;

int MsiSetInternalUI(int level, void **window)
{
    int previous = ui_level;
    ui_level = level;
    return previous;
}

int MsiSetExternalUIRecord(ui_handler new_handler, int filter, void *context, ui_handler *previous)
{
    if (previous)
    {
        *previous = handler;
    }

    handler = new_handler;
    handler_filter = filter;
    handler_context = context;
    return 0;
}

unsigned int MsiEnableLog(int mode, const char *path, int attributes)
{
    free(log_path);
    log_path = path ? strdup(path) : NULL;
    return 0;
}

unsigned int MsiRecordGetFieldCount(struct record *record)
{
    return record ? record->field_count : (unsigned int)-1;
}

int MsiRecordGetInteger(struct record *record, unsigned int field)
{
    return record && field >= 1 && field <= record->field_count ? record->fields[field] : MSI_NULL_INTEGER;
}

/* The length is in UTF-16 units without the terminating null, both ways. */
int MsiFormatRecord(void *install, struct record *record, unsigned short *buffer, unsigned int *length)
{
    char *in = (char *)(record->text ? record->text : "");
    size_t in_left = strlen(in);
    size_t out_size = (in_left + 1) * 2;
    size_t out_left = out_size;
    unsigned short *wide = calloc(in_left + 1, 2);
    char *out = (char *)wide;
    iconv_t converter = iconv_open("UTF-16LE", "UTF-8");
    iconv(converter, &in, &in_left, &out, &out_left);
    iconv_close(converter);
    unsigned int needed = (unsigned int)((out_size - out_left) / 2);

    int result = ERROR_MORE_DATA;
    if (buffer && *length > needed)
    {
        memcpy(buffer, wide, (needed + 1) * 2);
        result = 0;
    }

    *length = needed;
    free(wide);
    return result;
}

/* Hands a message to the external handler where its filter takes that type. */
static int send_message(unsigned int message_type, struct record *record)
{
    if (!handler || !(handler_filter & (1 << (message_type >> 24))))
    {
        return 0;
    }

    return handler(handler_context, message_type, record);
}

static int send_progress(int subtype, int field2, int field3)
{
    struct record record = { 3, { 0, subtype, field2, field3 }, NULL };
    return send_message(INSTALLMESSAGE_PROGRESS, &record);
}

unsigned int MsiInstallProduct(const char *package_path, const char *command_line)
{
    if (log_path)
    {
        FILE *log = fopen(log_path, "a");
        if (log)
        {
            fprintf(log, "Package: %s\nCommand line: %s\n", package_path, command_line);
            fclose(log);
        }
    }

    FILE *package = fopen(package_path, "rb");
    if (!package)
    {
        char text[4096];
        snprintf(text, sizeof text, "This installation package could not be opened: %s", package_path);
        struct record record = { 0, { 0 }, text };
        return send_message(INSTALLMESSAGE_ERROR | MB_ICONERROR, &record) == IDCANCEL ? ERROR_INSTALL_USEREXIT : ERROR_INSTALL_PACKAGE_OPEN_FAILED;
    }

    fclose(package);

    /* ADDLOCAL's value runs to the next space: a comma-separated list of feature names. */
    char features[4096] = "";
    const char *value = strstr(command_line, "ADDLOCAL=");
    if (value && (value == command_line || value[-1] == ' '))
    {
        value += strlen("ADDLOCAL=");
        snprintf(features, sizeof features, "%.*s", (int)strcspn(value, " "), value);
    }

    char *names[MAX_FEATURES];
    int count = 0;
    for (char *name = strtok(features, ","); name && count < MAX_FEATURES; name = strtok(NULL, ","))
    {
        names[count++] = name;
    }

    /* Two phases, script generation and execution, each: Reset to one tick per feature, forward;
     * then ActionInfo: one tick per ACTIONDATA message. */
    for (int phase = 0; phase < 2; phase++)
    {
        if (send_progress(0, count, 0) == IDCANCEL || send_progress(1, 1, 1) == IDCANCEL)
        {
            return ERROR_INSTALL_USEREXIT;
        }

        for (int i = 0; i < count; i++)
        {
            struct record record = { 0, { 0 }, names[i] };
            if (send_message(INSTALLMESSAGE_ACTIONDATA, &record) == IDCANCEL)
            {
                return ERROR_INSTALL_USEREXIT;
            }
        }
    }

    return 0;
}
