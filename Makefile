# Builds the device stand-in, the library and the console; runs the tests under Xvfb.
CONFIG ?= Debug
STUBS := stubs/sscecon
BIN := src/SqlCeConsole/bin/$(CONFIG)/net48
export LD_LIBRARY_PATH := $(CURDIR)/stubs/sscecon:$(CURDIR)/stubs/comctl32:$(LD_LIBRARY_PATH)
export MONO_IOMAP := all

.PHONY: all build stubs test run clean

all: build

stubs:
	$(MAKE) -C stubs/sscecon
	$(MAKE) -C stubs/comctl32

build: stubs
	dotnet build src/SqlCeConsole/SqlCeConsole.csproj -c $(CONFIG)

test: stubs
	xvfb-run -a dotnet test tests/DesktopSqlCe.Tests/DesktopSqlCe.Tests.csproj -c $(CONFIG)

run: build
	cd $(BIN) && mono SqlCeConsole.exe

clean:
	$(MAKE) -C stubs/sscecon clean
	$(MAKE) -C stubs/comctl32 clean
	rm -rf src/*/bin src/*/obj tests/*/bin tests/*/obj
