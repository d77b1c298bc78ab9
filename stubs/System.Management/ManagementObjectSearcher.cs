// Stand-in for WMI (System.Management), which is Windows' own: it answers the one query the
// program makes, "SELECT ParentProcessId FROM Win32_Process WHERE ProcessId = N", from /proc/N/stat.
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private readonly string queryString;

        public ManagementObjectSearcher(string scope, string queryString)
        {
            this.queryString = queryString;
        }

        // One row holding the parent id of process N; no row when /proc/N does not exist.
        public IEnumerable<Dictionary<string, object>> Get()
        {
            string processId = queryString.Substring(queryString.LastIndexOf('=') + 1).Trim();
            string stat = "/proc/" + processId + "/stat";
            if (!File.Exists(stat))
            {
                yield break;
            }
            // "pid (comm) state ppid ...": comm may hold spaces, so read after its closing bracket.
            string text = File.ReadAllText(stat);
            string[] fields = text.Substring(text.LastIndexOf(')') + 2).Split(' ');
            yield return new Dictionary<string, object> { { "ParentProcessId", uint.Parse(fields[1]) } };
        }
    }
}
