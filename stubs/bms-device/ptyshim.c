/* LD_PRELOAD shim: Mono's SerialPort.Open() sets and reads the modem lines (DTR/RTS/CTS...).
 * A pseudo-terminal has no modem lines and answers ENOTTY, so Open() throws. This wrapper
 * calls the real ioctl and, only for the modem-line requests failing with ENOTTY, reports
 * success (TIOCMGET: no line set).
 * Build: gcc -shared -fPIC -O2 -o libptyshim.so ptyshim.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long req, ...)
{
    static int (*real)(int, unsigned long, ...);
    va_list ap; va_start(ap, req); void *arg = va_arg(ap, void *); va_end(ap);
    if (!real) real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int r = real(fd, req, arg);
    if (r == -1 && errno == ENOTTY &&
        (req == TIOCMGET || req == TIOCMSET || req == TIOCMBIS || req == TIOCMBIC)) {
        if (req == TIOCMGET && arg) *(int *)arg = 0;
        errno = 0;
        return 0;
    }
    return r;
}
