using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace velleza {
    public class Xml {
        public enum NodeType { Element, PCData, Document }

        public NodeType nodeType;
        public string nodeName;
        public string nodeValue;
        private Xml parent;
        public List<Xml> children = new List<Xml>();
        private List<KeyValuePair<string, string>> _attributes = new List<KeyValuePair<string, string>>();

        public string this[string name] {
            get {
                foreach (var a in _attributes) {
                    if (a.Key == name) return a.Value;
                }
                return null;
            }
        }

        public IEnumerable<string> attributes() {
            foreach (var a in _attributes) yield return a.Key;
        }

        public static Xml Parse(string text, bool strict) {
            var doc = new Xml { nodeType = NodeType.Document };
            var settings = new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment, DtdProcessing = DtdProcessing.Ignore, CheckCharacters = strict };
            try {
                using (var r = XmlReader.Create(new StringReader(text), settings)) {
                    var current = doc;
                    while (r.Read()) {
                        if (r.NodeType == XmlNodeType.EndElement) {
                            current = current.parent;
                        } else if (r.NodeType == XmlNodeType.Text || r.NodeType == XmlNodeType.CDATA) {
                            current.children.Add(new Xml { nodeType = NodeType.PCData, nodeValue = r.Value });
                        } else if (r.NodeType == XmlNodeType.Element) {
                            var n = new Xml { parent = current, nodeName = r.Name };
                            var empty = r.IsEmptyElement;
                            while (r.MoveToNextAttribute()) n._attributes.Add(new KeyValuePair<string, string>(r.Name, r.Value));
                            current.children.Add(n);
                            if (!empty) current = n;
                        }
                    }
                }
            } catch (XmlException) {
                return null;
            }
            return doc;
        }
    }
}
