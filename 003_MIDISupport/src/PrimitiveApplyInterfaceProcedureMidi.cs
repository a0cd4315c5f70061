/*
 * Exposes MidiObj construction as a procedure with one argument named compose-string. MidiObj
 * reads the text as a file path, a composition, an "Instr" line or a single note.
 */
using MIDISupport;
using Meta;

namespace MIDISupport
{
	/// <summary>
	/// Summary description for PrimitiveApplyInterFaceProcedureMidi.
	/// </summary>
	public class PrimitiveApplyInterfaceProcedureMidi : ApplyInterfaceProcedure
	{
		public PrimitiveApplyInterfaceProcedureMidi(object nameArg){
			name=nameArg;}
		public override object[] Arglist
		{
			get{
				object[] arglist=new object[
					1
					];
				arglist[0]=Symbol.Intern("compose-string"); 
				return arglist;}
		}
		public override string Documentation {get{ 
			return	"Create a new MIDI track from the notes specified in the string";}}
	
		public override object Apply(object[] xxargs){
			CheckNargs(xxargs, 1);
			object _strin=xxargs[0];
			// If the argument is not a string, the cast throws InvalidCastException.
			return new MidiObj((string)_strin);
		}
	}
}
