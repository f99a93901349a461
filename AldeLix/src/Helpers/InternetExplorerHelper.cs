/*
 * On a 64-bit OS, removes from an IE launcher the first path containing "x86". It edits the given
 * launcher in place and returns the same instance.
 */
using Zenlelin.Common.Domain.Constants;
using Zenlelin.Domain.Core.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLix.DraroLio.Util;

namespace AldeLix.Helpers
{
    public static class InternetExplorerHelper
    {
        public static Launcher CheckAndRemove32BitPath(Launcher launcher)
        {
            if (launcher?.Paths != null
                && launcher.Paths.Any()
                && launcher.ExecutableName == CommonConstants.IEExecutionAppName
                && Environment.Is64BitOperatingSystem)
            {
                // Contains is case-sensitive, and only the first matching path is removed.
                var existedItem = launcher.Paths.FirstOrDefault(x => x.Path.Contains("x86"));
                launcher.Paths.Remove(existedItem);
            }
            return launcher;
        }
    }
}
