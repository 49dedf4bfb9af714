using System;
using System.Windows;
using MapInfo.MelsaNex.Samples.LayoutTemplate;
using MapInfo.Types;

namespace HostExample
{
    /// <summary>
    /// Plays MapInfo Pro's part with the stand-in host: loads the add-in, shows the Layout tab's
    /// Page group, unloads the add-in and shows the group again.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            var host = new StandInMapInfoPro();
            host.SetReply("SystemInfo(3)", "2300");
            host.SetReply("SystemInfo(23)", "en");

            var addIn = new LayoutTemplate();
            addIn.Initialize(host, "LayoutTemplate");
            PrintLayoutPageGroup(host, "After Initialize");

            addIn.Unload();
            PrintLayoutPageGroup(host, "After Unload");
        }

        /// <summary>
        /// Prints each control of the "LayoutPage" group with its caption and whether it shows.
        /// </summary>
        private static void PrintLayoutPageGroup(IMapInfoPro host, string title)
        {
            Console.WriteLine(title + ":");
            foreach (var control in host.Ribbon.Tabs["TabLayout"].Groups["LayoutPage"].Controls)
                Console.WriteLine("  {0} ({1})", control.Caption, control.Visibility == Visibility.Visible ? "visible" : "hidden");
        }
    }
}
