# DuoSTATION Helpdesk: `make` builds, `make run` serves http://127.0.0.1:8080/default.aspx,
# `make test` runs the tests.
SHELL = /bin/bash
REFS = -r:System.Web -r:System.Web.Services -r:System.Web.Extensions -r:System.Configuration -r:System.Data
# The SQL Server stand-in, the FastCGI server and nginx, stopped when the recipe ends.
START = mono stubs/bin/SqlServer.exe 1433 src/Helpdesk/App_Data/DuoSTATION.sql tests/DuoSTATION-data.sql & \
	fastcgi-mono-server4 /applications=/:$(CURDIR)/src/Helpdesk /socket=tcp:127.0.0.1:9000 & \
	nginx -p $(CURDIR)/ -c nginx.conf -e stderr & \
	trap 'kill $$(jobs -p) 2>/dev/null; wait' EXIT; trap exit INT TERM;

all: src/Helpdesk/bin/Helpdesk.dll stubs/bin/SqlServer.exe

src/Helpdesk/bin/Helpdesk.dll: $(wildcard src/Helpdesk/*.cs)
	mkdir -p $(@D)
	mcs -target:library -out:$@ $(REFS) $^

stubs/bin/SqlServer.exe: stubs/SqlServer.cs
	mkdir -p $(@D)
	mcs -out:$@ -r:System.Data -r:Mono.Data.Sqlite $^

run: all
	$(START) wait

tests/bin/HelpdeskTests.exe: tests/HelpdeskTests.cs src/Helpdesk/bin/Helpdesk.dll src/Helpdesk/web.config
	mkdir -p $(@D)
	cp src/Helpdesk/bin/Helpdesk.dll $(@D)/
	cp src/Helpdesk/web.config $@.config
	mcs -out:$@ -r:System.Web -r:System.Data -r:$(@D)/Helpdesk.dll tests/HelpdeskTests.cs

test: all tests/bin/HelpdeskTests.exe
	$(START) for i in $$(seq 60); do curl -sf -o /dev/null http://127.0.0.1:8080/default.aspx && break; sleep 1; done; \
	mono tests/bin/HelpdeskTests.exe

.PHONY: all run test
