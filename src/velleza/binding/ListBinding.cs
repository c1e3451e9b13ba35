using System.Collections;
using System.Collections.Generic;

namespace velleza.binding {
    public class ListBinding : Binding {

        public static int Index;
        public static int Count;
        public static object Iterator;

        public Sprite2D Container;
        public string XmlPath;

        private List<Sprite2D> rows = new List<Sprite2D>();

        public ListBinding() {
        }

        public ListBinding(string tags) : base(null, tags?.Split(',')) {
        }

        protected override void Changed() {
            foreach(Sprite2D row in rows) {
                row.RemoveSelf();
            }
            rows.Clear();
            if(Container != null && XmlPath != null) {
                List<object> items = new List<object>();
                List<string> keys = new List<string>();
                IDictionary map = Value as IDictionary;
                if(map != null) {
                    foreach(DictionaryEntry e in map) {
                        keys.Add(e.Key.ToString());
                        items.Add(e.Value);
                    }
                }else if(Value is IEnumerable && !(Value is string)) {
                    foreach(object item in (IEnumerable)Value) {
                        items.Add(item);
                    }
                }
                for(int i = 0; i < items.Count; i++) {
                    Index = i;
                    Count = items.Count;
                    Iterator = items[i];
                    if(map != null) {
                        Script.KeyStack.Add(keys[i]);
                    }
                    Sprite2D row;
                    try {
                        row = XmlLoader.loadFromAsset(XmlPath, Iterator, Container);
                    }finally {
                        if(map != null) {
                            Script.KeyStack.RemoveAt(Script.KeyStack.Count - 1);
                        }
                    }
                    if(row != null) {
                        rows.Add(row);
                    }
                }
            }
            base.Changed();
        }
    }
}
