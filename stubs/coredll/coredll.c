/*
 * Stand-in for the Pocket PC system library coredll.dll, with only the functions that
 * src/PInvoke.cs calls. Built as libcoredll.so, which Mono loads for DllImport("coredll.dll").
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/sysinfo.h>

typedef struct
{
	uint32_t dwLength;
	uint32_t dwMemoryLoad;
	uint32_t dwTotalPhys;
	uint32_t dwAvailPhys;
	uint32_t dwTotalPageFile;
	uint32_t dwAvailPageFile;
	uint32_t dwTotalVirtual;
	uint32_t dwAvailVirtual;
} MEMORY_STATUS;

#define IOCTL_HAL_GET_DEVICEID 0x01010054
/* DEVICE_ID: five 32-bit fields, then the preset ID (10 bytes) and the platform ID (6 bytes). */
#define HEADER_SIZE 20
#define PRESET_BYTES 10
#define PLATFORM_BYTES 6
#define DEVICE_ID_SIZE (HEADER_SIZE + PRESET_BYTES + PLATFORM_BYTES)

static uint32_t cap(unsigned long long value)
{
	return value > 0xFFFFFFFFull ? 0xFFFFFFFFu : (uint32_t)value;
}

void GlobalMemoryStatus(MEMORY_STATUS *status)
{
	struct sysinfo si;
	unsigned long long unit, total, avail;

	if (sysinfo(&si) != 0)
		return;
	unit = si.mem_unit;
	total = si.totalram * unit;
	avail = (si.freeram + si.bufferram) * unit;
	status->dwMemoryLoad = total ? (uint32_t)(100 - avail * 100 / total) : 0;
	status->dwTotalPhys = cap(total);
	status->dwAvailPhys = cap(avail);
	status->dwTotalPageFile = cap(si.totalswap * unit);
	status->dwAvailPageFile = cap(si.freeswap * unit);
	status->dwTotalVirtual = cap(total + si.totalswap * unit);
	status->dwAvailVirtual = cap(avail + si.freeswap * unit);
}

static void put32(uint8_t *p, uint32_t v)
{
	p[0] = v & 0xFF;
	p[1] = (v >> 8) & 0xFF;
	p[2] = (v >> 16) & 0xFF;
	p[3] = (v >> 24) & 0xFF;
}

/* The 16 bytes of systemd's machine id (32 hex digits); 0 when it cannot be read. */
static int machine_id(uint8_t *id)
{
	char hex[33];
	unsigned int b;
	int i;
	FILE *f = fopen("/etc/machine-id", "r");

	if (f == NULL)
		f = fopen("/var/lib/dbus/machine-id", "r");
	if (f == NULL)
		return 0;
	if (fgets(hex, sizeof hex, f) == NULL || strlen(hex) < 32)
	{
		fclose(f);
		return 0;
	}
	fclose(f);
	for (i = 0; i < 16; i++)
	{
		if (sscanf(hex + 2 * i, "%2x", &b) != 1)
			return 0;
		id[i] = (uint8_t)b;
	}
	return 1;
}

int KernelIoControl(int code, void *in, int insize, uint8_t *out, int outsize, int *returned)
{
	uint8_t id[16];

	(void)in;
	(void)insize;
	if (code != IOCTL_HAL_GET_DEVICEID || out == NULL || outsize < DEVICE_ID_SIZE || !machine_id(id))
		return 0;
	memset(out, 0, DEVICE_ID_SIZE);
	put32(out, DEVICE_ID_SIZE);
	put32(out + 4, HEADER_SIZE);
	put32(out + 8, PRESET_BYTES);
	put32(out + 12, HEADER_SIZE + PRESET_BYTES);
	put32(out + 16, PLATFORM_BYTES);
	memcpy(out + HEADER_SIZE, id, PRESET_BYTES + PLATFORM_BYTES);
	if (returned != NULL)
		*returned = DEVICE_ID_SIZE;
	return 1;
}

/* No power manager here. */
void SystemIdleTimerReset(void)
{
}

/* No scheduler here. */
int CeRunAppAtTime(const char *appname, void *time)
{
	(void)appname;
	(void)time;
	return 0;
}
