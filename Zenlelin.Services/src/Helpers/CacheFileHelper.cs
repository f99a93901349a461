/*
 * Persists a single integer per file path; reads and writes to all files share one lock object, so
 * they are serialized.
 */
namespace Zenlelin.Services.Helpers
{
    using System;
    using System.IO;

    public class CacheFileHelper
    {
        public static object obj = new object();

        /// <summary>
        /// StreamWriter truncates an existing file, so each write replaces the previous value.
        /// </summary>
        public static void WriteFile(string file, int data)
        {
            lock (obj)
            {
                using (var sw = new StreamWriter(file))
                {
                   sw.WriteLine(data.ToString());
                }
            }
        }

        public static int ReadFile(string file)
        {
            lock (obj)
            {
                if (File.Exists(file))
                {
                    using (StreamReader sr = new StreamReader(file))
                    {
                        // Int32 parsing accepts the trailing newline WriteFile adds; non-numeric
                        // content throws, and a missing file yields 0.
                        return Convert.ToInt32(sr.ReadToEnd());
                    }
                }
            }

            return 0;
        }
    }
}
