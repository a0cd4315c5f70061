using System;
using Object = System.Object;

namespace Meta.Editor {

	/// <summary>
	/// A set of overlapping or contiguous text of a CodeBox could be represented by
	/// a collection of Regions.  In fact, the list 'markedTextList' presently
	/// only keeps one Region, while 'saveList' keeps a collection of Regions.
	/// </summary>
	public struct Region {

		/// <summary>The char index of the first char in this Region</summary>
		public int start;

		/// <summary>The number of consecutive chars in this Region</summary>
		public int length;

		/// <summary>same as start</summary>
		public int Start {get {return this.start;} set{this.start = value;}}

		/// <summary>start + length</summary>
		public int End {
			get {return this.start + this.length;}
			// Setting End keeps start and changes length; an end before start gives a negative
			// length.
			set{this.length = value - this.start;}
		}

		/// <summary>True iff this Region has the same start and end</summary>
		public bool Equals(Region r) {return this.start == r.start && this.length == r.length;}

		/// <summary>Creates a Region on the given text, with the overloading
		/// that only a start, or only an end, need be supplied.</summary>
		public Region(int p, int l) {
			// A negative start makes an empty Region at zero, whatever the length.
			if (p < 0) {
				this.start = 0;
				this.length = 0;}
			else if (l < 0) {
				// A negative length means p is the end, so with p = 10 and l = -3 the Region
				// starts at 7 with length 3.
				this.start = p + l;
				this.length = -l;}
			else {
				this.start = p;
				this.length = l;}
		}
	}
}
