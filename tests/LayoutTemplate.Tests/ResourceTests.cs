/*
 * Checks that a known MapBasic string key yields its resource text and an unknown key yields an
 * empty string.
 */
using Xunit;

namespace MapInfo.MelsaNex.Samples.LayoutTemplate.Tests
{
    public class ResourceTests
    {
        [Fact]
        public void MapBasicStringsComeFromTheResources()
        {
            Assert.Equal("Layout Templates", LayoutTemplate.GetMbResString("IDS_ADDIN_NAME"));
            Assert.Equal("", LayoutTemplate.GetMbResString("IDS_NO_SUCH_STRING"));
        }
    }
}
