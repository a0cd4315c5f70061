using System;
using System.IO;

namespace MIDISupport
{
	/// <summary>
	/// A chunk of a standard MIDI file: a four-letter type and a big-endian 32-bit length,
	/// followed by Length bytes of data.
	/// </summary>
	class Chunk
	{
		public string Type;
		public int Length;

		/// <summary>
		/// Reads the chunk header.
		/// </summary>
		public void ReadBasic(BinaryReader bReader)
		{
			Type = new string(bReader.ReadChars(4));
			Length = Byte2int(bReader.ReadBytes(4));
		}

		/// <summary>
		/// Writes the chunk header; 1 on success, 0 on failure.
		/// </summary>
		public int WriteBasic(BinaryWriter bWriter)
		{
			if (Type == null || Type.Length != 4)
				return 0;
			bWriter.Write(Type.ToCharArray());
			bWriter.Write(Int2bytes(Length, 4));
			return 1;
		}

		/// <summary>
		/// The big-endian number the bytes spell.
		/// </summary>
		public int Byte2int(byte[] bytes)
		{
			int result = 0;
			foreach (byte b in bytes)
				result = (result << 8) | b;
			return result;
		}

		/// <summary>
		/// The lowest count bytes of value, big-endian.
		/// </summary>
		public byte[] Int2bytes(int value, int count)
		{
			byte[] result = new byte[count];
			for (int i = count - 1; i >= 0; i--, value >>= 8)
				result[i] = (byte) value;
			return result;
		}
	}

	/// <summary>
	/// The header chunk: format, number of tracks and ticks per quarter note.
	/// </summary>
	class MThd : Chunk
	{
		public int Format;
		public int NumTracks;
		public int Division;

		public MThd()
		{
			Type = "MThd";
			Length = 6;
		}

		public MThd(BinaryReader bReader)
		{
			ReadBasic(bReader);
			Format = Byte2int(bReader.ReadBytes(2));
			NumTracks = Byte2int(bReader.ReadBytes(2));
			Division = Byte2int(bReader.ReadBytes(2));
			// A longer header keeps room for later fields, which are skipped.
			bReader.ReadBytes(Length - 6);
		}

		public MThd(MThd someHead)
		{
			Type = someHead.Type;
			Length = someHead.Length;
			Format = someHead.Format;
			NumTracks = someHead.NumTracks;
			Division = someHead.Division;
		}

		public void Write(BinaryWriter bWriter)
		{
			Length = 6;
			WriteBasic(bWriter);
			bWriter.Write(Int2bytes(Format, 2));
			bWriter.Write(Int2bytes(NumTracks, 2));
			bWriter.Write(Int2bytes(Division, 2));
		}
	}

	/// <summary>
	/// One event of a track: its delta time (TimeStamp) and its status and data bytes. EventType is
	/// the status byte (0xFF for meta events); MetaType is the meta event's type, -1 for others.
	/// </summary>
	class AnEvent
	{
		int timeStamp;
		/// <summary>
		/// Set when the event was read under running status: its status byte is neither in the file
		/// nor written.
		/// </summary>
		bool statusOmitted;
		public int StatusByte;
		public int MetaType = -1;
		public byte[] Data = new byte[0];

