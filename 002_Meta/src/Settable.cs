/*
 * Procedures that also provide a Setter taking a new value.
 */
namespace Meta
{
public abstract class Settable : Procedure
  { public abstract object Setter(object newValue); }
}
