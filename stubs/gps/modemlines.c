/*
 * Part of the GPS receiver stand-in: the serial line is a pseudo-terminal, which refuses the
 * modem-line requests that Mono's SerialPort makes for DTR and RTS. Loaded with LD_PRELOAD, this
 * wraps ioctl so that those requests, when they fail with ENOTTY, succeed as on a real port with
 * no lines raised. Every other call goes through unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stddef.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, ...);
	va_list ap;
	void *arg;
	int result;

	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);
	if (real_ioctl == NULL)
		real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	result = real_ioctl(fd, request, arg);
	if (result == -1 && errno == ENOTTY &&
		(request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
	{
		if (request == TIOCMGET && arg != NULL)
			*(int *)arg = 0;
		return 0;
	}
	return result;
}
