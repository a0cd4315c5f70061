/*
 * Turns composition text into Note objects and writes them as a one-track, format 0 MIDI file.
 * Compose splits the text into words, keeps a running tempo and instrument name, and makes one
 * Note per note word; each Note parses its word into an on event and an off event. CompileToMidi
 * walks the list twice: the first pass adds up the byte length of every event it will write, so
 * the track header can carry that length, and the second pass writes those same events. The list
 * helpers reset tempo, instrument or percussion on every note before compiling.
 */
using System;
using System.IO;
using System.Collections;

namespace MIDISupport
{
	/// <summary>
	/// Summary description for Note.
	/// </summary>
	class Note
	{
		/// <summary>
		/// Note value as a divisor of a whole note: 4 is a quarter, 16 a sixteenth. The off event's
		/// delta is 64 * 4 / Duration ticks, so 16 gives 16 ticks and 2 gives 128.
		/// </summary>
		int duration;
		/// <summary>
		/// Beats per minute. CompileToMidi writes a tempo event when this differs from the previous
		/// note's value, starting from 120.
		/// </summary>
		int tempo;
		/// <summary>
		/// Counted from 1; CompileToMidi writes it as program number Instrument - 1.
		/// </summary>
		int instrument;
		/// <summary>
		/// When set, WriteToStream writes the events CheckChannel returns for channel 9, and
		/// CompileToMidi writes no instrument change for the note.
		/// </summary>
		bool percussion;
		AnEvent OnEvent;
		AnEvent OffEvent;

		int Duration
		{
			get {return duration;}
			set {duration = value;}
		}
		int Tempo
		{
			get {return tempo;}
			set {tempo = value;}
		}
		int Instrument
		{
			set {instrument = value;}	
			get {return instrument;}
		}
		bool Percussion
		{
			set {percussion=value;}
			get {return percussion;}
		}
			
		public Note()
		{
			Duration = 0;
			Tempo = 120;
			Instrument = 1;
			Percussion = false;
			OnEvent = new AnEvent();
			OffEvent = new AnEvent();
		}
		/// <summary>
		/// The token is an optional octave digit, a capital letter A to G, an optional '#' or 'b',
		/// then an optional base-10 duration. For example, "3Ab16" has ch[1] = 'A' and ch[2] = 'b'
		/// and a length other than 3, so Duration = 16 and sOne = "Ab", and the events are "on 3
		/// Ab" and "off 3 Ab". Text after the note that is not a number makes Convert.ToInt32 throw
		/// FormatException. A lowercase first letter matches nothing.
		/// </summary>
		public Note(string token)
		{
			string sOne = "";
			int timefactor = -1;
			char[] ch=new char[1];
			ch[0]=' ';
			ch=token.ToCharArray();
			Tempo = 120;
			Instrument = 1;
			Percussion=false;
			// A token that matches no branch leaves OnEvent and OffEvent null; Compose drops it.
			if ((ch[0]>='A' && ch[0]<='G') || (ch.Length>1 && ch[1]>='A' && ch[1]<='G'))	// Midifile created from note, allows accidentals.
			{

				if (ch[0]>='A' && ch[0]<='G')
				{
					// With no accidental, "G" keeps Duration 4 and "G2" gives Duration 2.
					if(ch.Length==1 || (ch.Length>=2 && (ch[1]!='#' && ch[1]!='b')))
					{
						if (ch.Length==1)
						{
							Duration = 4;
							sOne = token;

						}
						else
						{
							Duration = (int)Convert.ToInt32(token.Substring(1),10);	// Format the thirty second notes, etc.
							sOne = token.Substring(0,1);
						}
					}
					else
					{
						if (ch.Length==2)
						{
							Duration = 4;
							sOne = token;
						}
						else
						{
							Duration = (int)Convert.ToInt32(token.Substring(2),10);	// Format the thirty second notes, etc.
							sOne = token.Substring(0,2);
						}
					}
					OnEvent = new AnEvent("on "+sOne);
					OnEvent.NewTimeStamp(0);
					OffEvent = new AnEvent("off "+sOne);
					// 64 is the ticks per quarter that CompileToMidi writes as Division. The on
					// event sits at delta 0 and the off event ends the note; "G2" gives 64 * 1 /
					// (2 / 4) = 128 ticks.
					OffEvent.NewTimeStamp((int)((double)64*(double)((double)1/((double)Duration/(double)4))));
				}
				else	// ch[1]>= 1.) |A-G|1-7
				{

					// The leading digit is the octave, passed before the note name as MidiObj does.
					timefactor=Convert.ToInt32(token.Substring(0,1),10);
					if (ch.Length==2 || (ch.Length>2 && (ch[2]!='#' && ch[2]!='b')))	// Octave 1-7
					{
						if (ch.Length==2)
						{
							Duration = 4;
							sOne = token.Substring(1,1);
						}
						else
						{
							sOne = token.Substring(1,1);
							Duration = (int)Convert.ToInt32(token.Substring(2),10);	// Format the thirty second notes, etc.
						}
					}
					else	// A-G#/b 1-7
					{
						// Three characters such as "4C#" carry no duration, so they are quarters.
						if (ch.Length==3)
						{
							Duration = 4;
							sOne = token.Substring(1,2);
						}
						else
						{
							Duration = (int)Convert.ToInt32(token.Substring(3),10);	// Format the thirty second notes, etc.
							sOne = token.Substring(1,2);
						}
					}
					OnEvent = new AnEvent("on "+timefactor.ToString()+" "+sOne);
					OnEvent.NewTimeStamp(0);
					OffEvent = new AnEvent("off "+timefactor.ToString()+" "+sOne);
					OffEvent.NewTimeStamp((int)((double)64*(double)((double)1/((double)Duration/(double)4))));
				}
			}
		}
		/// <summary>
		/// The off event always follows its on event directly, so notes never overlap in the
		/// written track.
		/// </summary>
		public void WriteToStream( BinaryWriter bWriter)
		{
			AnEvent helper = new AnEvent();
			if (this.Percussion)
			{
				helper.CheckChannel(OnEvent,9).WriteEvent(bWriter);
				helper.CheckChannel(OffEvent,9).WriteEvent(bWriter);
			}
			else
			{
				OnEvent.WriteEvent(bWriter);
				OffEvent.WriteEvent(bWriter);
			}
		}
		public void ChangeTempo(int temp)
		{
			Tempo=temp;
		}

