/*
 * Holds a settable XmlReader property and nothing else.
 */
using System.Xml;

namespace TallaNix.Data {
    public class ConfReaderSettings {
        public XmlReader XmlReader { get; set; }
    }
}