		static string[] noteNames = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };
		static string[] instruments = ("Acoustic Grand Piano|Bright Acoustic Piano|Electric Grand Piano|Honky-tonk Piano|Electric Piano 1|Electric Piano 2|Harpsichord|Clavinet|"
			+ "Celesta|Glockenspiel|Music Box|Vibraphone|Marimba|Xylophone|Tubular Bells|Dulcimer|Drawbar Organ|Percussive Organ|Rock Organ|Church Organ|Reed Organ|Accordion|Harmonica|Tango Accordion|"
			+ "Acoustic Guitar (nylon)|Acoustic Guitar (steel)|Electric Guitar (jazz)|Electric Guitar (clean)|Electric Guitar (muted)|Overdriven Guitar|Distortion Guitar|Guitar Harmonics|"
			+ "Acoustic Bass|Electric Bass (finger)|Electric Bass (pick)|Fretless Bass|Slap Bass 1|Slap Bass 2|Synth Bass 1|Synth Bass 2|Violin|Viola|Cello|Contrabass|Tremolo Strings|Pizzicato Strings|Orchestral Harp|Timpani|"
			+ "String Ensemble 1|String Ensemble 2|Synth Strings 1|Synth Strings 2|Choir Aahs|Voice Oohs|Synth Choir|Orchestra Hit|Trumpet|Trombone|Tuba|Muted Trumpet|French Horn|Brass Section|Synth Brass 1|Synth Brass 2|"
			+ "Soprano Sax|Alto Sax|Tenor Sax|Baritone Sax|Oboe|English Horn|Bassoon|Clarinet|Piccolo|Flute|Recorder|Pan Flute|Blown Bottle|Shakuhachi|Whistle|Ocarina|"
			+ "Lead 1 (square)|Lead 2 (sawtooth)|Lead 3 (calliope)|Lead 4 (chiff)|Lead 5 (charang)|Lead 6 (voice)|Lead 7 (fifths)|Lead 8 (bass + lead)|Pad 1 (new age)|Pad 2 (warm)|Pad 3 (polysynth)|Pad 4 (choir)|Pad 5 (bowed)|Pad 6 (metallic)|Pad 7 (halo)|Pad 8 (sweep)|"
			+ "FX 1 (rain)|FX 2 (soundtrack)|FX 3 (crystal)|FX 4 (atmosphere)|FX 5 (brightness)|FX 6 (goblins)|FX 7 (echoes)|FX 8 (sci-fi)|Sitar|Banjo|Shamisen|Koto|Kalimba|Bagpipe|Fiddle|Shanai|"
			+ "Tinkle Bell|Agogo|Steel Drums|Woodblock|Taiko Drum|Melodic Tom|Synth Drum|Reverse Cymbal|Guitar Fret Noise|Breath Noise|Seashore|Bird Tweet|Telephone Ring|Helicopter|Applause|Gunshot").Split('|');

		public AnEvent()
		{
		}

		/// <summary>
		/// "on C", "off C#", "on 3 Ab" (octave, then note), "tempo 120", "endoftrack" and
		/// "Instr Clarinet" make note-on, note-off, tempo, end-of-track and program-change events.
		/// </summary>
		public AnEvent(string description)
		{
			string[] words = description.Split(new char[] {' '}, 2);
			string word = words[0].ToLower();
			string rest = (words.Length > 1) ? words[1] : "";
			if (word == "endoftrack")
				SetMeta(0x2F, new byte[0]);
			else if (word == "tempo")
				SetMeta(0x51, Int2bytes(60000000 / Convert.ToInt32(rest), 3));
			else if (word == "instr")
			{
				StatusByte = 0xC0;
				Data = new byte[] { (byte) Math.Max(0, InstrValue(rest) - 1) };
			}
			else if (word == "on" || word == "off")
			{
				string[] parts = rest.Split(' ');
				int octave = (parts.Length > 1) ? Convert.ToInt32(parts[0]) : 4;
				StatusByte = (word == "on") ? 0x90 : 0x80;
				Data = new byte[] { (byte) (12 * (octave + 1) + NoteValue(parts[parts.Length - 1])), 64 };
			}
			else
				throw new ArgumentException("Unknown MIDI event: " + description);
		}

		public AnEvent(BinaryReader bReader)
		{
			SetEvent(bReader);
		}

		public AnEvent(AnEvent someEvent)
		{
			timeStamp = someEvent.timeStamp;
			statusOmitted = someEvent.statusOmitted;
			StatusByte = someEvent.StatusByte;
			MetaType = someEvent.MetaType;
			Data = (byte[]) someEvent.Data.Clone();
		}

		void SetMeta(int type, byte[] data)
		{
			StatusByte = 0xFF;
			MetaType = type;
			Data = data;
		}

		/// <summary>
		/// Reads the next event. A data byte where the status should be means running status: the
		/// StatusByte this event already holds, carried from the previous event, applies.
		/// </summary>
		public void SetEvent(BinaryReader bReader)
		{
			timeStamp = ReadVarLen(bReader);
			int first = bReader.ReadByte();
			statusOmitted = first < 0x80;
			if (!statusOmitted)
				StatusByte = first;
			MetaType = -1;
			if (StatusByte == 0xFF)
			{
				MetaType = bReader.ReadByte();
				Data = bReader.ReadBytes(ReadVarLen(bReader));
			}
			else if (StatusByte == 0xF0 || StatusByte == 0xF7)
				Data = bReader.ReadBytes(ReadVarLen(bReader));
			else
			{
				Data = new byte[ChannelDataLength];
				int i = 0;
				if (statusOmitted)
					Data[i++] = (byte) first;
				for (; i < Data.Length; i++)
					Data[i] = bReader.ReadByte();
			}
		}

		int ChannelDataLength
		{
			get { return (StatusByte >= 0xC0 && StatusByte <= 0xDF) ? 1 : 2; }
		}

