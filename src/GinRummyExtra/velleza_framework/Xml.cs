using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace velleza {
    public class Xml {
        public enum NodeType { Element, PCData, CData, Comment, DocType, ProcessingInstruction, Document }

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
                        var n = new Xml { parent = current, nodeName = r.Name, nodeValue = r.Value };
                        switch (r.NodeType) {
                            case XmlNodeType.Element:
                                n.nodeValue = null;
                                var empty = r.IsEmptyElement;
                                while (r.MoveToNextAttribute()) n._attributes.Add(new KeyValuePair<string, string>(r.Name, r.Value));
                                current.children.Add(n);
                                if (!empty) current = n;
                                continue;
                            case XmlNodeType.EndElement:
                                current = current.parent;
                                continue;
                            case XmlNodeType.Text:
                            case XmlNodeType.Whitespace:
                            case XmlNodeType.SignificantWhitespace:
                                n.nodeType = NodeType.PCData;
                                break;
                            case XmlNodeType.CDATA: n.nodeType = NodeType.CData; break;
                            case XmlNodeType.Comment: n.nodeType = NodeType.Comment; break;
                            case XmlNodeType.DocumentType: n.nodeType = NodeType.DocType; break;
                            case XmlNodeType.ProcessingInstruction:
                            case XmlNodeType.XmlDeclaration: n.nodeType = NodeType.ProcessingInstruction; break;
                            default: continue;
                        }
                        n.nodeName = null;
                        current.children.Add(n);
                    }
                }
            } catch (XmlException) {
                return null;
            }
            return doc;
        }
    }
}
