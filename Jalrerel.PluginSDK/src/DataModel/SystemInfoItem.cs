using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using NETXPF.Library;
using System.Runtime.Serialization;
using System.Xml.Schema;
using System.Xml;

namespace Jalrerel.PluginSDK.DataModel
{
    #region Serializable system information items

    /// <summary>
    /// Defines an item in which system information is stored.
    /// Filling this item object will allow renderers to draw the systems information based on the
    /// priority given. Lower priority values are printed first (first top-most in lists).
    /// </summary>
    [Serializable]
    public class SystemInfoItem
    {
        /// <summary>
        /// Category name for summary items.
        /// </summary>
        public const string SystemSummaryCategory = "System Summary";

        /// <summary>
        /// Priority for displaying item. Lower priority values are printed at top (i.e. system name is 0).
        /// </summary>
        public int Priority { get; set; }

        /// <summary>
        /// Header of the information. For instance Model Number.
        /// </summary>
        public string Header { get; set; }

        /// <summary>
        /// Value corresponding to header. For instance Dell OptiPlex GX280
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// If system information is retrieved more than once, previous item should be found and this instance identifier
        /// updated to one higher. Otherwise, this value will be 0 as usual. This is to avoid duplicate values in dictionaries...
        /// </summary>
        public int Instance { get; set; }

        /// <summary>
        /// Category that the system information belongs to. See below for description of a few example categories.
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// Higher level category, such as "Block Devices", "Network", etc.
        /// </summary>
        public string Topic { get; set; }

        /*
         *  - For system name, category and topics are null, though priority = 0. 
         *  - For resolution of monitor, priority is 1 (based on operating system prio).
         *  - Case description, header = device name, value = resolution string, priority = 1
         *  - Hard drive, header = name, value = size
         */
    }

    /// <summary>
    /// Serializable record of one result line. Value is numeric and Unit labels it.
    /// </summary>
    [Serializable]
    public class Result
    {
        public bool IsRoot { get; set; }
        public string Header { get; set; }
        public string Unit { get; set; }
        public double Value { get; set; }
        public string Description { get; set; }

        public Result()
        {
        }

        #endregion
    }

    #region Serializable Dictionary

    /// <summary>
    /// Dictionary that is Serializable, returned from various plugins when retrieving
    /// system state into a baseline.
    /// </summary>
    [Serializable]
    [XmlRoot("dictionary")]
    public class SystemInfoDictionary : Dictionary<string, string>, IXmlSerializable
    {
        public SystemInfoDictionary() : base() { }

        /// <summary>
        /// Dictionary implements ISerializable, so a derived type needs this constructor to be
        /// restored by binary deserialization.
        /// </summary>
        public SystemInfoDictionary(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public XmlSchema GetSchema()
        {
            // Returning null is the expected IXmlSerializable convention.
            return (null);
        }

        public void ReadXml(XmlReader reader)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(string));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(string));

            // Must be read before Read(). An empty <dictionary/> has no end element, so the code
            // returns early and never calls ReadEndElement.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();

            if (wasEmpty)
                return;

            while (reader.NodeType != XmlNodeType.EndElement)
            {
                // Expects item elements that each hold a key element and a value element, and each
                // of those wraps a serialized string.
                reader.ReadStartElement("item");

                reader.ReadStartElement("key");
                string key = (string)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("value");
                string value = (string)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                // A key that appears twice in the XML makes Add throw.
                this.Add(key, value);

                // for our reading, the outer element is read and the content accessed
                // need to read the outside of this item....
                reader.ReadEndElement();
                // Skips whitespace so the loop test sees either the next item or the dictionary's
                // end element.
                reader.MoveToContent();
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// Serializes the plugins value to an xml stream.
        /// </summary>
        /// <param name="writer">The writer to serialize the keys and values to.</param>
        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(string));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(string));

            // No root element is written here, because the XmlSerializer calling WriteXml writes
            // it. The layout matches what ReadXml expects.
            foreach (string key in this.Keys)
            {
                writer.WriteStartElement("item");
                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();
                writer.WriteStartElement("value");
                string value = this[key];
                valueSerializer.Serialize(writer, value);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Builds a unique key from given header, topic and category...
        /// </summary>
        /// <param name="topic"></param>
        /// <param name="category"></param>
        /// <param name="header"></param>
        /// <returns></returns>
        public static String BuildKey(String topic, String category, String header)
        {
            // BuildKey("Network", "Adapters", "Speed") gives "Network_Adapters_Speed". A null part
            // becomes empty, so (null, null, "Name") gives "__Name".
            return topic + "_" + category + "_" + header;
        }
    }

    #endregion
}
