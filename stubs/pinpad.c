/*
 * Stand-in PIN pad on a pseudo-terminal, for PPC's Test and Send.
 * Usage: pinpad PORT MANUFACTURER MODEL FIRMWARE SPEC_VERSION APP_VERSION SERIAL_NUMBER
 *               USB_FLAGS LIB_VERSION COMM_LIB_VERSION
 * It links its pty as PORT (such as COM5) in the working directory, where Mono's SerialPort opens
 * it, and answers ENQ, CAN, the SYN-framed GIN request and the STX-framed MT03, PP14 and PP001
 * requests with what its command line gives; anything else gets NAK. USB_FLAGS is two '0' or '1'
 * characters. On SIGINT, SIGTERM or SIGHUP it removes the link and stops.
 * PINPAD_CAN gives another byte to answer CAN with; PINPAD_CUT names an STX request whose reply
 * stops after ACK, STX and the length.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <termios.h>
#include <unistd.h>

enum { STX = 0x02, ETX = 0x03, EOT = 0x04, ENQ = 0x05, ACK = 0x06, NAK = 0x15, SYN = 0x16, ETB = 0x17, CAN = 0x18 };
enum { PORT = 1, MANUFACTURER, MODEL, FIRMWARE, SPEC_VERSION, APP_VERSION, SERIAL_NUMBER, USB_FLAGS, LIB_VERSION, COMM_LIB_VERSION, ARGS };

static const char *port;
static int master;

static void stop( int sig ) {
  unlink( port );
  _exit( 0 );
}

/* The next byte the host sends, or -1 */
static int next_byte( void ) {
  unsigned char c;
  ssize_t n;
  while( ( n = read( master, &c, 1 ) ) < 0 && errno == EINTR );
  return n == 1 ? c : -1;
}

/* Reads the request text up to the end byte; returns its length, or -1 */
static int read_text( char *text, int size, int end ) {
  int c, len = 0;
  while( ( c = next_byte() ) >= 0 && c != end )
    if( len < size - 1 ) text[len++] = (char)c;
  text[len] = 0;
  return c < 0 ? -1 : len;
}

static void send_bytes( const unsigned char *bytes, size_t len ) {
  while( len > 0 ) {
    ssize_t n = write( master, bytes, len );
    if( n < 0 && errno == EINTR ) continue;
    if( n <= 0 ) return;
    bytes += n;
    len -= n;
  }
}

/* ACK, then SYN, the text, ETB and the CRC-16 (polynomial 0x1021, start 0) of the text and ETB */
static void send_syn_frame( const char *text ) {
  unsigned char frame[256];
  size_t len = strlen( text ), i;
  unsigned crc = 0;
  int bit;
  frame[0] = ACK;
  frame[1] = SYN;
  memcpy( frame + 2, text, len );
  frame[2 + len] = ETB;
  for( i = 2; i <= 2 + len; i++ )
    for( crc ^= frame[i] << 8, bit = 0; bit < 8; bit++ )
      crc = ( crc & 0x8000 ) ? ( ( crc << 1 ) ^ 0x1021 ) & 0xFFFF : ( crc << 1 ) & 0xFFFF;
  frame[3 + len] = crc >> 8;
  frame[4 + len] = crc & 0xFF;
  send_bytes( frame, len + 5 );
}

/* ACK, then STX, the frame length (two bytes), the text, ETX and the XOR of the frame's bytes */
static void send_stx_frame( const char *text, int cut ) {
  unsigned char frame[256], check = 0;
  size_t len = strlen( text ), i;
  frame[0] = ACK;
  frame[1] = STX;
  frame[2] = ( len + 5 ) >> 8;
  frame[3] = ( len + 5 ) & 0xFF;
  memcpy( frame + 4, text, len );
  frame[4 + len] = ETX;
  for( i = 1; i <= 4 + len; i++ )
    check ^= frame[i];
  frame[5 + len] = check;
  send_bytes( frame, cut ? 4 : len + 6 );
}

int main( int argc, char **argv ) {
  char text[256], reply[256];
  const char *slave_name, *can = getenv( "PINPAD_CAN" ), *cut = getenv( "PINPAD_CUT" );
  struct termios tio;
  struct stat st;
  int slave, c, width;

  if( argc != ARGS ) {
    fprintf( stderr, "usage: pinpad PORT MANUFACTURER MODEL FIRMWARE SPEC_VERSION APP_VERSION SERIAL_NUMBER USB_FLAGS LIB_VERSION COMM_LIB_VERSION\n" );
    return 2;
  }
  port = argv[PORT];

  // The pad keeps the slave open itself, so the pty stays usable across the host's opens and closes
  if( ( master = posix_openpt( O_RDWR | O_NOCTTY ) ) < 0 || grantpt( master ) || unlockpt( master ) ||
      !( slave_name = ptsname( master ) ) || ( slave = open( slave_name, O_RDWR | O_NOCTTY ) ) < 0 ) {
    perror( "pinpad: pty" );
    return 1;
  }
  tcgetattr( slave, &tio );
  cfmakeraw( &tio );
  tcsetattr( slave, TCSANOW, &tio );

  // A link left by a pad that is gone is replaced
  if( lstat( port, &st ) == 0 && stat( port, &st ) != 0 )
    unlink( port );
  if( symlink( slave_name, port ) ) {
    perror( "pinpad: link" );
    return 1;
  }
  signal( SIGINT, stop );
  signal( SIGTERM, stop );
  signal( SIGHUP, stop );
  fprintf( stderr, "pinpad: %s -> %s\n", port, slave_name );

  while( ( c = next_byte() ) >= 0 ) {
    if( c == ENQ ) {
      send_bytes( (const unsigned char *)"\x06", 1 );
    } else if( c == CAN ) {
      reply[0] = can ? (char)atoi( can ) : EOT;
      send_bytes( (const unsigned char *)reply, 1 );
    } else if( c == SYN && read_text( text, sizeof text, ETB ) >= 0 && next_byte() >= 0 && next_byte() >= 0 &&
               strncmp( text, "GIN", 3 ) == 0 ) {
      snprintf( reply, sizeof reply, "GIN000100%-20.20s%-20.20s%-20.20s%-4.4s%-16.16s%-20.20s", argv[MANUFACTURER],
                argv[MODEL], argv[FIRMWARE], argv[SPEC_VERSION], argv[APP_VERSION], argv[SERIAL_NUMBER] );
      send_syn_frame( reply );
    } else if( c == STX && next_byte() >= 0 && next_byte() >= 0 && read_text( text, sizeof text, ETX ) >= 0 &&
               next_byte() >= 0 && ( !strcmp( text, "MT03" ) || !strcmp( text, "PP14" ) || !strcmp( text, "PP001" ) ) ) {
      // Each reply is as long as the host expects it: 41, 6 and 16 characters of text
      if( !strcmp( text, "MT03" ) ) {
        width = 35 - (int)strnlen( argv[LIB_VERSION], 30 );
        snprintf( reply, sizeof reply, "MT03\x1F%-*.*s\x1F%.30s", width, width, argv[MODEL], argv[LIB_VERSION] );
      } else if( !strcmp( text, "PP14" ) )
        snprintf( reply, sizeof reply, "PP14%-2.2s", argv[USB_FLAGS] );
      else
        snprintf( reply, sizeof reply, "PP00%-12.12s", argv[COMM_LIB_VERSION] );
      send_stx_frame( reply, cut && !strcmp( text, cut ) );
    } else {
      send_bytes( (const unsigned char *)"\x15", 1 );
    }
  }
  unlink( port );
  return 0;
}
