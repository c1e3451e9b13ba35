using System;

namespace velleza.layout {
  
  public class FlowLayout:Group2D {
    public Sprite2D Background;
    public override void RebuildContent() {
      float maxWidth=MaxWidth>0 ? MaxWidth : Width;
      float x=0,y=0,lineHeight=0,contentWidth=0;
      for(var sprite=FirstChild;sprite!=null;sprite=sprite.Next) {
        UISprite uisprite=sprite as UISprite;
        if(uisprite!=null && uisprite.Hidden) continue;
        sprite.InvalidateContentIfRequired();
        float naturalWidth=sprite.GetNaturalWidth()*Math.Abs(sprite._ScaleX);
        float naturalHeight=sprite.GetNaturalHeight()*Math.Abs(sprite._ScaleY);
        if(maxWidth>0 && x>0 && x+naturalWidth>maxWidth) {
          x=0; y+=lineHeight; lineHeight=0;
        }
        sprite.X=x+sprite.PivotX*naturalWidth;
        sprite.Y=y+sprite.PivotY*naturalHeight;
        contentWidth=Math.Max(contentWidth,x+naturalWidth);
        x+=naturalWidth+sprite.FlowSpacing;
        lineHeight=Math.Max(lineHeight,naturalHeight);
      }
      ContentWidth=contentWidth;
      ContentHeight=y+lineHeight;
    }
  }
  
}