		public void ChangeInstrument( string instr)
		{
			AnEvent ae = new AnEvent();
			// Only a positive InstrValue result replaces the instrument; otherwise the current one
			// stays.
			int j = ae.InstrValue(instr);
			if (j > 0)
			{
				Instrument = j;
			}
		}
		public void PercussionOn()
		{
			Percussion=true;
		}
		public void PercussionOff()
		{
			Percussion=false;
		}
		/// <summary>
		/// Returns false for words longer than five characters, or for a single character outside
		/// 'A' to 'z'. Compose keeps joining words into an instrument name while this returns
		/// false.
		/// </summary>
		bool IsCompositionToken(string token)
		{
			if (token.Length>5 || (token.Length==1 && (token[0]<'A' || token[0]>'z')))	// for midi files, ie instr piano.
				return false;
			else
				return true;
		}
		/// <summary>
		/// Both loops start from tempo 120 and instrument 1 and test the same conditions. Change
		/// one loop without the other and the length written in the track header no longer matches
		/// the bytes that follow.
		/// </summary>
		public void CompileToMidi(ArrayList NotesList,string FileName)
		{
			int i,j;
			// Counts bytes in the first pass, not ticks.
			int timefactor=0;
			int notetemp;
			int notedur;
			Chunk chtemp = new Chunk();
			FileStream fs;
			if (File.Exists(FileName))
			{
				fs = new FileStream(FileName,FileMode.Truncate,FileAccess.Write);
			}
			else
			{
				fs = new FileStream(FileName,FileMode.Create,FileAccess.Write);
			}
			BinaryWriter bWriter = new BinaryWriter(fs);
			// These three events are reused templates: the second pass replaces only their Data
			// before each write. The first pass takes their TotalLength before any Data is
			// replaced.
			AnEvent endofline = new AnEvent("endoftrack");
			AnEvent changeTempo = new AnEvent("tempo 120");
			AnEvent changeInstr = new AnEvent("instr clarinet");
			MThd mt = new MThd();
			MTrk mtk = new MTrk();
			mt.Format = 0;
			mt.Division = 64;
			mt.NumTracks = 1;
			notetemp = 120;
			notedur = 1;
			for (i=0;i<NotesList.Count;i++)
			{
				
				if(((Note)NotesList[i]).Tempo!=notetemp)
				{
					timefactor = timefactor + (int)changeTempo.TotalLength;
					notetemp = ((Note)NotesList[i]).Tempo;
				}
				if (((Note)NotesList[i]).Instrument!=notedur)
				{
					// A percussion note records its instrument without adding an instrument event,
					// just as the second pass writes none for it.
					if(((Note)NotesList[i]).Percussion)
					{
						notedur = ((Note)NotesList[i]).Instrument;
					}
					else
					{
						timefactor = timefactor + (int)changeInstr.TotalLength;
						notedur = ((Note)NotesList[i]).Instrument;
					}
				}
				timefactor=timefactor + (int)((Note)NotesList[i]).OnEvent.TotalLength;
				timefactor=timefactor + (int)((Note)NotesList[i]).OffEvent.TotalLength;
			}
			timefactor = timefactor + (int)endofline.TotalLength;
			mtk.Length=timefactor;
			mt.Write(bWriter);
			// The chunk header has to go out before the events, which is why the first pass
			// computes the length beforehand.
			mtk.WriteBasic(bWriter);
			notetemp = 120;
			notedur = 1;
			for (i=0;i<NotesList.Count;i++)
			{
				
				if(((Note)NotesList[i]).Tempo!=notetemp)
				{
					// Microseconds per quarter note: tempo 80 gives 60,000,000 / 80 = 750000,
					// stored in 3 bytes.
					double ops = (double)1/(double)((Note)NotesList[i]).Tempo*(double)1000000*(double)60;
					changeTempo.Data = chtemp.Int2bytes((int)ops,3);
					changeTempo.WriteEvent(bWriter);
					notetemp = ((Note)NotesList[i]).Tempo;
				}
				if (((Note)NotesList[i]).Instrument!=notedur)
				{
					if(!((Note)NotesList[i]).Percussion)
					{
						// Instrument numbers count from 1, program numbers from 0.
						j =((Note)NotesList[i]).Instrument;
						changeInstr.Data[0] =(byte) (j-1);
						changeInstr.WriteEvent(bWriter);
						notedur = ((Note)NotesList[i]).Instrument;
					}
					else
					{
						notedur = ((Note)NotesList[i]).Instrument;
					}
				}
				((Note)NotesList[i]).WriteToStream(bWriter);
			}
			endofline.WriteEvent(bWriter);
			bWriter.Close();
			fs.Close();
		}
		/// <summary>
		/// Tempo words apply to the notes after them. For "C C G tempo 80 G 3Ab16 A G2", the first
		/// three notes get 120 and the last four get 80. A "tempo" word with no word after it
		/// indexes past the array.
		/// </summary>
		public ArrayList Compose(string token)
		{
			ArrayList Notes = new ArrayList();
			char[] ch = new char[1];
			String[] tokens;
			int i,j;
			int tempo = 120;
			bool isInstrument = false;
			string helpInstr = "";
			AnEvent assessment = new AnEvent();
			ch[0]= ' '; // Parse through whitespace.
			tokens = token.Split(ch,1000,StringSplitOptions.RemoveEmptyEntries);


			for(i = 0;i<tokens.Length;i++)
			{
				// If/Else/If clear's a tempo change characterized by a token "tempo", that tempo token
				// does not merit tempo.tostring() and a char[]->int32 conversion in the file.
				if(tokens[i]=="Tempo" || tokens[i]=="tempo")
				{
					if (Convert.ToInt32(tokens[i+1])!=tempo)
					{
						tempo=Convert.ToInt32(tokens[i+1]);
					}
					i=i+1;
					continue;	// grab the new token i.
				}
				if(tokens[i]=="Instrument" || tokens[i]=="instrument")
				{
					helpInstr = tokens[i+1];
					// With j = 2, tokens[i + j] is the first word after the instrument name.
					j = 2;
					while(i+j<tokens.Length && !IsCompositionToken(tokens[i+j]) && (tokens[i+j]!="Tempo" && tokens[i+j]!="tempo"))
					{
						helpInstr=helpInstr +' '+ tokens[i+j];
						j++;
					}
					// After the loop's i++, i points at the first word that is not part of the
					// name. For "instrument Clarinet C", j stays 2, and i moves to "C".
					i=i+j-1;
				}
				else
				{
					Note note = new Note(tokens[i]);
					// A word that is no note, such as part of an instrument name, is left out.
					if (note.OnEvent == null)
						continue;
					Notes.Add(note);
					((Note)Notes[Notes.Count-1]).ChangeTempo(tempo);
					((Note)Notes[Notes.Count-1]).ChangeInstrument(helpInstr);
				}
			}
			return Notes;
		}
		/// <summary>
		/// The new ArrayList holds the same Note objects, so the notes in NotesList change too; the
		/// same holds for the three helpers below.
		/// </summary>
		public ArrayList ChangeTempo(ArrayList NotesList,int newTempo)
		{
			int i = 0;
			ArrayList temp = new ArrayList(NotesList);
			for(i=0;i<temp.Count;i++)
			{
				((Note)temp[i]).ChangeTempo(newTempo);
			}
			return temp;
		}
		public ArrayList ChangeInstrument(ArrayList NotesList,string newInstr)
		{
			int i = 0;
			ArrayList temp = new ArrayList(NotesList);
			for(i=0;i<temp.Count;i++)
			{
				((Note)temp[i]).ChangeInstrument(newInstr);
			}
			return temp;
		}
		public ArrayList PercussionOn(ArrayList NotesList)
		{
			int i = 0;
			ArrayList temp = new ArrayList(NotesList);
			for(i=0;i<temp.Count;i++)
			{
				((Note)temp[i]).PercussionOn();
			}
			return temp;
		}
		public ArrayList PercussionOff(ArrayList NotesList)
		{
			int i = 0;
			ArrayList temp = new ArrayList(NotesList);
			for(i=0;i<temp.Count;i++)
			{
				((Note)temp[i]).PercussionOff();
			}
			return temp;
		}
	}
}
