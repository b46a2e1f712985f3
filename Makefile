# "make test" builds the program, its tests and the stand-ins in stubs/ and runs the tests;
# "make start" starts the program with the sample devices and a stand-in PIN pad on COM5.
STUBS = $(CURDIR)/stubs/build
RUN = env LD_LIBRARY_PATH=$(STUBS) LD_PRELOAD=$(STUBS)/ptyshim.so PATH=$(STUBS):$(CURDIR)/stubs:$(PATH)

build:
	$(MAKE) -C stubs
	dotnet build SerialDevMan.sln

test: build
	$(RUN) xvfb-run -a dotnet test SerialDevMan.sln --no-build

start: build
	$(STUBS)/pinpad COM5 Cyvinix "PPC930;ABC" 1.08.04 2.12 001.32.200701 8472019311 11 CYVLIB_1.4.7 COMMLIB_2.03 & \
	SERIALDEVMAN_DEVICES=$(CURDIR)/stubs/devices.txt $(RUN) mono src/bin/Debug/net48/SerialDevMan.exe; \
	kill $$! 2>/dev/null || true

.PHONY: build test start
