/*
 * Exposes MidiObj.Save as a procedure with two arguments, midi and filename. It writes the object
 * to that file and returns Save's integer result.
 */
using MIDISupport;
using Meta;

namespace MIDISupport
{
	/// <summary>
	/// Summary description for PrimitiveApplyInterfaceProceduresaveToFile.
	/// </summary>
	public class PrimitiveApplyInterfaceProcedureSaveToFile : ApplyInterfaceProcedure
	{
		public PrimitiveApplyInterfaceProcedureSaveToFile(object nameArg) 
		{
			name=nameArg;
		}
		public override object[] Arglist
		{
			get{
				object[] arglist=new object[
					2
					];
				   arglist[0]=Symbol.Intern("midi");
				   arglist[1]=Symbol.Intern("filename");
				return arglist;}
		}
		public override object Apply(object[] xxargs)
		{
			CheckNargs(xxargs, 2);
			object _Midi=xxargs[0];
			object _file=xxargs[1];
			// Save(string) sets the object's FileName to the path and marks it modified, then
			// writes. It returns 1 on success and 0 when a track fails to write.
			return ((MidiObj)_Midi).Save((string)_file);

		}
	}
}
