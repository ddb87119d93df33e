/* Stand-in for the native usage-analytics SDK (ruiSDK_5.5.1.x64.dll / .x86.dll) that
 * 004_RUISDK551's RUISDK class loads at run time, built by the build with gcc as a shared object under
 * that name. It exports the 33 entry points the wrapper looks up (cdecl; a C# bool arrives as a 32-bit
 * int; strings are NUL-terminated UTF-8), keeps the SDK's state machine (the numbers of RUIState in
 * 004_RUISDK551/src/RUITypes.cs), copies every string it keeps and hands out strings and arrays it
 * allocates itself, released with ruiFree. It sends nothing anywhere: each tracked event is appended as
 * one line to the file named by the environment variable VERITY_RUISDK_EVENT_LOG (nothing is written
 * when it is unset or empty). Line format, fields separated by TAB:
 *     <category> TAB <name> [TAB <pair name> TAB <pair value>]...
 * A backslash, TAB, CR or LF inside a field is written as \\, \t, \r or \n. Text and numeric events
 * carry one pair named "value"; an exception is category "Exception", name = class name, with the pairs
 * methodName, exceptionMessage and stackTrace.
 */
#include <fcntl.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

#define EVENT_LOG_VARIABLE "VERITY_RUISDK_EVENT_LOG"
#define SDK_VERSION "5.5.1"

/* RUIState (RUITypes.cs) */
enum { NOT_STARTED = 0, ERROR_CREATE_ARTIFACTS = 1, ERROR_ARTIFACTS_ALREADY_EXIST = 2,
       STARTED_NEWREG_RUNNING = 3, STARTED_NEWREG = 4, STOPPED = 5 };

/* Result codes: 0 is RUIResult.RUI_RESULT_OK; the others are this stand-in's failures. */
enum { RESULT_OK = 0, RESULT_INVALID_SDK = 1, RESULT_INVALID_ARGUMENT = 2, RESULT_INVALID_STATE = 3,
       RESULT_OPTED_OUT = 4, RESULT_NO_SERVER = 5, RESULT_LOG_FAILED = 6, RESULT_NO_MEMORY = 7 };

#define LICENSE_VALUES 5 /* key type, expired, activated, blacklisted, whitelisted */

typedef struct { const char *name; const char *value; } NameValuePair;
typedef struct { const char *className; const char *methodName; const char *exceptionMessage;
                 const char *stackTrace; } ExceptionEvent;
/* Only what a call answers from is kept: configuration, product data, proxy, custom properties and
 * sessions would go to the server with the events, and there is none. */
typedef struct {
    int state;
    int optedOut;
    int licenseData[LICENSE_VALUES];
    char *licenseKey;
    char *clientID;
} Sdk;

static pthread_mutex_t logLock = PTHREAD_MUTEX_INITIALIZER;

static char *CopyString(const char *s)
{
    if (s == NULL) s = "";
    size_t n = strlen(s) + 1;
    char *r = malloc(n);
    if (r != NULL) memcpy(r, s, n);
    return r;
}

/* Replaces *slot with a copy of s. */
static int Store(char **slot, const char *s)
{
    char *copy = CopyString(s);
    if (copy == NULL) return RESULT_NO_MEMORY;
    free(*slot);
    *slot = copy;
    return RESULT_OK;
}

/* A call that needs nothing but a valid instance. */
static int Known(const Sdk *sdk)
{
    return sdk == NULL ? RESULT_INVALID_SDK : RESULT_OK;
}

static int IsStarted(const Sdk *sdk)
{
    return sdk->state == STARTED_NEWREG_RUNNING || sdk->state == STARTED_NEWREG;
}

/* ---- event log ---- */

typedef struct { char *data; size_t length, capacity; } Buffer;

static int Append(Buffer *b, const char *s, size_t n)
{
    if (b->length + n + 1 > b->capacity) {
        size_t capacity = (b->length + n + 1) * 2;
        char *data = realloc(b->data, capacity);
        if (data == NULL) return 0;
        b->data = data;
        b->capacity = capacity;
    }
    memcpy(b->data + b->length, s, n);
    b->length += n;
    b->data[b->length] = '\0';
    return 1;
}

