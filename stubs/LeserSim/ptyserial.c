/* Stand-in part of the serial line (see README): Mono's SerialPort sets and reads the modem lines
 * (DTR, RTS, ...) with ioctl, which a pseudo-terminal refuses. Preloaded into the gateway
 * (LD_PRELOAD), this answers those four requests for such a device as a serial port would. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int modem_lines = TIOCM_DSR | TIOCM_CTS | TIOCM_CAR;

int ioctl(int fd, unsigned long request, ...)
{
  static int (*real_ioctl)(int, unsigned long, ...) = 0;
  va_list ap;
  void *arg;
  int r;

  va_start(ap, request);
  arg = va_arg(ap, void *);
  va_end(ap);
  if (!real_ioctl)
    real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
  r = real_ioctl(fd, request, arg);
  if (r == -1 && (errno == ENOTTY || errno == EINVAL))
  {
    switch (request)
    {
      case TIOCMGET: *(int *)arg = modem_lines; return 0;
      case TIOCMSET: modem_lines = *(int *)arg; return 0;
      case TIOCMBIS: modem_lines |= *(int *)arg; return 0;
      case TIOCMBIC: modem_lines &= ~*(int *)arg; return 0;
    }
  }
  return r;
}
