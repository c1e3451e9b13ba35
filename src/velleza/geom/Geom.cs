/*
 * Plain value types for 2D and 3D points, rectangles and a 2D affine matrix. Matrix2D stores a 2x3
 * transform in which (m00,m10) and (m01,m11) are the images of the local x and y axes and
 * (m02,m12) is the translation, so a point maps as x' = x*m00+y*m01+m02 and y' = x*m10+y*m11+m12.
 * A transform is built in two steps: updateRotAndSkew caches the axis sines and cosines, then
 * compose applies scale, pivot and position to them. Matrices can be recycled through a static
 * free list with alloc and release.
 */
using System;

namespace velleza.geom {
  
  public class Point2D {
    public float x,y;
    public float length {get {return MathF.Sqrt(x*x+y*y);}}
    public Point2D(float x=0,float y=0) {
      this.x=x; this.y=y;
    }

    /// <summary>
    /// Rescales the vector to length thickness and keeps its direction, e.g. (3,4) with thickness
    /// 10 becomes (6,8). The zero vector has no direction, so it is left as it is and no division
    /// by zero happens.
    /// </summary>
    public void normalize(float thickness) {
      if(x==0 && y==0) return;
      float r=thickness/MathF.Sqrt(x*x+y*y);
      x*=r; y*=r;
    }
    public void setTo(float x,float y) {
      this.x=x; this.y=y;
    }
    public static float calculateLength(float x,float y) {
      return MathF.Sqrt(x*x+y*y);
    }
    public Point2D clone() {
      return new Point2D(x,y);
    }
  }
  public class Point3D {
    public float x,y,z;
    public Point3D(float x=0,float y=0,float z=0) {
      this.x=x; this.y=y; this.z=z;
    }
  }
  
  public class Matrix2D {
    public float m00,m10;
    public float m01,m11;
    public float m02,m12;
    public int modifyCounter;
    public int CacheVersion;
    
    /// <summary>
    /// Pops a matrix off the free list. identity() bumps modifyCounter, so the counter is zeroed
    /// afterwards. A released matrix can be handed out again and overwritten here, so callers must
    /// stop using it once it is released.
    /// </summary>
    public static Matrix2D alloc() {
      if(_pool!=null) {
        var m=_pool;
        _pool=_pool._poolNext;
        m.identity();
        m.modifyCounter=0;
        return m;
      }
      return new Matrix2D();
    }
    public static void release(Matrix2D matrix) {
      if(matrix!=null) {
        matrix._poolNext=_pool;
        _pool=matrix;
      }
    }
    private Matrix2D _poolNext;
    private static Matrix2D _pool=null;
    
    public Matrix2D() {
      identity();
    }
    public static Matrix2D TEMP_MATRIX=new Matrix2D();
    public static Matrix2D IDENTITY=new Matrix2D();

    //Setter
    public void set(float m00,float m10,float m01,float m11,float m02,float m12) {
      this.m00=m00; this.m01=m01; this.m02=m02;
      this.m10=m10; this.m11=m11; this.m12=m12;
    }
    public void copyFrom(Matrix2D s) {
      m00=s.m00; m01=s.m01; m02=s.m02;
      m10=s.m10; m11=s.m11; m12=s.m12;
    }
    /// <summary>
    /// Also resets the rotation and skew cache that compose reads, and changes modifyCounter so any
    /// comparison against a stored counter sees a change.
    /// </summary>
    public void identity() {
      set(1,0,0,1,0,0);
      _cx=1; _sx=0; _cy=0; _sy=1;
      modifyCounter++;
    }
    
    public bool equals(Matrix2D m) {
      return m00==m.m00 && m01==m.m01 && m02==m.m02 && m10==m.m10 && m11==m.m11 && m12==m.m12;
    }
    private float _cx,_sx,_cy,_sy;
    //Prepare transform:
    public void updateRotAndSkew(float rotation,float skewX,float skewY) {
      float sin,cos;
      float value=rotation+skewY;
      cos=Mathf.CosDeg(value);
      sin=Mathf.SinDeg(value);
      _cx=cos; _sx=sin;
      if(skewX==0 && skewY==0) {
        _cy=-sin; _sy=cos;
      } else {
        value=rotation-skewX;
        _cy=-Mathf.SinDeg(value);
        _sy=Mathf.CosDeg(value);
      }
    }
    
    /// <summary>
    /// Result is translate(x,y) * rotate/skew * scale * translate(-pivot), so the pivot lands on
    /// (x,y). Example with no rotation and scale 2: pivot (10,5) gives m02 = x-20 and m12 = y-10,
    /// and local (10,5) maps to (x,y).
    /// </summary>
    public void compose(float x,float y,float scaleX,float scaleY,float pivotX,float pivotY) {
      float csx=_cx*scaleX,snx=_sx*scaleX,csy=_cy*scaleY,sny=_sy*scaleY;
      m02=x-(pivotX*csx + pivotY*csy);
      m12=y-(pivotX*snx + pivotY*sny);
      m00  = csx; m10 = snx;
      m01  = csy;m11  = sny;
    }
    
