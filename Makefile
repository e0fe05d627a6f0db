# Builds the device stand-in, the library and the console; runs the tests under Xvfb.
CONFIG ?= Debug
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

# The tests run with a home of their own, for the console's registry and settings.
test: build
	dotnet build tests/DesktopSqlCe.Tests -c $(CONFIG)
	dotnet build tests/SqlCeConsole.Tests -c $(CONFIG)
	rm -rf tests/.home && mkdir -p tests/.home
	HOME=$(CURDIR)/tests/.home DOTNET_CLI_HOME=$(HOME) xvfb-run -a dotnet test tests/DesktopSqlCe.Tests -c $(CONFIG) --no-build
	HOME=$(CURDIR)/tests/.home DOTNET_CLI_HOME=$(HOME) xvfb-run -a dotnet test tests/SqlCeConsole.Tests -c $(CONFIG) --no-build

# Started from its folder, so the help file is found by its bare name; xchm views it.
run: build
	cd $(BIN) && MONO_HELP_VIEWER=xchm mono SqlCeConsole.exe

clean:
	$(MAKE) -C stubs/sscecon clean
	$(MAKE) -C stubs/comctl32 clean
	rm -rf src/*/bin src/*/obj tests/*/bin tests/*/obj
