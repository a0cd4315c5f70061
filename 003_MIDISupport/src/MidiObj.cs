using System;
using System.IO;
using System.Collections;
using System.Configuration;
using System.Diagnostics;

namespace MIDISupport
{
	/// <summary>
	/// The MIDI class provides user level functions to create and play MIDI streams.  It has a MThd
	/// field and an ArrayList of multiple MTrk tracks.  Methods include tempo shifting and pitch
	/// mapping.  The MIDI class can not directly handle text meta-events or non-midi streams and neither can
	/// the MThd or MTrk classes.
	/// </summary>
	internal class MidiObj
	{
		public MThd Head;
		public MTrk[] Tracks;
		private string fileName;
		private bool isModified;

		/// <summary>
		/// FileName property gets the returns the filename in the string when reading.
		/// When we write or set it sets the value of the string with what we put.
		/// </summary>
		public string FileName
		{
			get {return fileName;}
			set {fileName = value;}
		}

		/// <summary>
		/// Modified property will return true if the file has been modified since the last read/save
		/// </summary>
		public bool IsModified
		{
			get {return isModified;}
			set {isModified = value;}
		}

		/// <summary>
		/// Computation of number of ticks/quarter from MThd class.
		/// </summary>
		public int Division
		{
			get {return Head.Division;}
			set {Head.Division = value;}
		}
		/// <summary>
		/// Duplex of the format from MThd class.
		/// </summary>
		public int Format
		{
			get {return Head.Format;}
			set {Head.Format = value;}
		}
		/// <summary>
		/// Duplex of the NumTracks from MThd class.
		/// </summary>
		public int NumTracks
		{
			get {return Head.NumTracks;}
			set {Head.NumTracks = value;}
		}
	
