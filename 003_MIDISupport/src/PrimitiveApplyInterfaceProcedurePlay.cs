using MIDISupport;
using Meta;

namespace MIDISupport
{
	/// <summary>
	/// Summary description for PrimitiveApplyInterfaceProcedurePlay.
	/// </summary>
	public class PrimitiveApplyInterfaceProcedurePlay : ApplyInterfaceProcedure
	{
		public PrimitiveApplyInterfaceProcedurePlay(object nameArg) 
		{
			name=nameArg;
		}
		public override object[] Arglist
		{
			get{
				object[] arglist=new object[
					1
					];
				// The one argument must be a MidiObj; Play hands it to the MIDI player.
				arglist[0]=Symbol.Intern("midi");
				return arglist;}
		}
		public override object Apply(object[] xxargs)
		{
			CheckNargs(xxargs, 1);
			object _Midi=xxargs[0];
			((MidiObj)_Midi).Play();
			return null;
		}
	}
}
