/*
 * Stand-in for the desktop's "open this address" (shell execute) under Debian's Mono, whose
 * Process.Start never hands an address to xdg-open. Preloaded into mono (LD_PRELOAD), it makes an
 * address such as http://host/page look like an executable file to Mono's process start and, when
 * Mono runs it, runs `xdg-open ADDRESS` instead (the xdg-open found on PATH, e.g. stubs/bin/xdg-open).
 * Mono turns every backslash of the path into '/', so the query part gets its backslashes back.
 * Other paths are passed through untouched.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <fcntl.h>
#include <stdarg.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

static const char *address(const char *path)
{
    const char *p = path ? strstr(path, "http://") : NULL;
    return p ? p : (path ? strstr(path, "https://") : NULL);
}

int access(const char *path, int mode)
{
    static int (*real)(const char *, int);
    if (address(path)) return 0;
    if (!real) real = dlsym(RTLD_NEXT, "access");
    return real(path, mode);
}

int stat(const char *path, struct stat *st)
{
    static int (*real)(const char *, struct stat *);
    if (address(path)) { memset(st, 0, sizeof *st); st->st_mode = S_IFREG | 0755; return 0; }
    if (!real) real = dlsym(RTLD_NEXT, "stat");
    return real(path, st);
}

int open(const char *path, int flags, ...)
{
    static int (*real)(const char *, int, ...);
    va_list args;
    int mode;
    va_start(args, flags);
    mode = va_arg(args, int);
    va_end(args);
    if (!real) real = dlsym(RTLD_NEXT, "open");
    return real(address(path) ? "/dev/null" : path, flags, mode);
}

int execve(const char *path, char *const argv[], char *const envp[])
{
    static int (*real)(const char *, char *const[], char *const[]);
    if (!real) real = dlsym(RTLD_NEXT, "execve");
    if (address(path))
    {
        char *url = strdup(address(path)), *c = strchr(url, '?');
        char *const opener[] = { "xdg-open", url, NULL };
        for (; c && *c; c++) if (*c == '/') *c = '\\';
        unsetenv("LD_PRELOAD");
        return execvp("xdg-open", opener);
    }
    return real(path, argv, envp);
}
