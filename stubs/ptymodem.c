/*
 * Stand-in for a serial cable's modem-control lines, for the tests only: the module stand-in
 * (module_standin.py) sits on a pseudo-terminal, and a pseudo-terminal answers the modem-line
 * ioctls (TIOCMGET, TIOCMSET, TIOCMBIS, TIOCMBIC) with ENOTTY, which makes SerialPort fail when it
 * sets DTR or RTS. Loaded with LD_PRELOAD, this lets those four calls succeed where the real call
 * answers ENOTTY, keeping the lines' state per process; every other call goes to the real ioctl.
 * A serial port's receiver also drops what the far end sent while the port was closed, where a
 * pseudo-terminal keeps it: when SerialPort takes a pseudo-terminal for its own (TIOCEXCL, right
 * after opening it), its input is flushed.
 * (SerialPort on Unix raises DataReceived only while the count of bytes received in all grows
 * past the most it has seen, so bytes seen there and then dropped by the discard that follows
 * the opening would leave it deaf until as many more arrive.)
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <termios.h>

static int lines = TIOCM_CTS | TIOCM_DSR | TIOCM_CD;
static int (*real_ioctl)(int, unsigned long, void *);

static int pseudo_terminal(int fd)
{
    int probe;
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    return real_ioctl(fd, TIOCMGET, &probe) == -1 && errno == ENOTTY;
}

int ioctl(int fd, unsigned long request, ...)
{
    va_list ap;
    void *arg;
    int rc;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    rc = real_ioctl(fd, request, arg);
    if (rc == 0 && request == TIOCEXCL) {
        if (pseudo_terminal(fd))
            real_ioctl(fd, TCFLSH, (void *)TCIFLUSH);
        return rc;
    }
    if (rc == -1 && errno == ENOTTY) {
        switch (request) {
        case TIOCMGET: *(int *)arg = lines; return 0;
        case TIOCMSET: lines = *(int *)arg; return 0;
        case TIOCMBIS: lines |= *(int *)arg; return 0;
        case TIOCMBIC: lines &= ~*(int *)arg; return 0;
        }
    }
    return rc;
}
