/*
 * Builds rich text by parsing an HTML string into child sprites of a flow layout. Setting Text to
 * a new value removes the old children except the background. It then picks a font from Face and
 * Size, or the default font, and passes the parsed markup and the label's Color to
 * XmlLoader.parseHtml. Append adds more markup with the default font without clearing.
 */
using System;
using velleza.geom;
using velleza.layout;

namespace velleza
{
    public class HtmlLabel : FlowLayout
    {
        public Font Font;

        private string _Face;
        public string Face {
            get {
                return _Face;
            }
            set {
                // Face and Size only store their value; they take effect on the next Text change.
                if (value != _Face) {
                    _Face = value;
                }
            }
        }

        private float _Size;
        public float Size {
            get {
                return _Size;
            }
            set {
                if (value != _Size) {
                    _Size = value;
                }
            }
        }

        private string _Text;
        public string Text {
            get {
                return _Text;
            }
            set {
                if (value != _Text) {
                    Clear();
                    // Parse errors are swallowed, and _Text is still stored afterwards, so
                    // assigning the same failing string again is a no-op.
                    try {
                        Font font = null;
                        if (_Face != null) {
                            font = Font.getBest(_Face, _Size);
                        }
                        if (font == null) {
                            font = Font.getDefaultFont();
                        }
                        XmlLoader.parseHtml(Xml.Parse(value, false), this, font, Color, false, false, 0f, 0f, 0, 0);
                     } catch (Exception e) {
                     }
                    _Text = value;
                }
            }
        }

        public void Clear() {
            Sprite2D child = FirstChild;
            while (child != null) {
                // Next is read before the child is removed so the walk can continue past the
                // detached child.
                Sprite2D next = child.Next;
                if (child != Background) {
                    RemoveChild(child, false);
                }
                child = next;
            }
            MarkContentInvalid();
        }

        public void Append(string html) {
            try {
                // Append always uses the default font, whatever Face and Size hold.
                XmlLoader.parseHtml(Xml.Parse(html, false), this, Font.getDefaultFont(), Color, false, false, 0f, 0f, 0, 0);
                MarkContentInvalid();
            } catch (Exception e) {
            }
        }
    }
}
