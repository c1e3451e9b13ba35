/*
 * Container sprites that arrange their children. Group2D holds alignment, padding and
 * screen-stretch settings, and each change to them or to the child list calls MarkContentInvalid;
 * RebuildContent in each subclass runs DoLayout with the current size to place children by scaled
 * natural size, pivot and margin. HGroup and VGroup stack children along one axis, can hand
 * leftover space to zero-sized children and then shift everything for alignment; LayoutUtil stacks
 * the same way without stretching or a background and returns the measured size; Grid wraps after
 * a fixed or computed column or row count. With Batch set, drawing visits the subtree once and
 * renders it in four passes ordered by BatchOrder.
 */
using System;
using velleza.geom;
using velleza.layout;
using AlignEnum = velleza.UISprite.AlignEnum;

namespace velleza.layout {
  
  public class Group2D:UISprite {
    internal AlignEnum _Align,_VAlign,_HAlign;
    internal float _paddingTop,_paddingRight,_paddingBottom,_paddingLeft;
    public AlignEnum Align {
      get {return _Align;}
      // Setters invalidate only on a real change, so assigning the current value again does not
      // mark the content for another layout.
      set {
        if(value!=_Align) {
          _Align=value;
          MarkContentInvalid();
        }
      }
    }
    //垂直对齐
    public AlignEnum VAlign {
      get {return _VAlign;}
      set {
        if(value!=_VAlign) {
          _VAlign=value;
          MarkContentInvalid();
        }
      }
    }
    //水平对齐
    public AlignEnum HAlign {
      get {return _HAlign;}
      set {
        if(value!=_HAlign) {
          _HAlign=value;
          MarkContentInvalid();
        }
      }
    }
    
    //Padding:"上 右 下 左",margin auto
    public string Padding {
      // Takes space-separated values in top, right, bottom, left order, each parsed with ToInt.
      // One value sets all four sides; two or three values set only the sides they reach and keep
      // the earlier values of the rest, e.g. "4 8" sets only top 4 and right 8. Null or empty sets
      // all four to zero.
      set {
        if(value==null || value=="") _paddingBottom=_paddingLeft=_paddingRight=_paddingTop=0;
        else {
          string[] ps=value.Split(' ');
          if(ps.Length>0) _paddingTop=ps[0].ToInt();
          if(ps.Length>1) _paddingRight=ps[1].ToInt();
          if(ps.Length>2) _paddingBottom=ps[2].ToInt();
          if(ps.Length>3) _paddingLeft=ps[3].ToInt();
          if(ps.Length==1) _paddingBottom=_paddingLeft=_paddingRight=_paddingTop;
        }
        MarkContentInvalid();
      }
    }
    
    //Modified Family
    public override void AddChild(Sprite2D child) {
      // Adding or removing a child changes what the layout pass places, so the content is marked
      // invalid after the base call.
      base.AddChild(child);
      MarkContentInvalid();
    }
    public override void RemoveChild(Sprite2D child,bool afterAnimation=false) {
      base.RemoveChild(child,afterAnimation);
      MarkContentInvalid();
    }
    public override void RemoveChildNoDispose(Sprite2D child) {
      base.RemoveChildNoDispose(child);
      MarkContentInvalid();
    }
        
