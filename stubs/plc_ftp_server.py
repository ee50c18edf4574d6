"""Stand-in for the controller's (plc's) FTP server, which is a device and not rebuilt here.

A real FTP server from Debian's python3-pyftpdlib, listening on 127.0.0.1 only:
    /usr/bin/python3 stubs/plc_ftp_server.py ROOT PORT USER PASSWORD
It reads backslash paths as folders, as the controller does.
"""
import os
import sys

from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.filesystems import AbstractedFS
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer


class PlcFS(AbstractedFS):
    def ftpnorm(self, ftppath):
        return super().ftpnorm(ftppath.replace("\\", "/"))


class PlcHandler(FTPHandler):
    abstracted_fs = PlcFS


def main():
    root, port, user, password = sys.argv[1:5]
    for folder in ("css", "img"):
        os.makedirs(os.path.join(root, "2:", "www", "user", folder), exist_ok=True)
    authorizer = DummyAuthorizer()
    authorizer.add_user(user, password, root, perm="elradfmw")
    PlcHandler.authorizer = authorizer
    FTPServer(("127.0.0.1", int(port)), PlcHandler).serve_forever()


if __name__ == "__main__":
    main()
