/*
 * Stand-in for Windows' device manager (setupapi.dll and advapi32.dll) on Linux.
 * Built as libsetupapi.so and libadvapi32.so, it exports only the calls that DevMan makes, with
 * the signatures as Mono marshals them (CharSet.Auto as UTF-8, CharSet.Unicode as UTF-16).
 * The devices present are read from the text file named by SERIALDEVMAN_DEVICES, one a line:
 *   instance ID|description|port name|problem number
 * Lines that begin with '#' are left out.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <stdint.h>

#define INVALID_HANDLE_VALUE ( (void *)(intptr_t)-1 )
#define MAX_DEVICES 64

typedef struct {
  int cbSize;
  unsigned char ClassGuid[16];
  int DevInst;
  uintptr_t Reserved;
} SP_DEVINFO_DATA;

typedef struct {
  char id[256], description[256], port[64];
  unsigned problem;
} device;

typedef struct {
  int count;
  int inst[MAX_DEVICES];
} device_set;

static device devices[MAX_DEVICES];
static int device_count;

/* Reads the devices file; returns 0 when it can't be read. */
static int load_devices( void ) {
  const char *path = getenv( "SERIALDEVMAN_DEVICES" );
  FILE *f = path ? fopen( path, "r" ) : NULL;
  char line[1024];
  if( !f ) return 0;
  device_count = 0;
  while( device_count < MAX_DEVICES && fgets( line, sizeof line, f ) ) {
    device *d = &devices[device_count];
    char *fields[4] = { line, NULL, NULL, NULL };
    int i;
    line[strcspn( line, "\r\n" )] = 0;
    if( line[0] == '#' || line[0] == 0 ) continue;
    for( i = 1; i < 4 && ( fields[i] = strchr( fields[i - 1], '|' ) ); i++ )
      *fields[i]++ = 0;
    if( i < 4 ) continue;
    snprintf( d->id, sizeof d->id, "%s", fields[0] );
    snprintf( d->description, sizeof d->description, "%s", fields[1] );
    snprintf( d->port, sizeof d->port, "%s", fields[2] );
    d->problem = strtoul( fields[3], NULL, 10 );
    device_count++;
  }
  fclose( f );
  return 1;
}

/* The device of a device instance handle, or NULL. */
static device *device_of( int inst ) {
  return ( inst >= 1 && inst <= device_count ) ? &devices[inst - 1] : NULL;
}

/* The devices whose instance ID begins with the enumerator, before the first backslash. */
void *SetupDiGetClassDevs( void *class_guid, const char *enumerator, void *parent, int flags ) {
  device_set *set;
  size_t len = strlen( enumerator );
  int i;
  if( !load_devices() || !( set = calloc( 1, sizeof *set ) ) ) return INVALID_HANDLE_VALUE;
  for( i = 0; i < device_count; i++ )
    if( strncasecmp( devices[i].id, enumerator, len ) == 0 && devices[i].id[len] == '\\' )
      set->inst[set->count++] = i + 1;
  return set;
}

int SetupDiEnumDeviceInfo( device_set *set, int index, SP_DEVINFO_DATA *data ) {
  if( index < 0 || index >= set->count ) return 0;
  data->DevInst = set->inst[index];
  return 1;
}

int SetupDiDestroyDeviceInfoList( device_set *set ) {
  free( set );
  return 1;
}

/* Only SPDRP_DEVICEDESC (0) is answered. */
int SetupDiGetDeviceRegistryProperty( device_set *set, SP_DEVINFO_DATA *data, unsigned property, unsigned *type, char *buffer, unsigned size, unsigned *required ) {
  device *d = device_of( data->DevInst );
  if( !d || property != 0 ) return 0;
  *type = 1; /* REG_SZ */
  *required = strlen( d->description ) + 1;
  if( *required > size ) return 0;
  strcpy( buffer, d->description );
  return 1;
}

/* The device key is the device's record, which libadvapi32.so reads; a device with no port has no key. */
void *SetupDiOpenDevRegKey( device_set *set, SP_DEVINFO_DATA *data, unsigned scope, unsigned profile, unsigned key_type, unsigned access ) {
  device *d = device_of( data->DevInst );
  if( !d || !d->port[0] ) return INVALID_HANDLE_VALUE;
  return d;
}

/* Only "PortName" is answered, as UTF-16. */
int RegQueryValueEx( void *key, const uint16_t *name, int reserved, unsigned *type, uint16_t *data, unsigned *size ) {
  static const char port_name[] = "PortName";
  device *d = key;
  unsigned i, len;
  if( !d || key == INVALID_HANDLE_VALUE ) return 6; /* ERROR_INVALID_HANDLE */
  for( i = 0; port_name[i] && name[i] == (uint16_t)port_name[i]; i++ );
  if( port_name[i] || name[i] ) return 2; /* ERROR_FILE_NOT_FOUND */
  len = strlen( d->port ) + 1;
  if( len * 2 > *size ) { *size = len * 2; return 234; } /* ERROR_MORE_DATA */
  for( i = 0; i < len; i++ ) data[i] = (unsigned char)d->port[i];
  *type = 1; /* REG_SZ */
  *size = len * 2;
  return 0;
}

int RegCloseKey( void *key ) {
  return 0;
}

int CM_Get_Device_ID( int inst, char *buffer, int size, int flags ) {
  device *d = device_of( inst );
  if( !d ) return 0x0D; /* CR_NO_SUCH_DEVNODE */
  snprintf( buffer, size, "%s", d->id );
  return 0;
}

/* A device with a problem number has DN_HAS_PROBLEM, else DN_DRIVER_LOADED and DN_STARTED. */
int CM_Get_DevNode_Status( unsigned *status, unsigned *problem, int inst, int flags ) {
  device *d = device_of( inst );
  if( !d ) return 0x0D;
  *problem = d->problem;
  *status = d->problem ? 0x400 : 0x0A;
  return 0;
}
