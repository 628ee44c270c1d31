// Stand-in for Dalrania.MediaCenter.RefreshApplications.exe, which tells Media Center that its
// applications changed: here it only records that it ran, in RefreshApplications.log beside it.
using System;
using System.IO;

namespace Dalrania.Stubs
{
    public static class RefreshApplications
    {
        public static void Main()
        {
            File.AppendAllText(Path.Combine(Path.GetDirectoryName(typeof(RefreshApplications).Assembly.Location), "RefreshApplications.log"),
                DateTime.Now.ToString("o") + System.Environment.NewLine);
        }
    }
}
