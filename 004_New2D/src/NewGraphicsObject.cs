/*
 * Gives a scripting layer its graphics primitives, and supplies two noise sources and a
 * one-dimensional range type for geometry. GraphicObjects.Initialize registers one procedure
 * object per name with Meta.Parser, so it must run before scripts use those names. Noise gives
 * lattice noise by bilinear blending of a fixed byte table. PerlinNoise gives gradient noise in
 * one, two or three dimensions and sums octaves of it for turbulence. Both noise classes fill
 * their tables in static constructors from Random seeded with the same constant. Interval grows a
 * min/max range from plain values or from dot products of points.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace New2D
{
public abstract class GraphicObjects
{
	/// <summary>
	/// Each call passes the same text twice: as the name given to DefineB, and interned through
	/// Meta.Symbol.Intern for the procedure's constructor. Every entry below keeps the two
	/// spellings equal, and a new entry should do the same.
	/// </summary>
	public static void Initialize()
	{
		Meta.Parser.DefineB("rectangle?",
			new PrimitiveProcedureRectangleP(
				Meta.Symbol.Intern("rectangle?")));
		Meta.Parser.DefineB("point?",
			new PrimitiveProcedurePointP(
				Meta.Symbol.Intern("point?")));
		Meta.Parser.DefineB("brush?",
			new PrimitiveProcedureBrushP(
				Meta.Symbol.Intern("brush?")));
		Meta.Parser.DefineB("pen?",
			new PrimitiveProcedurePenP(
				Meta.Symbol.Intern("pen?")));
		Meta.Parser.DefineB("font?",
			new PrimitiveProcedureFontP(
				Meta.Symbol.Intern("font?")));
		Meta.Parser.DefineB("color?",
			new PrimitiveProcedureColorP(
				Meta.Symbol.Intern("color?")));
		Meta.Parser.DefineB("bitmap?",
			new PrimitiveProcedureBitmapP(
				Meta.Symbol.Intern("bitmap?")));
		Meta.Parser.DefineB("pixel",
			new PrimitiveProcedurePixel(
				Meta.Symbol.Intern("pixel")));
		Meta.Parser.DefineB("map-bitmap",
			new PrimitiveProcedureMapBitmap(
				Meta.Symbol.Intern("map-bitmap")));
		Meta.Parser.DefineB("bitmap-from-procedure" ,
			new PrimitiveProcedureBitmapFromProcedure(
				Meta.Symbol.Intern("bitmap-from-procedure")));
		Meta.Parser.DefineB("pen",
			new PrimitiveProcedurePen(
				Meta.Symbol.Intern("pen")));
		Meta.Parser.DefineB("gradient-brush",
			new PrimitiveProcedureGradientBrush(
				Meta.Symbol.Intern("gradient-brush")));
		Meta.Parser.DefineB("center",
			new PrimitiveProcedureCenter(
				Meta.Symbol.Intern("center")));
		Meta.Parser.DefineB("bottom-edge",
			new PrimitiveProcedureBottomEdge(
				Meta.Symbol.Intern("bottom-edge")));
		Meta.Parser.DefineB("top-edge",
			new PrimitiveProcedureTopEdge(
				Meta.Symbol.Intern("top-edge")));
		Meta.Parser.DefineB("height",
			new PrimitiveProcedureHeight(
				Meta.Symbol.Intern("height")));
		Meta.Parser.DefineB("right-edge",
			new PrimitiveProcedureRightEdge(
				Meta.Symbol.Intern("right-edge")));
		Meta.Parser.DefineB("left-edge",
			new PrimitiveProcedureLeftEdge(
				Meta.Symbol.Intern("left-edge")));
		Meta.Parser.DefineB("width",
			new PrimitiveProcedureWidth(
				Meta.Symbol.Intern("width")));
		Meta.Parser.DefineB("gray",
			new PrimitiveProcedureGray(
				Meta.Symbol.Intern("gray")));
		Meta.Parser.DefineB("turbulence",
			new PrimitiveProcedureTurbulence(
				Meta.Symbol.Intern("turbulence")));
		Meta.Parser.DefineB("noise",
			new PrimitiveProcedureNoise(
				Meta.Symbol.Intern("noise")));
		Meta.Parser.DefineB("intensity",
			new PrimitiveProcedureIntensity(
				Meta.Symbol.Intern("intensity")));
		Meta.Parser.DefineB("alpha",
			new PrimitiveProcedureAlpha(
				Meta.Symbol.Intern("alpha")));
		Meta.Parser.DefineB("blue",
			new PrimitiveProcedureBlue(
				Meta.Symbol.Intern("blue")));
		Meta.Parser.DefineB("green",
			new PrimitiveProcedureGreen(
				Meta.Symbol.Intern("green")));
		Meta.Parser.DefineB("red",
			new PrimitiveProcedureRed(
				Meta.Symbol.Intern("red")));
		Meta.Parser.DefineB("color",
			new PrimitiveProcedureColor(
				Meta.Symbol.Intern("color")));
		Meta.Parser.DefineB("rectangle-height",
			new PrimitiveProcedureRectangleHeight(
				Meta.Symbol.Intern("rectangle-height")));
		Meta.Parser.DefineB("rectangle-width",
			new PrimitiveProcedureRectangleWidth(
				Meta.Symbol.Intern("rectangle-width")));
		Meta.Parser.DefineB("rectangle-right",
			new PrimitiveProcedureRectangleRight(
				Meta.Symbol.Intern("rectangle-right")));
		Meta.Parser.DefineB("rectangle-left",
			new PrimitiveProcedureRectangleLeft(
				Meta.Symbol.Intern("rectangle-left")));
		Meta.Parser.DefineB("rectangle-bottom",
			new PrimitiveProcedureRectangleBottom(
				Meta.Symbol.Intern("rectangle-bottom")));
		Meta.Parser.DefineB("rectangle-top",
			new PrimitiveProcedureRectangleTop(
				Meta.Symbol.Intern("rectangle-top")));
		Meta.Parser.DefineB("point-y",
			new PrimitiveProcedurePointY(
				Meta.Symbol.Intern("point-y")));
		Meta.Parser.DefineB("point-x",
			new PrimitiveProcedurePointX(
				Meta.Symbol.Intern("point-x")));
		Meta.Parser.DefineB("point",
			new PrimitiveProcedurePoint(
				Meta.Symbol.Intern("point")));
		Meta.Parser.DefineB("image",
			new PrimitiveProcedureImage(
				Meta.Symbol.Intern("image")));
		Meta.Parser.DefineB("ellipse",
			new PrimitiveProcedureEllipse(
				Meta.Symbol.Intern("ellipse")));
		Meta.Parser.DefineB("box",
			new PrimitiveProcedureBox(
				Meta.Symbol.Intern("box")));
		Meta.Parser.DefineB("line",
			new PrimitiveProcedureLine(
				Meta.Symbol.Intern("line")));
		Meta.Parser.DefineB("scale",
			new PrimitiveProcedureScale(
				Meta.Symbol.Intern("scale")));
		Meta.Parser.DefineB("rotate",
			new PrimitiveProcedureRotate(
				Meta.Symbol.Intern("rotate")));
		Meta.Parser.DefineB("translate",
			new PrimitiveProcedureTranslate(
				Meta.Symbol.Intern("translate")));
		Meta.Parser.DefineB("ink",
			new PrimitiveProcedureInk(
				Meta.Symbol.Intern("ink")));
		Meta.Parser.DefineB("paint",
			new PrimitiveProcedurePaint(
				Meta.Symbol.Intern("paint")));
		Meta.Parser.DefineB("group",
			new PrimitiveProcedureGroup(
				Meta.Symbol.Intern("group")));
		Meta.Parser.DefineB("bounding-box",
			new PrimitiveProcedureBoundingBox(
				Meta.Symbol.Intern("bounding-box")));
  }

}

/// <summary>
/// A closed range kept with min &lt;= max. The constructor and Extend swap reversed bounds, and the
/// other members below only lower min or raise max.
/// </summary>
public struct Interval 
  {
  public float min;
  public float max;
  /// <summary>
  /// Reversed arguments are swapped, so new Interval(5, 2) stores min 2 and max 5.
  /// </summary>
  public Interval(float min, float max)
    {
    if (max < min) // ensure that max >= min
      {
      float temp = max;
      max = min;
      min = temp;
      }
    this.min = min;
    this.max = max;
    }
  /// <summary>
  /// The result covers both ranges and any gap between them, so (0, 1) united with (3, 4) gives (0,
  /// 4).
  /// </summary>
  public void Union(Interval i)
    {
    Extend(i.min, i.max);
    }
  public float Size
    {
    get
      {
      return max - min;
      }
    }
  /// <summary>
  /// Widens the range to hold the dot product of a and b, which is a's position along b scaled by
  /// b's length. Projecting every corner of a shape onto one axis this way yields the shape's
  /// extent on that axis.
  /// </summary>
  public void ExtendProjection(PointF a, PointF b)
    {
    float proj = a.X * b.X + a.Y * b.Y;
    if (proj < min)
      min = proj;
    else if (proj > max)
      max = proj;
    }
  /// <summary>
  /// Same dot product as ExtendProjection, without touching any interval.
  /// </summary>
  public static float Project(PointF a, PointF b)
    {
    return a.X * b.X + a.Y * b.Y;
    }
  /// <summary>
  /// Starts a zero-size interval at the projection, ready for ExtendProjection with further points.
  /// </summary>
  public static Interval ProjectionInterval(PointF a, PointF b)
    {
    float proj = a.X * b.X + a.Y * b.Y;
    return new Interval(proj, proj);
    }
  public void ExtendMin(float newMin)
    {
    if (newMin < min)
      min = newMin;
    }
  public void ExtendMax(float newMax)
    {
    if (newMax > max)
      max = newMax;
    }
  /// <summary>
  /// Reversed arguments are swapped first, so Extend(4, 1) acts like Extend(1, 4).
  /// </summary>
  public void Extend(float newMin, float newMax)
    {
    if (newMax < newMin) // ensure that max >= min
      {
      float temp = newMax;
      newMax = newMin;
      newMin = temp;
      }
    if (newMin < min)
      min = newMin;
    if (newMax > max)
      max = newMax;
    }
  }

/// <summary>
/// Value noise over a lattice that repeats every 255 cells. Noise2D returns a blend of bytes
/// between 0 and 254, and SignedNoise2D maps the same blend to about -1 to 1.
/// </summary>
public class Noise
  {
  /// <summary>
  /// The table is 256 by 256. arrayMask, 255, serves both as the modulus for indices and as the
  /// exclusive bound for Random.Next, so stored values are 0..254 and only indices 0..254 are read.
  /// </summary>
  const int arraySize = 0x100;
  const int arrayMask = 0xFF;

  static byte[,] noiseArray;

  static Noise()
    {
    noiseArray = new byte[arraySize, arraySize];
    // The fixed seed makes the table, and so every noise value, the same in each run.
    System.Random random = new Random(123456789);
    for (int i = 0; i < arraySize; i++)
      for (int j = 0; j < arraySize; j++)
	noiseArray[i, j] = (byte) random.Next(arrayMask);
    }
  public static float Noise2D(float x, float y)
    {
    // The lattice point is the one below, also for negative coordinates, and its indices are
    // wrapped into 0..254 whatever their sign.
    int ix = (int) Math.Floor(x);
    int iy = (int) Math.Floor(y);
    // dx and dy are the offsets of the sample inside its cell, in [0, 1) for finite input.
    float dx = x - ix;
    float dy = y - iy;
    ix = (ix % arrayMask + arrayMask) % arrayMask;
    iy = (iy % arrayMask + arrayMask) % arrayMask;
    float idx = 1 - dx;
    float idy = 1 - dy;
    // Bilinear blend of the four corner bytes. Each weight is the area of the opposite
    // sub-rectangle, so the weights sum to 1. At x = 3.25, y = 7.5 the corners (3,7), (3,8), (4,7)
    // and (4,8) get 0.375, 0.375, 0.125 and 0.125. Index 254 plus one wraps to 0.
    return  idx * idy * noiseArray[ix % arrayMask, iy % arrayMask] + 
      idx * dy  * noiseArray[ix % arrayMask, (iy + 1) % arrayMask] +
      dx * idy  * noiseArray[(ix + 1) % arrayMask, iy % arrayMask] +
      dx * dy   * noiseArray[(ix + 1) % arrayMask, (iy + 1) % arrayMask];
    }
  public static float SignedNoise2D(float x, float y)
    {
    int ix = (int) Math.Floor(x);
    int iy = (int) Math.Floor(y);
    float dx = x - ix;
    float dy = y - iy;
    ix = (ix % arrayMask + arrayMask) % arrayMask;
    iy = (iy % arrayMask + arrayMask) % arrayMask;
    float idx = 1 - dx;
    float idy = 1 - dy;
    // Same blend as Noise2D, shifted and divided by 127.5, so a corner value of 0 gives -1 and 254
    // gives about 0.992.
    return ( idx * idy * noiseArray[ix % arrayMask, iy % arrayMask] + 
      idx * dy  * noiseArray[ix % arrayMask, (iy + 1) % arrayMask] +
      dx * idy  * noiseArray[(ix + 1) % arrayMask, iy % arrayMask] +
      dx * dy   * noiseArray[(ix + 1) % arrayMask, (iy + 1) % arrayMask] - 127.5f ) / 127.5f;
    }
  /// <summary>
  /// Accepts any object that Meta.PointFVectorSpace.ToPointF turns into a point, and samples at its
  /// X and Y.
  /// </summary>
  public static float Noise2D(object o)
    {
    PointF vec = Meta.PointFVectorSpace.ToPointF(o, "noise");
    return Noise2D(vec.X, vec.Y);
    }
  }

/// <summary>
/// Gradient noise: each lattice point gets a random unit gradient, and a sample blends the dot
/// products of its corner gradients with the offsets from those corners. p is a shuffled
/// permutation of 0..255 that hashes lattice coordinates to gradients.
/// </summary>
class PerlinNoise 
  {
  const int B = 0x100;
  const int BM = 0xff;

  /// <summary>
  /// N is added to every coordinate in setup, so inputs above -4096 become positive and truncation
  /// by (int) rounds down.
  /// </summary>
  const int N = 0x1000;
  const int NP = 12; /* 2^N */
  const int NM = 0xfff;

  static Random randomObject = new Random(123456789);

  /// <summary>
  /// The arrays are sized 2B+2 so the upper half can mirror the lower one. That lets p[i + by0] and
  /// g3[b00 + bz0], each term at most 255, index without further masking.
  /// </summary>
  static int[] p = new int[B + B + 2];
  static float[][] g3 = new float[B + B + 2][];
  static float[][] g2 = new float[B + B + 2][];
  static float[] g1 = new float[B + B + 2];

  /// <summary>
  /// Hermite weight 3t² - 2t³: 0 at t = 0 and 1 at t = 1, with zero slope at both ends so cells
  /// join smoothly. For example, s_curve(0.25) = 0.15625.
  /// </summary>
  static float s_curve(float t) { return t * t * (3 - 2 * t); }
  static float lerp(float t, float a, float b) { return a + t * (b - a); }
  /// <summary>
  /// Splits a coordinate into the two lattice indices around it and the signed offsets from each,
  /// with indices wrapping at 256 through BM. For f = 2.25: t = 4098.25, b0 = 2, b1 = 3, r0 = 0.25,
  /// r1 = -0.75.
  /// </summary>
  static void setup(float f, out float t, out int b0, out int b1, out float r0, out float r1)
    {
    t = f + N;
    b0 = ((int) t) & BM ;
    b1 = (b0 + 1) & BM;
    r0 = t - (int) t;
    r1 = r0 - 1;
    }
  static float at2(float[] q, float rx, float ry) { return rx * q[0] + ry * q[1]; }
  static float at3(float[] q, float rx, float ry, float rz) { return rx * q[0] + ry * q[1] + rz * q[2]; }

  static int random() { return randomObject.Next();  } 
  /// <summary>
  /// Order matters here. Entries 0..B-1 are filled, p is shuffled, and only then is the lower half
  /// copied upward, so both halves hold the same permutation and gradients.
  /// </summary>
  static PerlinNoise()
    {
    //
    // Initialize the gradient arrays
    //
    int i;
    int j;
    for (i = 0 ; i < g2.Length ; i++) g2[i] = new float[2];
    for (i = 0 ; i < g3.Length ; i++) g3[i] = new float[3];

    for (i = 0 ; i < B ; i++) 
      {
      p[i] = i;
      // Next() is non-negative, so random() % 512 - 256 over 256 gives components in [-1, 1)
      // before they are scaled to unit length.
      g1[i] = (random() % (B + B) - B) / (float) B;
      for (j = 0 ; j < 2 ; j++) g2[i][j] = (random() % (B + B) - B) / (float) B;
      normalize2(g2[i]);
      for (j = 0 ; j < 3 ; j++) g3[i][j] = (random() % (B + B) - B) / (float) B;
      normalize3(g3[i]);
      }
      // i enters the loop equal to B, so it runs from 255 down to 1. Each p[i] is swapped with p
      // at a random index in 0..255, and p stays a permutation.
      while (--i > 0) 
	{
        int k = p[i]; 
        p[i] = p[j = random() % B]; 
        p[j] = k;
        }
 
    // Copies entries 0..257 into B..B+257, which reaches the last slot, 513.
    for (i = 0 ; i < B + 2 ; i++) 
      {
      p[B + i] = p[i];
      g1[B + i] = g1[i];
      for (j = 0 ; j < 2 ; j++) g2[B + i][j] = g2[i][j];
      for (j = 0 ; j < 3 ; j++) g3[B + i][j] = g3[i][j];
      }
    }
  /// <summary>
  /// Numbers get 1D noise, and anything else is converted to a point and gets 2D noise. Each octave
  /// is divided by a scale that grows by alpha, while coordinates are multiplied by beta. With
  /// alpha = beta = 2 and n = 3 the result is noise(x) + noise(2x)/2 + noise(4x)/4. An n of zero or
  /// less returns 0.
  /// </summary>
  public static float Turbulence(object o, float alpha, float beta, int n) 
    {
    if (Meta.Utilities.IsNumber(o))
      return PerlinNoise1D(Convert.ToSingle(o), alpha, beta, n);
    else return PerlinNoise2D(Meta.PointFVectorSpace.ToPointF(o, "noise"), alpha, beta, n); 
    }

  static float PerlinNoise1D(float x, float alpha, float beta, int n) 
    {
    int i;
    float val;
    float sum = 0;
    float scale;
    float t;
    t = x;
    scale = 1;
    for (i = 0 ; i < n ; i++) 
      {
      val = noise1(t);
      sum += val / scale;
      scale *= alpha;
      t *= beta;
      }
    return sum;
    }
  /// <summary>
  /// p is a copy of the caller's PointF, since PointF is a struct, so scaling it here leaves the
  /// caller's point unchanged.
  /// </summary>
  static float PerlinNoise2D(PointF p, float alpha, float beta, int n) 
    {
    int i;
    float val, sum = 0;
    float scale = 1;

    for (i = 0 ; i < n ; i++) 
      {
      val = noise2(p);
      sum += val / scale;
      scale *= alpha;
      p.X *= beta;
      p.Y *= beta;
      }
    return sum;
    }
  static float PerlinNoise3D(float x, float y, float z, float alpha, float beta, int n) 
    {
    int i;
    float val;
    float sum = 0;
    float[] vec3 = new float[3];
    float scale = 1; 
    vec3[0] = x;
    vec3[1] = y;
    vec3[2] = z;

    for (i = 0 ; i < n ; i++) 
      {
      val = noise3(vec3);
      sum += val / scale;
      scale *= alpha;
      vec3[0] *= beta;
      vec3[1] *= beta;
      vec3[2] *= beta;
      }
    return sum;
    }
  /// <summary>
  /// Single octave; numbers take the 1D path, and other values must convert to a point.
  /// </summary>
  public static float Noise(object o) 
    {
    if (Meta.Utilities.IsNumber(o))
      return noise1(Convert.ToSingle(o
	));
    else
      return noise2(Meta.PointFVectorSpace.ToPointF(o, "noise"));
    }
  /// <summary>
  /// v first receives setup's shifted coordinate and is then overwritten. The ramps from both
  /// neighbouring gradients are blended by the s-curve, so the result is 0 at every integer
  /// argument, where rx0 is 0.
  /// </summary>
  public static float noise1(float arg) 
    {
    int bx0, bx1;
    float rx0, rx1, sx, u, v;
    setup(arg, out v, out bx0,out bx1, out rx0, out rx1);
    sx = s_curve(rx0);
    u = rx0 * g1[ p[ bx0 ] ];
    v = rx1 * g1[ p[ bx1 ] ];
    return lerp(sx, u, v);
    }
  /// <summary>
  /// Hashes the x index through p, adds the y index and hashes again to pick each corner's
  /// gradient; b10, for instance, is corner (x+1, y). Each corner's dot product with its offset is
  /// blended along x with sx, then the two rows along y with sy.
  /// </summary>
  static float noise2(PointF vec) 
    {
    int bx0, bx1, by0, by1, b00, b10, b01, b11;
    float rx0, rx1, ry0, ry1, t, sx, sy, a, b, u, v;
    float[] q;
    int i, j;

    setup(vec.X, out t, out bx0,out bx1, out rx0, out rx1);
    setup(vec.Y, out t, out by0,out by1, out ry0, out ry1);

    i = p[ bx0 ];
    j = p[ bx1 ];

    b00 = p[ i + by0 ];
    b10 = p[ j + by0 ];
    b01 = p[ i + by1 ];
    b11 = p[ j + by1 ];

    sx = s_curve(rx0);
    sy = s_curve(ry0);
    q = g2[ b00 ] ; 
    u = at2(q, rx0, ry0);
    q = g2[ b10 ] ; 
    v = at2(q, rx1, ry0);
    a = lerp(sx, u, v);

    q = g2[ b01 ] ; 
    u = at2(q, rx0, ry1);
    q = g2[ b11 ] ; 
    v = at2(q, rx1, ry1);
    b = lerp(sx, u, v);

    return lerp(sy, a, b);
    }
  /// <summary>
  /// The noise2 scheme extended to z: the z index is added to the second-level hash when choosing
  /// from g3. That gives two bilinear blends, at z and z+1, which sz combines; t here holds the x
  /// weight.
  /// </summary>
  static float noise3(float[] vec3) 
    {
    int bx0, bx1, by0, by1, bz0, bz1, b00, b10, b01, b11;
    float rx0, rx1, ry0, ry1, rz0, rz1, sy, sz, a, b, c, d, t, u, v;
    float[] q;
    int i, j;

    setup(vec3[0],out t, out bx0,out bx1, out rx0, out rx1);
    setup(vec3[1],out t, out by0,out by1, out ry0, out ry1);
    setup(vec3[2],out t, out bz0,out bz1, out rz0, out rz1);

    i = p[ bx0 ];
    j = p[ bx1 ];

    b00 = p[ i + by0 ];
    b10 = p[ j + by0 ];
    b01 = p[ i + by1 ];
    b11 = p[ j + by1 ];

    t  = s_curve(rx0);
    sy = s_curve(ry0);
    sz = s_curve(rz0);

    q = g3[ b00 + bz0 ] ; 
    u = at3(q, rx0, ry0, rz0);
    q = g3[ b10 + bz0 ] ; 
    v = at3(q, rx1, ry0, rz0);
    a = lerp(t, u, v);

    q = g3[ b01 + bz0 ] ; 
    u = at3(q, rx0, ry1, rz0);
    q = g3[ b11 + bz0 ] ; 
    v = at3(q, rx1, ry1, rz0);
    b = lerp(t, u, v);

    c = lerp(sy, a, b);

    q = g3[ b00 + bz1 ] ; 
    u = at3(q, rx0, ry0, rz1);
    q = g3[ b10 + bz1 ] ; 
    v = at3(q, rx1, ry0, rz1);
    a = lerp(t, u, v);

    q = g3[ b01 + bz1 ] ; 
    u = at3(q, rx0, ry1, rz1);
    q = g3[ b11 + bz1 ] ; 
    v = at3(q, rx1, ry1, rz1);
    b = lerp(t, u, v);

    d = lerp(sy, a, b);

    return lerp(sz, c, d);
    }
  /// <summary>
  /// Scales the vector to unit length in place.
  /// </summary>
  static void normalize2(float[] v) 
    {
    float s;
    s = (float) Math.Sqrt(v[0] * v[0] + v[1] * v[1]);
    v[0] = v[0] / s;
    v[1] = v[1] / s;
    }
  static void normalize3(float[] v) 
    {
    float s;
    s = (float) Math.Sqrt(v[0] * v[0] + v[1] * v[1] + v[2] * v[2]);
    v[0] = v[0] / s;
    v[1] = v[1] / s;
    v[2] = v[2] / s;
  }

}
}
