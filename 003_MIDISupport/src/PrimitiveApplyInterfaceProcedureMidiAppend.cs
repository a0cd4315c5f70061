/*
 * Exposes MidiObj.Append as a procedure with two arguments, a and b. It returns a new object in
 * which b's first track follows a's.
 */
using MIDISupport;
using Meta;

namespace MIDISupport
{
	/// <summary>
	/// Summary description for PrimitiveApplyInterfaceProcedureMidiAppend.
	/// </summary>
	public class PrimitiveApplyInterfaceProcedureMidiAppend : ApplyInterfaceProcedure{
		public PrimitiveApplyInterfaceProcedureMidiAppend(object nameArg) 
		{
			name=nameArg;
		}
		public override object[] Arglist
		{
			get{
				object[] arglist=new object[
					2
					];
				arglist[0]=Symbol.Intern("a");
				arglist[1]=Symbol.Intern("b");
				return arglist;}
		}
		public override object Apply(object[] xxargs){
			CheckNargs(xxargs, 2);
			object _Midi=xxargs[0];
			object _Midi2=xxargs[1];
			// Neither argument is changed. If either one is not format 0, Append prints an error,
			// waits for a key and returns a copy of a.
			return ((MidiObj)_Midi).Append((MidiObj)_Midi2);

		}
	}
}
