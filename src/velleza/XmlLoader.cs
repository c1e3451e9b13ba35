using velleza.behaviour;
using velleza.binding;
using velleza.tween;
using velleza.util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

// builds sprites, behaviours and animations from xml layouts
namespace velleza {
    public static class XmlLoader {
        public static int Loading = 0;
        public static Map<string, Xml> XMLCACHE = new Map<string, Xml>();
        private static List<string> SearchPath = new List<string> { "velleza", "velleza.layout" };
        private static Map<string, Type> TYPES = new Map<string, Type>();

        public static void setSearchPath(params string[] namespaces) {
            SearchPath = new List<string>(namespaces) { "velleza", "velleza.layout" };
            TYPES.Clear();
        }

        // load a layout from the assets; ctx is the data context of the root, parent receives the root before it is built
        public static Sprite2D loadFromAsset(string path, object ctx = null, Sprite2D parent = null) {
            Xml xml = XMLCACHE[path];
            if (xml == null) {
                xml = Asset.Load<Xml>(path);
                if (xml == null)
                    return null;
                XMLCACHE[path] = xml;
            }
            return load(xml, ctx, parent);
        }

        public static T loadFromAsset<T>(string path, object ctx) where T : Sprite2D {
            return loadFromAsset(path, ctx) as T;
        }

        public static Sprite2D loadFromString(string xml) {
            Xml doc = Xml.Parse(xml, false);
            return doc == null ? null : load(doc, null, null);
        }

        private static Sprite2D load(Xml doc, object ctx, Sprite2D parent) {
            Xml node = doc.children.Find(x => x.nodeType == Xml.NodeType.Element);
            if (node == null)
                return null;
            Loading++;
            try {
                Sprite2D root = Activator.CreateInstance(Resolve(node.nodeName)) as Sprite2D;
                if (ctx != null)
                    Binding.SetContext(root, ctx);
                parent?.AddChild(root);
                Build(node, root);
                return root;
            } finally {
                Loading--;
            }
        }

        private static Type Resolve(string name) {
            Type type = TYPES[name];
            if (type == null) {
                Assembly asm = typeof(XmlLoader).Assembly;
                for (int i = 0; type == null && i < SearchPath.Count; i++)
                    type = asm.GetType(SearchPath[i] + "." + name);
                if (type == null)
                    throw new Exception("XmlLoader: unknown element " + name);
                TYPES[name] = type;
            }
            return type;
        }

        // sprite is already linked to its parent, so its context and the contexts above it can be found
        private static void Build(Xml node, Sprite2D sprite) {
            object ctx = Binding.FindContext(sprite);
            SetAttributes(node, sprite, ctx, sprite);
            if (sprite.Name != null)
                Inject(sprite);
            foreach (Xml child in node.children) {
                if (child.nodeType != Xml.NodeType.Element)
                    continue;
                object obj = Activator.CreateInstance(Resolve(child.nodeName));
                if (obj is Animation) {
                    BuildAnimation(child, (Animation)obj, sprite, ctx);
                } else if (obj is Behaviour) {
                    SetAttributes(child, obj, ctx, sprite);
                    sprite.AddBehaviour((Behaviour)obj);
                } else {
                    sprite.AddChild((Sprite2D)obj);
                    Build(child, (Sprite2D)obj);
                }
            }
        }

        // a named sprite goes into the same-named field or property of the nearest context that has one
        private static void Inject(Sprite2D sprite) {
            for (object c = Binding.FindContext(sprite.Parent); c != null; c = c is Sprite2D ? Binding.FindContext(((Sprite2D)c).Parent) : null) {
                Type type = Reflect.TypeOf(c, sprite.Name);
                if (type != null && type.IsInstanceOfType(sprite)) {
                    Reflect.Set(c, sprite.Name, sprite);
                    return;
                }
            }
        }

        private static void BuildAnimation(Xml node, Animation anim, Sprite2D host, object ctx) {
            SetAttributes(node, anim, ctx, host);
            foreach (Xml tn in node.children) {
                if (tn.nodeType != Xml.NodeType.Element)
                    continue;
                if (tn.nodeName == "Call") {
                    anim.Call(tn["Time"].ToFloat(), (Action)Handler(typeof(Action), Script.compile(tn["Callback"]), anim, ctx, host));
                    continue;
                }
                MethodInfo factory = typeof(Animation).GetMethod(tn.nodeName, Type.EmptyTypes);
                if (factory == null || factory.ReturnType != typeof(Timeline))
                    throw new Exception("XmlLoader: unknown timeline " + tn.nodeName);
                Timeline tl = (Timeline)factory.Invoke(anim, null);
                foreach (Xml k in tn.children) {
                    if (k.nodeType == Xml.NodeType.Element)
                        tl.Key2(k["Time"].ToFloat(), k["X"].ToFloat(), k["Y"].ToFloat(), Ease.Get(k["Ease"]));
                }
            }
            if (anim.OnShow)
                host.ShowAnimation = anim;
            if (anim.Name != null && host is UISprite)
                ((UISprite)host).AddAnimation(anim);
        }

