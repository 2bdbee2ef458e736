/*
 * Stand-in for the Windows API that the service calls by DllImport (kernel32, advapi32, user32).
 * Built with gcc into the service's output as libaldarowin32.so and mapped with <dllmap> in
 * AldaroService.exe.config. CopyFileExW copies for real; the token calls only answer success;
 * ExitWindowsEx records the request on stderr and never powers the machine off.
 */
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#if defined(__i386__)
#define WINAPI __attribute__((stdcall))
#else
#define WINAPI
#endif

typedef uint16_t WCHAR;
typedef int (WINAPI *LPPROGRESS_ROUTINE)(int64_t totalFileSize, int64_t totalBytesTransferred,
                                         int64_t streamSize, int64_t streamBytesTransferred,
                                         uint32_t streamNumber, uint32_t callbackReason,
                                         void *sourceFile, void *destinationFile, void *data);

#define COPY_FILE_FAIL_IF_EXISTS 1
#define PROGRESS_CONTINUE 0
#define PROGRESS_CANCEL 1
#define PROGRESS_STOP 2
#define PROGRESS_QUIET 3
#define CALLBACK_CHUNK_FINISHED 0
#define CALLBACK_STREAM_SWITCH 1
#define ERROR_REQUEST_ABORTED 1235

static __thread uint32_t last_error;

static uint32_t win32_error(int err)
{
    switch (err) {
    case 0: return 0;
    case ENOENT: return 2;       /* ERROR_FILE_NOT_FOUND */
    case ENOTDIR: return 3;      /* ERROR_PATH_NOT_FOUND */
    case EACCES: case EPERM: case EISDIR: case EROFS: return 5; /* ERROR_ACCESS_DENIED */
    case EBUSY: case ETXTBSY: return 32; /* ERROR_SHARING_VIOLATION */
    case EEXIST: return 80;      /* ERROR_FILE_EXISTS */
    case ENOSPC: return 112;     /* ERROR_DISK_FULL */
    default: return 31;          /* ERROR_GEN_FAILURE */
    }
}

/* UTF-16 to UTF-8, without the "\\?\" prefix, with "\" turned into "/". */
static char *to_path(const WCHAR *w)
{
    size_t n = 0, i, o = 0;
    char *s;
    while (w[n]) n++;
    s = malloc(n * 3 + 1);
    if (!s) return NULL;
    i = (n >= 4 && w[0] == '\\' && w[1] == '\\' && w[2] == '?' && w[3] == '\\') ? 4 : 0;
    for (; i < n; i++) {
        uint32_t c = w[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && w[i + 1] >= 0xDC00 && w[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
        if (c == '\\') c = '/';
        if (c < 0x80) s[o++] = (char)c;
        else if (c < 0x800) { s[o++] = 0xC0 | (c >> 6); s[o++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { s[o++] = 0xE0 | (c >> 12); s[o++] = 0x80 | ((c >> 6) & 0x3F); s[o++] = 0x80 | (c & 0x3F); }
        else { s[o++] = 0xF0 | (c >> 18); s[o++] = 0x80 | ((c >> 12) & 0x3F); s[o++] = 0x80 | ((c >> 6) & 0x3F); s[o++] = 0x80 | (c & 0x3F); }
    }
    s[o] = 0;
    return s;
}

int WINAPI CopyFileExW(const WCHAR *existingFileName, const WCHAR *newFileName, LPPROGRESS_ROUTINE progressRoutine,
                       void *data, int32_t *cancel, uint32_t copyFlags)
{
    char *src = to_path(existingFileName), *dst = to_path(newFileName);
    int in = -1, out = -1, action = PROGRESS_CONTINUE, quiet = 0, err = 0, ok = 0;
    int64_t done = 0;
    struct stat st;
    char buf[65536];

    if (!src || !dst) { err = ENOMEM; goto end; }
    if ((in = open(src, O_RDONLY)) < 0 || fstat(in, &st) < 0) { err = errno; goto end; }
    out = open(dst, O_WRONLY | O_CREAT | O_TRUNC | ((copyFlags & COPY_FILE_FAIL_IF_EXISTS) ? O_EXCL : 0), st.st_mode & 0777);
    if (out < 0) { err = errno; goto end; }
    if (progressRoutine)
        action = progressRoutine(st.st_size, 0, st.st_size, 0, 1, CALLBACK_STREAM_SWITCH, NULL, NULL, data);
    for (;;) {
        ssize_t r, w, off;
        if (action == PROGRESS_QUIET) { quiet = 1; action = PROGRESS_CONTINUE; }
        if (action != PROGRESS_CONTINUE || (cancel && *cancel)) {
            last_error = ERROR_REQUEST_ABORTED;
            close(in); close(out);
            if (action != PROGRESS_STOP) unlink(dst);
            free(src); free(dst);
            return 0;
        }
        r = read(in, buf, sizeof buf);
        if (r < 0) { err = errno; goto end; }
        if (r == 0) break;
        for (off = 0; off < r; off += w)
            if ((w = write(out, buf + off, r - off)) < 0) { err = errno; goto end; }
        done += r;
        if (progressRoutine && !quiet)
            action = progressRoutine(st.st_size, done, st.st_size, done, 1, CALLBACK_CHUNK_FINISHED, NULL, NULL, data);
    }
    {
        /* Like Windows, the copy keeps the source's last-write time. */
        struct timespec times[2] = { st.st_atim, st.st_mtim };
        futimens(out, times);
    }
    ok = 1;
end:
    if (in >= 0) close(in);
    if (out >= 0 && close(out) < 0 && ok) { err = errno; ok = 0; }
    if (!ok) last_error = win32_error(err);
    free(src); free(dst);
    return ok;
}

uint32_t WINAPI GetLastError(void) { return last_error; }

int WINAPI GetOEMCP(void) { return 437; }

void * WINAPI GetCurrentProcess(void) { return (void *)(intptr_t)-1; }

int WINAPI OpenProcessToken(void *process, uint32_t desiredAccess, void **token)
{
    *token = process;
    return 1;
}

int WINAPI LookupPrivilegeValue(const char *systemName, const char *name, int64_t *luid)
{
    *luid = strcmp(name, "SeShutdownPrivilege") == 0 ? 19 : 0;
    return *luid != 0;
}

int WINAPI AdjustTokenPrivileges(void *token, int disableAll, void *newState, uint32_t bufferLength,
                                 void *previousState, uint32_t *returnLength)
{
    return 1;
}

int WINAPI ExitWindowsEx(uint32_t flags, uintptr_t reason)
{
    fprintf(stderr, "ExitWindowsEx: flags=%u (shutdown request recorded; the machine is not powered off)\n", flags);
    fflush(stderr);
    return 1;
}