static int AppendField(Buffer *b, const char *s, int first)
{
    if (!first && !Append(b, "\t", 1)) return 0;
    for (s = s ? s : ""; *s; s++) {
        const char *escaped = *s == '\\' ? "\\\\" : *s == '\t' ? "\\t" : *s == '\r' ? "\\r" : *s == '\n' ? "\\n" : NULL;
        if (!(escaped ? Append(b, escaped, 2) : Append(b, s, 1))) return 0;
    }
    return 1;
}

/* Checks that the event may be tracked, then appends its line to the event log (if one is named). */
static int TrackLine(Sdk *sdk, const char *category, const char *name, const NameValuePair *pairs, uint32_t count)
{
    if (sdk == NULL) return RESULT_INVALID_SDK;
    if (!IsStarted(sdk)) return RESULT_INVALID_STATE;
    if (sdk->optedOut) return RESULT_OPTED_OUT;
    if (count > 0 && pairs == NULL) return RESULT_INVALID_ARGUMENT;

    const char *path = getenv(EVENT_LOG_VARIABLE);
    if (path == NULL || *path == '\0') return RESULT_OK;

    Buffer line = { NULL, 0, 0 };
    int ok = AppendField(&line, category, 1) && AppendField(&line, name, 0);
    for (uint32_t i = 0; ok && i < count; i++)
        ok = AppendField(&line, pairs[i].name, 0) && AppendField(&line, pairs[i].value, 0);
    ok = ok && Append(&line, "\n", 1);
    if (!ok) { free(line.data); return RESULT_NO_MEMORY; }

    int result = RESULT_LOG_FAILED;
    pthread_mutex_lock(&logLock);
    int fd = open(path, O_WRONLY | O_APPEND | O_CREAT, 0644);
    if (fd >= 0) {
        if (write(fd, line.data, line.length) == (ssize_t)line.length) result = RESULT_OK;
        close(fd);
    }
    pthread_mutex_unlock(&logLock);
    free(line.data);
    return result;
}

/* ---- instance ---- */

void *ruiCreateInstanceShimToShim(uint32_t shimTypeID, int32_t registerDefaultGraphicalReachOutHandler)
{
    Sdk *sdk = calloc(1, sizeof(Sdk));
    if (sdk == NULL) return NULL;
    sdk->state = NOT_STARTED;
    for (int i = 0; i < LICENSE_VALUES; i++) sdk->licenseData[i] = -1; /* unknown */
    return sdk;
}

int ruiDestroyInstance(Sdk *sdk)
{
    if (sdk == NULL) return RESULT_INVALID_SDK;
    free(sdk->licenseKey);
    free(sdk->clientID);
    free(sdk);
    return RESULT_OK;
}

int ruiGetSDKVersion(Sdk *sdk, char **sdkVersion)
{
    if (sdkVersion == NULL) return RESULT_INVALID_ARGUMENT;
    *sdkVersion = NULL;
    if (sdk == NULL) return RESULT_INVALID_SDK;
    *sdkVersion = CopyString(SDK_VERSION);
    return *sdkVersion ? RESULT_OK : RESULT_NO_MEMORY;
}

int ruiGetState(Sdk *sdk)
{
    return sdk == NULL ? -1 : sdk->state;
}

/* The client ID is made when the SDK registers, on start. */
int ruiGetClientID(Sdk *sdk, char **clientID)
{
    if (clientID == NULL) return RESULT_INVALID_ARGUMENT;
    *clientID = NULL;
    if (sdk == NULL) return RESULT_INVALID_SDK;
    if (sdk->clientID == NULL) return RESULT_INVALID_STATE;
    *clientID = CopyString(sdk->clientID);
    return *clientID ? RESULT_OK : RESULT_NO_MEMORY;
}

int ruiCreateConfig(Sdk *sdk, const char *configFilePath, const char *productID, const char *appName,
                    const char *serverURL, int protocol, const char *aesKeyHex, int32_t multiSessionEnabled,
                    int32_t reachOutOnAutoSync)
{
    if (sdk == NULL) return RESULT_INVALID_SDK;
    if (sdk->state != NOT_STARTED) return RESULT_INVALID_STATE;
    sdk->state = ERROR_CREATE_ARTIFACTS; /* configured, not started */
    return RESULT_OK;
}