        private static void SetAttributes(Xml node, object target, object ctx, Sprite2D host) {
            foreach (string name in node.attributes())
                SetAttribute(target, name, node[name], ctx, host);
        }

        // plain values are converted to the member's type; {...} values are scripts, re-applied when a Binding they read changes
        private static void SetAttribute(object target, string name, string value, object ctx, Sprite2D host) {
            Type type = Reflect.TypeOf(target, name);
            if (type == typeof(Action<Sprite2D>) || type == typeof(Action)) {
                Reflect.Set(target, name, Handler(type, Script.compile(value), target, ctx, host));
                return;
            }
            if (!value.TrimStart().StartsWith("{")) {
                Assign(target, name, value);
                return;
            }
            Script script = Script.compile(value);
            Assign(target, name, Run(script, ctx, target, null));
            WeakReference wt = new WeakReference(target);
            WeakReference wc = new WeakReference(ctx);
            Func<bool> apply = delegate {
                object t = wt.Target;
                if (t == null || (t is Sprite2D && ((Sprite2D)t).IsDisposed) || (t is Behaviour && ((Behaviour)t).parent == null))
                    return false;
                Assign(t, name, Run(script, wc.Target, t, null));
                return true;
            };
            foreach (string b in script.bindings) {
                Binding binding = new VariableExpr(b).eval(ctx, false) as Binding;
                binding?.Listeners.Add(apply);
            }
        }

        private static void Assign(object target, string name, object value) {
            if (Reflect.Set(target, name, value))
                return;
            MethodInfo m = target.GetType().GetMethods().FirstOrDefault(x => x.Name == name && x.GetParameters().Length == 1);
            if (m == null)
                throw new Exception("XmlLoader: " + target.GetType().Name + " has no " + name);
            m.Invoke(target, new object[] { Reflect.ToType(m.GetParameters()[0].ParameterType, value) });
        }

        private static object Handler(Type type, Script script, object self, object ctx, Sprite2D host) {
            if (type == typeof(Action))
                return (Action)(() => Run(script, ctx, self, host));
            return (Action<Sprite2D>)(s => Run(script, ctx, self, s));
        }

        private static object Run(Script script, object ctx, object self, Sprite2D sender) {
            object last = Binding.Self;
            Binding.Self = self;
            try {
                return script?.eval(ctx, null, sender);
            } finally {
                Binding.Self = last;
            }
        }

        // a small html subset (text, b/strong, i/em, font color/face/size, br, img src) as Labels and Images in a flow layout
        public static void parseHtml(Xml xml, Sprite2D parent, Font font, uint color, bool bold, bool italic, float size, float kerning, int hAlign, int vAlign) {
            float sz = size > 0 ? size : font != null ? font.size : 0;
            foreach (Xml n in xml.children) {
                if (n.nodeType == Xml.NodeType.PCData) {
                    Font f = (bold ? Font.getBest("bold", sz) : null) ?? font;
                    foreach (string word in n.nodeValue.Split(new char[] { ' ', '\n', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries)) {
                        parent.AddChild(new Label {
                            Face = f != null ? f.id : "default", Size = sz, Color = color, Kerning = kerning, HAlign = hAlign, VAlign = vAlign,
                            SkewX = italic ? -10 : 0, Text = word, FlowSpacing = f != null ? (int)(f.spaceWidth * f.GetScaleForSize(sz)) : 0
                        });
                    }
                } else if (n.nodeType == Xml.NodeType.Element) {
                    string tag = n.nodeName.ToLower();
                    if (tag == "br") {
                        UISprite ui = parent as UISprite;
                        parent.AddChild(new UISprite { Width = ui == null ? 0 : ui.MaxWidth > 0 ? ui.MaxWidth : ui.Width });
                    } else if (tag == "img") {
                        parent.AddChild(new Image { Src = n["src"] });
                    } else {
                        parseHtml(n, parent, n["face"] != null ? Font.getBest(n["face"], sz) ?? font : font, n["color"] != null ? Parser.parseColor(n["color"]) : color,
                            bold || tag == "b" || tag == "strong", italic || tag == "i" || tag == "em", n["size"] != null ? n["size"].ToFloat() : size, kerning, hAlign, vAlign);
                    }
                }
            }
        }
    }
}