    //****Fullscreen
    internal bool _fullScreenDirty;
    private bool _FullScreen,_SafeScreen; //拉伸满全屏
    public bool FullScreen {
      get {return _FullScreen;}
      set {
        if(value!=_FullScreen) {
          _FullScreen=value;
          // The dirty flag lets updateStretch recompute the screen geometry only after one of the
          // two modes changes.
          _fullScreenDirty=true;
          MarkContentInvalid();
        }
      }
    }
    public bool SafeScreen { //拉伸满安专安全区
      get {return _SafeScreen;}
      set {
        if(value!=_SafeScreen) {
          _SafeScreen=value;
          _fullScreenDirty=true;
          MarkContentInvalid();
        }
      }
    }
    /// <summary>
    /// While FullScreen or SafeScreen is on, this replaces the normal stretch: the screen rectangle
    /// is converted into the parent's coordinates and becomes this group's Left, Top, Width and
    /// Height. In SafeScreen mode it is narrowed by the left and right safe insets. The work runs
    /// only while _fullScreenDirty is set, and it needs a Parent.
    /// </summary>
    internal override void updateStretch() {
      if(_FullScreen || _SafeScreen) {
        if(!_fullScreenDirty) return;
        int left=_SafeScreen ? velleza.Device.screenSafeLeft : 0;
        int right=velleza.Device.screenWidth;
        if(_SafeScreen) right-=velleza.Device.screenSafeRight;
        // The first converted point is copied into localL and localT before the second
        // GlobalToLocal call reuses P. The result therefore holds even if the call returns a
        // shared point.
        var P=Parent.GlobalToLocal(left,0);
        float localL=P.x,localT=P.y; P=Parent.GlobalToLocal(right,velleza.Device.screenHeight);
        Width=P.x-localL; Height=P.y-localT; Left=localL; Top=localT;
        _fullScreenDirty=false;
      }
      else base.updateStretch();
    }
    internal override void updateSnap() {
      // Snapping is skipped in screen-stretch mode, where position and size come only from
      // updateStretch.
      if(_FullScreen || _SafeScreen) return;
      base.updateSnap();
    }
    //////Batch 批量渲染
    public bool Batch;
    private Sprite2D[] BatchHead,BatchTail; //BatchOrder
    /// <summary>
    /// Walks the subtree depth first, parent before children. Each renderable sprite with positive
    /// world alpha is appended through BatchNext to the list of its BatchOrder bucket. A sprite
    /// that fails the test is skipped together with its whole subtree. A pending ShowAnimation is
    /// started once here (AnimationState goes from 0 to 1); if it is not visible on show, the
    /// sprite is hidden and its subtree is left out.
    /// </summary>
    private void BuildBatch(Sprite2D root) {
      if((root._flags & RENDERABLE)!=0 && root._worldAlpha>0) {
        if(root.ShowAnimation!=null && root.AnimationState==0) {
          root.ShowAnimation.Play(root);
          root.AnimationState=1;
          if(!root.ShowAnimation.VisibleOnShow) {
            root.Visible=false;
            return;
          }
        }
        // BatchOrder is clamped into the four buckets, e.g. -2 goes to 0 and 7 goes to 3.
        int i=(root.BatchOrder<0 ? 0 : root.BatchOrder>3 ? 3 : root.BatchOrder);
        if(BatchHead[i]==null) BatchHead[i]=BatchTail[i]=root;
        else {
          BatchTail[i].BatchNext=root;
          BatchTail[i]=root;
        }
        root.BatchNext=null;
        for(var o=root.FirstChild;o!=null;o=o.Next) BuildBatch(o);
      }
    }
    /// <summary>
    /// Bucket 0 is rendered completely, then buckets 1, 2 and 3, so a lower BatchOrder draws first
    /// wherever the sprite sits in the tree, while tree order is kept within a bucket. BuildBatch
    /// starts at this group, so the group itself lands in a bucket like its children.
    /// </summary>
    public override void DrawChildren() {
      if(!Batch) {
        base.DrawChildren();
        return;
      }
      if(BatchHead==null) { //每次清空
        BatchHead=new Sprite2D[4];
        BatchTail=new Sprite2D[4];
      }
      else BatchHead[0]=BatchHead[1]=BatchHead[2]=BatchHead[3]=BatchTail[0]=BatchTail[1]=BatchTail[2]=BatchTail[3]=null;
      
      BuildBatch(this);
      for(int i=0;i<4;i++) {
        // Heads, tails and BatchNext links are cleared during rendering, so the next frame builds
        // its lists from empty.
        var sprite=BatchHead[i]; BatchHead[i]=BatchTail[i]=null;
        while(sprite!=null) {
          Stage2D.I.RenderSprite(sprite);
          var next=sprite.BatchNext;
          sprite.BatchNext=null;
          sprite=next;
        }
      }
    }
    
  }
   
