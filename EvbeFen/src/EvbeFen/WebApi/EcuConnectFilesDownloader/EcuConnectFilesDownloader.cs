/*
 * Describes the shape that XmlSerializer maps a file list onto: a root holding repeated file
 * entries, each with an id attribute and child elements.
 */
using System;
using System.Xml.Serialization;


namespace EvbeFen.WebApi.EcuConnectFilesDownloader
{
    [XmlRootAttribute("EcuConnectFiles")]
    public class EcuConnectFilesList
    {
        /// <summary>
        /// Putting XmlElement on an array makes each entry a direct EcuConnectFile child of the
        /// root, with no wrapper element around them.
        /// </summary>
        [XmlElementAttribute("EcuConnectFile")]
        public EcuConnectFileInfo[] Items { get; set; } = new EcuConnectFileInfo[] { };
    }


    public class EcuConnectFileInfo
    {
        [XmlAttributeAttribute("id")]
        public UInt32 Id { get; set; }

        public string FileName { get; set; }

        public string FilePath { get; set; }

        public int FileSize { get; set; }

        public DateTime LastModifiedDate { get; set; }

        public string Sha256Hash { get; set; }
    }
}
