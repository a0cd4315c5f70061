/*
 * Binds five names through Parser.DefineB, each to a PrimitiveApplyInterfaceProcedure object built
 * with the interned symbol of that same name; "midi-overly" leads to the overlay procedure. None
 * of these bindings exists until Initialize runs.
 */
using MIDISupport;
using Meta;

namespace MIDISupport
{
	/// <summary>
	/// Summary description for Midi_Support.
	/// </summary>
	public abstract class MidiSupport
	{
		public static void Initialize(){
			Parser.DefineB("midi-overly",new PrimitiveApplyInterfaceProcedureMidiOverly(Symbol.Intern("midi-overly")));
			Parser.DefineB("midi-append", new PrimitiveApplyInterfaceProcedureMidiAppend(Symbol.Intern("midi-append")));
			Parser.DefineB("save-to-file", new PrimitiveApplyInterfaceProcedureSaveToFile(Symbol.Intern("save-to-file")));
			Parser.DefineB("play", new PrimitiveApplyInterfaceProcedurePlay(Symbol.Intern("play")));
			Parser.DefineB("midi", new PrimitiveApplyInterfaceProcedureMidi(Symbol.Intern("midi")));
		}
	}
}