		/// <summary>
		/// Just Changes the name of the current object, changes IsModified to true.
		/// </summary>
		/// <param name="newName">New file name.</param>
		public void ChangeName(string newName)
		{
			FileName = newName;
			IsModified = true;
		}
	/// <summary>
	/// Hands the notes, saved as a MIDI file, to the player the "MidiPlayer" setting names (a
	/// command run in the file's folder that gets the file's name last), timidity by default,
	/// and waits for it.
	/// </summary>
		public void Play()
		{
			string path = Path.Combine(Path.GetTempPath(), "meta-play.mid");
			new MidiObj(this).Save(path);
			string[] player = (ConfigurationManager.AppSettings["MidiPlayer"] ?? "timidity -Ow").Split(new char[] {' '}, 2);
			ProcessStartInfo start = new ProcessStartInfo(player[0], (player.Length > 1 ? player[1] + " " : "") + "\"" + Path.GetFileName(path) + "\"");
			start.WorkingDirectory = Path.GetDirectoryName(path);
			start.UseShellExecute = false;
			Process.Start(start).WaitForExit();
		}
		/// <summary>
		/// The default object is format 0 with one track, 64 ticks per quarter note, holding only
		/// end-of-track.
		/// </summary>
		public MidiObj()
		{
					//Default midi file. (360 * 60)/80 (pulses/sec)*(micro/pulse)*(min/sec)
			Head = new MThd();
			Tracks = new MTrk[1];
			Tracks[0] = new MTrk();
			Head.Format =0;
			Head.Division=64;

			Head.NumTracks=1;
		} 
		/// <summary>
		/// Uses string to either create composition object, note object, or use the string as a filename for a midi file and creates object accordingly.
		/// </summary>
		/// <remarks>Ctor for new string "token". It starts as the default object, which a word that is none of these keeps.</remarks>
		/// <param name="token">string token to compose midifile from.  "token" is either a note or a file name.</param>
		public MidiObj(string token) : this()
		{
			FileStream midifile;
			BinaryReader br;
			string eventline, priceless;
			char[] ch = new char[1];
			ch[0] = ' ';
			// The token splits into at most five words; the first word decides the kind of token.
			string[] parsed = token.Split(ch,5);
			ch=parsed[0].ToCharArray();
			int timefactor=0;
			int inststart=3;

			// Dropping the first character lets a drive-letter path be spotted by ":\" at index 1;
			// any other path of an existing file is read too.
			priceless = token.Remove(0,1);	// Removes drive when parsing.
			string accident;
			{
				if (priceless.StartsWith(":\\") || File.Exists(token))	// Midifile from disk
				{
					FileName=token;
					midifile = new FileStream(FileName,FileMode.Open, FileAccess.Read);
					if (midifile.CanRead!=true)
					{
						Console.Write("Error opening file in MidiObj(string name)");
						Console.Read();	// Waits for user to press key, query's Stdin
					}
					br = new BinaryReader(midifile);
					try
					{
						Head = new MThd(br);
						Tracks = new MTrk[NumTracks];
						// Tracks are read in sequence from one reader, so each MTrk constructor
						// must consume exactly its own chunk.
						for (int i=0;i<NumTracks;i++)
						{
							Tracks[i] = new MTrk(br);
						}
					}
					finally
					{
						br.Close();
						midifile.Close();
					}
				}
				else if (parsed.Length>1 && parsed[0]!="Instr")	// Midifile created from composition
				{
					MidiObj temp = new MidiObj();
					temp = temp.Compose(token);
					Tracks = new MTrk[1];
					Tracks[0] = new MTrk(temp.Tracks[0]);
					Head = new MThd(temp.Head);
					Tracks[0].UpdateLength();
				}
				else if (parsed[0]=="Instr")
				{
					Head = new MThd();
					Tracks = new MTrk[1];
					Tracks[0] = new MTrk();
					Head.Format =0;
					Head.Division=64;
					Head.NumTracks=1;
					Tracks[0].AppendEvent(new AnEvent(token));
					Tracks[0].UpdateLength();
				}
				else if ((ch[0]>='A' && ch[0]<='G') || (ch.Length>1 && ch[1]>='A' && ch[1]<='G'))	// Midifile created from note, allows accidentals.
				{
					Head = new MThd();
					Tracks = new MTrk[1];
					Tracks[0] = new MTrk();
					Head.Format =0;
					Head.Division=64;
					Head.NumTracks=1;
					if (ch[0]>='A' && ch[0]<='G')
					{
						if(ch.Length==1 || (ch.Length>=2 && (ch[1]!='#' && ch[1]!='b')))
						{
							if (ch.Length==1)
							{
								timefactor=Division;
								accident = token;

							}
							else
							{
								timefactor = (int)Convert.ToInt32(token.Substring(1),10);	// Format the thirty second notes, etc.
								// The number after the note is the note value: length is Division
								// * 4 / n, so 8 gives 64 * 4 / 8 = 32 ticks, an eighth note. With
								// no number the length is one quarter, Division ticks.
								timefactor=(int)((double)Division*((double)1/(timefactor/(double)4)));
								accident = token.Substring(0,1);
							}
						}
						else
						{
							if (ch.Length==2)
							{
								timefactor=Division;
								accident = token;
							}
							else
							{
								timefactor = (int)Convert.ToInt32(token.Substring(2),10);	// Format the thirty second notes, etc.
								timefactor=(int)((double)Division*((double)1/(timefactor/(double)4)));
								accident = token.Substring(0,2);
							}
						}
						eventline="on "+accident;
						
						Tracks[0].AppendEvent(new AnEvent(eventline));
						eventline="off "+accident;
						Tracks[0].AppendEvent(new AnEvent(eventline));
						((AnEvent)Tracks[0].events[1]).NewTimeStamp(timefactor);
						Tracks[0].UpdateLength();
					}
					else	// ch[1]>= 1.) |A-G|1-7
					{

						// A leading digit is taken as the octave and passed before the note name.
						inststart=Convert.ToInt32(token.Substring(0,1),10);
						if (ch.Length==2 || (ch.Length>2 && (ch[2]!='#' && ch[2]!='b')))	// Octave 1-7
						{
							if (ch.Length==2)
							{
								timefactor=Division;
								accident = token.Substring(1,1);
							}
							else
							{
								accident = token.Substring(1,1);
								timefactor = (int)Convert.ToInt32(token.Substring(2),10);	// Format the thirty second notes, etc.
								timefactor=(int)((double)Division*((double)1/(timefactor/(double)4)));
							}
						}
						else	// A-G#/b 1-7
						{
							if (ch.Length==3)
							{
								timefactor=Division;
								accident = token.Substring(1,2);
							}
							else
							{
								timefactor = (int)Convert.ToInt32(token.Substring(3),10);	// Format the thirty second notes, etc.
								timefactor=(int)((double)Division*((double)1/(timefactor/(double)4)));
								accident = token.Substring(1,2);
							}
						}
						eventline="on "+inststart.ToString()+" "+accident;
						Tracks[0].AppendEvent(new AnEvent(eventline));
						eventline="off "+inststart.ToString()+" "+accident;
						Tracks[0].AppendEvent(new AnEvent(eventline));
						((AnEvent)Tracks[0].events[1]).NewTimeStamp(timefactor);
						Tracks[0].UpdateLength();
					}
				}
			}
			IsModified = true;
		}
	
