/*
 * Stores and reads back one text value in the file named by StringConstants.PlayerCheckerFile,
 * with reads and writes serialized by a shared lock.
 */
using System.IO;

namespace Zenlelin.Services.Helpers
{
    public class SnapshotIntervalFileHelper
    {
        public static object obj = new object();

        public static void WriteFile(string data)
        {
            lock (obj)
            {
                    using (var sw = new StreamWriter(Constants.StringConstants.PlayerCheckerFile))
                    {
                        // Replaces the file content; WriteLine adds a line break, so ReadFile
                        // returns the value followed by a newline.
                        sw.WriteLine(data);
                        
                    }
            }
            
        }

        public static string ReadFile()
        {
            lock(obj)
            {
                    if (File.Exists(Constants.StringConstants.PlayerCheckerFile))
                    {
                        using (StreamReader sr = new StreamReader(Constants.StringConstants.PlayerCheckerFile))
                        {
                            return sr.ReadToEnd();

                        }
                    }
            }
            
            // Returned when the file does not exist, so callers get no instead of null.
            return "no";
        }
    }
}
