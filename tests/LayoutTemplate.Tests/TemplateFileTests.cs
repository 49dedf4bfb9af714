/*
 * Round-trips one TemplateFile through XmlHelper to a temporary file, checking which properties
 * the XML keeps and which it leaves out.
 */
using System.IO;
using Xunit;

namespace MapInfo.MelsaNex.Samples.LayoutTemplate.Tests
{
    public class TemplateFileTests
    {
        [Fact]
        public void ATemplateDescriptionFileReadsBackAsWritten()
        {
            // GetTempFileName creates the file that SerializeObject then writes over; the finally
            // block deletes it.
            var path = Path.GetTempFileName();
            try
            {
                XmlHelper.SerializeObject(new TemplateFile
                {
                    FileName = "Plan.lay",
                    TemplateName = "Plan",
                    TemplateDescription = "Two pages",
                    ThumbnailPath = @"Plan\Plan.jpg",
                    TemplateFolderPath = "Plan",
                    XmlFileName = "Plan.xml",
                    Type = TemplateFile.TemplateTypes.Shared
                }, path);

                var read = XmlHelper.DeSerializeObject<TemplateFile>(path);
                Assert.Equal("Plan.lay", read.FileName);
                Assert.Equal("Plan", read.TemplateName);
                Assert.Equal("Two pages", read.TemplateDescription);
                Assert.Equal(@"Plan\Plan.jpg", read.ThumbnailPath);
                Assert.Equal("Plan", read.TemplateFolderPath);
                // Type and XmlFileName are set before saving but never appear in the written text,
                // so neither is stored in the file.
                var text = File.ReadAllText(path);
                Assert.DoesNotContain("Type", text);
                Assert.DoesNotContain("XmlFileName", text);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
