/*
 * Provides five read-only primitives that each take one rectangle and return one of its edges or
 * its width, accepting both RectangleF and integer Rectangle values. Each Call tests for
 * RectangleF first and then Rectangle, returns the property as a boxed float or int to match, and
 * throws for anything else, null included.
 */
using System;
using System.Drawing;
using Meta;

namespace New2D
{
    // This primitive procedure returns the top of a rectangle.
    
    public class PrimitiveProcedureRectangleTop : CallInterfaceProcedure
    {
	public PrimitiveProcedureRectangleTop(Object nameArg) { name = nameArg; }

	public override object[] Arglist { get {
	    object[] arglist = {Symbol.Intern("r")};
	    return arglist; } }

	public override string Documentation { get {
	    return "Returns the Y coordinate of the top of the rectangle"; } }

	public override Object Call(Object r_arg)
	{
	    Object r = r_arg;
	    // Top is simply the Y field. For Rectangle(-5, -3, 10, 6), which Box's width-and-height
	    // form builds for 10 by 6, Top is -3; in the y-down drawing coordinates that is the upper
	    // edge.
	    if (r is RectangleF) return ((RectangleF) r).Top;
	    else if (r is Rectangle) return ((Rectangle) r).Top;
	    else throw new System.Exception("Argument is not a Rectangle or RectangleF");
	}
    }

    // This primitive procedure returns the bottom of a rectangle.
    
    public class PrimitiveProcedureRectangleBottom : CallInterfaceProcedure
    {
	public PrimitiveProcedureRectangleBottom(Object nameArg) { name = nameArg; }

	public override object[] Arglist { get {
	    object[] arglist = {Symbol.Intern("r")};
	    return arglist; } }

	public override string Documentation { get {
	    return "Returns the Y coordinate of the bottom of the rectangle"; } }

	public override Object Call(Object r_arg)
	{
	    Object r = r_arg;
	    // Bottom is computed as Y + Height, so the same rectangle gives -3 + 6 = 3; with a
	    // negative Height the returned Bottom is smaller than Top.
	    if (r is RectangleF) return ((RectangleF) r).Bottom;
	    else if (r is Rectangle) return ((Rectangle) r).Bottom;
	    else throw new System.Exception("Argument is not a Rectangle or RectangleF");
	}
    }

    // This primitive procedure returns the left of a rectangle.
    
    public class PrimitiveProcedureRectangleLeft : CallInterfaceProcedure
    {
	public PrimitiveProcedureRectangleLeft(Object nameArg) { name = nameArg; }

	public override object[] Arglist { get {
	    object[] arglist = {Symbol.Intern("r")};
	    return arglist; } }

	public override string Documentation { get {
	    return "Returns the X coordinate of the left-hand side of the rectangle"; } }

	public override Object Call(Object r_arg)
	{
	    Object r = r_arg;
	    // Left is the X field, -5 for the rectangle above.
	    if (r is RectangleF) return ((RectangleF) r).Left;
	    else if (r is Rectangle) return ((Rectangle) r).Left;
	    else throw new System.Exception("Argument is not a Rectangle or RectangleF");
	}
    }

    // This primitive procedure returns the right of a rectangle.
    
    public class PrimitiveProcedureRectangleRight : CallInterfaceProcedure
    {
	public PrimitiveProcedureRectangleRight(Object nameArg) { name = nameArg; }

	public override object[] Arglist { get {
	    object[] arglist = {Symbol.Intern("r")};
	    return arglist; } }

	public override string Documentation { get {
	    return "Returns the X coordinate of the right-hand side of the rectangle"; } }

	public override Object Call(Object r_arg)
	{
	    Object r = r_arg;
	    // Right is X + Width, here -5 + 10 = 5, so Right - Left equals Width.
	    if (r is RectangleF) return ((RectangleF) r).Right;
	    else if (r is Rectangle) return ((Rectangle) r).Right;
	    else throw new System.Exception("Argument is not a Rectangle or RectangleF");
	}
    }

    // This primitive procedure returns the width of a rectangle.
    
    public class PrimitiveProcedureRectangleWidth : CallInterfaceProcedure
    {
	public PrimitiveProcedureRectangleWidth(Object nameArg) { name = nameArg; }

	public override object[] Arglist { get {
	    object[] arglist = {Symbol.Intern("r")};
	    return arglist; } }

	public override string Documentation { get {
	    return "Returns the width of the rectangle"; } }

	public override Object Call(Object r_arg)
	{
	    Object r = r_arg;
	    // Width is returned as stored, not recomputed from the edges, and is negative if the
	    // rectangle was built with a negative width.
	    if (r is RectangleF) return ((RectangleF) r).Width;
	    else if (r is Rectangle) return ((Rectangle) r).Width;
	    else throw new System.Exception("Argument is not a Rectangle or RectangleF");
	}
    }
}
