using System;

namespace Meta
{
	/// <summary>
	/// just a timer to record time elapsed between two points
	/// </summary>
	public class Timer
	{
		private System.DateTime start;

		public Timer()
		{
			// Uses wall-clock time, so a system clock change during a measurement skews the
			// result.
			start = System.DateTime.Now;
		}

		public double GetTime()
		{
			return (System.DateTime.Now - start).TotalSeconds;
		}
	}
}
