/* Stand-in for a serial port's modem lines on a pseudo-terminal (LD_PRELOAD). Mono's
 * SerialPort.Open sets and reads DTR/RTS with TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC, which the
 * kernel refuses on a pty ("Inappropriate ioctl for device"). Only when the kernel refuses
 * one of those four, this shim answers it from a remembered set of lines; every other ioctl
 * goes to the real one untouched. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <termios.h>
#include <unistd.h>

static int lines = TIOCM_DSR | TIOCM_CTS | TIOCM_CD;

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, ...);
	va_list ap;
	void *arg;
	int r;
	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);
	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	r = real_ioctl(fd, request, arg);
	if (r == -1 && errno == ENOTTY && arg && isatty(fd))
	{
		switch (request)
		{
		case TIOCMGET:
			*(int *)arg = lines;
			return 0;
		case TIOCMSET:
			lines = *(int *)arg;
			return 0;
		case TIOCMBIS:
			lines |= *(int *)arg;
			return 0;
		case TIOCMBIC:
			lines &= ~*(int *)arg;
			return 0;
		}
	}
	return r;
}
