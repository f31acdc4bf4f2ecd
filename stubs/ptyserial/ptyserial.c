/* Stand-in for the modem-control lines of a serial port on a pseudo-terminal (socat pty pairs used
 * as meters and modems in the checks). Mono's SerialPort sets DTR/RTS and reads CD/DSR/CTS through
 * the TIOCM* ioctls, which a pty refuses (ENOTTY); preloaded (LD_PRELOAD), this library answers
 * them for a pty as a serial port would: the lines set are kept per descriptor, and CD, DSR and
 * CTS read as raised. Build: gcc -shared -fPIC -o libptyserial.so ptyserial.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int lines[1024];

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int r = real_ioctl(fd, request, arg);
    if (r == -1 && errno == ENOTTY && fd >= 0 && fd < 1024 &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        int *bits = (int *)arg;
        if (request == TIOCMGET) *bits = lines[fd] | TIOCM_CAR | TIOCM_DSR | TIOCM_CTS;
        else if (request == TIOCMSET) lines[fd] = *bits;
        else if (request == TIOCMBIS) lines[fd] |= *bits;
        else lines[fd] &= ~*bits;
        errno = 0;
        return 0;
    }
    return r;
}
