#!/bin/sh
# Stand-in for the product's plug-in installer utilities, PlugInInstallerUtility.exe (admin) and
# PlugInInstallerUtility2.exe (non-admin), which the build copies under both names: records the name
# it was started under and its arguments in PlugInInstallerUtility.log beside it, and exits with 0.
echo "$(basename "$0") $*" >> "$(dirname "$0")/PlugInInstallerUtility.log"
