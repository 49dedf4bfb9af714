using System;
using System.Xml.Serialization;

namespace MapInfo.MelsaNex.Samples.LayoutTemplate
{
    //templateFile info class
    [Serializable]
    public class TemplateFile
    {
        //templatefile types
        public enum TemplateTypes
        {
            /// <summary>
            /// Values start at 1, so the default 0 matches no type and the manager's lookups return
            /// null for it.
            /// </summary>
            MyTemplate = 1,
            Sample = 2,
            Shared = 3,
        };

        /// <summary>
        /// Not stored in the xml; it is assigned from the folder a descriptor is read from.
        /// </summary>
        [XmlIgnore]
        public TemplateTypes Type;

        /// <summary>
        /// xml file for this template
        /// </summary>
        [XmlIgnore]
        public string XmlFileName { get; set; }

        /// <summary>
        /// Layout MBX
        /// </summary>
        [XmlElement(@"FileName")]
        public string FileName { get; set; }

        /// <summary>
        /// Display name of the template
        /// </summary>
        [XmlElement(@"TemplateName")]
        public string TemplateName { get; set; }

        /// <summary>
        /// Display description
        /// </summary>
        [XmlElement(@"TemplateDescription")]
        public string TemplateDescription { get; set; }

        /// <summary>
        /// thumbmail path
        /// </summary>
        [XmlElement(@"ThumbnailPath")]
        public string ThumbnailPath { get; set; }

        /// <summary>
        /// Thumbnail folder for the template thumbnail files
        /// </summary>
        [XmlElement(@"TemplateFolderPath")]
        public string TemplateFolderPath { get; set; }
    }
}
