/*
 * Implements drawing primitives for the interpreter. Each class wraps one operation on
 * System.Drawing values as a CallInterfaceProcedure: Arglist gives its parameter names,
 * Documentation (where present) gives its help text, and its Call overloads take one accepted
 * argument count each. Every constructor here only records the name the procedure is bound under.
 * Arguments arrive as untyped objects, are checked with is/as tests or Utilities.IsNumber,
 * converted, and returned boxed. Colour components are clamped into 0–255 before Color.FromArgb,
 * and the bitmap builders call user procedures once per pixel through TracedCall.
 */
using Meta;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace New2D {
/*******
 **
 **	RECTANGLE HEIGHT
 **
 *******/

public class PrimitiveProcedureRectangleHeight : CallInterfaceProcedure {

/// <summary>
/// Stores the binding name in the inherited name field. The other constructors in this file follow
/// the same pattern.
/// </summary>
public PrimitiveProcedureRectangleHeight(object nameArg)

    { this.name = nameArg; }


public override object[] Arglist

    { get
	{
	// Builds a fresh one-element array on every read, so callers may alter it without affecting
	// later reads.
	object[] result = new object[1];
	result[0] = Symbol.Intern("r");
	return result;
	}
    }

public override string Documentation

    { get { return "Returns the height of the rectangle"; } }


/// <summary>
/// The boxed result's type follows the input: a RectangleF yields a float and a Rectangle yields an
/// int. For example, a Rectangle(0, 0, 30, 40) returns 40.
/// </summary>
public override object Call(object r_arg)
{
    object r = r_arg ;


    // RectangleF is tested first. The two types are distinct structs, so the order only decides
    // which branch matches, never which value is read.
    if (r is System.Drawing.RectangleF) {
	return ((System.Drawing.RectangleF) r).Height;
    } else if (r is System.Drawing.Rectangle) {
	return ((Rectangle) r).Height;
    } else {
	// Any other input, including null, ends in a plain Exception rather than
	// ArgumentTypeException.
	throw new Exception("Argument is not a Rectangle or RectangleF");
    }

}

} // end of class PrimitiveProcedureRectangleHeight








 
 
/*******
 **
 **     COLOR
 **
 *******/

public class PrimitiveProcedureColor : CallInterfaceProcedure {

public PrimitiveProcedureColor(object nameArg)

    { this.name = nameArg; }


public override object[] Arglist

    { get
	{
	// The four entries give the longest form. The shown Call overloads accept one, three or four
	// arguments.
	object[] result = new object[4];
	result[0] = Symbol.Intern("red");
	result[1] = Symbol.Intern("green");
	result[2] = Symbol.Intern("blue");
	result[3] = Symbol.Intern("<alpha>");
	return result;
	}
    }

public override string Documentation

    { get { return "Returns the color with the specified name, RGB values, or RGBA values."; } }


/// <summary>
/// The single-argument form looks a colour up by name. A string is tried first, and a Symbol
/// contributes its name field.
/// </summary>
public override object Call(object name)
{
    object n = name;
    string s = n as string;
    if (s == null) {
	Symbol sym = n as Symbol;
	if (sym == null) {
	    throw new Exception("Color name is not a string or symbol");
	} else {
	    // A Symbol is resolved exactly as its name string would be, so a symbol and a string with
	    // the same text give the same Color.
	    return Color.FromName(sym.name);
	}
    } else {
	return Color.FromName(s);
    }

}



// Red, Green, Blue

public override object Call(object red, object green, object blue)
{
    object r = red;
    object g = green;
    object b = blue;


    // Convert.ToInt32 rounds fractional values to the nearest integer, with halves going to the
    // even one, and the result is then clamped. For example, 300 becomes 255, -20 becomes 0, and
    // 127.5 becomes 128.
    int ri = System.Math.Max(0, System.Math.Min(255, Convert.ToInt32(r)));
		
    int gi = System.Math.Max(0, System.Math.Min(255, Convert.ToInt32(g)));
		
    int bi = System.Math.Max(0, System.Math.Min(255, Convert.ToInt32(b)));


    // Alpha is fixed at 255, so three-component colours are always fully opaque.
    return Color.FromArgb(255,ri,gi,bi);
}




// Red, Green, blue, alpha

public override object Call(object red, object green, object blue, object alpha)
{
    object r = red;
    object g = green;
    object b = blue;
    object a = alpha;


    int ri = System.Math.Max(0, System.Math.Min(255, Convert.ToInt32(r)));
		
    int gi = System.Math.Max(0, System.Math.Min(255, Convert.ToInt32(g)));
		
    int bi = System.Math.Max(0, System.Math.Min(255, Convert.ToInt32(b)));

    // Alpha is clamped the same way as the other channels. 0 gives a fully transparent colour and
    // 255 a fully opaque one.
    int ai = System.Math.Max(0, System.Math.Min(255, Convert.ToInt32(a)));

    // Color.FromArgb takes alpha first, which is why ai leads even though it is the last argument.
    return Color.FromArgb(ai, ri, gi, bi);

}



} // end of class PrimitiveProcedureColor








/*******
 **
 **     RED
 **
 *******/

public class PrimitiveProcedureRed : CallInterfaceProcedure {

public PrimitiveProcedureRed(object nameArg)

    { this.name = nameArg; }


public override object[] Arglist

    { get
	{
	object[] result = new object[1];
	result[0] = Symbol.Intern("color-arg-0");
	return result;
	}
    }

public override string Documentation

    { get { return "Returns the amount of red light in the color as a number from 0 to 255"; } }


/// <summary>
/// Rejects anything that is not a boxed Color with ArgumentTypeException, naming the parameter as
/// it appears in Arglist.
/// </summary>
public override object Call(object colorArg0_arg)
{
    // Check if colorArg0_arg has type Color
    if (!(colorArg0_arg is Color)) throw new ArgumentTypeException("color-arg-0", colorArg0_arg, typeof(System.Drawing.Color));


    // Cast color-arg-0 to type Color
    Color colorArg0 = (Color) colorArg0_arg;


    // Color.R is a byte, so the caller receives a boxed byte in 0–255 rather than an int.
    return colorArg0.R;
}



} // end of class PrimitiveProcedureRed








/*******
 **
 **     GREEN
 **
 *******/

public class PrimitiveProcedureGreen : CallInterfaceProcedure {

public PrimitiveProcedureGreen(object nameArg)

    { this.name = nameArg; }


public override object[] Arglist

    { get
	{
	object[] result = new object[1];
	result[0] = Symbol.Intern("color-arg-0");
	return result;
	}
    }

public override string Documentation

    { get { return "Returns the amount of green light in the color as a number from 0 to 255"; } }



public override object Call(object colorArg0_arg)
{
    // Check if colorArg0_arg has type Color
    if (!(colorArg0_arg is Color)) throw new ArgumentTypeException("color-arg-0", colorArg0_arg, typeof(System.Drawing.Color));


    // Cast color-arg-0 to type Color
    Color colorArg0 = (Color) colorArg0_arg;


    // Returns the green channel as a boxed byte. The type check above follows the red procedure's
    // pattern.
    return colorArg0.G;
}



} // end of class PrimitiveProcedureGreen








/*******
 **
 **     BLUE
 **
 *******/

public class PrimitiveProcedureBlue : CallInterfaceProcedure {

public PrimitiveProcedureBlue(object nameArg)

    { this.name = nameArg; }


public override object[] Arglist

    { get
	{
	object[] result = new object[1];
	result[0] = Symbol.Intern("color-arg-0");
	return result;
	}
    }

public override string Documentation

    { get { return "Returns the amount of blue light in the color as a number from 0 to 255"; } }


public override object Call(object colorArg0_arg)
{
    // Check if colorArg0_arg has type Color
    if (!(colorArg0_arg is Color)) throw new ArgumentTypeException("color-arg-0", colorArg0_arg, typeof(System.Drawing.Color));


    // Cast color-arg-0 to type Color
    Color colorArg0 = (Color) colorArg0_arg;


    // Returns the blue channel as a boxed byte in 0–255.
    return colorArg0.B;
}



} // end of class PrimitiveProcedureBlue








/*******
 **
 **     ALPHA
 **
 *******/

public class PrimitiveProcedureAlpha : CallInterfaceProcedure {

public PrimitiveProcedureAlpha(object nameArg)

    { this.name = nameArg; }


public override object[] Arglist

    { get
	{
	object[] result = new object[1];
	result[0] = Symbol.Intern("color-arg-0");
	return result;
	}
    }

public override string Documentation

    { get { return "Returns the amount of transparency of the color as a number from 0 to 255"; } }


public override object Call(object colorArg0_arg)
{
    // Check if colorArg0_arg has type Color
    if (!(colorArg0_arg is Color)) throw new ArgumentTypeException("color-arg-0", colorArg0_arg, typeof(System.Drawing.Color));


    // Cast color-arg-0 to type Color
    Color colorArg0 = (Color) colorArg0_arg;


    // Color.A is the opacity channel: 255 means fully opaque and 0 fully transparent.
    return colorArg0.A;
}



} // end of class PrimitiveProcedureAlpha








/*******
 **
 **	INTENSITY
 **
 *******/

public class PrimitiveProcedureIntensity : CallInterfaceProcedure {

public PrimitiveProcedureIntensity(object nameArg)

    { this.name = nameArg; }


public override object[] Arglist

    { get
	{
	object[] result = new object[1];
	result[0] = Symbol.Intern("color");
	return result;
	}
    }

/// <summary>
/// Averages the three colour channels and ignores alpha.
/// </summary>
public override object Call(object color_arg)
{
    // Check if color_arg has type Color
    if (!(color_arg is Color)) throw new ArgumentTypeException("color", color_arg, typeof(System.Drawing.Color));


    // Cast color to type Color
    Color color = (Color) color_arg;


    float r, g, b;


    r = (float) color.R;
    g = (float) color.G;
    b = (float) color.B;


    // The sum is at most 765, so it stays exact in float before being widened to double. For
    // example, pure red (255, 0, 0) gives 85.0 and white gives 255.0.
    return (double) (r + g + b) / 3.0;
}



} // end of class PrimitiveProcedureIntensity








/*******
 **
 **	NOISE
 **
 *******/

public class PrimitiveProcedureNoise : CallInterfaceProcedure {

public PrimitiveProcedureNoise(object nameArg)

    { this.name = nameArg; }


public override object[] Arglist

    { get
	{
	object[] result = new object[1];
	result[0] = Symbol.Intern("point");
	return result;
	}
    }

public override string Documentation

    { get { return "Returns a random number that varies with point"; } }


/// <summary>
/// Passes the argument through unchecked. Any validation of the point's type is left to
/// PerlinNoise.Noise.
/// </summary>
public override object Call(object point_arg)
{
    object point = point_arg;
    return PerlinNoise.Noise(point);
}



} // end of class PrimitiveProcedureNoise








/*******
 **
 **	TURBULENCE
 **
 *******/

public class PrimitiveProcedureTurbulence : CallInterfaceProcedure {

public PrimitiveProcedureTurbulence(object nameArg)

    { this.name = nameArg; }


public override object[] Arglist

    { get
	{
	object[] result = new object[4];
	result[0] = Symbol.Intern("point/number");
	result[1] = Symbol.Intern("alpha");
	result[2] = Symbol.Intern("beta");
	result[3] = Symbol.Intern("iterations");
	return result;
	}
    }

public override string Documentation

    { get { return "The Perlin turbulence function"; } }



// (exports (turbulence 1))
public override object Call(object pointSLnumber)
{
    float degrees;
    degrees = 2.0f;
    return PerlinNoise.Turbulence(pointSLnumber, degrees, degrees, 4);
}

// (exports (turbulence 4))
public override object Call(object pointSLnumber, object alpha, object beta, object iterations)
{
    if (!Utilities.IsNumber(alpha)) throw new ArgumentTypeException("alpha", alpha, typeof(double));
    if (!Utilities.IsNumber(beta)) throw new ArgumentTypeException("beta", beta, typeof(double));
    // iterations must be a boxed Int32 exactly. A double such as 4.0 is rejected even though it is
    // whole, whereas alpha and beta accept whatever Utilities.IsNumber accepts.
    if (!(iterations is Int32)) throw new ArgumentTypeException("iterations", iterations, typeof(int));
    
    // alpha and beta are narrowed to float, because PerlinNoise.Turbulence is called with float
    // parameters in both overloads.
    return PerlinNoise.Turbulence(pointSLnumber, Convert.ToSingle(alpha), Convert.ToSingle(beta), Convert.ToInt32(iterations));
}



} // end of class PrimitiveProcedureTurbulence








/*******
 **
 **	GRAY
 **
 *******/

public class PrimitiveProcedureGray : CallInterfaceProcedure {

public PrimitiveProcedureGray(object nameArg)

    { this.name = nameArg; }


public override object[] Arglist

    { get
	{
	object[] result = new object[1];
	result[0] = Symbol.Intern("intensity");
	return result;
	}
    }

/// <summary>
/// Turns one number into an opaque grey whose three channels all equal the clamped intensity.
/// </summary>
public override object Call(object intensity_arg)
{
    if (!Utilities.IsNumber(intensity_arg)) throw new ArgumentTypeException("intensity", intensity_arg, typeof(double));


    double intensity = Convert.ToDouble(intensity_arg);


    // The cast truncates toward zero instead of rounding as the color procedure does. For example,
    // 127.9 gives 127, 300.0 gives 255 and -4.2 gives 0.
    int i = System.Math.Max(0, System.Math.Min(255, (int) intensity));


    return Color.FromArgb(255, i, i, i);
}



} // end of class PrimitiveProcedureGray
 
 
 
 
 
 
 
 
 
 
 
 
 
 






/*******
 **
 **     WIDTH
 **
 *******/

public class PrimitiveProcedureWidth : CallInterfaceProcedure {

public PrimitiveProcedureWidth(object nameArg)

    { this.name = nameArg; }


public override object[] Arglist

    { get
	{
	object[] result = new object[1];
	result[0] = Symbol.Intern("image/picture/rectangle");
	return result;
	}
    }

public override string Documentation

    { get { return "Returns the width of the specified object in pixels."; } }



/// <summary>
/// Accepts four kinds of object. The boxed result is an int for Image and Rectangle, a float for
/// RectangleF, and whatever Picture.BoundingBox.Width yields for a picture.
/// </summary>
public override object Call(object imageSLpictureSLrectangle_arg)
{
    object imageSLpictureSLrectangle = imageSLpictureSLrectangle_arg;


    // Image is tested first, so any Image subclass, including Bitmap, is measured by its pixel
    // width.
    if (imageSLpictureSLrectangle is System.Drawing.Image) {
	return ((System.Drawing.Image) imageSLpictureSLrectangle).Width;
    } else if (imageSLpictureSLrectangle is System.Drawing.Rectangle) {
	return ((System.Drawing.Rectangle) imageSLpictureSLrectangle).Width;
    } else if (imageSLpictureSLrectangle is System.Drawing.RectangleF) {
	return ((System.Drawing.RectangleF) imageSLpictureSLrectangle).Width;
    } else if (imageSLpictureSLrectangle is Picture) {
	return ((Picture) imageSLpictureSLrectangle).BoundingBox.Width;
    } else {
	// Unrecognised input, including null, is reported through EvalStack.Throw. If that call
	// returns, the caller receives null.
	EvalStack.Throw(new ArgumentException("Argument must be an image, picture, or rectangle"), null, null);
	return null;
   }


}



} // end of class PrimitiveProcedureWidth








/*******
 **
 **     LEFT-EDGE
 **
 *******/

public class PrimitiveProcedureLeftEdge : CallInterfaceProcedure {

public PrimitiveProcedureLeftEdge(object nameArg)

    { this.name = nameArg; }


public override object[] Arglist

    { get
	{
	object[] result = new object[1];
	result[0] = Symbol.Intern("picture/rectangle");
	return result;
	}
    }

public override string Documentation

    { get { return "Returns the X coordinate of the left edge of the specified object in pixels."; } }



/// <summary>
/// Unlike width, the edge procedures do not accept an Image, only rectangles and pictures.
/// </summary>
public override object Call(object pictureSLrectangle_arg)
{
    object pictureSLrectangle = pictureSLrectangle_arg;


    if (pictureSLrectangle is System.Drawing.Rectangle) {
	// Left is the X coordinate itself. For example, Rectangle(10, 20, 30, 40) gives 10.
	return ((System.Drawing.Rectangle) pictureSLrectangle).Left;
    } else if (pictureSLrectangle is System.Drawing.RectangleF) {
	return ((System.Drawing.RectangleF) pictureSLrectangle).Left;
    } else if (pictureSLrectangle is Picture) {
	return ((Picture) pictureSLrectangle).BoundingBox.Left;
    } else {
	EvalStack.Throw(new ArgumentException("Argument must be an picture, or rectangle"), null, null);
	return null;
   }


}



} // end of class PrimitiveProcedureLeftEdge








/*******
 **
 **     RIGHT-EDGE
 **
 *******/

public class PrimitiveProcedureRightEdge : CallInterfaceProcedure {

public PrimitiveProcedureRightEdge(object nameArg)

    { this.name = nameArg; }


public override object[] Arglist

    { get
	{
	object[] result = new object[1];
	result[0] = Symbol.Intern("picture/rectangle");
	return result;
	}
    }

public override string Documentation

    { get { return "Returns the X coordinate of the right edge of the specified object in pixels."; } }


public override object Call(object pictureSLrectangle_arg)
{
    object pictureSLrectangle = pictureSLrectangle_arg;

        if (pictureSLrectangle is System.Drawing.Rectangle) {
	// Right is X + Width, so Rectangle(10, 20, 30, 40) gives 40. That is one past the last covered
	// integer column.
	return ((System.Drawing.Rectangle) pictureSLrectangle).Right;
    } else if (pictureSLrectangle is System.Drawing.RectangleF) {
	return ((System.Drawing.RectangleF) pictureSLrectangle).Right;
    } else if (pictureSLrectangle is Picture) {
	return ((Picture) pictureSLrectangle).BoundingBox.Right;
    } else {
	// If EvalStack.Throw returns, the caller receives null.
	EvalStack.Throw(new ArgumentException("Argument must be an picture, or rectangle"), null, null);
	return null;
   }

}



} // end of class PrimitiveProcedureRightEdge








/*******
 **
 **     HEIGHT
 **
 *******/

public class PrimitiveProcedureHeight : CallInterfaceProcedure {

public PrimitiveProcedureHeight(object nameArg)

    { this.name = nameArg; }


public override object[] Arglist

    { get
	{
	object[] result = new object[1];
	result[0] = Symbol.Intern("image/picture/rectangle");
	return result;
	}
    }

public override string Documentation

    { get { return "Returns the height of the specified object in pixels."; } }



/// <summary>
/// Mirrors width, with the same type order and the same result types, but reads Height.
/// </summary>
public override object Call(object imageSLpictureSLrectangle_arg)
{
    object imageSLpictureSLrectangle = imageSLpictureSLrectangle_arg;


    if (imageSLpictureSLrectangle is System.Drawing.Image) {
	return ((System.Drawing.Image) imageSLpictureSLrectangle).Height;
    } else if (imageSLpictureSLrectangle is System.Drawing.Rectangle) {
	return ((System.Drawing.Rectangle) imageSLpictureSLrectangle).Height;
    } else if (imageSLpictureSLrectangle is System.Drawing.RectangleF) {
	return ((System.Drawing.RectangleF) imageSLpictureSLrectangle).Height;
    } else if (imageSLpictureSLrectangle is Picture) {
	return ((Picture) imageSLpictureSLrectangle).BoundingBox.Height;
    } else {
	EvalStack.Throw(new ArgumentException("Argument must be an image, picture, or rectangle"), null, null);
	return null;
   }


}



} // end of class PrimitiveProcedureHeight








/*******
 **
 **     TOP-EDGE
 **
 *******/

public class PrimitiveProcedureTopEdge : CallInterfaceProcedure {

public PrimitiveProcedureTopEdge(object nameArg)

    { this.name = nameArg; }


public override object[] Arglist

    { get
	{
	object[] result = new object[1];
	result[0] = Symbol.Intern("picture/rectangle");
	return result;
	}
    }

public override string Documentation

    { get { return "Returns the Y coordinate of the top of the specified object in pixels."; } }



public override object Call(object pictureSLrectangle_arg)
{
    object pictureSLrectangle = pictureSLrectangle_arg;

 	if (pictureSLrectangle is System.Drawing.Rectangle) {
	// Top equals Y. For example, Rectangle(10, 20, 30, 40) gives 20.
	return ((System.Drawing.Rectangle) pictureSLrectangle).Top;
    } else if (pictureSLrectangle is System.Drawing.RectangleF) {
	return ((System.Drawing.RectangleF) pictureSLrectangle).Top;
    } else if (pictureSLrectangle is Picture) {
	return ((Picture) pictureSLrectangle).BoundingBox.Top;
    } else {
	EvalStack.Throw(new ArgumentException("Argument must be an picture, or rectangle"), null, null);
	return null;
   }
}



} // end of class PrimitiveProcedureTopEdge








/*******
 **
 **     BOTTOM-EDGE
 **
 *******/

public class PrimitiveProcedureBottomEdge : CallInterfaceProcedure {

public PrimitiveProcedureBottomEdge(object nameArg)

    { this.name = nameArg; }


public override object[] Arglist

    { get
	{
	object[] result = new object[1];
	result[0] = Symbol.Intern("picture/rectangle");
	return result;
	}
    }

public override string Documentation

    { get { return "Returns the Y coodinate of the bottom of the specified object in pixels."; } }


public override object Call(object pictureSLrectangle_arg)
{
    object pictureSLrectangle = pictureSLrectangle_arg;
 	if (pictureSLrectangle is System.Drawing.Rectangle) {
	// Bottom is Y + Height, so Rectangle(10, 20, 30, 40) gives 60.
	return ((System.Drawing.Rectangle) pictureSLrectangle).Bottom;
    } else if (pictureSLrectangle is System.Drawing.RectangleF) {
	return ((System.Drawing.RectangleF) pictureSLrectangle).Bottom;
    } else if (pictureSLrectangle is Picture) {
	return ((Picture) pictureSLrectangle).BoundingBox.Bottom;
    } else {
	EvalStack.Throw(new ArgumentException("Argument must be an picture, or rectangle"), null, null);
	return null;
   }
}



} // end of class PrimitiveProcedureBottomEdge








/*******
 **
 **	CENTER
 **
 *******/

public class PrimitiveProcedureCenter : CallInterfaceProcedure {

public PrimitiveProcedureCenter(object nameArg)

    { this.name = nameArg; }


public override object[] Arglist

    { get
	{
	object[] result = new object[1];
	result[0] = Symbol.Intern("pict");
	return result;
	}
    }

public override string Documentation

    { get { return "The center point of the bounding box of picture"; } }


/// <summary>
/// Only a Picture is accepted here. A bare rectangle fails the type check.
/// </summary>
public override object Call(object pict_arg)
{
    // Check if pict_arg has type Picture
    if (!(pict_arg is Picture)) throw new ArgumentTypeException("pict", pict_arg, typeof(Picture));


    // Cast pict to type Picture
    Picture pict = (Picture) pict_arg;


    RectangleF box;


    box = pict.BoundingBox;


    // Averages opposite edges of the bounding box. For example, Left 10, Right 30, Top 0 and
    // Bottom 20 give PointF(20, 10). The result is always a PointF, even for integral boxes.
    return new PointF((((float) box.Right) + ((float) box.Left)) / 2, (((float) box.Top) + ((float) box.Bottom)) / 2);
}



} // end of class PrimitiveProcedureCenter








/*******
 **
 **	GRADIENT-BRUSH
 **
 *******/

public class PrimitiveProcedureGradientBrush : CallInterfaceProcedure {

public PrimitiveProcedureGradientBrush(object nameArg)

    { this.name = nameArg; }


public override object[] Arglist

    { get
	{
	object[] result = new object[4];
	result[0] = Symbol.Intern("rectangle");
	result[1] = Symbol.Intern("start-color");
	result[2] = Symbol.Intern("end-color");
	result[3] = Symbol.Intern("direction");
	return result;
	}
    }

/// <summary>
/// All four arguments are validated before any cast, so a bad argument fails with its own parameter
/// name.
/// </summary>
public override object Call(object rectangle_arg, object startColor_arg, object endColor_arg, object direction_arg)
{
    // Check if rectangle_arg has type RectangleF
    if (!(rectangle_arg is RectangleF)) throw new ArgumentTypeException("rectangle", rectangle_arg, typeof(System.Drawing.RectangleF));


    // Check if startColor_arg has type Color
    if (!(startColor_arg is Color)) throw new ArgumentTypeException("start-color", startColor_arg, typeof(System.Drawing.Color));


    // Check if endColor_arg has type Color
    if (!(endColor_arg is Color)) throw new ArgumentTypeException("end-color", endColor_arg, typeof(System.Drawing.Color));


    // Check if direction_arg has type Double
    if (!(Utilities.IsNumber(direction_arg))) throw new ArgumentTypeException("direction", direction_arg, typeof(double));


    // Cast rectangle to type RectangleF
    RectangleF rectangle = (RectangleF) rectangle_arg;


    // Cast start-color to type Color
    Color startColor = (Color) startColor_arg;


    // Cast end-color to type Color
    Color endColor = (Color) endColor_arg;


    // Cast direction to type Double
    double direction = Convert.ToDouble(direction_arg);
    


    // The direction is an angle in degrees, measured clockwise from the rectangle's x-axis. The
    // gradient runs from startColor to endColor across the rectangle.
    return new LinearGradientBrush(rectangle, startColor, endColor, (float) direction);

}



} // end of class PrimitiveProcedureGradientBrush
 








/*******
 **
 **     PEN
 **
 *******/

public class PrimitiveProcedurePen : CallInterfaceProcedure {

public PrimitiveProcedurePen(object nameArg)

    { this.name = nameArg; }


public override object[] Arglist

    { get
	{
	object[] result = new object[2];
	result[0] = Symbol.Intern("pen-color");
	result[1] = Symbol.Intern("width");
	return result;
	}
    }

public override string Documentation

    { get { return "Creates a new pen object with the specified color and width"; } }


 /// <summary>
 /// width must be a boxed Int32. The colour may be a Symbol, a string or a Color.
 /// </summary>
 public override object Call(object penColor_arg, object width_arg)
{
    // Check if width_arg has type Int32
    if (!(width_arg is Int32)) throw new ArgumentTypeException("width", width_arg, typeof(int));


    // Cast width to type Int32
    int width = (int) width_arg;


    object penColor = penColor_arg;


	Color color;
    // Symbol and string names are resolved through Color.FromName, in the same way as the
    // one-argument color procedure.
    if (penColor is Symbol) {
    	Symbol sym = (Symbol) penColor;
		color = Color.FromName(sym.name);
	} else if (penColor is string) {
	string s = (string) penColor;
		color = Color.FromName(s);
		} else
	{
        // Any other value is unboxed as a Color. A different value type raises
        // InvalidCastException, and null raises NullReferenceException.
        color = (Color) penColor;
		}

    // The integer width is widened to float, as the Pen constructor requires.
    return new Pen(color, (float) width);

}



} // end of class PrimitiveProcedurePen








/*******
 **
 **	BITMAP-FROM-PROCEDURE
 **
 *******/

public class BadPixelValueException : Exception {

    /// <summary>
    /// The value the pixel procedure returned that could not be turned into a colour.
    /// </summary>
    public object value;
    /// <summary>
    /// The column (X) and row (Y) of the pixel being computed when the bad value appeared.
    /// </summary>
    public Point coordinates;
    /// <summary>
    /// The user procedure that produced the value, so the error can point back to it.
    /// </summary>
    public Procedure procedure;


    public BadPixelValueException(object valueArg, Point coordinatesArg, Procedure procedureArg)
    {
    	this.value = valueArg;
	this.coordinates = coordinatesArg;
	this.procedure = procedureArg;
    }
}




/// <summary>
/// Builds a new bitmap by calling a user procedure once for each pixel and converting each result
/// into that pixel's colour.
/// </summary>
public class PrimitiveProcedureBitmapFromProcedure : CallInterfaceProcedure {

public PrimitiveProcedureBitmapFromProcedure(object nameArg)

    { this.name = nameArg; }


public override object[] Arglist

    { get
	{
	object[] result = new object[3];
	result[0] = Symbol.Intern("proc");
	result[1] = Symbol.Intern("width");
	result[2] = Symbol.Intern("height");
	return result;
	}
    }

public override string Documentation

    { get { return "Creates a bitmap whose pixels are computed by PROC"; } }


public override object Call(object proc_arg, object width_arg, object height_arg)
{
    // Check if proc_arg has type Procedure
    if (!(proc_arg is Procedure)) throw new ArgumentTypeException("proc", proc_arg, typeof(Procedure));


    // Check if width_arg has type Int32
    if (!(width_arg is Int32)) throw new ArgumentTypeException("width", width_arg, typeof(int));


    // Check if height_arg has type Int32
    if (!(height_arg is Int32)) throw new ArgumentTypeException("height", height_arg, typeof(int));


    // Cast proc to type Procedure
    Procedure proc = (Procedure) proc_arg;


    // Cast width to type Int32
    int width = (int) width_arg;


    // Cast height to type Int32
    int height = (int) height_arg;


    // A zero or negative width or height is rejected by the Bitmap constructor before the
    // procedure is ever called.
    Bitmap result  =  new Bitmap(width ,height );

    // The calling convention is chosen once, up front. When proc's Arglist has exactly two
    // entries, proc receives the column and row as two separate ints. Otherwise it receives a
    // single Point.
    bool hasOneArg  =  (((object[]) proc .Arglist ).Length  ==  2);

    // The column is the outer loop, so pixels are visited column by column: (0,0), (0,1), …
    // (0,height-1), then (1,0). A procedure with side effects sees that order.
    for (int x_loc  =  0; x_loc  <  width; x_loc ++)

   	{

		for (int y_loc  =  0; y_loc  <  height; y_loc ++)
	     {
      
      
                 object ret;
                if (hasOneArg){
                    ret = proc.TracedCall((object)x_loc , (object)y_loc );
				}
                else {
                    ret = proc.TracedCall(new Point(x_loc , y_loc ));
				}
                // A Color result is written as-is, alpha included.
                if (ret is Color) result.SetPixel(x_loc , y_loc , (Color) ret);

                else if (Utilities.IsNumber((object) ret )) {
                    // A numeric result becomes an opaque grey after rounding and clamping. For
                    // example, 300 gives white, -1 gives black, and 127.6 gives 128.
                    int i  =  System.Math.Max(0, System.Math.Min(255, Convert.ToInt32(ret)));;
                    result.SetPixel(x_loc , y_loc , Color.FromArgb(255, i, i, i));
                }
                else {
                    // Any other result aborts the whole bitmap. The exception carries the value,
                    // its coordinates and proc, and the partly filled bitmap is dropped.
                    throw new BadPixelValueException((object) ret , new Point(x_loc , y_loc ), proc );
                }
        

        	}  // for (y = 0

	}  // for (x = ..


	return result;

}



} // end of class PrimitiveProcedureBitmapFromProcedure








/*******
 **
 **     MAP-BITMAP
 **
 *******/

public class PrimitiveProcedureMapBitmap : CallInterfaceProcedure {

public PrimitiveProcedureMapBitmap(object nameArg)

    { this.name = nameArg; }


public override object[] Arglist

    { get
	{
	object[] result = new object[3];
	result[0] = Symbol.Intern("procedure");
	result[1] = Symbol.Intern("image");
	result[2] = Symbol.Intern("...");
	return result;
	}
    }

public override string Documentation

    { get { return "Creates a new bitmap by passing the pixels of IMAGE(s) through PROCEDURE"; } }


/// <summary>
/// One-image form: each source pixel's Color is passed to procedure, and the returned Color becomes
/// the result pixel at the same position.
/// </summary>
public override object Call(object p, object i1)
{
    // Convert argument to a form suitable for Cild
    Procedure procedure = null;

    Procedure procArg;

    procArg = p as Procedure;

    if (procArg == null)

    	{
	
	throw new ArgumentTypeException("procedure", p, typeof(Procedure));
	}

    procedure = (Procedure) procArg;

    // Convert argument to a form suitable for Cild
    Bitmap image = null;

    Bitmap imageArg;

    imageArg = i1 as Bitmap;

    if (imageArg == null)

    	{
	
	throw new ArgumentTypeException("image", i1, typeof(System.Drawing.Bitmap));
	}

    image = (Bitmap) imageArg;
    // The result takes its size from this image.
    int imageW    = image.Width , imageH = image.Height;

    Bitmap result = new Bitmap(imageW ,imageH );

    // Pixels are visited column by column, with one TracedCall per pixel. A result that is not a
    // Color raises InvalidCastException at the cast and abandons the bitmap.
    for (int colIndex = 0; colIndex < imageW; colIndex++)

	for (int rowIndex = 0; rowIndex < imageH; rowIndex++)      
      	 result.SetPixel(colIndex, rowIndex,
                 (Color) procedure.TracedCall(image.GetPixel(colIndex, rowIndex)));


    return result;

}



// (exports-array (map-bitmap 2))
public override object Call(object p, object i1, object i2)
{
    // Convert argument to a form suitable for Cild
    Procedure procedure = null;

    Procedure procArg;

    procArg = p as Procedure;

    if (procArg == null)

    	{
	
	throw new ArgumentTypeException("procedure", p, typeof(Procedure));
	}

    procedure = (Procedure) procArg;

    // Convert argument to a form suitable for Cild
    Bitmap image = null;

    Bitmap imageArg;

    imageArg = i1 as Bitmap;

    if (imageArg == null)

    	{
	
	throw new ArgumentTypeException("image", i1, typeof(System.Drawing.Bitmap));
	}

    image = (Bitmap) imageArg;

    // Convert argument to a form suitable for Cild
    Bitmap image1 = null;

    Bitmap image1Arg;

    image1Arg = i2 as Bitmap;

    if (image1Arg == null)

    	{
	
	throw new ArgumentTypeException("image", i2, typeof(System.Drawing.Bitmap));
	}

    image1 = (Bitmap) image1Arg;
    // Only the first image's size is used. The second must be at least as large, or GetPixel
    // throws ArgumentOutOfRangeException partway through; a larger second image is simply cropped.
    int imageW    = image.Width , imageH = image.Height;

    Bitmap result = new Bitmap(imageW ,imageH );

    // Both images are read at the same column and row, so corresponding pixels are paired by
    // position.
    for (int colIndex = 0; colIndex < imageW; colIndex++)

	for (int rowIndex = 0; rowIndex < imageH; rowIndex++)                               
               result.SetPixel(colIndex, rowIndex,
                     (Color) procedure.TracedCall(image.GetPixel(colIndex, rowIndex), image1.GetPixel(colIndex, rowIndex)));
    return result;


}



// (exports-array (map-bitmap 3))
public override object Call(object p, object i1, object i2, object i3)
{
    // Convert argument to a form suitable for Cild
    Procedure procedure = null;

    Procedure procArg;

    procArg = p as Procedure;

    if (procArg == null)

    	{
	
	throw new ArgumentTypeException("procedure", p, typeof(Procedure));
	}

    procedure = (Procedure) procArg;

    // Convert argument to a form suitable for Cild
    Bitmap image = null;

    Bitmap imageArg;

    imageArg = i1 as Bitmap;

    if (imageArg == null)

    	{
	
	throw new ArgumentTypeException("image", i1, typeof(System.Drawing.Bitmap));
	}

    image = (Bitmap) imageArg;

    // Convert argument to a form suitable for Cild
    Bitmap image1 = null;

    Bitmap image1Arg;

    image1Arg = i2 as Bitmap;

    if (image1Arg == null)

    	{
	
	throw new ArgumentTypeException("image", i2, typeof(System.Drawing.Bitmap));
	}

    image1 = (Bitmap) image1Arg;

    // Convert argument to a form suitable for Cild
    Bitmap image2 = null;

    Bitmap image2Arg;

    image2Arg = i3 as Bitmap;

    if (image2Arg == null)

    	{
	
	throw new ArgumentTypeException("image", i3, typeof(System.Drawing.Bitmap));
	}

    image2 = (Bitmap) image2Arg;
    // The size again comes from the first image alone. The other two images must cover at least
    // that area.
    int imageW    = image.Width , imageH = image.Height;

    Bitmap result = new Bitmap(imageW ,imageH );
    for (int colIndex = 0; colIndex < imageW; colIndex++)

	for (int rowIndex = 0; rowIndex < imageH; rowIndex++)                               
               result.SetPixel(colIndex, rowIndex,
                     (Color) procedure.TracedCall(image.GetPixel(colIndex, rowIndex), image1.GetPixel(colIndex, rowIndex), image2.GetPixel(colIndex, rowIndex)));

	return result;
}



// (exports-array (map-bitmap 4))
public override object Call(object p, object i1, object i2, object i3, object i4)
{
    // Convert argument to a form suitable for Cild
    Procedure procedure = null;

    Procedure procArg;

    procArg = p as Procedure;

    if (procArg == null)

    	{
	
	throw new ArgumentTypeException("procedure", p, typeof(Procedure));
	}

    procedure = (Procedure) procArg;

    // Convert argument to a form suitable for Cild
    Bitmap image = null;

    Bitmap imageArg;

    imageArg = i1 as Bitmap;

    if (imageArg == null)

    	{
	
	throw new ArgumentTypeException("image", i1, typeof(System.Drawing.Bitmap));
	}

    image = (Bitmap) imageArg;

    // Convert argument to a form suitable for Cild
    Bitmap image1 = null;

    Bitmap image1Arg;

    image1Arg = i2 as Bitmap;

    if (image1Arg == null)

    	{
	
	throw new ArgumentTypeException("image", i2, typeof(System.Drawing.Bitmap));
	}

    image1 = (Bitmap) image1Arg;

    // Convert argument to a form suitable for Cild
    Bitmap image2 = null;

    Bitmap image2Arg;

    image2Arg = i3 as Bitmap;

    if (image2Arg == null)

    	{
	
	throw new ArgumentTypeException("image", i3, typeof(System.Drawing.Bitmap));
	}

    image2 = (Bitmap) image2Arg;

    // Convert argument to a form suitable for Cild
    Bitmap image3 = null;

    Bitmap image3Arg;

    image3Arg = i4 as Bitmap;

    if (image3Arg == null)

    	{
	
	throw new ArgumentTypeException("image", i4, typeof(System.Drawing.Bitmap));
	}

    image3 = (Bitmap) image3Arg;
    // The result has the first image's dimensions. Each of the other three images is read at the
    // same coordinates.
    int imageW    = image.Width , imageH = image.Height;

    Bitmap result = new Bitmap(imageW ,imageH );

    for (int colIndex = 0; colIndex < imageW; colIndex++)

	for (int rowIndex = 0; rowIndex < imageH; rowIndex++)                               
               result.SetPixel(colIndex, rowIndex,
                     (Color) procedure.TracedCall(image.GetPixel(colIndex, rowIndex), image1.GetPixel(colIndex, rowIndex), image2.GetPixel(colIndex, rowIndex), image3.GetPixel(colIndex, rowIndex)));

	return result;
}



} // end of class PrimitiveProcedureMapBitmap








/*******
 **
 **     PIXEL
 **
 *******/

public class PrimitiveProcedurePixel : CallInterfaceProcedure {

public PrimitiveProcedurePixel(object nameArg)

    { this.name = nameArg; }


public override object[] Arglist

    { get
	{
	object[] result = new object[3];
	result[0] = Symbol.Intern("bitmap");
	result[1] = Symbol.Intern("column");
	result[2] = Symbol.Intern("row");
	return result;
	}
    }

public override string Documentation

    { get { return "Returns the pixel color at the specified row and column of the bitmap."; } }


/// <summary>
/// Reads a single pixel. The argument order is bitmap, column (X), then row (Y), matching
/// GetPixel's x, y order.
/// </summary>
public override object Call(object bitmap_arg, object column_arg, object row_arg)
{
    // Check if bitmap_arg has type Bitmap
    if (!(bitmap_arg is Bitmap)) throw new ArgumentTypeException("bitmap", bitmap_arg, typeof(System.Drawing.Bitmap));


    // Check if column_arg has type Int32
    if (!(column_arg is Int32)) throw new ArgumentTypeException("column", column_arg, typeof(int));


    // Check if row_arg has type Int32
    if (!(row_arg is Int32)) throw new ArgumentTypeException("row", row_arg, typeof(int));


    // Cast bitmap to type Bitmap
    Bitmap bitmap = (Bitmap) bitmap_arg;


    // Cast column to type Int32
    int column = (int) column_arg;


    // Cast row to type Int32
    int row = (int) row_arg;


    // A column or row outside the bitmap makes GetPixel throw ArgumentOutOfRangeException. The
    // Color is returned boxed.
    return bitmap.GetPixel(column, row);
}



} // end of class PrimitiveProcedurePixel








/*******
 **
 **	BITMAP?
 **
 *******/

public class PrimitiveProcedureBitmapP : CallInterfaceProcedure {

public PrimitiveProcedureBitmapP(object nameArg)

    { this.name = nameArg; }


public override object[] Arglist

    { get
	{
	object[] result = new object[1];
	result[0] = Symbol.Intern("x");
	return result;
	}
    }

public override string Documentation

    { get { return "True if x is bitmap"; } }


/// <summary>
/// Type predicate: returns a boxed bool and never throws. Null gives false.
/// </summary>
public override object Call(object x_arg)
{
    object x = x_arg;


    // Only Bitmap counts. Other Image subclasses return false here, although width and height
    // still accept them.
    return x is Bitmap;
}



} // end of class PrimitiveProcedureBitmapP








/*******
 **
 **     COLOR?
 **
 *******/

public class PrimitiveProcedureColorP : CallInterfaceProcedure {

public PrimitiveProcedureColorP(object nameArg)

    { this.name = nameArg; }


public override object[] Arglist

    { get
	{
	object[] result = new object[1];
	result[0] = Symbol.Intern("x");
	return result;
	}
    }

public override string Documentation

    { get { return "True if x is a color object"; } }


public override object Call(object x_arg)
{
    object x = x_arg;


    // Any boxed Color is accepted, whether it was made by name or from component values.
    return x is Color;
}



} // end of class PrimitiveProcedureColorP








/*******
 **
 **     FONT?
 **
 *******/

public class PrimitiveProcedureFontP : CallInterfaceProcedure {

public PrimitiveProcedureFontP(object nameArg)

    { this.name = nameArg; }


public override object[] Arglist

    { get
	{
	object[] result = new object[1];
	result[0] = Symbol.Intern("x");
	return result;
	}
    }

public override string Documentation

    { get { return "True if x is a font object"; } }


public override object Call(object x_arg)
{
    object x = x_arg;


    // True for any Font instance, false for null or any other value.
    return x is Font;
}



} // end of class PrimitiveProcedureFontP








/*******
 **
 **	PEN?
 **
 *******/

public class PrimitiveProcedurePenP : CallInterfaceProcedure {

public PrimitiveProcedurePenP(object nameArg)

    { this.name = nameArg; }


public override object[] Arglist

    { get
	{
	object[] result = new object[1];
	result[0] = Symbol.Intern("x");
	return result;
	}
    }

public override string Documentation

    { get { return "True if x is a pen object"; } }


public override object Call(object x_arg)
{
    object x = x_arg;


    // True for Pen objects, such as those made by the pen procedure.
    return x is Pen;
}



} // end of class PrimitiveProcedurePenP








/*******
 **
 **	BRUSH?
 **
 *******/

public class PrimitiveProcedureBrushP : CallInterfaceProcedure {

public PrimitiveProcedureBrushP(object nameArg)

    { this.name = nameArg; }


public override object[] Arglist

    { get
	{
	object[] result = new object[1];
	result[0] = Symbol.Intern("x");
	return result;
	}
    }

public override string Documentation

    { get { return "True if x is a brush object"; } }


public override object Call(object x_arg)
{
    object x = x_arg;


    // Brush is the common base type, so a LinearGradientBrush from gradient-brush also counts.
    return x is Brush;
}



} // end of class PrimitiveProcedureBrushP








/*******
 **
 **     POINT?
 **
 *******/

public class PrimitiveProcedurePointP : CallInterfaceProcedure {

public PrimitiveProcedurePointP(object nameArg)

    { this.name = nameArg; }


public override object[] Arglist

    { get
	{
	object[] result = new object[1];
	result[0] = Symbol.Intern("x");
	return result;
	}
    }

public override string Documentation

    { get { return "True if x is a point"; } }


public override object Call(object x_arg)
{
    object x = x_arg;


    // Both the integer Point and the floating PointF count, for example the PointF returned by
    // center.
    return (x is Point) || (x is PointF);
}



} // end of class PrimitiveProcedurePointP








/*******
 **
 **     RECTANGLE?
 **
 *******/

public class PrimitiveProcedureRectangleP : CallInterfaceProcedure {

public PrimitiveProcedureRectangleP(object nameArg)

    { this.name = nameArg; }


public override object[] Arglist

    { get
	{
	object[] result = new object[1];
	result[0] = Symbol.Intern("x");
	return result;
	}
    }

public override string Documentation

    { get { return "True if x is a rectangle object"; } }


public override object Call(object x_arg)
{
    object x = x_arg;


    // Either rectangle struct counts, although gradient-brush accepts only RectangleF.
    return (x is Rectangle) || (x is RectangleF);
}



} // end of class PrimitiveProcedureRectangleP





} // end of namespace New2D