		/// <summary>
		/// Midi object ctor using another midi object as a base.  Copys object.
		/// </summary>
		/// <param name="somemidi">MIDI object to copy.</param>
		public MidiObj(MidiObj somemidi)
		{
			Head = new MThd(somemidi.Head);
			// NumTracks reads the copied header, so it matches the size of Tracks.
			Tracks = new MTrk[somemidi.NumTracks];
			for (int i=0;i<NumTracks;i++)
			{
				Tracks[i] = new MTrk(somemidi.Tracks[i]);
			}
			FileName= somemidi.FileName;
		}
		/// <summary>
		/// Saves current object as MIDI binary file.
		/// </summary>
		public int Save()
		{
			int i;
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
			try
			{
				// Only the first track has its Length recomputed before the header and track
				// headers are written.
				Tracks[0].UpdateLength();
				Head.Write(bWriter);
				for (i=0;i<NumTracks;i++)
				{
					if(Tracks[i].Write(bWriter)==0)
					{
						Console.WriteLine("Error in MidiObj.Save().");
						return 0;
					}
				}
			}
			finally
			{
				bWriter.Close();
				fs.Close();
			}
			IsModified = false;
			return 1;
		}
	/// <summary>
	/// Overides midi::save() saves to the filename given in the parameter.
	/// </summary>
	/// <param name="path">path to save file to.</param>
		public int Save(string path)
		{
			ChangeName(path);
			return Save();
		}
	/// <summary>
	/// Appends a MidiObj to the end of this MidiObj.  appending is end(1),end(2)... for all
	/// tracks
	/// </summary>
	/// <param name="somemidi">MidiObj to append.</param>
	/// <returns>Single object appending all the tracks of somemidi to this object.</returns>
		public MidiObj Append(MidiObj somemidi)
		{
			MidiObj temp = new MidiObj(this);
			// Both objects must be format 0; otherwise a copy of this object is returned
			// unchanged, after waiting for a key press.
			if(Format!=0 || somemidi.Format!=0)
			{
				Console.Write("Error in MidiObj::Append(), the midi streams are not of Type 0");
				Console.Read();
				return temp;
			}
			else
			{
					temp.Tracks[0].AppendTrack(somemidi.Tracks[0]);	// Appending multiple tracks can cause problems that are not resolved yet.
			}
			return temp;
		}
	/// <summary>
	/// Repeats a MidiObj n times, (n-1) appended to the end of 0.
	/// </summary>
	/// <param name="n">Amount of times to repeat.</param>
	/// <returns>New MidiObj repeated n times.</returns>
		public MidiObj Repeat(int n)
		{
			int i;
			MidiObj temp = new MidiObj(this);	
		
			// Each pass appends the original, not the growing copy, so n gives n copies and n of 1
			// or less gives one copy.
			for (i = 1;i<n;i++)
			{
				temp = temp.Append(this);
			}
		
			return temp;
		}
	/// <summary>
	/// Clean removes any unnecessary ON/OFF events that got appended to the final track.
	/// </summary>
		public void Clean()
		{
			for (int i=0;i<this.NumTracks;i++)
			{
				this.Tracks[i].ResetCounter();
				while (this.Tracks[i].EventCounter<Tracks[i].events.Count)
				{
					// An event without a status byte (below 128, 0x80) was never set and is removed;
					// channel, system and meta events stay.
					if (((AnEvent)this.Tracks[i].events[Tracks[i].EventCounter]).EventType<128)
					{
						this.Tracks[i].events.RemoveAt(Tracks[i].EventCounter);
					}
					else
					{
						this.Tracks[i].EventCounter=this.Tracks[i].EventCounter+1;
					}
				}
			}
		}
	/// <summary>
	/// Overlays a midi track with another midifile
	/// </summary>
	/// <param name="somemidi">MidiObj to overlay.</param>
		public MidiObj Overlay(MidiObj somemidi)	
		{
			MidiObj temp = new MidiObj(this);
			if(Format!=0 || somemidi.Format!=0)
			{
				Console.Write("Error: MidiObj::Overlay only works with Type 0 midi files");
				Console.Read();
				return temp;
			}
			else 
			{	
				temp.Tracks[0]=temp.Tracks[0].Overlay(somemidi.Tracks[0]);
				return temp;
			}
		}
		public MidiObj Instr(string instrName)
		{
			MidiObj temp = new MidiObj(this);
			temp.Tracks[0].RemoveInstancesOf(0xC0,0xCF);
			// Every program change is removed first so the new instrument is the only one, placed
			// at the start of the track.
			temp.Tracks[0].events.Insert(0,new AnEvent("Instr "+instrName));
			temp.Tracks[0].UpdateLength();
			return temp;
		}
		/// <summary>
		/// RandomFromSetByBeats() flat out replaces, the tokens from the composition maps.  The user gets exactly what he/she asked
		/// for. I.E. 20 tokens, returned object contains 20 notes no matter how many expansions exist within the individual tokens.
		/// </summary>
		/// <param name="from">Set of notes to randomize from.</param>
		/// <param name="numBeats">Amount of beats in the new MidiObj.</param>
		public MidiObj RandomFromSetByBeats(string from,int numBeats)
		{
			AnEvent helpObj = new AnEvent();
			char[] ch = new char[1];
			string[] s = new string[999];
			// The seed multiplies the clock ticks by the tick count, so calls made close together
			// can get the same seed.
			Random rnd = new Random((int)DateTime.Now.Ticks*Environment.TickCount);
			ArrayList backup = new ArrayList();
			double beatsum=0;
			int numVoices;
			MidiObj temp = new MidiObj();

			ch[0]=' ';
			s=from.Split(ch,999);
			backup.TrimToSize();
			// Random tokens are added until the summed beat count reaches numBeats, at 4 divided
			// by the rhythm value each, so a quarter adds 1; the total may go past numBeats.
			while(beatsum<numBeats)
			{
				numVoices = rnd.Next(s.Length);
				temp = temp.Append(new MidiObj(s[numVoices]));
				beatsum = beatsum+(4/((double)helpObj.GetRhythm(s[numVoices])));

			}
			return temp;
		}
		/// <summary>
		/// RandomFromSetByTime() flat out replaces, the tokens from the composition maps.  The user gets exactly what he/she asked
		/// for. I.E. 20 tokens, returned object contains 20 notes no matter how many expansions exist within the individual tokens.
		/// </summary>
		/// <param name="from">Set of notes to randomize from.</param>
		/// <param name="numSeconds">Amount of seconds in the new MidiObj.</param>
		public MidiObj RandomFromSetByTime(string from,int numSeconds)
		{
			AnEvent helpObj = new AnEvent();
			char[] ch = new char[1];
			string[] s = new string[999];
			Random rnd = new Random((int)DateTime.Now.Ticks*Environment.TickCount);
			ArrayList backup = new ArrayList();
			double timesum=0;
			double tempoa = 120;
			int numWords;
			MidiObj temp = new MidiObj();

			ch[0]=' ';
			s=from.Split(ch,999);
			backup.TrimToSize();

			while(timesum<numSeconds)
			{
				numWords = rnd.Next(s.Length);
				temp = temp.Append(new MidiObj(s[numWords]));
				// Seconds per token use a fixed 120 beats per minute, so a quarter note adds 0.5
				// s, whatever tempo the tokens set.
				timesum = timesum+((double)(4/(double)helpObj.GetRhythm(s[numWords]))*(60/tempoa));
			}
			return temp;
		}
			
