/*
 * Stand-in for the modem lines of a serial port, for the tests and the example only.
 *
 * A pty has no modem lines, so SerialPort's RtsEnable = true on the pty of
 * stubs/serial_device.py fails with ENOTTY and AddComIndex returns false. Loaded with
 * LD_PRELOAD, this makes TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC succeed where the real
 * ioctl fails with ENOTTY (TIOCMGET then reads no line set), and changes nothing else.
 * Build: gcc -shared -fPIC -o stubs/ptyshim.so stubs/ptyshim.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    void *arg;
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return result;
}
