using System;
using System.IO;
using System.Xml.Serialization;

namespace Cylerio.Support
{
    /// <summary>
    /// Notify the user of newer updates to be downloaded. (XML Serializable)
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(Version))]
    public class Update
    {
        /// <summary>
        /// The Date this update is released
        /// </summary>
        public DateTime ReleaseDate { get; set; }

        /// <summary>
        /// The version number of the update.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Release Notes
        /// </summary>
        public string ReleaseNotes { get; set; }

        /// <summary>
        /// The Download URL.
        /// </summary>
        public string URL { get; set; }

        public static Update Deserialize(Stream s)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Update));
            return (Update)serializer.Deserialize(s);
        }

        public void Serialize(Stream s)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Update));
            serializer.Serialize(s, this);
        }
    }
}
