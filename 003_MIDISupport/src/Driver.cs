using System.Collections;

namespace MIDISupport
{
	/// <summary>
	/// Driver class for 0 parameters for Midi class..
	/// </summary>
	class Driver
	{
		static void Main()
		{
			Note notey = new Note();
			ArrayList ts = new ArrayList();
			// Runs a sample composition through Note and writes it as a MIDI file.
			ts = notey.Compose("C C G tempo 80 G 3Ab16 A G2");
			ts = notey.ChangeInstrument(ts,"Clarinet");
			notey.CompileToMidi(ts,"c:\\htmlsound\\midi.mid");
		}
		public Driver()
		{
		}
	}
}
