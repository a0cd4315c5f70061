/*
 * Exposes MidiObj.Overlay as a procedure with two arguments, a and b. It returns a new object
 * whose first track merges both first tracks by absolute time.
 */
using MIDISupport;
using Meta;

namespace MIDISupport
{
	/// <summary>
	/// Summary description for PrimitiveApplyInterfaceProcedureOverly.
	/// </summary>
	public class PrimitiveApplyInterfaceProcedureMidiOverly : ApplyInterfaceProcedure{
		public PrimitiveApplyInterfaceProcedureMidiOverly(object nameArg) 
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
		public override object Apply(object[] xxargs)
		{
			CheckNargs(xxargs, 2);
			MidiObj midi1=(MidiObj)xxargs[0];
			MidiObj midi2=(MidiObj)xxargs[1];
			// When events have the same time, midi1's event comes first. The merged track ends at
			// the later of the two ends.
			return midi1.Overlay(midi2);
		}
	}
}
