/*
 * Adds rotation about the X and Y axes to a Group2D. While either angle is non-zero,
 * GetWorldMatrix builds a 3D matrix from position, the three rotations, scale and pivot,
 * premultiplied by the parent's world matrix, and returns an identity 2D world matrix. Draw
 * installs the 3D matrix as the model matrix and DrawChildren clears it after the children, so it
 * covers the group and its subtree. With both angles zero, the 2D path runs unchanged.
 */
using System;

using velleza.geom;
using velleza.layout;

namespace velleza.layout {
  
  public class Group3D:Group2D {
    /// <summary>
    /// Registers the two rotation setters with the animation system under these string keys.
    /// </summary>
    static Group3D() {
      RotXSetter=(Sprite2D sprite,float val)=>{ (sprite as Group3D).RotationX=val; };
      RotYSetter=(Sprite2D sprite,float val)=>{ (sprite as Group3D).RotationY=val; };
      velleza.Animation.RegisterType("Group3D.RotationX",RotXSetter);
      velleza.Animation.RegisterType("Group3D.RotationY",RotYSetter);
    }
    public Group3D() {
    }
    private Matrix3D Matrix=new Matrix3D();
    private float _RotationX,_RotationY; //local rotation
    private bool Is3D;
    public float RotationX {
      get {return _RotationX;}
      set {
        if(value!=_RotationX) {
          _RotationX=value;
          _flags|=LOCAL_MATRIX_DIRTY|ROT_SKEW_DIRTY|VIEW_MATRIX_DIRTY;
          // Resetting _frameVersion to 0 makes the next GetWorldMatrix call recompute instead of
          // returning this frame's cached result.
          _frameVersion=0;
          Is3D=_RotationX!=0 || _RotationY!=0;
        }
      }
    }
    public float RotationY {
      get {return _RotationY;}
      set {
        if(value!=_RotationY) {
          _RotationY=value;
          _flags|=LOCAL_MATRIX_DIRTY|ROT_SKEW_DIRTY|VIEW_MATRIX_DIRTY;
          _frameVersion=0;
          Is3D=_RotationX!=0 || _RotationY!=0;
        }
      }
    }
    public static readonly Action<Sprite2D,float> RotXSetter,RotYSetter;
  
    //********overrides
    public override Matrix2D GetWorldMatrix() {
      if(!Is3D) return base.GetWorldMatrix();
      if(_frameVersion!=_globalFrameVersion) {
        _frameVersion=_globalFrameVersion;
        var localMatrix=GetLocalMatrix();
        var parent=TransformParent!=null ? TransformParent : Parent;
        if(parent!=null) {
          var parentMatrix=parent.GetWorldMatrix();
          // Rebuilds only if the parent's matrix or this sprite's local matrix changed since the
          // last rebuild. Bumping _matrixUpdateCount afterwards lets children detect the change
          // the same way.
          if(parent._matrixUpdateCount!=_parentMatrixUpdateCount || localMatrix.modifyCounter!=_worldMatrix.modifyCounter) {
            Matrix.compose(X,Y,0,_RotationX,_RotationY,Rotation,ScaleX,ScaleY,0);
            Matrix3D.multiply(Matrix3D.convertTo3D(parentMatrix),Matrix,Matrix);
            if(PivotX!=0 || PivotY!=0) Matrix.prependTranslation(-PivotX*GetNaturalWidth(),-PivotY*GetNaturalHeight(),0);
            _worldMatrix.identity();
            _parentMatrixUpdateCount=parent._matrixUpdateCount;
            _worldMatrix.modifyCounter=localMatrix.modifyCounter;
            _matrixUpdateCount++;
          }
        }
        else {
          Matrix.compose(X,Y,0,_RotationX,_RotationY,Rotation,ScaleX,ScaleY,0);
          if(PivotX!=0 || PivotY!=0) Matrix.prependTranslation(-PivotX*GetNaturalWidth(),-PivotY*GetNaturalHeight(),0);
          _worldMatrix.identity();
        }
      }
      return _worldMatrix;
    }
    public override void Draw() {
      if(Is3D) Render2D.setModelMatrix3D(Matrix);
      base.Draw();
    }
    public override void DrawChildren() {
      base.DrawChildren();
      if(Is3D) Render2D.setModelMatrix3D(null);
    }
  }
  
}
