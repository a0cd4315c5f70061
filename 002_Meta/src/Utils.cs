/*
 * Holds shared helpers for the interpreter. GenericEQ compares numbers across int and double,
 * compares chars and bools by value, and falls back to reference equality for everything else.
 * Utils also keeps one shared Random instance.
 */
using System;


namespace Meta
{

  public abstract class Utils
  {
      public static bool GenericEQ(object a, Object b)
      {
	  if (a is double) {
	      if (b is double) {
		  // Mixed comparisons widen the int to double. Example: 3 and 3.0 are equal, while an int
		  // and a long are never equal.
		  return Convert.ToDouble(a) == Convert.ToDouble(b);
	      } else if (b is int) {
		  return Convert.ToDouble(a) == Convert.ToDouble(((int) b));
	      } else {
		  return false;
	      }
	  } else if (a is int) {
	      if (b is int) {
		  return ((int) a) == ((int) b);
	      } else if (b is double) {
		  return Convert.ToDouble(b) == Convert.ToDouble(((int) a));
	      } else {
		  return false;
	      }
	  } else if (a is char && b is char) {
	      return ((char) a) == ((char) b);
	  } else if (a is bool && b is bool) {
	      return ((bool) a) == ((bool) b);
	  } else {
	      // Object ==, so two equal strings in separate instances compare false.
	      return a == b;
	  }
      }

      public static Random randomGenerator = new Random();
  }
}
