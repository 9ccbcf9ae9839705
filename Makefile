# make: builds everything; make test: runs the tests; make run: starts the program.
SHELL = /bin/bash
OUT = src/bin/Debug/net48
STUBS = $(CURDIR)/stubs
# The GPS receiver stand-in: start position, km/h, course, seconds without a fix first.
LAT = 60.032978
LON = 30.42069
SPEED = 40
COURSE = 45
NOFIX = 5
RECEIVER = mono $(STUBS)/gps/bin/Debug/net48/receiver.exe $(LAT) $(LON) $(SPEED) $(COURSE) $(NOFIX)

export MONO_IOMAP = all
export LD_LIBRARY_PATH := $(STUBS)/coredll$(if $(LD_LIBRARY_PATH),:$(LD_LIBRARY_PATH))
# Wraps the modem-line ioctls that a pseudo-terminal refuses to Mono's SerialPort.
PRELOAD = LD_PRELOAD=$(STUBS)/gps/libmodemlines.so

all: $(STUBS)/coredll/libcoredll.so $(STUBS)/gps/libmodemlines.so
	dotnet build gps.sln

$(STUBS)/coredll/libcoredll.so: stubs/coredll/coredll.c
	gcc -shared -fPIC -O2 -Wall -o $@ $<

$(STUBS)/gps/libmodemlines.so: stubs/gps/modemlines.c
	gcc -shared -fPIC -O2 -Wall -o $@ $< -ldl

test: all
	$(PRELOAD) xvfb-run -a -s "-screen 0 240x320x24" dotnet test gps.sln --no-build --blame-hang-timeout 60s

# The receiver stand-in answers on COM1 in the program's working folder, and the web service
# stand-in on the first free local port from 8470, while the program runs.
run: all
	cd $(OUT) && { socat PTY,link=COM1,raw,echo=0 EXEC:"$(RECEIVER)" & receiver=$$!; \
		port=8470; while (exec 3<>/dev/tcp/127.0.0.1/$$port) 2>/dev/null; do port=$$((port + 1)); done; \
		mono $(STUBS)/server/bin/Debug/net48/server.exe $$port & server=$$!; \
		for i in {1..50}; do (exec 3<>/dev/tcp/127.0.0.1/$$port) 2>/dev/null && break; sleep 0.1; done; \
		GPS_SERVER=http://127.0.0.1:$$port/ $(PRELOAD) mono gps.exe; kill $$receiver $$server; }

.PHONY: all test run
