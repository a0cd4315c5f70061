using System;
using System.Collections;
using System.IO;

namespace MIDISupport	
{

	/// <summary>
	/// The MTrk class takes care of midi tracks.  Track chunks must begin with an event delta time.
	/// Running status rules states that event type is implied from the last "status" type encountered.
	/// Meta events cannot occur in running status.  
	/// </summary>
	class MTrk : Chunk
	{
		int eventCounter;
	/// <summary>
	/// Counter used to access the events.
	/// </summary>
		public int EventCounter
		{
			get {return eventCounter;}
			set {eventCounter = value;}
		}
	/// <summary>
	/// ArrayList that holds all events in track.
	/// </summary>
		public ArrayList events = new ArrayList();

		/// <summary>
		/// A new track holds only the end-of-track event, whose four bytes make up its whole
		/// Length.
		/// </summary>
		public MTrk()	
		{
			Type = "MTrk";
			Length= 0;
			events.Add(new AnEvent("endoftrack"));
			Length=Length+4;
		}
	/// <summary>
	/// Constructor for existing midi files.
	/// </summary>
	/// <param name="bReader">Binary reading stream of midi file.</param>
		public MTrk(BinaryReader bReader)
		{
			int count, num;
			count = 0;
			num = 0;

			// ReadBasic must run first: it consumes the chunk header and sets Length, which bounds
			// the read loop below.
			ReadBasic(bReader);	// reads MTrk header data from Chunk .
			// Gets unique events as they are encountered and tracks how many unique events pass.
			events.Insert(0,new AnEvent(bReader));		
			EventCounter = 0;
			count = count + ((AnEvent)events[0]).TotalLength;
			// Each pass adds a blank slot ahead of the event being read so the current status byte
			// can be carried into it, letting running-status events that omit the status byte
			// decode.
			events.Add(new AnEvent());
			EventCounter = EventCounter + 1;
			((AnEvent)events[EventCounter]).StatusByte=((AnEvent)events[EventCounter-1]).StatusByte;
			// Reading stops once the summed event lengths reach the chunk Length from the header;
			// a Length that overstates the data reads past the chunk.
			while (count < Length)
			{
				((AnEvent)events[EventCounter]).SetEvent(bReader);		// Get and set next event.
				count = count + ((AnEvent)events[EventCounter]).TotalLength; // Keep track of events read.
				events.Add(new AnEvent());			// Prepare the next event to be set.
				((AnEvent)events[EventCounter+1]).StatusByte=((AnEvent)events[EventCounter]).StatusByte;
				EventCounter = EventCounter + 1;
				num++;
			}
			events.RemoveAt(EventCounter);	// The last prepared event is never set.
			ResetCounter();
		}
	/// <summary>
	/// Copys a track (ctor).
	/// </summary>
	/// <param name="sometrack">Track to copy.</param>
		public MTrk(MTrk sometrack)
		{
			Type = "MTrk";
			events.Add(new AnEvent("endoftrack"));
			ResetCounter();
			Length=4;
			AppendTrack(sometrack);
		}
	
	/// <summary>
	/// Writes track to BinaryWriter bWriter which was returned from a FileStream.
	/// </summary>
	/// <param name="bWriter">A BinaryWriter stream of midi file.</param>
		public int Write(BinaryWriter bWriter)
		{
			// EventCounter is shared state; every walk over the events resets it first, so callers
			// must not rely on its value across calls.
			ResetCounter();
			if (WriteBasic(bWriter)==0)
			{
				Console.WriteLine("Error in MTrk.Write().");
				return 0;
			}
			else
			{
				// The do-while runs the body once before the test, so an empty event list would
				// fail on the first index.
				do
				{
					((AnEvent)events[EventCounter]).WriteEvent(bWriter);
					EventCounter=EventCounter+1;

				}while (EventCounter<events.Count);
			}
			return 1;
		}

