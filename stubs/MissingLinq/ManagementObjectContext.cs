// Stand-in for MissingLinq.Linq2Management (LINQ over WMI; not served): the members the installer's
// IISExpressCloseWebServer calls. Win32Processes hands on to System.Management's searcher, which the
// installer's DesktopCustomActions already uses.
using System;
using System.Collections.Generic;
using System.Management;

namespace MissingLinq.Linq2Management.Context
{
    public class ManagementObjectContext : IDisposable
    {
        public CIMv2 CIMv2 { get; } = new CIMv2();

        public void Dispose()
        {
        }
    }

    public class CIMv2
    {
        public IEnumerable<Win32Process> Win32Processes
        {
            get
            {
                using (var searcher = new ManagementObjectSearcher("SELECT Name, CommandLine, ProcessId FROM Win32_Process"))
                using (var processes = searcher.Get())
                {
                    foreach (var process in processes)
                    {
                        yield return new Win32Process
                        {
                            Name = process["Name"] as string,
                            CommandLine = process["CommandLine"] as string,
                            ProcessId = Convert.ToUInt32(process["ProcessId"])
                        };
                    }
                }
            }
        }
    }

    public class Win32Process
    {
        public string Name { get; set; }

        public string CommandLine { get; set; }

        public uint ProcessId { get; set; }
    }
}