  public class HGroup:Group2D {
    public int Spacing;
    public bool StretchZero,Reverse;
    public bool HasBackground; 
    /// <summary>
    /// Sizes the background child to the group's natural size, puts it at the origin with Depth
    /// -1000 and marks the content invalid again.
    /// </summary>
    private void InvalidateBackground(UISprite bgSprite) {
      bgSprite.Width=GetNaturalWidth();
      bgSprite.Height=GetNaturalHeight();
      bgSprite.Left=bgSprite.Top=0;
      bgSprite.Depth=-1000;
      MarkContentInvalid();
    }
    public HGroup() {
      InteractiveChildren=true;
    }
    public override void RebuildContent() {
      DoLayout(Width,Height);
    }
    /// <summary>
    /// Children are placed left to right, or in reverse list order when Reverse is set. First each
    /// child is placed at its natural size. Next, zero-width children optionally stretch into
    /// leftover width. Then Align shifts children vertically and HAlign shifts them horizontally.
    /// Stretching and alignment use the stored _Width and _Height.
    /// </summary>
    internal void DoLayout(float targetWidth,float targetHeight) {
      var sprite=Reverse ? LastChild : FirstChild;
      float x=0,maxHeight=0;
      int zeroStretchCount=0;
      while(sprite!=null) {
        UISprite uisprite=sprite as UISprite;
        if(uisprite!=null && uisprite.Hidden) {
          sprite=Reverse ? sprite.Prev : sprite.Next;
          continue;
        }
        // With HasBackground the first child is the background and takes no slot. In forward order
        // it is stepped over; in Reverse order it is the last sprite reached, so the loop ends
        // there.
        if(HasBackground && sprite==FirstChild) {
          if(!Reverse) { sprite=sprite.Next; continue; }
          else break;
        }
        sprite.InvalidateContentIfRequired();
        int marginX=0,marginY=0;
        if(uisprite!=null) {
          marginX=uisprite._marginX;
          marginY=uisprite._marginY;
        }
        float naturalWidth=sprite.GetNaturalWidth()*System.Math.Abs(sprite._ScaleX);
        float naturalHeight=sprite.GetNaturalHeight()*System.Math.Abs(sprite._ScaleY);
        // A sprite flagged STRETCH_ZERO by an earlier stretch counts as zero width again, so it
        // keeps sharing the leftover space instead of keeping its stretched size.
        if(sprite.hasFlags(STRETCH_ZERO)) naturalWidth=0;
        // Adding PivotX times the width puts the sprite's left edge at x, e.g. a 40-wide sprite
        // with pivot 0.5 at x=100 gets X=120, plus its margin.
        sprite.X=x+sprite.PivotX*naturalWidth+marginX;
        sprite.Y=sprite.PivotY*naturalHeight+marginY;
        x+=naturalWidth+Spacing;
        maxHeight=Math.Max(naturalHeight,maxHeight);
        if(naturalWidth==0) zeroStretchCount++;
        sprite=Reverse ? sprite.Prev : sprite.Next;
      }
      // Leftover width is the group width minus the used width without the trailing Spacing, and
      // it is shared equally. Example: _Width 300, Spacing 10, children 100 and 0 wide: x ends at
      // 120, remainWidth = 300-110 = 190, so the second child becomes 190 wide and the row fills
      // 300. With nothing left over, zero-width children stay at 0.
      if(StretchZero && zeroStretchCount>0) {
        float remainWidth=_Width-(x-Spacing);
        if(remainWidth>0) {
          float stretchWidth=remainWidth/zeroStretchCount;
          sprite=Reverse ? LastChild : FirstChild;
          x=0;
          while(sprite!=null) {
            UISprite uisprite=sprite as UISprite;
            if(uisprite!=null && uisprite.Hidden || HasBackground && sprite==FirstChild) {
              sprite=Reverse ? sprite.Prev : sprite.Next;
              continue;
            }
            sprite.InvalidateContentIfRequired();
            int marginX=0,marginY=0;
            if(uisprite!=null) {
              marginX=uisprite._marginX;
              marginY=uisprite._marginY;
            }
            float naturalWidth=sprite.GetNaturalWidth()*System.Math.Abs(sprite._ScaleX);
            float naturalHeight=sprite.GetNaturalHeight()*System.Math.Abs(sprite._ScaleY);
            if(sprite.hasFlags(STRETCH_ZERO)) naturalWidth=0;
            if(naturalWidth==0) {
              // The flag lets later layouts recognise this sprite as stretchable even though its
              // Width is now non-zero.
              sprite.setFlags(STRETCH_ZERO);
              naturalWidth=stretchWidth;
              if(uisprite!=null) {
                uisprite.Width=naturalWidth;
                uisprite.InvalidateContent();
              }
            }
            sprite.X=x+sprite.PivotX*naturalWidth+marginX;
            sprite.Y=sprite.PivotY*naturalHeight+marginY;
            x+=naturalWidth+Spacing;
            maxHeight=Math.Max(naturalHeight,maxHeight);
            sprite=Reverse ? sprite.Prev : sprite.Next;
          }
        }
      } //move to center
      // Vertical alignment moves every child, hidden ones and the background included, within the
      // taller of the group and the row. With height 50 and a 20-high child, Center adds 15 and
      // Bottom adds 30.
      if(_Align==AlignEnum.Center || _Align==AlignEnum.Bottom) {
        sprite=Reverse ? LastChild : FirstChild;
        float realHeight=Mathf.Max(_Height,maxHeight);
        while(sprite!=null) {
          float naturalHeight=sprite.GetNaturalHeight()*Mathf.Abs(sprite._ScaleY);
          float t=realHeight-naturalHeight;
          if(_Align==AlignEnum.Center) t/=2;
          sprite.Y+=t;   
          sprite=Reverse ? sprite.Prev : sprite.Next;
        }
      }
      
      // The last item's Spacing is dropped; with no placed children x is 0, and the max keeps the
      // width from going negative.
      ContentWidth=Math.Max(0,x-Spacing);
      ContentHeight=maxHeight;
      
      // Every child gets the same shift, the free width or half of it, so walking in list order
      // regardless of Reverse gives the same result. A row wider than the group gives a negative
      // shift.
      if(_HAlign==AlignEnum.Center || _HAlign==AlignEnum.Right) {
        sprite=FirstChild;
        float realWidth=_Width;
        while(sprite!=null) {
          float naturalWidth=sprite.GetNaturalWidth()*Math.Abs(sprite._ScaleX);
          float t=realWidth-ContentWidth;
          if(_HAlign==AlignEnum.Center) t/=2;
          sprite.X+=t;   
          sprite=sprite.Next;
        }
      }
      if(HasBackground) InvalidateBackground(FirstChild as UISprite);
    }
  }
  
