/*
 * Checks MIDI output by saving compositions to temporary files and parsing the bytes back as a
 * Standard MIDI File. Saved evaluates save-to-file and returns the file's bytes, and Events walks
 * the single track into (absolute tick, status, data) tuples. NoteOnTimes keeps the start ticks of
 * note-on events. The tests compare tick positions, note numbers, tempo and program values, and
 * MidiSupport.Initialize runs only after Start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Meta;
using MIDISupport;
using Xunit;
using static Tests.LanguageTests;

namespace Tests
{
public class MidiTests
  {
  static MidiTests()
    {
    Start();
    MidiSupport.Initialize();
    }

  static string TempFile(string name)
    { return Path.Combine(Path.GetTempPath(), "meta-test-" + name + ".mid"); }

  static byte[] Saved(string midiExpression, string name)
    {
    string path = TempFile(name);
    Eval("[save-to-file " + midiExpression + " \"" + path + "\"]");
    return File.ReadAllBytes(path);
    }

  /// <summary>
  /// Reads count bytes from index at, most significant first, as MIDI stores header fields and
  /// tempo values; the bytes 00 01 give 1.
  /// </summary>
  static int BigEndian(byte[] b, int at, int count)
    {
    int value = 0;
    for (int i = 0; i < count; i++) value = (value << 8) | b[at + i];
    return value;
    }

  /// <summary>
  /// The one track's events as (absolute time, status, data): checks the header and that the track's
  /// length field matches its bytes.
  /// </summary>
  static List<Tuple<int, int, byte[]>> Events(byte[] file)
    {
    Assert.Equal("MThd", System.Text.Encoding.ASCII.GetString(file, 0, 4));
    // Bytes 10 and 11 hold the track count, which must be 1.
    Assert.Equal(1, BigEndian(file, 10, 2));
    Assert.Equal("MTrk", System.Text.Encoding.ASCII.GetString(file, 14, 4));
    // The track length at byte 18 must cover everything from byte 22 to the end, so nothing
    // follows the one track.
    Assert.Equal(file.Length - 22, BigEndian(file, 18, 4));
    var events = new List<Tuple<int, int, byte[]>>();
    int at = 22, time = 0;
    while (at < file.Length)
      {
      int delta = 0;
      // Delta times use 7 bits per byte, and a set high bit means another byte follows: 0x81 0x00
      // gives 128.
      do delta = (delta << 7) | (file[at] & 0x7F); while ((file[at++] & 0x80) != 0);
      time += delta;
      int status = file[at++];
      // Meta events (0xFF) carry a type byte and then a one-byte length, and program changes
      // (0xCx) have one data byte. Every other status is read as having two data bytes.
      int length = status == 0xFF ? file[at + 1] : (status & 0xF0) == 0xC0 ? 1 : 2;
      if (status == 0xFF) at += 2;
      // Meta events are keyed as 0xFF00 plus their type, so end of track is 0xFF2F and tempo is
      // 0xFF51.
      events.Add(Tuple.Create(time, status == 0xFF ? 0xFF00 | file[at - 2] : status, file.Skip(at).Take(length).ToArray()));
      at += length;
      }
    return events;
    }

  static int[] NoteOnTimes(List<Tuple<int, int, byte[]>> events)
    { return events.Where(e => e.Item2 == 0x90).Select(e => e.Item1).ToArray(); }

  [Fact]
  public void SavedCompositionIsAStandardMidiFile()
    {
    var events = Events(Saved("[midi \"C D E\"]", "cde"));
    // Each quarter note spans 64 ticks, and C, D and E are note numbers 60, 62 and 64.
    Assert.Equal(new[] { 0, 64, 128 }, NoteOnTimes(events));
    Assert.Equal(new[] { 64, 128, 192 }, events.Where(e => e.Item2 == 0x80).Select(e => e.Item1).ToArray());
    Assert.Equal(new byte[] { 60, 62, 64 }, events.Where(e => e.Item2 == 0x90).Select(e => e.Item3[0]).ToArray());
    Assert.Equal(0xFF2F, events.Last().Item2);
    // Empty words and words that are no notes add nothing.
    Assert.Equal(new[] { 0, 64 }, NoteOnTimes(Events(Saved("[midi \"C  xyz x D \"]", "words"))));
    }

  [Fact]
  public void FileReadBackGivesTheSameEvents()
    {
    byte[] first = Saved("[midi \"C D tempo 80 3Ab16 G2\"]", "first");
    // Given a file path, midi reads that file, and saving it again has to reproduce the same
    // bytes.
    byte[] again = Saved("[midi \"" + TempFile("first") + "\"]", "again");
    Assert.Equal(first, again);
    }

  [Fact]
  public void AppendAndOverlayCombineTheNotes()
    {
    Assert.Equal(new[] { 0, 64, 128 }, NoteOnTimes(Events(Saved("[midi-append [midi \"C D\"] [midi \"E\"]]", "append"))));
    var overlay = Events(Saved("[midi-overly [midi \"C D\"] [midi \"E2\"]]", "overlay"));
    // The overlay puts C and E at tick 0 and D at tick 64; its end-of-track event lands at tick
    // 128.
    Assert.Equal(new[] { 0, 0, 64 }, NoteOnTimes(overlay));
    Assert.Equal(128, overlay.Last().Item1);
    }

  [Fact]
  public void TempoAndInstrumentWordsWriteTheirEvents()
    {
    var tempo = Events(Saved("[midi \"C tempo 80 D\"]", "tempo")).Single(e => e.Item2 == 0xFF51);
    // Tempo 80 gives 60,000,000 / 80 = 750,000 microseconds per beat, and the tempo event sits
    // after C, at tick 64.
    Assert.Equal(750000, BigEndian(tempo.Item3, 0, 3));
    Assert.Equal(64, tempo.Item1);
    // Program numbers count from zero, so Acoustic Bass is 32 and Clarinet is 71.
    Assert.Equal(32, Events(Saved("[midi \"Instr Acoustic Bass\"]", "bass")).Single(e => e.Item2 == 0xC0).Item3[0]);
    }

  [Fact]
  public void MembersAreReachedFromTheLanguage()
    {
    Assert.Equal(new[] { 0, 64, 128, 192 }, NoteOnTimes(Events(Saved("[[midi \"C D\"].Repeat 2]", "repeat"))));
    var instrument = Events(Saved("[[midi \"C\"].Instr \"Clarinet\"]", "instr")).Single(e => e.Item2 == 0xC0);
    Assert.Equal(71, instrument.Item3[0]);
    // At 60 beats a minute of 64 ticks, the second note starts a second after the first.
    var slower = Events(Saved("[[midi \"C D\"].SetTempo 60]", "settempo"));
    var tempo = slower.FirstOrDefault(e => e.Item2 == 0xFF51);
    // Without a tempo event a MIDI file plays at 500,000 microseconds per beat. At 60 beats a
    // minute the tempo is 1,000,000, so D at tick 64 gives 64 × 1,000,000 / 64 = 1,000,000.
    Assert.Equal(1000000, NoteOnTimes(slower)[1] * (tempo == null ? 500000 : BigEndian(tempo.Item3, 0, 3)) / 64);
    // A changed copy leaves the original as it was, and Clean keeps the meta events.
    Eval("[define original [midi \"tempo 80 C\"]]");
    // The results of these calls are dropped, so the saved original must still hold its 750,000
    // tempo and its end-of-track event.
    Eval("[original.ChangeTempoByFactor 2]");
    Eval("[original.Clean]");
    var kept = Events(Saved("original", "original"));
    Assert.Equal(750000, BigEndian(kept.Single(e => e.Item2 == 0xFF51).Item3, 0, 3));
    Assert.Equal(0xFF2F, kept.Last().Item2);
    }

  [Fact]
  public void NoteCompositionCompilesToAMidiFile()
    {
    // Note is found by name through reflection. Compose turns the text into notes and
    // CompileToMidi writes them to the given path; the double space and the word Horn add no notes
    // here.
    Type note = typeof(MidiSupport).Assembly.GetType("MIDISupport.Note");
    object compiler = Activator.CreateInstance(note);
    object notes = note.GetMethod("Compose").Invoke(compiler, new object[] { "C  Horn D " });
    note.GetMethod("CompileToMidi").Invoke(compiler, new object[] { notes, TempFile("note") });
    Assert.Equal(new[] { 0, 64 }, NoteOnTimes(Events(File.ReadAllBytes(TempFile("note")))));
    }

  [Fact]
  public void PlayHandsTheNotesToThePlayer()
    {
    string wav = Path.Combine(Path.GetTempPath(), "meta-play.wav");
    // Deleting the file first means the read below succeeds only if play writes the file anew.
    File.Delete(wav);
    Eval("[play [midi \"C D E\"]]");
    byte[] sound = File.ReadAllBytes(wav);
    Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(sound, 0, 4));
    // RIFF opens a WAV file, and at least one nonzero byte after the 44-byte header shows that
    // sound was written.
    Assert.Contains(sound.Skip(44), b => b != 0);
    }
  }
}
