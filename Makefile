# make: builds everything; make test: runs the tests; make run: starts the program.
OUT = src/bin/Debug/net48
STUBS = $(CURDIR)/stubs
export MONO_IOMAP = all
export LD_LIBRARY_PATH := $(STUBS)/coredll$(if $(LD_LIBRARY_PATH),:$(LD_LIBRARY_PATH))

all: $(STUBS)/coredll/libcoredll.so
	dotnet build gps.sln

$(STUBS)/coredll/libcoredll.so: stubs/coredll/coredll.c
	gcc -shared -fPIC -O2 -Wall -o $@ $<

test: all
	xvfb-run -a -s "-screen 0 240x320x24" dotnet test gps.sln --no-build --blame-hang-timeout 60s

run: all
	cd $(OUT) && mono gps.exe

.PHONY: all test run
