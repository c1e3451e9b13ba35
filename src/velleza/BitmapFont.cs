/*
 * Loads bitmap fonts from JSON metadata and keeps them in the shared font cache by id. load reads
 * the metrics and builds a glyph map whose textures are fetched from Texture2D by prefix plus
 * character code. getScaled derives a resized copy that shares the texture. registerFontGroup
 * registers several fonts under one group id, ordered largest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace velleza {
    class BitmapFont : Font {

        public static BitmapFont register(string id, BitmapFont clone = null) {
            // Without a supplied font the metadata is read from font/<id>.json; registering an id
            // that is already cached replaces the font.
            if (clone == null)
                clone = new BitmapFont().load(Json.parse<Dynamic>(Asset.Load<string>("font/" + id + ".json")));
            fontCache[id] = clone;
            return clone;
        }

        public static void registerFromMemory(string id, Dynamic font) {
            var clone = new BitmapFont();
            clone.load(font);
            fontCache[id] = clone;
        }

        public static void registerFontGroup(string id, string[] fonts) {
            List<Font> entries = new List<Font>();
            foreach (string fontName in fonts) {
                BitmapFont registered = BitmapFont.register(fontName);
                if (registered != null)
                    entries.Add(registered);
            }
            // from biggest to lowest size
            entries.Sort((o1, o2) => {
                // The size difference is truncated to int, so sizes less than 1 apart compare as
                // equal.
                return (int)(o2.size - o1.size);
            });
            // An empty group is not stored.
            if (entries.Count > 0)
                groupMap[id] = entries;
        }


        public override float GetScaleForSize(float size) {
            // Example: a size-32 font asked for size 24 gives 0.75; zero or negative sizes give 1.
            if (size > 0)
                return size / this.size;
            return 1;
        }

        public BitmapFont load(Dynamic metaData) {
            glyphMap = new Map<int, Glyph>();

            size = metaData.ToInt("size");
            lineHeight = metaData.ToInt("lineHeight"); ;
            spaceWidth = metaData.ToInt("spaceWidth");
            lineStep = metaData.ToInt("lineStep");
            ascent = metaData.ToInt("ascent");

            // A lineStep of 0 or less falls back to lineHeight.
            if (lineStep <= 0) {
                // force line step to be line height
                lineStep = lineHeight;
            }

            string prefix = metaData.ToString("prefix");
            foreach (var item in metaData.ToList<Dynamic>("chars")) {
                int code = item.ToInt("code");
                Texture2D tex = Texture2D.get(prefix + code.ToString());
                // Characters whose texture is not found are left out of the glyph map.
                if (tex != null) {
                    glyphMap[code] = new Glyph(tex, tex.drawX + tex.drawWidth, item.ToInt("advance"), code);
                    // The first valid texture handle becomes the font's texture and is marked
                    // uncollectible below.
                    if (texture == null && tex.handle!=null && tex.handle.Valid) {
                        texture = tex.handle;
                    }
                }
            }
            if (texture != null)
                Texture2D.SetUnCollectible(texture);


            return this;
        }

        public BitmapFont getScaled(float size) {
            float factor = size / this.size;
            BitmapFont cloned = new BitmapFont();
            cloned.glyphMap = new Map<int, Glyph>();
            foreach (var glyph in this.glyphMap.Values) {
                cloned.glyphMap[glyph.code] = glyph.getScaled(factor);
            }
            cloned.size = size;
            // Metrics are rounded after scaling; example: lineHeight 40 on a size-32 font scaled
            // to 16 becomes 20.
            cloned.lineHeight = (int)Math.Round(this.lineHeight * factor);
            cloned.spaceWidth = (int)Math.Round(this.spaceWidth * factor);
            cloned.lineStep = (int)Math.Round(this.lineStep * factor);
            cloned.ascent = (int)Math.Round(this.ascent * factor);
            cloned.texture = this.texture;
            return cloned;
        }


    }

}