  public class VGroup:Group2D {
    public float Spacing=0;
    public bool Reverse;
    public bool StretchZero;
    public bool HasBackground;
    private void InvalidateBackground(UISprite bgSprite) {
      bgSprite.Width=GetNaturalWidth();
      bgSprite.Height=GetNaturalHeight();
      bgSprite.Left=bgSprite.Top=0;
      bgSprite.Depth=-1000;
      MarkContentInvalid();
    }
    public override void RebuildContent() {
      DoLayout(Width,Height);
    }
    /// <summary>
    /// Mirrors HGroup.DoLayout with the axes swapped. Children stack top to bottom, and StretchZero
    /// shares leftover height. Align shifts children horizontally within the wider of the group and
    /// the column, and VAlign shifts them all by the free height.
    /// </summary>
    internal void DoLayout(float targetWidth,float targetHeight) { //tartgetWidth未使用
      var sprite=Reverse ? LastChild : FirstChild;
      float y=0,maxWidth=0;
      int zeroStretchCount=0;
      while(sprite!=null) {
        UISprite uisprite=sprite as UISprite;
        if(uisprite!=null && uisprite.Hidden) {
          sprite=Reverse ? sprite.Prev : sprite.Next;
          continue;
        }
        if(HasBackground && sprite==FirstChild) {
          if(!Reverse) { sprite=sprite.Next; continue; }
          else break;
        }
        sprite.InvalidateContentIfRequired();
        int marginX=0,marginY=0;
        if(uisprite!=null) {
          marginX=uisprite._marginX;
          marginY=uisprite._marginY;
        }
        float naturalWidth=sprite.GetNaturalWidth()*Math.Abs(sprite._ScaleX);
        float naturalHeight=sprite.GetNaturalHeight()*Math.Abs(sprite._ScaleY);
        if(sprite.hasFlags(STRETCH_ZERO)) naturalHeight=0;
        sprite.X=sprite.PivotX*naturalWidth+marginX;
        sprite.Y=y+sprite.PivotY*naturalHeight+marginY;
        y+=naturalHeight+Spacing;
        maxWidth=Math.Max(maxWidth,naturalWidth);
        if(naturalHeight==0) zeroStretchCount++;
        sprite=Reverse ? sprite.Prev : sprite.Next;
      }
      if(StretchZero && zeroStretchCount>0) {
        // Example: _Height 200, Spacing 5, children 50, 0 and 0 high: y ends at 65, remainHeight =
        // 200-60 = 140, so each zero-height child gets 70 and the column fills 200.
        float remainHeight=_Height-(y-Spacing);
        if(remainHeight>0) {
          float stretchHeight=remainHeight/zeroStretchCount;
          sprite=Reverse ? LastChild : FirstChild;
          y=0;
          while(sprite!=null) {
            UISprite uisprite=sprite as UISprite;
            if(uisprite!=null && uisprite.Hidden || HasBackground && sprite==FirstChild) {
              sprite=Reverse ? sprite.Prev : sprite.Next;
              continue;
            }
            sprite.InvalidateContentIfRequired();
            int marginX=0,marginY=0;
            if(uisprite!=null) {
              marginX=uisprite._marginX;
              marginY=uisprite._marginY;
            }
            float naturalWidth=sprite.GetNaturalWidth()*Math.Abs(sprite._ScaleX);
            float naturalHeight=sprite.GetNaturalHeight()*Math.Abs(sprite._ScaleY);
            if(sprite.hasFlags(STRETCH_ZERO)) naturalHeight=0;
            if(naturalHeight==0) {
              sprite.setFlags(STRETCH_ZERO);
              naturalHeight=stretchHeight;
              if(uisprite!=null) {
                uisprite.Height=naturalHeight;
                uisprite.InvalidateContent();
              }
            }
            sprite.X=sprite.PivotX*naturalWidth+marginX;
            sprite.Y=y+sprite.PivotY*naturalHeight+marginY;
            y+=naturalHeight+Spacing;
            sprite=Reverse ? sprite.Prev : sprite.Next;
          }
        }
      }
      //move to center
      if(_Align==AlignEnum.Center || _Align==AlignEnum.Right) {
        // Align is horizontal here: Center adds half of realWidth minus the child's width, and
        // Right adds all of it.
        sprite=Reverse ? LastChild : FirstChild;
        float realWidth=Mathf.Max(maxWidth,_Width);
        while(sprite!=null) {
          float naturalWidth=sprite.GetNaturalWidth()*Math.Abs(sprite._ScaleX);
          float t=realWidth-naturalWidth;
          if(_Align==AlignEnum.Center) t/=2;
          sprite.X+=t;
          sprite=Reverse ? sprite.Prev : sprite.Next;
        }
      }
      
      ContentHeight=Math.Max(0,y-Spacing);
      ContentWidth=maxWidth;
      
      // Every child moves by the same amount, the free height or half of it, measured against
      // ContentHeight.
      if(_VAlign==AlignEnum.Center || _VAlign==AlignEnum.Bottom) {
        sprite=FirstChild;
        float realHeight=_Height;
        while(sprite!=null) {
          float naturalHeight=sprite.GetNaturalHeight()*Math.Abs(sprite._ScaleY);
          float t=realHeight-ContentHeight;
          if(_VAlign==AlignEnum.Center) t/=2;
          sprite.Y+=t;
          sprite=sprite.Next;
        }
      }
      
      if(HasBackground) InvalidateBackground(FirstChild as UISprite);
    }
    
  }
    