		public void SetDefaultTempo()
		{
			// Only the first event is checked; a tempo event later in the track does not stop a
			// 120 tempo being inserted at the front.
			if (((AnEvent)events[0]).MetaType!=81)
			{
				events.Insert(0,new AnEvent("tempo 120"));
			
			}
			UpdateLength();
		}
	/// <summary>
	/// Sets counter to 0.
	/// </summary>
		public void ResetCounter()
		{
			EventCounter =0;
		}
	/// <summary>
	/// Appends single event to the end of the track.
	/// </summary>
	/// <param name="someEvent">Event to Append</param>
		public void AppendEvent(AnEvent someEvent)
		{
			// Inserting before the last slot keeps the end-of-track event last; an empty list
			// fails here.
			events.Insert(events.Count-1,new AnEvent(someEvent));
		}
	/// <summary>
	/// Append single event to a specified location in the track.
	/// </summary>
	/// <param name="someEvent">Event to Append</param>
	/// <param name="location">Location to Append to (events.Index)</param>
		public void AppendEvent(AnEvent someEvent, int location)
		{
			// A location equal to Count appends; any other location inserts after that index, not
			// at it.
			if (location==events.Count)
			{
				events.Add(new AnEvent(someEvent));
			}
			else
			{
				events.Insert(location+1,new AnEvent(someEvent));
			}
				
		}
	/// <summary>
	/// Appends entire track to the end of this track.
	/// </summary>
	/// <param name="sometrack">Track to Append.</param>
		public void AppendTrack(MTrk sometrack)
		{
			ResetCounter();
			// This assumes an end-of-track event exists; without one the scan runs off the end of
			// the list.
			while (((AnEvent)events[EventCounter]).MetaType!=47)	// Not the endoftrack
			{
				EventCounter=EventCounter+1;
			}
			// Copies of the other track's events go in before this end-of-track, bringing their own
			// end-of-track along; UpdateLength then drops every end-of-track after the first one
			// found.
			foreach (AnEvent someEvent in sometrack.events)
			{
				events.Insert(EventCounter,new AnEvent(someEvent));
				EventCounter=EventCounter+1;
			}
			UpdateLength();
		}
	/// <summary>
	/// Compares three attribures of two tracks, length, type, and number of events.  All events
	/// are then compared. True is returned only if both tracks have the following characteristics:
	/// <para> 1. Length </para>
	/// <para> 2. Type </para>
	/// <para> 3. Number of Events </para>
	/// </summary>
	/// <param name="sometrack">Track to compare to.</param>
	/// <returns>True if tracks are mathematically equal as w/ the above properties.</returns>
		public bool IsSame(MTrk sometrack)
		{
			bool flag;
			int count = 0;
			flag = true;

			if (Length!=sometrack.Length)
			{
				Console.WriteLine("Inconsistent track Length in track comparison MTrk::IsSame()");
				flag = false;
			}
			if (Type!=sometrack.Type)
			{
				Console.WriteLine("Inconsistent track Type in track comparison MTrk::IsSame()");
				flag = false;
			}
			if (events.Count!=sometrack.events.Count)
			{
				Console.WriteLine("Inconsistent number of events in track comparison MTrk::IsSame()");
				return false;
			}
			ResetCounter();
			sometrack.ResetCounter();
			// The counts are equal here, so the loop stays inside both tracks.
			while (EventCounter<events.Count)		// Compare all events.
			{
				// Events are not the same return false.
				if (!((AnEvent)events[EventCounter]).IsSame((AnEvent)sometrack.events[sometrack.EventCounter]))
				{
					Console.WriteLine("Inconsistent event (event #{0}) located in track comparison MTrk::IsSame()",count);
					flag = false;
					break;
				}
				count++;
				EventCounter = EventCounter +1;
				sometrack.EventCounter = sometrack.EventCounter +1;
			}
			return flag;
		}

		/// <summary>
		/// The first pass keeps only the first end-of-track and removes later ones; the second pass
		/// sums the remaining TotalLength values into Length.
		/// </summary>
		public void UpdateLength()
		{
			int sum = 0;
			bool endfound = false;

			ResetCounter();
			while( EventCounter < events.Count)
			{
				if (((AnEvent)events[EventCounter]).MetaType == 47 && endfound!=false)
				{
					events.RemoveAt(EventCounter);
				}				
				else
				if (((AnEvent)events[EventCounter]).MetaType == 47 && endfound == false)
				{
					endfound=true;
					EventCounter=EventCounter+1;
				}
				else
				{
				EventCounter = EventCounter + 1;
				}
			}
			ResetCounter();
			while( EventCounter < events.Count)
			{
				sum+=((AnEvent)events[EventCounter]).TotalLength;
				EventCounter=EventCounter+1;
			}
			Length=sum;
		}

