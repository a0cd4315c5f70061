/*
 * Provides arithmetic on non-numeric values by looking up a handler object for the value's exact
 * runtime type. A static table, filled in the static constructor for Color, Point and PointF and
 * extendable through RegisterVectorSpace, maps each type to a VectorSpace subclass; the static
 * entry points fetch the handler for the first operand and call its virtual operation. The base
 * versions of those operations throw ArgumentException through CantDo, so a subclass supports only
 * what it overrides. Multiply also routes plain numbers, and PointFVectorSpace adds static
 * geometry helpers.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Drawing;

namespace Meta {

    // A collection of methods that implement algebraic operations on objects

    public abstract class VectorSpace {
	static Hashtable vectorSpaceTable;
	
	static VectorSpace() {
	    vectorSpaceTable = new Hashtable();
	    RegisterVectorSpace(typeof(Color), new ColorVectorSpace());
	    RegisterVectorSpace(typeof(Point), new PointVectorSpace());
	    RegisterVectorSpace(typeof(PointF), new PointFVectorSpace());
	}

	/// <summary>
	/// Replaces any handler already registered for the same type.
	/// </summary>
	public static void RegisterVectorSpace(Type type, VectorSpace v) {
	    vectorSpaceTable[type] = v;
	}

	protected static void CantDo(string operation, object vector) {
	    throw new ArgumentException("Can't perform "
		+  operation + " on " + ((MemberInfo) vector.GetType()).Name
		+ " with selected arguments");
	}
	protected static void CantDoNoArgs(string operation, object vector) {
	    throw new ArgumentException("Can't perform "
		+  operation + " on " + ((MemberInfo) vector.GetType()).Name);
	}

	/// <summary>
	/// Looks up by exact type, so only registered types match; an unregistered type throws through
	/// CantDo, which means the null return is not reached.
	/// </summary>
	public static VectorSpace GetSpace(object vector, string operation) {
	    VectorSpace vs = vectorSpaceTable[vector.GetType()] as VectorSpace;
	    if(vs != null) return vs;
	    CantDo(operation, vector);
	    return null;
	}
	/// <summary>
	/// Returns true for the same reference; otherwise false when a's type has no handler, and the
	/// handler's CheckEquality decides the remaining cases.
	/// </summary>
	public static bool Equals(object a, object b) {
	    if(a == b) return true;
	    VectorSpace vs = vectorSpaceTable[a.GetType()] as VectorSpace;
	    if(vs == null) return false;
	    return GetSpace(a, "equality comparison").CheckEquality(a, b);
	}
	public virtual bool CheckEquality(object a, object b) {
	    return false;
	}
	/// <summary>
	/// Two numbers multiply as doubles; a number and a vector in either order become a scalar
	/// multiple, so if the scalar counts as a number, 2 times Point(3, 4) and Point(3, 4) times 2
	/// both give Point(6, 8); two non-numbers use the first operand's VectorProduct.
	/// </summary>
	public static object Multiply(object a, object b) {
	    if(Utilities.IsNumber(a))
		if(Utilities.IsNumber(b))
		    return Convert.ToDouble(a) * Convert.ToDouble(b);
		else return ScalarMultiply(Convert.ToDouble(a), b);
	    if(Utilities.IsNumber(b))
		return ScalarMultiply(Convert.ToDouble(b), a);
	    return VectorMultiply(a, b);
	}
	public static object ScalarMultiply(double scalar, object vector) {
	    return GetSpace(vector, "scalar multiplication").ScalarMultiple(scalar, vector);
	}
	public virtual object ScalarMultiple(double scalar, object vector) {
	    CantDo("scalar multiplication", vector);
	    return null;
	}
	public static object Add(object vector1, object vector2) {
	    return GetSpace(vector1, "addition").Sum(vector1, vector2);
	}
	public virtual object Sum(object vector1, object vector2) {
	    CantDo("addition", vector1);
	    return null;
	}
	public static object Negate(object vector) {
	    return GetSpace(vector, "negation").Negation(vector);
	}
	public virtual object Negation(object vector) {
	    CantDoNoArgs("negation", vector);
	    return null;
	}
	public static object Subtract(object vector1, object vector2) {
	    return GetSpace(vector1, "subtraction").Difference(vector1, vector2);
	}
	public virtual object Difference(object vector1, object vector2) {
	    CantDo("subtraction", vector1);
	    return null;
	}
	public static object VectorMultiply(object vector1, object vector2) {
	    return GetSpace(vector1, "multiplication").VectorProduct(vector1, vector2);
	}
	public virtual object VectorProduct(object vector1, object vector2) {
	    CantDo("multiplication", vector1);
	    return null;
	}
	public static double InnerMultiply(object vector1, object vector2) {
	    return GetSpace(vector1, "inner product").InnerProduct(vector1, vector2);
	}
	public virtual double InnerProduct(object vector1, object vector2) {
	    CantDo("inner product", vector1);
	    return 0.0;
	}
	
    }

    class ColorVectorSpace : VectorSpace {

	/// <summary>
	/// Limits to the byte range: 300 becomes 255 and -20 becomes 0.
	/// </summary>
	public static byte Clip(int x) {
	    return (byte) Math.Max(0, Math.Min(255, x));
	}

	public Color ToColor(object o, string operation) {
	    if(o is Color) return (Color) o;
	    CantDo(operation, o);
	    return Color.Black;
	}
	public override bool CheckEquality(object a, object b) {
	    if(!(b is Color)) return false;
	    Color ca = (Color) a; Color cb = (Color) b;
	    // Alpha is ignored, so two colors equal in red, green and blue compare equal whatever
	    // their transparency.
	    return ca.R == cb.R && ca.G == cb.G && ca.B == cb.B;
	}
	public override object Sum(object a, object b) {
	    Color ca = (Color) a; Color cb = ToColor(b, "addition");
	    // The result keeps the larger alpha and adds channels with clipping, so red 200 plus red
	    // 100 gives 255.
	    return Color.FromArgb(Clip(Math.Max(ca.A, cb.A)),
		Clip(ca.R + cb.R), Clip(ca.G + cb.G), Clip(ca.B + cb.B));
	}
	public override object Difference(object a, object b) {
	    Color ca = (Color) a; Color cb = ToColor(b, "subtraction");
	    return Color.FromArgb(Clip(Math.Max(ca.A, cb.A)),
		Clip(ca.R - cb.R), Clip(ca.G - cb.G), Clip(ca.B - cb.B));
	}
	public override object VectorProduct(object a, object b) {
	    Color ca = (Color) a; Color cb = ToColor(b, "multiplication");
	    // Channels are multiplied and shifted right by eight, dividing by 256, so 255 times 255
	    // gives 254 and 128 times 255 gives 127.
	    return Color.FromArgb(Clip(Math.Max(ca.A, cb.A)),
		ca.R * cb.R >> 8, ca.G * cb.G >> 8, ca.B * cb.B >> 8);
	}
	public override object ScalarMultiple(double a, object b) {
	    Color cb = (Color) b;
	    // Keeps the original alpha and scales each channel with Math.Round, which rounds halves to
	    // even: 0.5 times red 201 gives 100.5, rounded to 100.
	    return Color.FromArgb(cb.A,
	      Clip((int) Math.Round(a * cb.R)),
	      Clip((int) Math.Round(a * cb.G)),
	      Clip((int) Math.Round(a * cb.B)));
	}
    }
    class PointVectorSpace : VectorSpace {
	public override bool CheckEquality(object a, object b) {
	    Point pa = (Point) a;
	    if(b is Point) {
		Point pb = (Point) b;
		return pa.X == pb.X && pa.Y == pb.Y;
	    } else if(b is PointF) {
		PointF pb = (PointF) b;
		return pa.X == pb.X && pa.Y == pb.Y;
	    } else return false;
	}
	public override object Sum(object a, object b) {
	    Point pa = (Point) a;
	    if(b is Point) {
		Point pb = (Point) b;
		return new Point(pa.X + pb.X, pa.Y + pb.Y);
	    } else if(b is PointF) {
		PointF pb = (PointF) b;
		return new PointF(pa.X + pb.X, pa.Y + pb.Y);
	    } else {CantDo("addition", b); return null;}
	}
	public override object Difference(object a, object b) {
	    Point pa = (Point) a;
	    if(b is Point) {
		Point pb = (Point) b;
		return new Point(pa.X - pb.X, pa.Y - pb.Y);
	    } else if(b is PointF) {
		PointF pb = (PointF) b;
		return new PointF(pa.X - pb.X, pa.Y - pb.Y);
	    } else {CantDo("subtraction", b); return null;}
	}
	public override object Negation(object p) {
	    Point pa = (Point) p;
	    return new Point(-pa.X, -pa.Y);
	}
	public override object ScalarMultiple(double s, object pt) {
	    Point pi = (Point) pt;
	    // Casting truncates, so a whole-number scalar keeps an integer Point (3.0 times Point(1,
	    // 2) gives Point(3, 6)) while 2.5 gives PointF(2.5, 5).
	    int si = (int) s;
	    if(s == si) return new Point(si*pi.X, si*pi.Y);
	    return new PointF((float) s*pi.X, (float) s*pi.Y);
	}
	public override double InnerProduct(object o1, object o2) {
	    Point p1 = (Point) o1;
	    if(o2 is Point) {
		Point p2 = (Point) o2;
		// Integer products are summed as int before conversion to double.
		return p1.X*p2.X + p1.Y*p2.Y;
	    } else if(o2 is PointF) {
		PointF p2 = (PointF) o2;
		return p1.X*p2.X + p1.Y*p2.Y;
	    } else {CantDo("inner product", o2); return 0.0;}
	}

    }
    public class PointFVectorSpace : VectorSpace {
	/// <summary>
	/// Widens a Point to PointF so every PointF operation also accepts Point operands; any other
	/// type throws through CantDo.
	/// </summary>
	public static PointF ToPointF(object o, string operation) {
	    if(o is PointF) return (PointF) o;
	    if(o is Point) {
		Point po = (Point) o;
		return new PointF(po.X, po.Y);
	    }
	    CantDo(operation, o);
	    return new PointF(0.0f, 0.0f);
	}
	public override bool CheckEquality(object a, object b) {
	    PointF pa = (PointF) a;
	    if(b is Point) {
		Point pb = (Point) b;
		return pa.X == pb.X && pa.Y == pb.Y;
	    } else if(b is PointF) {
		PointF pb = (PointF) b;
		return pa.X == pb.X && pa.Y == pb.Y;
	    } else return false;
	}
	public override object Sum(object a, object b) {
	    PointF pa = (PointF) a;
	    PointF pb = ToPointF(b, "addition");
	    return new PointF(pa.X + pb.X, pa.Y + pb.Y);
	}
	public override object Difference(object a, object b) {
	    PointF pa = (PointF) a;
	    PointF pb = ToPointF(b, "subtraction");
	    return new PointF(pa.X - pb.X, pa.Y - pb.Y);
	}
	public override object Negation(object p) {
	    PointF pa = (PointF) p;
	    return new PointF(-pa.X, -pa.Y);
	}
	public override object ScalarMultiple(double s, object pt) {
	    PointF pa = (PointF) pt;
	    return new PointF((float) s*pa.X, (float) s*pa.Y);
	}
	public override double InnerProduct(object o1, object o2) {
	    PointF p1 = (PointF) o1;
	    PointF p2 = ToPointF(o2, "inner product");
	    return p1.X*p2.X + p1.Y*p2.Y;
	}
	public static double Magnitude(object o) {
	    PointF pa = ToPointF(o, "magnitude");
	    return Math.Sqrt(pa.X*pa.X + pa.Y*pa.Y);
	}
	public static PointF UnitVector(object o) {
	    PointF pa = ToPointF(o, "unit vector");
	    // m is the reciprocal length: for (3, 4) it is 0.2, giving (0.6, 0.8); a zero vector makes
	    // m infinite and the components NaN.
	    double m = 1/Math.Sqrt(pa.X*pa.X + pa.Y*pa.Y);
	    return new PointF((float) (m*pa.X), (float) (m*pa.Y));
	}
	public static PointF UnitVectorPerpendicular(object o) {
	    PointF pa = ToPointF(o, "unit vector");
	    double m = 1/Math.Sqrt(pa.X*pa.X + pa.Y*pa.Y);
	    // Swaps the components of the unit vector and negates the new y, turning it a quarter
	    // turn: (3, 4) gives (0.8, -0.6).
	    return new PointF((float) (m*pa.Y), (float) (-m*pa.X));
	}
	public static PointF RotateRadians(object o, double angle) {
	    PointF pa = ToPointF(o, "rotation");
	    double sin = Math.Sin(angle);
	    double cos = Math.Cos(angle);
	    // Standard 2D rotation: rotating (1, 0) by pi/2 gives approximately (0, 1).
	    return new PointF((float) (cos*pa.X - sin*pa.Y), (float) (sin*pa.X + cos*pa.Y));
	}
	public static PointF RotateDegrees(object o, double angle) {
	    // Converts degrees to radians, so 90 degrees becomes pi/2.
	    return RotateRadians(o, 2.0 * Math.PI * angle/360.0);
	}
	


    }
}