    //Mutation
    public void translate(float x,float y) {
      // Translation is applied in local space before the existing transform: the offset is rotated
      // and scaled by the current axes, then added to the stored translation.
      m02+=m00*x+m01*y;
      m12+=m11*y+m10*x;
    }
    public void scale(float x,float y) {
      m00*=x; m10*=x;
      m01*=y; m11*=y;
    }
    
    public bool invert() {
      // A zero determinant means there is no inverse, and the matrix is then left unchanged. Every
      // argument passed to set is computed from the old fields before set writes any of them.
      float d=determinant();
      if(d==0) return false;
      set(m11/d, -m10/d, -m01/d, m00/d, (m01*m12-m11*m02)/d, (m10*m02-m00*m12)/d);
      return true;
    }
    
    private static Point2D __transformCachedPt=new Point2D(0,0);
    public Point2D transform(float x,float y,Point2D result=null) {
      // Without a result argument the answer goes into one shared static point, and the next such
      // call overwrites it, so copy it if it must be kept.
      if(result==null) result=__transformCachedPt;
      result.x=x*m00+y*m01+m02;
      result.y=x*m10+y*m11+m12;
      return result;
    }
    
    public float determinant() {
      return (m00*m11-m01*m10);
    }
    /// <summary>
    /// Maps a point back without changing the matrix. On a singular matrix result is left untouched
    /// and false is returned.
    /// </summary>
    public bool inverseTransform(float x,float y,Point2D result) {
      float d=determinant();
      if(d==0) return false;
      x-=m02; y-=m12;
      result.x=(x*m11-y*m01)/d;
      result.y=(y*m00-x*m10)/d;
      return true;
    }
    
    /// <summary>
    /// Computes lhs*rhs, so rhs acts on a point first. Each input that is read after a result field
    /// is written was copied to a local first, so result may be the same object as lhs or rhs.
    /// </summary>
    public static Matrix2D multiply(Matrix2D lhs,Matrix2D rhs,Matrix2D result=null) {
      if(result==null) result=new Matrix2D();
      float lm00=lhs.m00,lm01=lhs.m01,lm10=lhs.m10,lm11=lhs.m11;
      float rm00=rhs.m00,rm01=rhs.m01,rm02=rhs.m02,rm10=rhs.m10,rm11=rhs.m11,rm12=rhs.m12;
      result.m00=lm00*rm00+lm01*rm10;
      result.m01=lm00*rm01+lm01*rm11;
      result.m02=lm00*rm02+lm01*rm12+lhs.m02;
      result.m10=lm10*rm00+lm11*rm10;
      result.m11=lm10*rm01+lm11*rm11;
      result.m12=lm10*rm02+lm11*rm12+lhs.m12;
      return result;
    }
    
    public Matrix2D clone(Matrix2D result=null) {
      if(result==null) result=new Matrix2D();
      result.set(m00,m10,m01,m11,m02,m12);
      return result;
    }
    
    public string toString() {
      return m00+" "+m01+" "+m02+" \\ "+
          m10+" "+m11+" "+m12;
    }
  }
  
  public class Rectangle2D {
    public float x,y,width,height;

    public Rectangle2D(float x=0,float y=0,float width=0,float height=0) {
      this.x=x; this.y=y; this.width=width; this.height=height;
    }

    /// <summary>
    /// Half-open test: the left and top edges count as inside, the right and bottom edges do not.
    /// </summary>
    public bool contains(float x,float y) {
      return x>=this.x && y>=this.y && x<this.x+width && y<this.y+height;
    }

    public float right {get {return x+width;}}
    public float bottom {get {return y+height;}}
    
    public void set(float x,float y,float width,float height) {
      this.x=x; this.y=y;
      this.width=width; this.height=height;
    }
    
    /// <summary>
    /// Overlap goes into result, and rectangles that only touch or do not overlap give an all-zero
    /// rectangle. Example: (0,0,10,10) with (5,5,10,10) gives (5,5,5,5). With (10,0,5,5), xMin and
    /// xMax are both 10, so the result is zero.
    /// </summary>
    public Rectangle2D intersection(Rectangle2D toIntersect,Rectangle2D result) {
      float xMin=(x<toIntersect.x ? toIntersect.x : x);
      float xMax=(right>toIntersect.right ? toIntersect.right : right);
      if(xMax<=xMin) {
        result.set(0,0,0,0);
        return result;
      }
      float yMin=(y<toIntersect.y ? toIntersect.y : y);
      float yMax=(bottom>toIntersect.bottom ? toIntersect.bottom : bottom);
      if(yMax<=yMin) {
        result.set(0,0,0,0);
        return result;
      }
      result.set(xMin,yMin,xMax-xMin,yMax-yMin);
      return result;
    }

    public bool Intersects(float x,float y) {
      return x>=this.x && x<right && y>=this.y && y<bottom;
    }

  }
  
}
