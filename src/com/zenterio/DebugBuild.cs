using System;
using System.IO;
using System.Reflection;

namespace com.zenterio
{
    public static class DebugBuild
    {
#if DEBUG
        public static readonly bool isDebugBuild = true;
#else
        public static readonly bool isDebugBuild = false;
#endif

        /// <summary>
        /// Warns when a debug build runs an old DLL, e.g. because the host loaded another copy
        /// </summary>
        public static void checkThatDllWasJustBuilt(Assembly assembly)
        {
            if (!isDebugBuild)
                return;

            var age = DateTime.Now - File.GetLastWriteTime(assembly.Location);
            if (age > TimeSpan.FromHours(1))
                Log.write("WARNING " + assembly.Location + " was built " + (int) age.TotalMinutes + " minutes ago");
        }
    }
}
