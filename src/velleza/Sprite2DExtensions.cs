/*
 * Expresses another sprite's position, plus an optional offset, in the calling sprite's coordinate
 * system; the tag overload uses the first sprite found by a recursive tag search.
 */
using System;

namespace velleza
{
    public static class Sprite2DExtensions
    {
        public static Vec2 GetPosition(this Sprite2D thiz, Sprite2D target, float offSetX = 0f, float offSetY = 0f)
        {
            var pos = target.Parent.ToCoordinateSystem(thiz, target.X + offSetX, target.Y + offSetY);
            return new Vec2(pos.x, pos.y);
        }
        public static Vec2 GetPosition(this Sprite2D thiz, string tag)
        {
            var sprites = Stage2D.I.GetChildByTagRecursive(tag);
            // With no sprite carrying the tag, the result is (0,0) and no exception is thrown.
            if (sprites.Count <= 0)
                return new Vec2(0, 0);
            return GetPosition(thiz, sprites[0]);
        }
    }
}