		public int TimeStamp
		{
			get { return timeStamp; }
		}

		public void NewTimeStamp(int newTime)
		{
			timeStamp = newTime;
		}

		public int EventType
		{
			get { return StatusByte; }
		}

		/// <summary>
		/// The bytes the event takes in the file, delta time included.
		/// </summary>
		public int TotalLength
		{
			get
			{
				int length = VarLenSize(timeStamp) + (statusOmitted ? 0 : 1) + Data.Length;
				if (StatusByte == 0xFF)
					length += 1 + VarLenSize(Data.Length);
				else if (StatusByte == 0xF0 || StatusByte == 0xF7)
					length += VarLenSize(Data.Length);
				return length;
			}
		}

		public void WriteEvent(BinaryWriter bWriter)
		{
			WriteVarLen(bWriter, timeStamp);
			if (!statusOmitted)
				bWriter.Write((byte) StatusByte);
			if (StatusByte == 0xFF)
				bWriter.Write((byte) MetaType);
			if (StatusByte >= 0xF0)
				WriteVarLen(bWriter, Data.Length);
			bWriter.Write(Data);
		}

		public bool IsSame(AnEvent someEvent)
		{
			if (timeStamp != someEvent.timeStamp || StatusByte != someEvent.StatusByte
				|| MetaType != someEvent.MetaType || Data.Length != someEvent.Data.Length)
				return false;
			for (int i = 0; i < Data.Length; i++)
				if (Data[i] != someEvent.Data[i])
					return false;
			return true;
		}

		/// <summary>
		/// A copy of a channel event moved to channel; other events are copied unchanged.
		/// </summary>
		public AnEvent CheckChannel(AnEvent someEvent, int channel)
		{
			AnEvent result = new AnEvent(someEvent);
			if (result.StatusByte >= 0x80 && result.StatusByte < 0xF0)
			{
				result.StatusByte = (result.StatusByte & 0xF0) | (channel & 0x0F);
				result.statusOmitted = false;
			}
			return result;
		}

		/// <summary>
		/// The General MIDI program number, 1 to 128, of the instrument: its full name or the
		/// first name holding it, in any case; 0 when there is none.
		/// </summary>
		public int InstrValue(string name)
		{
			name = name.Trim().ToLower();
			if (name.Length == 0)
				return 0;
			for (int i = 0; i < instruments.Length; i++)
				if (instruments[i].ToLower() == name)
					return i + 1;
			for (int i = 0; i < instruments.Length; i++)
				if (instruments[i].ToLower().Contains(name))
					return i + 1;
			return 0;
		}

		/// <summary>
		/// The note value a token such as "C", "G2" or "3Ab16" asks for: the number after the
		/// note, 4 (a quarter) when there is none.
		/// </summary>
		public int GetRhythm(string token)
		{
			int i = (token.Length > 1 && char.IsDigit(token[0])) ? 1 : 0;
			if (i >= token.Length || token[i] < 'A' || token[i] > 'G')
				return 4;
			i++;
			if (i < token.Length && (token[i] == '#' || token[i] == 'b'))
				i++;
			return (i < token.Length) ? Convert.ToInt32(token.Substring(i)) : 4;
		}

		/// <summary>
		/// Semitones above C of a note name such as "C", "F#" or "Ab".
		/// </summary>
		static int NoteValue(string note)
		{
			int value = Array.IndexOf(noteNames, note.Substring(0, 1).ToUpper());
			if (value < 0)
				throw new ArgumentException("Unknown note: " + note);
			if (note.EndsWith("#"))
				value++;
			else if (note.Length > 1 && note.EndsWith("b"))
				value--;
			return value;
		}

		static byte[] Int2bytes(int value, int count)
		{
			return new Chunk().Int2bytes(value, count);
		}

		static int ReadVarLen(BinaryReader bReader)
		{
			int value = 0;
			byte b;
			do
			{
				b = bReader.ReadByte();
				value = (value << 7) | (b & 0x7F);
			} while ((b & 0x80) != 0);
			return value;
		}

		static int VarLenSize(int value)
		{
			int size = 1;
			while ((value >>= 7) > 0)
				size++;
			return size;
		}

		static void WriteVarLen(BinaryWriter bWriter, int value)
		{
			for (int shift = 7 * (VarLenSize(value) - 1); shift > 0; shift -= 7)
				bWriter.Write((byte) (0x80 | ((value >> shift) & 0x7F)));
			bWriter.Write((byte) (value & 0x7F));
		}
	}
}
