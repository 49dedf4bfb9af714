/*
 * Drives SaveLayoutAsTemplateCommand against a host whose replies describe layout 7 as the front
 * window, checking when the command is enabled and the .lay script it writes. The constructor
 * registers the session, page, zoom and printer replies shared by every test; each test adds
 * pages, items and margins through SetItem and SetMargins. CreateLayFile reaches the command's
 * non-public method of that name by reflection, so renaming it or changing its two string
 * parameters breaks these tests. Dispose deletes the temporary folder the script was written into.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using MapInfo.MelsaNex.Samples.LayoutTemplate.Command;
using MapInfo.Types;
using Xunit;

namespace MapInfo.MelsaNex.Samples.LayoutTemplate.Tests
{
    public class SaveLayoutAsTemplateCommandTests : IDisposable
    {
        /// <summary>
        /// The window id every reply key below is built around.
        /// </summary>
        private const int LayoutId = 7;
        private readonly StandInMapInfoPro _host = new StandInMapInfoPro();
        /// <summary>
        /// A per-instance folder named by a new GUID; the script is written as Plan.lay inside it.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public SaveLayoutAsTemplateCommandTests()
        {
            _host.SetFrontWindow(LayoutId, WindowType.Layout);
            // SessionInfo(1) is the coordinate system the command restores on the host after
            // switching to layout units, and SessionInfo(4) supplies the in used by every Units
            // clause.
            _host.SetReply("SessionInfo(1)", "CoordSys Earth Projection 1, 104");
            _host.SetReply("SessionInfo(4)", "in");
            _host.SetReply("GetPreference(0,35)", "1");
            // These give the header's width 11, height 8.5, zoom 100 and centre (5.5, 4.25).
            _host.SetReply($"LayoutInfo({LayoutId},2)", "11");
            _host.SetReply($"LayoutInfo({LayoutId},3)", "8.5");
            _host.SetReply($"LayoutInfo({LayoutId},8)", "100");
            _host.SetReply($"LayoutInfo({LayoutId},9)", "5.5");
            _host.SetReply($"LayoutInfo({LayoutId},10)", "4.25");
            // Attributes 21 to 24 and 52 feed the printer line: name PDF, orientation 2 written as
            // Landscape, copies 1, paper size 9 and resolution 300.
            _host.SetReply($"WindowInfo({LayoutId},21)", "PDF");
            _host.SetReply($"WindowInfo({LayoutId},22)", "2");
            _host.SetReply($"WindowInfo({LayoutId},23)", "1");
            _host.SetReply($"WindowInfo({LayoutId},24)", "9");
            _host.SetReply($"WindowInfo({LayoutId},52)", "300");
        }

        public void Dispose()
        {
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Registers one item's type, name, pen, brush and priority, the priority always equal to
        /// the item number, plus its four position values both as item attributes 1 to 4 and as
        /// ObjectGeography of its object.
        /// </summary>
        private void SetItem(int page, int item, int type, string name, string position)
        {
            var prefix = $"LayoutPageItemInfo({LayoutId},{page},{item},";
            _host.SetReply(prefix + "11)", type.ToString());
            _host.SetReply(prefix + "14)", name);
            _host.SetReply(prefix + "15)", "Pen (1, 2, 0)");
            _host.SetReply(prefix + "16)", "Brush (2, 255, 16777215)");
            _host.SetReply(prefix + "17)", item.ToString());
            var values = position.Split(' ');
            for (var attribute = 1; attribute <= 4; attribute++)
            {
                _host.SetReply(prefix + attribute + ")", values[attribute - 1]);
                _host.SetReply($"ObjectGeography({prefix}13),{attribute})", values[attribute - 1]);
            }
        }

        /// <summary>
        /// Attributes 25 to 28 give the left, right, top and bottom margins, copied as written into
        /// the printer line.
        /// </summary>
        private void SetMargins(string left, string right, string top, string bottom)
        {
            _host.SetReply($"WindowInfo({LayoutId},25)", left);
            _host.SetReply($"WindowInfo({LayoutId},26)", right);
            _host.SetReply($"WindowInfo({LayoutId},27)", top);
            _host.SetReply($"WindowInfo({LayoutId},28)", bottom);
        }

        /// <summary>
        /// Invokes the private CreateLayFile with the .lay path and a Plan folder path under the
        /// temporary folder, then returns the written lines.
        /// </summary>
        private string[] CreateLayFile()
        {
            var layFile = Path.Combine(_folder, "Plan.lay");
            typeof(SaveLayoutAsTemplateCommand)
                .GetMethod("CreateLayFile", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(new SaveLayoutAsTemplateCommand(_host), new object[] { layFile, Path.Combine(_folder, "Plan") });
            return File.ReadAllLines(layFile);
        }

        [Fact]
        public void SaveAsTemplateIsEnabledOnlyWhileTheFrontWindowIsALayout()
        {
            var command = new SaveLayoutAsTemplateCommand(_host);
            Assert.True(command.CanExecute(null));

            // The same command instance turns disabled once map window 6 is in front.
            _host.SetFrontWindow(6, WindowType.Mapper);
            Assert.False(command.CanExecute(null));
        }

        [Fact]
        public void SaveAsTemplateWritesAScriptThatRebuildsTheLayout()
        {
            // Two pages of two items each; a left margin of 0 beside nonzero margins keeps the
            // Margins clause.
            _host.SetReply($"LayoutInfo({LayoutId},11)", "2");
            _host.SetReply($"LayoutPageItemInfo({LayoutId},1,-1,22)", "2");
            _host.SetReply($"LayoutPageItemInfo({LayoutId},2,-1,22)", "2");
            SetMargins("0", "0.5", "0.5", "0.5");

            // Page 1: an unnamed map frame showing map window 20, and a text.
            SetItem(1, 1, 1, "", "1 1 4 3");
            // The unnamed frame is named Map-1, tagged Mapper and given its own id frame-1; the
            // third and fourth values are added to the first two, so 1 1 4 3 becomes (1,1) (5, 4).
            _host.SetReply($"LayoutPageItemInfo({LayoutId},1,1,5)", "20");
            _host.SetReply($"LayoutPageItemInfo({LayoutId},1,1,23)", "frame-1");
            SetItem(1, 2, 4, "Title", "1 0.2 3 0.6");
            var text = $"ObjectInfo(LayoutPageItemInfo({LayoutId},1,2,13),";
            _host.SetReply(text + "2)", "Font (\"Arial\",0,12,0)");
            // The expected script doubles each quote inside the text's string literal.
            _host.SetReply(text + "3)", "Roads \"2026\"");
            _host.SetReply(text + "4)", "1");
            _host.SetReply(text + "5)", "1");
            _host.SetReply($"LayoutPageItemInfo({LayoutId},1,2,18)", "0");

            // Page 2: an unnamed legend of map window 20, and a rectangle.
            SetItem(2, 1, 3, "", "6 1 8 4");
            // Legend window 30 shows map window 20, so this frame borrows frame-1 from page 1; 6 1
            // 8 4 becomes (6,1) (14, 5), and each quote inside a font becomes a backslash and two
            // quotes.
            _host.SetReply($"LayoutPageItemInfo({LayoutId},2,1,10)", "30");
            _host.SetReply("Legendinfo(30,1)", "20");
            _host.SetReply("Legendinfo(30,9)", "Legend");
            foreach (var fontAttribute in new[] { 10, 12, 14 })
                _host.SetReply($"Legendinfo(30,{fontAttribute})", "Font (\"Arial\",0,10,0)");
            SetItem(2, 2, 5, "Box", "0.5 0.5 10.5 8");
            // The rectangle named Box keeps its corners unchanged in Create Rect.
            _host.SetReply($"ObjectInfo(LayoutPageItemInfo({LayoutId},2,2,13),1)", "8");

            // The script saves the front window and coordinate system, switches to layout units,
            // writes each page's items after a page switch, returns to page 1, then writes the
            // printer line and restores and Undims the saved values.
            Assert.Equal(new[]
            {
                "!Workspace",
                "!Version ApplicationVersion",
                "!Charset UTF-8",
                "Layout Designer",
                "  Width 11 Units \"in\"",
                "  Height 8.5 Units \"in\"",
                "  Dim uniqueLayoutWin As Integer",
                "  uniqueLayoutWin = FrontWindow()",
                "  Dim restoreCoordSysString As String",
                "  restoreCoordSysString = \"Set \" + SessionInfo(1)",
                "  Set CoordSys Layout Units \"in\"",
                "  Set Layout Window uniqueLayoutWin Zoom 100 Center(5.5 , 4.25)",
                "  Set Layout Window FrontWindow() Page 1",
                "Create Frame (1,1) (5, 4) Pen (1, 2, 0) Brush (2, 255, 16777215) Priority 1 Name \"Map-1\"  Metadata Setkey \"ContentType\" To \"Mapper\" Setkey \"MapperFrameAssociationId\" To \"frame-1\"",
                "Create Text",
                "  Into Window FrontWindow()",
                "  \"Roads \"\"2026\"\"\"",
                "  (1,0.2) (3, 0.6)",
                "  Font (\"Arial\",0,12,0)",
                "  justify Center",
                "  Pen (1, 2, 0) Brush (2, 255, 16777215)",
                "  Priority 2 Name \"Title\"",
                "  Add Designer Page Window FrontWindow()",
                "  Set Layout Window FrontWindow() Page 2",
                "Create Frame (6,1) (14, 5) Pen (1, 2, 0) Brush (2, 255, 16777215) Priority 1 Name \"Legend-1\"  Metadata Setkey \"ContentType\" To \"Legend\" Setkey \"MapperFrameAssociationId\" To \"frame-1\" "
                    + "Setkey \"LegendDefaultTitle\" To \"Legend\" Setkey \"LegendDefaultTitleFont\" To \"Font (\\\"\"Arial\\\"\",0,10,0)\" "
                    + "Setkey \"LegendDefaultSubtitleFont\" To \"Font (\\\"\"Arial\\\"\",0,10,0)\" Setkey \"LegendDefaultStyleFont\" To \"Font (\\\"\"Arial\\\"\",0,10,0)\" "
                    + "Setkey \"LegendDefaultRegionUnit\" To \"in\" ",
                "Create Rect (0.5,0.5) (10.5, 8)",
                "  Brush (2, 255, 16777215)",
                "  Pen (1, 2, 0)",
                "  Priority 2",
                "  Name \"Box\"",
                "  Set Layout Window FrontWindow() Page 1",
                "Set Window FrontWindow() Printer Name \"PDF\" Orientation Landscape Copies 1 Papersize 9 Resolution 300 Margins Left 0 Right 0.5 Top 0.5 Bottom 0.5 Units \"in\"",
                "Run Command restoreCoordSysString",
                "Undim restoreCoordSysString",
                "UnDim uniqueLayoutWin"
            }, CreateLayFile());
            // On the host the command sets layout units first and restores the session coordinate
            // system last.
            Assert.Equal(new[] { "Set CoordSys Layout Units \"in\"", "Set CoordSys Earth Projection 1, 104" }, _host.Commands);
        }

        [Fact]
        public void ThePrinterLineDropsTheMarginsOnlyWhenAllFourAreZero()
        {
            // Only all four margins at zero drop the clause; one nonzero margin, bottom 0.5,
            // brings back all four.
            SetMargins("0", "0", "0", "0");
            Assert.DoesNotContain("Margins", CreateLayFile().Single(line => line.Contains("Printer")));

            SetMargins("0", "0", "0", "0.5");
            Assert.Contains(" Margins Left 0 Right 0 Top 0 Bottom 0.5 Units \"in\"", CreateLayFile().Single(line => line.Contains("Printer")));
        }
    }
}
