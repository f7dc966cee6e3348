#!/bin/sh
# Stand-in for Windows Notepad, installed as bin/notepad/notepad.exe: the launcher of the window
# NotepadWindow.exe beside it. Mono's Process.Start with shell execute (as DbCapExport calls
# notepad.exe) hands a managed exe found on PATH to mono by its bare name, which mono then looks for
# in the current folder; this launcher gives mono the window's full path.
exec mono "$(dirname "$0")/NotepadWindow.exe" "$@"