int ruiSetProxy(Sdk *sdk, const char *address, uint16_t port, const char *username, const char *password)
{
    return Known(sdk);
}

int ruiSetReachOutOnAutoSync(Sdk *sdk, int32_t reachOutOnAutoSyncSetting)
{
    return Known(sdk);
}

int ruiSetProductEdition(Sdk *sdk, const char *productEdition)
{
    return Known(sdk);
}

int ruiSetProductLanguage(Sdk *sdk, const char *productLanguage)
{
    return Known(sdk);
}

int ruiSetProductVersion(Sdk *sdk, const char *productVersion)
{
    return Known(sdk);
}

int ruiSetProductBuildNumber(Sdk *sdk, const char *productBuildNum)
{
    return Known(sdk);
}

int ruiSetProductData(Sdk *sdk, const char *productEdition, const char *productLanguage,
                      const char *productVersion, const char *productBuildNum)
{
    return Known(sdk);
}

int ruiSetLicenseData(Sdk *sdk, int keyType, int keyExpired, int keyActivated, int keyBlacklisted,
                      int keyWhitelisted, const char *sessionID)
{
    if (sdk == NULL) return RESULT_INVALID_SDK;
    int values[LICENSE_VALUES] = { keyType, keyExpired, keyActivated, keyBlacklisted, keyWhitelisted };
    memcpy(sdk->licenseData, values, sizeof values);
    return RESULT_OK;
}

int ruiSetCustomProperty(Sdk *sdk, uint32_t customPropertyID, const char *customValue)
{
    return Known(sdk);
}

/* Reach Out messages come only from a server: the handler is never called. */
int ruiSetReachOutHandler(Sdk *sdk, void *handler, void *closer, void *getReadyForNext, void *arg)
{
    return Known(sdk);
}

/* Registers at once (no server to wait for): a configured SDK is started and registered on return. */
int ruiStartSDK(Sdk *sdk)
{
    if (sdk == NULL) return RESULT_INVALID_SDK;
    if (sdk->state != ERROR_CREATE_ARTIFACTS && sdk->state != ERROR_ARTIFACTS_ALREADY_EXIST)
        return RESULT_INVALID_STATE;
    if (sdk->clientID == NULL) {
        static const char digits[] = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        unsigned char random[10];
        int fd = open("/dev/urandom", O_RDONLY);
        if (fd < 0 || read(fd, random, sizeof random) != (ssize_t)sizeof random) {
            srand((unsigned)time(NULL) ^ (unsigned)getpid());
            for (size_t i = 0; i < sizeof random; i++) random[i] = (unsigned char)rand();
        }
        if (fd >= 0) close(fd);
        char id[12]; /* "XXXXX-XXXXX" */
        for (int i = 0, j = 0; i < 11; i++) id[i] = i == 5 ? '-' : digits[random[j++] % 36];
        id[11] = '\0';
        if (Store(&sdk->clientID, id) != RESULT_OK) return RESULT_NO_MEMORY;
    }
    sdk->state = STARTED_NEWREG;
    return RESULT_OK;
}

/* Nothing is queued (events go to the log as they come), so stopping has nothing to flush or sync. */
int ruiStopSDK(Sdk *sdk, int doSync)
{
    if (sdk == NULL) return RESULT_INVALID_SDK;
    if (!IsStarted(sdk)) return RESULT_INVALID_STATE;
    sdk->state = STOPPED;
    return RESULT_OK;
}

int ruiSync(Sdk *sdk, int32_t getReachOut)
{
    if (sdk == NULL) return RESULT_INVALID_SDK;
    return IsStarted(sdk) ? RESULT_OK : RESULT_INVALID_STATE;
}

int ruiStartSession(Sdk *sdk, const char *sessionID)
{
    if (sdk == NULL) return RESULT_INVALID_SDK;
    return IsStarted(sdk) ? RESULT_OK : RESULT_INVALID_STATE;
}

int ruiStopSession(Sdk *sdk, const char *sessionID)
{
    return Known(sdk);
}

