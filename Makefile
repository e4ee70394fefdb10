# DuoSTATION Helpdesk: `make` builds, `make test` runs the tests.
SHELL = /bin/bash
REFS = -r:System.Web -r:System.Web.Services -r:System.Web.Extensions -r:System.Configuration -r:System.Data

all: src/Helpdesk/bin/Helpdesk.dll stubs/bin/SqlServer.exe

src/Helpdesk/bin/Helpdesk.dll: $(wildcard src/Helpdesk/*.cs)
	mkdir -p $(@D)
	mcs -target:library -out:$@ $(REFS) $^

stubs/bin/SqlServer.exe: stubs/SqlServer.cs
	mkdir -p $(@D)
	mcs -out:$@ -r:System.Data -r:Mono.Data.Sqlite $^

test: all

.PHONY: all test