		/// <summary>
		/// Changes tempo using the MidiObj::SetTempo(int) form the indicated tempo entered.  EChanges to the file stream to be written are done immediately
		/// using the AnEvent::NewTimeStamp(int) funcion.  The magnitude of the tempo is changed by the ratio of 
		/// new tempo to old tempo.
		/// </summary>
		/// <param name="newTempo">Tempo desired.</param>
		public void SetTempo(int newTempo)
		{
			double oldTempo = 120;
			double timefactor;
			Chunk chhelp = new Chunk();
			byte[] time = new byte[3];
			
			ResetCounter();
			while (EventCounter<events.Count)
			{
				// Get the tempo, else default to 120.
				if (((AnEvent)events[EventCounter]).MetaType==81)
				{
					time[0] = ((AnEvent)events[EventCounter]).Data[0];
					time[1] = ((AnEvent)events[EventCounter]).Data[1];
					time[2] = ((AnEvent)events[EventCounter]).Data[2];
					// The tempo data is microseconds per quarter note; beats per minute is
					// 60,000,000 divided by it, e.g. 500000 gives 120.
					oldTempo = 1/((double)chhelp.Byte2int(time)/1000000/60);
				}
			
				//Particular event being examined has a different timestamp.
				if ((int)oldTempo != newTempo)
				{
					timefactor = (double)((AnEvent)events[EventCounter]).TimeStamp*(((double)oldTempo/(newTempo)));
					((AnEvent)events[EventCounter]).NewTimeStamp((int)timefactor);
				}
				EventCounter++;
			}
			// The tempo events stay: with the delta times scaled by old / new tempo, each part
			// plays at the new tempo under its own tempo event.
			UpdateLength();
		}

		public void ChangeTempoByFactor(double factor)
		{
			double timefactor;
			int dummy=0;
			Chunk chhelp = new Chunk();

			ResetCounter();
			while (EventCounter<events.Count)
			{
				// Scale every tempo event.
				
				if (((AnEvent)events[EventCounter]).MetaType==81)
				{
					timefactor = (double)chhelp.Byte2int(((AnEvent)events[EventCounter]).Data);
					// Dividing microseconds per quarter by the factor speeds up by that factor,
					// e.g. 500000 / 2 = 250000 doubles the beats per minute.
					timefactor = timefactor/factor;
					((AnEvent)events[EventCounter]).Data=chhelp.Int2bytes((int)timefactor,3);
				}

				EventCounter=EventCounter+1;
			}
			// If the track has no tempo event first, one is added at 120 times the factor, so
			// factor 1.5 gives 180.
			if (((AnEvent)events[0]).MetaType!=81)
			{
				dummy=(int)(120 * factor);
				events.Insert(0,new AnEvent("tempo "+dummy.ToString()));
			
			}
			UpdateLength();
		}

		public void ChangeTempoByValue(int tempo)
		{
			byte[] b = new byte[3];
			Chunk chhelp = new Chunk();

			// Beats per minute becomes microseconds per quarter: 120 gives 500000, in three bytes.
			// A tempo of zero divides by zero.
			b=chhelp.Int2bytes((int)((1/(double)tempo)*1000000*60),3);
			ResetCounter();
			while (EventCounter<events.Count)
			{
	
				if (((AnEvent)events[EventCounter]).MetaType==81)
				{
					((AnEvent)events[EventCounter]).Data=b;
				}

				EventCounter=EventCounter+1;
			}
			if (((AnEvent)events[0]).MetaType!=81)
			{
				events.Insert(0,new AnEvent("tempo "+tempo.ToString()));
			}
			UpdateLength();
		}