  //生成水平或垂直布局，返回所占宽度（高度）及布局内容的最大宽度（高度）
  public static class LayoutUtil {
   
    /// <summary>
    /// Stacks the sibling chain from firstChild top to bottom and returns (used height without the
    /// trailing spacing, widest child). For Center or Right, each child is shifted within the wider
    /// of width and the widest child. There is no stretching or background handling here.
    /// </summary>
    public static Vec2 VerticalLayout(float width,Sprite2D firstChild,float spacing,AlignEnum align) {
      var sprite=firstChild;
      float y=0,maxWidth=0;
      while(sprite!=null) {
        UISprite uisprite=sprite as UISprite;
        if(uisprite!=null && uisprite.Hidden) {
          sprite=sprite.Next;
          continue;
        }
        sprite.InvalidateContentIfRequired();
        int marginX=0,marginY=0;
        if(uisprite!=null) {
          marginX=uisprite._marginX;
          marginY=uisprite._marginY;
        }
        float naturalWidth=sprite.GetNaturalWidth()*Math.Abs(sprite._ScaleX);
        float naturalHeight=sprite.GetNaturalHeight()*Math.Abs(sprite._ScaleY);
        sprite.X=sprite.PivotX*naturalWidth+marginX;
        sprite.Y=y+sprite.PivotY*naturalHeight+marginY;
        y+=naturalHeight+spacing;
        maxWidth=Math.Max(maxWidth,naturalWidth);
        sprite=sprite.Next;
      }
      //Align
      if(align==AlignEnum.Center || align==AlignEnum.Right) {
        sprite=firstChild;
        float realWidth=Mathf.Max(maxWidth,width);
        while(sprite!=null) {
          float naturalWidth=sprite.GetNaturalWidth()*Math.Abs(sprite._ScaleX);
          float t=realWidth-naturalWidth;
          if(align==AlignEnum.Center) t/=2;
          sprite.X+=t;
          sprite=sprite.Next;
        }
      }
      return new Vec2(Math.Max(0,y-spacing),maxWidth);
    }
    
