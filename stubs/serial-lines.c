/* Stand-in for a serial port's modem-control lines (DTR, RTS and the rest), loaded with LD_PRELOAD.
 * A pseudo terminal has no such lines: Linux refuses ioctl TIOCMGET and TIOCMSET on it with ENOTTY,
 * and so Mono's SerialPort.Open fails on a pty. Where the real ioctl refuses one of those two, this
 * keeps the bits in memory, one word a descriptor, and answers from them; every other call is the
 * real ioctl's.  Build: gcc -shared -fPIC -o stubs/serial-lines.so stubs/serial-lines.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int lines[1024];

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real)(int, unsigned long, ...);
	va_list ap;
	int *arg, r;

	va_start(ap, request);
	arg = va_arg(ap, int *);
	va_end(ap);
	if (!real)
		real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	r = real(fd, request, arg);
	if (r == -1 && errno == ENOTTY && fd >= 0 && fd < 1024) {
		if (request == TIOCMGET) {
			*arg = lines[fd];
			return 0;
		}
		if (request == TIOCMSET) {
			lines[fd] = *arg;
			return 0;
		}
	}
	return r;
}
