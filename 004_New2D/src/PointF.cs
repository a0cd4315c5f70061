/*
 * Supplies three primitives for 2D points: one builds a System.Drawing.PointF from two numbers,
 * and two read a coordinate back from either a PointF or an integer Point. Each class takes its
 * name in the constructor, exposes its parameter names as interned symbols through Arglist and a
 * help string through Documentation, and does its work in Call.
 */
using System;
using System.Drawing;
using Meta;

namespace New2D
{
    // This primitive procedure creates PointF (2D point) objects.
    
    public class PrimitiveProcedurePoint : CallInterfaceProcedure
    {
	public PrimitiveProcedurePoint(Object nameArg) { name = nameArg; }

	public override object[] Arglist { get {
	    object[] arglist = {Symbol.Intern("x"), Symbol.Intern("y")};
	    return arglist; } }

	public override string Documentation { get {
	    return "Creates a new 2D point object"; } }

	public override Object Call(Object x_arg, Object y_arg)
	{
	    Object x = x_arg;
	    Object y = y_arg;
	    // Each argument goes through Convert.ToSingle, so ints, doubles and numeric strings all
	    // become floats; a double such as 0.1 is rounded to the nearest float, and a value with no
	    // IConvertible conversion throws.
	    return new PointF(Convert.ToSingle(x), Convert.ToSingle(y));
	}
    }

    // This primitive procedure returns the X coordinate of 2D points
    
    public class PrimitiveProcedurePointX : CallInterfaceProcedure
    {
	public PrimitiveProcedurePointX(Object nameArg) { name = nameArg; }

	public override object[] Arglist { get {
	    object[] arglist = {Symbol.Intern("p")};
	    return arglist; } }

	public override string Documentation { get {
	    return "Returns the X coordinate of the specified point"; } }

	public override Object Call(Object p_arg)
	{
	    Object p = p_arg;
	    // PointF is tested before Point, and the boxed result is a float for a PointF and an int
	    // for a Point, so callers get back the numeric type the point was stored with.
	    if (p is PointF) return ((PointF) p).X;
	    else if (p is Point) return ((Point) p).X;
	    else throw new System.Exception("Argument is not a Point or PointF");
	}
    }

    // This primitive procedure returns the Y coordinate of 2D points
    
    public class PrimitiveProcedurePointY : CallInterfaceProcedure
    {
	public PrimitiveProcedurePointY(Object nameArg) { name = nameArg; }

	public override object[] Arglist { get {
	    object[] arglist = {Symbol.Intern("p")};
	    return arglist; } }

	public override string Documentation { get {
	    return "Returns the Y coordinate of the specified point"; } }

	public override Object Call(Object p_arg)
	{
	    Object p = p_arg;
	    if (p is PointF) return ((PointF) p).Y;
	    else if (p is Point) return ((Point) p).Y;
	    else throw new System.Exception("Argument is not a Point or PointF");
	}
    }
}
