// Stand-in for SHDocVw (the Windows shell's open Internet Explorer windows, a COM interop; not
// served): the members the agent calls. A machine without the Windows shell has no such window, so
// the collection is empty.
using System.Collections;

namespace SHDocVw
{
    public interface IWebBrowser2
    {
        int HWND { get; }

        void Quit();
    }

    public class ShellWindows : IEnumerable
    {
        public IEnumerator GetEnumerator()
        {
            return new IWebBrowser2[0].GetEnumerator();
        }
    }
}
