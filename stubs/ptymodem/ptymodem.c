/*
 * Stand-in for the modem-control lines of a real serial port, for the serial barcode terminal
 * stand-in (stubs/serial_terminal.py), which is a Linux pseudo-terminal.
 *
 * Mono's SerialPort.Open sets the DTR and RTS lines (ioctl TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC),
 * and 014 ComPortable pulses them for the IrDA adapter; a pseudo-terminal has no such lines and
 * refuses these requests (ENOTTY, "Inappropriate ioctl for device"), so Mono cannot open it.
 * Preloaded into the program (LD_PRELOAD, as tests/run.sh does), this library answers those
 * four requests as a serial port with no cable signals to change would: success, and for
 * TIOCMGET the lines DSR, CTS and CD up. Every other request, and these on a real serial port,
 * go to the C library unchanged.
 *
 * Build: gcc -shared -fPIC -O2 -o ptymodem.so ptymodem.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <termios.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*suivant)(int, unsigned long, ...) = 0;
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!suivant)
        suivant = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int r = suivant(fd, request, arg);
    if (r == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET && arg)
            *(int *)arg = TIOCM_DSR | TIOCM_CTS | TIOCM_CD;
        errno = 0;
        return 0;
    }
    return r;
}
