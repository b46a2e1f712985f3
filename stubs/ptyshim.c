/*
 * LD_PRELOAD shim that lets Mono's SerialPort open a pseudo-terminal, the stand-in PIN pad's port.
 * A pty refuses the modem-line ioctls that SerialPort.Open makes (TIOCMGET, TIOCMSET, TIOCMBIS and
 * TIOCMBIC) with ENOTTY; on a pty these succeed here, TIOCMGET reporting CTS, DSR and CD. Every
 * other call goes to the real ioctl unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

/* Unix 98 pty slaves have the major numbers 136 to 143. */
static int is_pty( int fd ) {
  struct stat st;
  return fstat( fd, &st ) == 0 && S_ISCHR( st.st_mode ) && major( st.st_rdev ) >= 136 && major( st.st_rdev ) <= 143;
}

int ioctl( int fd, unsigned long request, ... ) {
  static int ( *real_ioctl )( int, unsigned long, void * );
  va_list ap;
  void *arg;
  int ret;

  va_start( ap, request );
  arg = va_arg( ap, void * );
  va_end( ap );
  if( !real_ioctl )
    real_ioctl = ( int ( * )( int, unsigned long, void * ) )dlsym( RTLD_NEXT, "ioctl" );

  ret = real_ioctl( fd, request, arg );
  if( ret == -1 && errno == ENOTTY && is_pty( fd ) &&
      ( request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC ) ) {
    if( request == TIOCMGET )
      *(int *)arg = TIOCM_CTS | TIOCM_DSR | TIOCM_CD;
    return 0;
  }
  return ret;
}