		/// <summary>
		/// Converts a composition (text) file into a midi object with the help of the NoteObj class.
		/// </summary>
		/// <param name="composition">Composition text, tokens separated by spaces.</param>
		public MidiObj Compose(string composition) 
		{
			MidiObj composed = new MidiObj();
			MidiObj other;
			char[] ch = new char[1];
			ch[0] = ' ';
			// Each word becomes its own MidiObj and is appended in order; a tempo or instrument
			// word takes the word after it as its value.
			string[] words = composition.Split(ch,1000,StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < words.Length; i++)
			{
				string s = words[i];
				if (i + 1 < words.Length && (s.ToLower() == "tempo" || s.ToLower() == "instr"))
				{
					composed.Tracks[0].AppendEvent(new AnEvent(s + " " + words[++i]));
					continue;
				}
				other = new MidiObj(s);
				composed=composed.Append(other);
			}
			composed.Tracks[0].UpdateLength();
			return composed;
		}
		public MidiObj SetTempo(int newTempo)
		{
			MidiObj temp = new MidiObj(this);
			temp.Tracks[0].SetTempo(newTempo);
			return temp;
		}
		public MidiObj ChangeTempoByFactor(double factor)
		{
			MidiObj temp = new MidiObj(this);
			temp.Tracks[0].ChangeTempoByFactor(factor);
			return temp;
		}
		public MidiObj ChangeTempoByValue(int tempo)
		{
			MidiObj temp = new MidiObj(this);
			temp.Tracks[0].ChangeTempoByValue(tempo);
			return temp;
		}
	/// <summary>
	/// Changes a midifile completed with instruments to that with percussion as instruments 0xC0-0xCF, notes towards HiHat.<br></br>
	/// USE ONLY 1 INSTRUMENT PER FILE, will overwrite all needing to be maintained instr. changes.
	/// </summary>
	/// <returns>Modified midifile.</returns>
		public MidiObj Percussion()
		{
			MidiObj temp = new MidiObj(this);
			temp.Tracks[0].Percussion();
			return temp;
		}
	}
}
