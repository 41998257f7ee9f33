/*
 * Stand-in for the modem-control lines of a serial port, for the tests only.
 *
 * The tests connect MOM2 Win's model to the MOM2 stand-in over a pseudo terminal (pty),
 * and a pty has no modem-control lines: SerialPort.Open fails on it with
 * "Inappropriate ioctl for device" once RtsEnable is true. Loaded with LD_PRELOAD, this
 * ioctl lets TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC succeed where the real call fails
 * with ENOTTY (TIOCMGET then reports no line set) and passes every other call through.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...) = 0;
    va_list args;
    void *arg;
    int rc;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);

    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    rc = real_ioctl(fd, request, arg);
    if (rc == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET && arg)
            *(int *)arg = 0;
        errno = 0;
        return 0;
    }
    return rc;
}
