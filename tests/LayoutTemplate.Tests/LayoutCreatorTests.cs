/*
 * Checks that creating a layout from a template sends exactly one Run Application command, quoting
 * the template path with its backslashes and space unchanged.
 */
using MapInfo.Types;
using Xunit;

namespace MapInfo.MelsaNex.Samples.LayoutTemplate.Tests
{
    public class LayoutCreatorTests
    {
        [Fact]
        public void ANewLayoutRunsTheTemplateScript()
        {
            var host = new StandInMapInfoPro();

            new LayoutCreator(host, @"C:\Templates\My Templates\Plan.lay").CreateNewLayoutFromTemplate();

            Assert.Equal(new[] { "Run Application \"C:\\Templates\\My Templates\\Plan.lay\"" }, host.Commands);
        }
    }
}
