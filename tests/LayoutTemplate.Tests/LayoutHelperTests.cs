/*
 * Exercises the static LayoutHelper methods against a host that answers MapBasic expressions with
 * replies each test registers and that records the commands it is sent. The registered strings
 * must match the helper's own expressions character for character, including the spacing inside
 * the parentheses. The tests cover window counting, frame metadata tagging, selection reading,
 * gallery parameters, folder copying and help.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MapInfo.Types;
using Xunit;

namespace MapInfo.MelsaNex.Samples.LayoutTemplate.Tests
{
    public class LayoutHelperTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own host.
        /// </summary>
        private readonly StandInMapInfoPro _host = new StandInMapInfoPro();

        /// <summary>
        /// Registers the three replies through which the helper sees one window: its id at a list
        /// position, its type as the enum's integer, and 1 or 0 for attribute 49.
        /// </summary>
        private void SetWindow(int position, int windowId, WindowType type, bool hidden)
        {
            _host.SetReply($"WindowID({position})", windowId.ToString());
            _host.SetReply($"WindowInfo({windowId}, 3)", ((int)type).ToString());
            _host.SetReply($"WindowInfo({windowId}, 49)", hidden ? "1" : "0");
        }

        [Fact]
        public void InsertMapIsOfferedOnlyForTheOneShownMapWindow()
        {
            // Two map windows, one hidden, plus a browser: only shown map window 41 counts, so the
            // answer is false and 41 comes back.
            _host.SetReply("NumWindows()", "3");
            SetWindow(1, 41, WindowType.Mapper, false);
            SetWindow(2, 42, WindowType.Mapper, true);
            SetWindow(3, 43, WindowType.Browser, false);

            Assert.False(LayoutHelper.IsMorethanOneWinTypeOpened(_host, WindowType.Mapper, out var mapId));
            Assert.Equal(41, mapId);

            // Registering window 42 again as shown gives two shown map windows, so the answer
            // turns true.
            SetWindow(2, 42, WindowType.Mapper, false);
            Assert.True(LayoutHelper.IsMorethanOneWinTypeOpened(_host, WindowType.Mapper, out _));
        }

        [Fact]
        public void FrameEventsTagANewMapFrameOnlyWhileItsMetadataIsWrong()
        {
            // Item 4 of page 1 reports type 1, so the helper writes ContentType Mapper.
            _host.SetReply("LayoutPageItemInfo(3,1,4,11)", "1");

            LayoutHelper.SetMetadataContentTypeForMapperBrowserImageLegend(_host, 3, 4, 1);
            Assert.Equal(new[] { "Alter Designer Frame Id 4 Metadata SetKey \"ContentType\" To \"Mapper\" " }, _host.Commands);

            _host.Commands.Clear();
            // Once the stored metadata already reads Mapper, the same call sends nothing.
            _host.SetReply("LayoutItemMetadataValue(3,1,4,\"ContentType\")", "Mapper");
            LayoutHelper.SetMetadataContentTypeForMapperBrowserImageLegend(_host, 3, 4, 1);
            Assert.Empty(_host.Commands);
        }

        [Fact]
        public void ALegendIsLinkedToTheUniqueIdOfItsMapFrameOnAnotherPage()
        {
            // The legend is item 2 of page 2; the map window 20 it shows is in item 1 of page 1.
            _host.SetReply("LayoutPageItemInfo(3,2,2,11)", "3");
            // The legend shows window 20; the remaining replies let the helper find item 1 of page
            // 1 showing window 20 and read its id map-frame.
            _host.SetReply("LayoutPageItemInfo(3,2,2,10)", "30");
            _host.SetReply("Legendinfo(30,1)", "20");
            _host.SetReply("LayoutInfo(3,11)", "2");
            _host.SetReply("LayoutPageItemInfo(3,1,-1,22)", "1");
            _host.SetReply("LayoutPageItemInfo(3,1,1,11)", "1");
            _host.SetReply("LayoutPageItemInfo(3,1,1,5)", "20");
            _host.SetReply("LayoutPageItemInfo(3,1,1,23)", "map-frame");
            _host.SetReply("LayoutPageItemInfo(3,2,1,23)", "other-frame");

            LayoutHelper.SetMetadataContentTypeForMapperBrowserImageLegend(_host, 3, 2, 2);

            // Both the legend and the map frame receive map-frame as association; item 1 of page 2
            // carries other-frame, which must not appear.
            Assert.Equal(new[]
            {
                "Alter Designer Frame Id 2 Metadata SetKey \"ContentType\" To \"Legend\" ",
                "Alter Designer Frame Id 2 Metadata SetKey \"MapperFrameAssociationId\" To \"map-frame\" ",
                "Alter Designer Frame Id 1 Metadata SetKey \"MapperFrameAssociationId\" To \"map-frame\" "
            }, _host.Commands);
        }

        [Fact]
        public void TheFrameContextMenuReadsTheSelectionOfTheCurrentPage()
        {
            // Page 2 is current with three items; items 2 and 3 answer T to attribute 6 and are
            // selected, and only item 3 answers T to attribute 8.
            _host.SetReply("LayoutInfo(3, 12)", "2");
            _host.SetReply("LayoutPageItemInfo(3, 2, -1, 22)", "3");
            _host.SetReply("LayoutPageItemInfo(3,2,1,6)", "F");
            _host.SetReply("LayoutPageItemInfo(3,2,2,6)", "T");
            _host.SetReply("LayoutPageItemInfo(3,2,3,6)", "T");
            _host.SetReply("LayoutPageItemInfo(3,2,2,8)", "F");
            _host.SetReply("LayoutPageItemInfo(3,2,3,8)", "T");

            Assert.Equal(new List<int> { 2, 3 }, LayoutHelper.GetSelectedFrameIds(_host, 3));
            Assert.True(LayoutHelper.HasContent(_host, 3, 2));
            Assert.False(LayoutHelper.HasContent(_host, 3, 3));
        }

        [Fact]
        public void GalleryButtonsPassTheTypeAndNameOfTheirTemplate()
        {
            // A Shared template named "Plan $1" must parse back to the same type and name.
            var parameter = LayoutHelper.GalleryCommandParameter(new TemplateFile { Type = TemplateFile.TemplateTypes.Shared, TemplateName = "Plan $1" });
            var name = "";
            var type = TemplateFile.TemplateTypes.MyTemplate;

            LayoutHelper.ParseCommandParameter(parameter, ref name, ref type);
            Assert.Equal("Plan $1", name);
            Assert.Equal(TemplateFile.TemplateTypes.Shared, type);

            // A parameter without an encoded type leaves both ref values as the first parse set
            // them.
            LayoutHelper.ParseCommandParameter("Plan", ref name, ref type);
            Assert.Equal("Plan $1", name);
            Assert.Equal(TemplateFile.TemplateTypes.Shared, type);
        }

        [Fact]
        public void ExportAndPublishCopyATemplateFolderBesideItsSource()
        {
            // A folder named by a new GUID under the temp path, deleted in the finally block.
            var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var source = Path.Combine(root, "Plan");
            Directory.CreateDirectory(Path.Combine(source, "Images"));
            File.WriteAllText(Path.Combine(source, "Plan.jpg"), "new");
            File.WriteAllText(Path.Combine(source, "Images", "logo.png"), "logo");
            Directory.CreateDirectory(Path.Combine(root, "Copy"));
            File.WriteAllText(Path.Combine(root, "Copy", "Plan.jpg"), "old");
            try
            {
                // The relative destination Copy lands beside the source, overwriting the old
                // Plan.jpg and, with the last argument true, bringing the Images subfolder.
                LayoutHelper.DirectoryCopy(source, "Copy", true);

                Assert.Equal("new", File.ReadAllText(Path.Combine(root, "Copy", "Plan.jpg")));
                Assert.Equal("logo", File.ReadAllText(Path.Combine(root, "Copy", "Images", "logo.png")));
                // A missing source folder throws DirectoryNotFoundException.
                Assert.Throws<DirectoryNotFoundException>(() => LayoutHelper.DirectoryCopy(Path.Combine(root, "Missing"), "Copy", true));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void HelpOpensTheAddInTopic()
        {
            // Help records the single help id 101002 on the host.
            LayoutHelper.ShowHelp(_host);

            Assert.Equal(new[] { 101002 }, _host.OpenedHelpIds);
        }
    }
}