    /// <summary>
    /// Horizontal counterpart: it returns (used width, tallest child) and, for Center or Bottom,
    /// aligns within the taller of height and the tallest child.
    /// </summary>
    public static Vec2 HorizontalLayout(float height,Sprite2D firstChild,float spacing,AlignEnum align) {
      var sprite=firstChild;
      float x=0,maxHeight=0;
      while(sprite!=null) {
        UISprite uisprite=sprite as UISprite;
        if(uisprite!=null && uisprite.Hidden) {
          sprite=sprite.Next;
          continue;
        }
        sprite.InvalidateContentIfRequired();
        int marginX=0,marginY=0;
        if(uisprite!=null) {
          marginX=uisprite._marginX;
          marginY=uisprite._marginY;
        }
        float naturalWidth=sprite.GetNaturalWidth()*Mathf.Abs(sprite._ScaleX);
        float naturalHeight=sprite.GetNaturalHeight()*Mathf.Abs(sprite._ScaleY);
        sprite.X=x+sprite.PivotX*naturalWidth+marginX;
        sprite.Y=sprite.PivotY*naturalHeight+marginY;
        x+=naturalWidth+spacing;
        maxHeight=Math.Max(naturalHeight,maxHeight);
        sprite=sprite.Next;
      } 
      //move to center
      if(align==AlignEnum.Center || align==AlignEnum.Bottom) {
        sprite=firstChild;
        float realHeight=Mathf.Max(height,maxHeight);
        while(sprite!=null) {
          float naturalHeight=sprite.GetNaturalHeight()*Mathf.Abs(sprite._ScaleY);
          float t=realHeight-naturalHeight;
          if(align==AlignEnum.Center) t/=2;
          sprite.Y+=t;   
          sprite=sprite.Next;
        }
      }
      return new Vec2(Math.Max(0,x-spacing),maxHeight);
    }
    
  }
  