int ruiTrackException(Sdk *sdk, ExceptionEvent exceptionData, const char *sessionID)
{
    NameValuePair pairs[] = { { "methodName", exceptionData.methodName },
                              { "exceptionMessage", exceptionData.exceptionMessage },
                              { "stackTrace", exceptionData.stackTrace } };
    return TrackLine(sdk, "Exception", exceptionData.className, pairs, 3);
}

int ruiTrackEvent(Sdk *sdk, const char *eventCategory, const char *eventName, const char *sessionID)
{
    return TrackLine(sdk, eventCategory, eventName, NULL, 0);
}

int ruiTrackEventNumeric(Sdk *sdk, const char *eventCategory, const char *eventName, double customValue,
                         const char *sessionID)
{
    char text[32];
    snprintf(text, sizeof text, "%.17g", customValue);
    NameValuePair pair = { "value", text };
    return TrackLine(sdk, eventCategory, eventName, &pair, 1);
}

int ruiTrackEventText(Sdk *sdk, const char *eventCategory, const char *eventName, const char *customValue,
                      const char *sessionID)
{
    NameValuePair pair = { "value", customValue };
    return TrackLine(sdk, eventCategory, eventName, &pair, 1);
}

int ruiTrackEventCustom(Sdk *sdk, const char *eventCategory, const char *eventName,
                        const NameValuePair *customValues, uint32_t numValues, const char *sessionID)
{
    return TrackLine(sdk, eventCategory, eventName, customValues, numValues);
}

/* There is no server to reach. */
int ruiTestConnection(Sdk *sdk)
{
    if (sdk == NULL) return RESULT_INVALID_SDK;
    return IsStarted(sdk) ? RESULT_NO_SERVER : RESULT_INVALID_STATE;
}

int ruiOptOut(Sdk *sdk)
{
    if (sdk == NULL) return RESULT_INVALID_SDK;
    sdk->optedOut = 1;
    return RESULT_OK;
}

/* Reach Out messages come only from a server: there is never one to show. */
int ruiCheckForReachOut(Sdk *sdk, char **message, int *messageCount, int *messageType)
{
    if (message) *message = NULL;
    if (messageCount) *messageCount = 0;
    if (messageType) *messageType = 0;
    if (sdk == NULL) return RESULT_INVALID_SDK;
    return IsStarted(sdk) ? RESULT_NO_SERVER : RESULT_INVALID_STATE;
}

int ruiCheckForReachOutOfType(Sdk *sdk, char **message, int *messageCount, int messageTypeExpected)
{
    return ruiCheckForReachOut(sdk, message, messageCount, NULL);
}

static int CopyLicenseData(const Sdk *sdk, int **licenseArray)
{
    *licenseArray = malloc(sizeof sdk->licenseData);
    if (*licenseArray == NULL) return RESULT_NO_MEMORY;
    memcpy(*licenseArray, sdk->licenseData, sizeof sdk->licenseData);
    return RESULT_OK;
}

/* The state of the key set with ruiSetLicenseKey is the licence data given to this SDK; any other key
 * would need the server's answer. */
int ruiCheckLicenseKey(Sdk *sdk, const char *licenseKey, int **licenseArray)
{
    if (licenseArray == NULL) return RESULT_INVALID_ARGUMENT;
    *licenseArray = NULL;
    if (sdk == NULL) return RESULT_INVALID_SDK;
    if (licenseKey == NULL) return RESULT_INVALID_ARGUMENT;
    if (sdk->licenseKey == NULL || strcmp(sdk->licenseKey, licenseKey) != 0) return RESULT_NO_SERVER;
    return CopyLicenseData(sdk, licenseArray);
}

int ruiSetLicenseKey(Sdk *sdk, const char *newKey, int **licenseArray, const char *sessionID)
{
    if (licenseArray == NULL) return RESULT_INVALID_ARGUMENT;
    *licenseArray = NULL;
    if (sdk == NULL) return RESULT_INVALID_SDK;
    if (newKey == NULL) return RESULT_INVALID_ARGUMENT;
    int r = Store(&sdk->licenseKey, newKey);
    return r == RESULT_OK ? CopyLicenseData(sdk, licenseArray) : r;
}

int ruiFree(void *arg)
{
    free(arg);
    return RESULT_OK;
}
