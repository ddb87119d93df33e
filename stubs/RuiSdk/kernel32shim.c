/* Stand-in for the three kernel32.dll calls 004_RUISDK551's RUISDK class imports (LoadLibrary,
 * GetProcAddress, FreeLibrary), for Mono on Linux: RUISDK_5_5_1.dll.config maps kernel32.dll to this
 * shared object (kernel32shim.so) on every system but Windows, so the wrapper's own loader runs
 * unchanged. LoadLibrary takes the UTF-16 path the wrapper passes, turns it into UTF-8 with backslashes
 * as slashes and opens it with dlopen; GetProcAddress is dlsym; FreeLibrary is dlclose.
 */
#include <dlfcn.h>
#include <stdint.h>
#include <stdlib.h>

void *LoadLibrary(const uint16_t *libraryName)
{
    if (libraryName == NULL) return NULL;
    size_t length = 0;
    while (libraryName[length] != 0) length++;
    char *path = malloc(length * 3 + 1); /* a UTF-16 unit gives at most 3 UTF-8 bytes */
    if (path == NULL) return NULL;

    char *out = path;
    for (size_t i = 0; i < length; i++) {
        uint32_t c = libraryName[i];
        if (c >= 0xD800 && c <= 0xDBFF && libraryName[i + 1] >= 0xDC00 && libraryName[i + 1] <= 0xDFFF)
            c = 0x10000 + ((c - 0xD800) << 10) + (libraryName[++i] - 0xDC00);
        else if (c >= 0xD800 && c <= 0xDFFF)
            c = 0xFFFD; /* unpaired surrogate */
        if (c == '\\') c = '/';
        if (c < 0x80) {
            *out++ = (char)c;
        } else if (c < 0x800) {
            *out++ = (char)(0xC0 | (c >> 6));
            *out++ = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            *out++ = (char)(0xE0 | (c >> 12));
            *out++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *out++ = (char)(0x80 | (c & 0x3F));
        } else {
            *out++ = (char)(0xF0 | (c >> 18));
            *out++ = (char)(0x80 | ((c >> 12) & 0x3F));
            *out++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *out++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *out = '\0';

    void *handle = dlopen(path, RTLD_NOW | RTLD_LOCAL);
    free(path);
    return handle;
}

void *GetProcAddress(void *hModule, const char *lpProcName)
{
    if (hModule == NULL || lpProcName == NULL) return NULL;
    return dlsym(hModule, lpProcName);
}

int FreeLibrary(void *hModule)
{
    if (hModule == NULL) return 0;
    return dlclose(hModule) == 0; /* nonzero on success, as Windows answers */
}
