using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace velleza.binding {
    public interface IBindingContext {
    }

    public class Binding {

        private static Map<string, List<WeakReference<Binding>>> TAGS = new Map<string, List<WeakReference<Binding>>>();
        private static ConditionalWeakTable<Sprite2D, object> CONTEXTS = new ConditionalWeakTable<Sprite2D, object>();

        public static object Self;

        public Func<Sprite2D, object, object, bool> OnChange;

        internal List<Func<bool>> Listeners = new List<Func<bool>>();

        private object value;

        public Binding(object value = null) {
            this.value = value;
        }

        public Binding(object value, string tag) : this(value, new string[] { tag }) {
        }

        public Binding(object value, string[] tags) {
            this.value = value;
            if(tags != null) {
                foreach(string tag in tags) {
                    if(TAGS[tag] == null) {
                        TAGS[tag] = new List<WeakReference<Binding>>();
                    }
                    TAGS[tag].Add(new WeakReference<Binding>(this));
                }
            }
        }

        public object Value {
            get { return value; }
            set { Set(value, null); }
        }

        private void Set(object value, Sprite2D sender) {
            object old = this.value;
            this.value = value;
            if(OnChange != null && !OnChange(sender, value, old)) {
                return;
            }
            Changed();
        }

        protected virtual void Changed() {
            foreach(Func<bool> listener in Listeners.ToArray()) {
                if(!listener()) {
                    Listeners.Remove(listener);
                }
            }
        }

        public static void DispatchByTag(string tag, object value = null, Sprite2D sender = null) {
            List<WeakReference<Binding>> list = TAGS[tag];
            if(list == null) {
                return;
            }
            foreach(WeakReference<Binding> w in list.ToArray()) {
                if(w.TryGetTarget(out Binding b)) {
                    b.Set(value, sender);
                }else {
                    list.Remove(w);
                }
            }
        }

        internal static void SetContext(Sprite2D sprite, object ctx) {
            CONTEXTS.AddOrUpdate(sprite, ctx);
        }

        public static object FindContext(Sprite2D sprite) {
            for(; sprite != null; sprite = sprite.Parent) {
                if(CONTEXTS.TryGetValue(sprite, out object ctx)) {
                    return ctx;
                }
                if(sprite is IBindingContext) {
                    return sprite;
                }
            }
            return null;
        }
    }
}