		public int GetTempo()
		{
			double tempo = 120;
			byte[] time=new byte[3];
			Chunk chhelp = new Chunk();
			ResetCounter();
			while (EventCounter<events.Count)
			{
				// Find the set tempo
				if (((AnEvent)events[EventCounter]).MetaType==81)
				{
					time[0]=((AnEvent)events[EventCounter]).Data[0];
					time[1]=((AnEvent)events[EventCounter]).Data[1];
					time[2]=((AnEvent)events[EventCounter]).Data[2];
					tempo = 1/((double)chhelp.Byte2int(time)/1000000/60);  
					break;
				}
				EventCounter=EventCounter+1;
			}
			// Only the first tempo event counts; with none the result is 120.
			return (int)tempo;
		}
		public void Percussion()
		{
			// Program changes (0xC0-0xCF) are removed first so no instrument change is left on the
			// percussion channel.
			RemoveInstancesOf(0xC0,0xCF);
			ResetCounter();
			while (EventCounter<events.Count)
			{
				// Note-off and note-on events (0x80-0x9F) are moved to channel index 9.
				if (((AnEvent)events[EventCounter]).EventType>=0x80 && ((AnEvent)events[EventCounter]).EventType<=0x9F)
				{
					events[EventCounter]=((AnEvent)events[EventCounter]).CheckChannel((AnEvent)events[EventCounter],9);
				}
				EventCounter=EventCounter+1;
			}
			UpdateLength();
		}
		public void RemoveMetaEvents(int someMetaType)
		{
			ResetCounter();
			// The counter only advances when nothing is removed, because RemoveAt shifts the next
			// event into the current index.
			while (EventCounter<events.Count)
			{
				if (((AnEvent)events[EventCounter]).MetaType==someMetaType)
				{
					events.RemoveAt(EventCounter);
				}
				else
				{
					EventCounter=EventCounter+1;
				}
			}
		}
		public void RemoveInstancesOf(int someEventType)
		{
			RemoveInstancesOf(someEventType,someEventType);
		}
		public void RemoveInstancesOf(int lowBoundType,int highBoundType)
		{
			ResetCounter();
			while (EventCounter<events.Count)
			{
				if (((AnEvent)events[EventCounter]).EventType<=highBoundType && ((AnEvent)events[EventCounter]).EventType>=lowBoundType)
				{
					events.RemoveAt(EventCounter);
				}
				else
				{
					EventCounter = EventCounter + 1;
				}
			}
		}
	/// <summary>
	/// A new track holding the events of this track and sometrack merged in time order, ending
	/// when the longer one ends.
	/// </summary>
	/// <param name="sometrack">Track to overlay.</param>
		public MTrk Overlay(MTrk sometrack)
		{
			int endA, endB, last = 0;
			ArrayList a = TimedEvents(out endA), b = sometrack.TimedEvents(out endB);
			MTrk result = new MTrk();
			int i = 0, j = 0;
			while (i < a.Count || j < b.Count)
			{
				// On equal times this track's event goes first.
				DictionaryEntry next = (j >= b.Count || (i < a.Count && (int)((DictionaryEntry)a[i]).Key <= (int)((DictionaryEntry)b[j]).Key))
					? (DictionaryEntry)a[i++] : (DictionaryEntry)b[j++];
				AnEvent copy = new AnEvent((AnEvent)next.Value);
				copy.NewTimeStamp((int)next.Key - last);
				last = (int)next.Key;
				result.AppendEvent(copy);
			}
			((AnEvent)result.events[result.events.Count-1]).NewTimeStamp(Math.Max(endA, endB) - last);
			result.UpdateLength();
			return result;
		}
	/// <summary>
	/// The events other than end-of-track, each as its absolute time and the event; end is the
	/// time at which the track ends.
	/// </summary>
		ArrayList TimedEvents(out int end)
		{
			ArrayList result = new ArrayList();
			end = 0;
			foreach (AnEvent e in events)
			{
				end += e.TimeStamp;
				if (e.MetaType != 47)
					result.Add(new DictionaryEntry(end, e));
			}
			return result;
		}
		public int GetInstr()
		{
			int instr = 0;
			Chunk help = new Chunk();
			ResetCounter();
			while (EventCounter<events.Count)
			{
				if (((AnEvent)events[EventCounter]).EventType<=0xCF && ((AnEvent)events[EventCounter]).EventType>=0xC0) // Instr change
				{
					// Returns -1 as soon as two different nonzero instruments are found; an
					// instrument value of 0 cannot be told apart from none.
					if (instr != 0 && help.Byte2int(((AnEvent)events[EventCounter]).Data)!=instr)
					{
						return -1;
					}
					instr = help.Byte2int(((AnEvent)events[EventCounter]).Data);
					EventCounter = EventCounter + 1;
				}
				else
				{
					EventCounter=EventCounter+1;

				}
			}
			if (instr==0)
			{
				// With no program change the result is 1.
				instr=1;	// No instuments given, defaults.  Instr(piano)
			}
			return instr;
		}
	}
}
