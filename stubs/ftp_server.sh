#!/bin/bash
# Stand-in for the FTP servers of the tasks (suppliers' DT42/DT43 drop folder of "Brilatix"...):
# the Debian package python3-pyftpdlib serving a folder. Usage: ftp_server.sh FOLDER PORT USER PASSWORD
exec /usr/bin/python3 -m pyftpdlib -d "$1" -p "$2" -u "$3" -P "$4" -w -i 127.0.0.1