  public class Grid:Group2D {
    /// <summary>
    /// Column and row counts exclude each other: setting one clears the other, so a grid fills
    /// either row by row or column by column.
    /// </summary>
    public int ColCount {
      get {return _colCount;}
      set {
        if(_colCount!=value) {
          _colCount=value;
          _rowCount=0;
          MarkContentInvalid();
        }
      }
    }
    public int RowCount {
      get {return _rowCount;}
      set {
        if(_rowCount!=value) {
          _rowCount=value;
          _colCount=0;
          MarkContentInvalid();
        }
      }
    }
    public int HSpacing {
      get {return _hSpacing;}
      set {
        if(_hSpacing!=value) {
          _hSpacing=value;
          MarkContentInvalid();
        }
      }
    }
    public int VSpacing {
      get {return _vSpacing;}
      set {
        if(_vSpacing!=value) {
          _vSpacing=value;
          MarkContentInvalid();
        }
      }
    }
    public int ItemWidth {
      get {return _itemWidth;}
      set {
        if(_itemWidth!=value) {
          _itemWidth=value;
          MarkContentInvalid();
        }
      }
    }
    public int ItemHeight {
      get {return _itemHeight;}
      set {
        if(_itemHeight!=value) {
          _itemHeight=value;
          MarkContentInvalid();
        }
      }
    }
    private int _colCount,_rowCount,_hSpacing,_vSpacing;
    private int _itemWidth,_itemHeight;

    public override void RebuildContent() {
      DoLayout(Width,Height);
    }
    internal void DoLayout(float targetWidth,float targetHeight) {
      var sprite=FirstChild;
      float x=0,y=0;
      float realWidth=0,realHeight=0;
      float x0=0,y0=0;
      float lineExtent=0; int lineItemCount=0;
      
      int colCount=_colCount;
      // A positive ItemWidth replaces ColCount with how many items fit. Width 330, ItemWidth 100
      // and HSpacing 20 give 3, but three items and two gaps need 340, so the count drops to 2.
      // Only one column is removed, and a width below ItemWidth yields 0; ItemHeight works the
      // same way for rows.
      if(_itemWidth>0) {
        colCount=(int)(targetWidth/_itemWidth);
        var realWidth1=(colCount-1)*_hSpacing+colCount*_itemWidth;
        if(colCount>1 && realWidth1>targetWidth) colCount--;
      }
      int rowCount=_rowCount;
      if(_itemHeight>0) {
        rowCount=(int)(targetHeight/_itemHeight);
        var realHeight1=(rowCount-1)*_vSpacing+rowCount*_itemHeight;
        if(rowCount>1 && realHeight1>targetHeight) rowCount--;
      }
      
      // If both counts end up zero, x and y never advance, so every child sits at the origin and
      // the content size stays zero.
      while(sprite!=null) {
        UISprite uisprite=sprite as UISprite;
        if(uisprite!=null && uisprite.Hidden) {
          sprite=sprite.Next;
          continue;
        }
        sprite.InvalidateContentIfRequired();
        int marginX=0,marginY=0;
        if(uisprite!=null) {
          marginX=uisprite._marginX;
          marginY=uisprite._marginY;
        }
        float naturalWidth=sprite.GetNaturalWidth()*Math.Abs(sprite._ScaleX);
        float naturalHeight=sprite.GetNaturalHeight()*Math.Abs(sprite._ScaleY);
        sprite.X=x+sprite.PivotX*naturalWidth+marginX;
        sprite.Y=y+sprite.PivotY*naturalHeight+marginY;
        // Row by row: x advances by each width plus HSpacing. After colCount items, x returns to
        // the start and y moves down by the tallest item of that row plus VSpacing.
        if(colCount>0) {
          if(naturalHeight>lineExtent) {
            lineExtent=naturalHeight;
            realHeight=Math.Max(realHeight,y+lineExtent);
          }
          x+=naturalWidth+_hSpacing;
          if(x>realWidth) realWidth=x;
          if(++lineItemCount>=colCount) {
            x=x0; lineItemCount=0; y+=lineExtent+_vSpacing;
            lineExtent=0;
          }
        } else if(rowCount>0) {
          if(naturalWidth>lineExtent) {
            lineExtent=naturalWidth;
            realWidth=Math.Max(realWidth,x+lineExtent);
          }
          y+=naturalHeight+_vSpacing;
          if(y>realHeight) realHeight=y;
          if(++lineItemCount>=rowCount) {
            y=y0; lineItemCount=0; x+=lineExtent+_hSpacing;
            lineExtent=0; 
          }
        }
        
        sprite=sprite.Next;
      }
      ContentHeight=realHeight;
      ContentWidth=realWidth;
    }
  }
  
}
