/*
 * Measures the milliseconds elapsed since construction or the last Start, using the Windows
 * high-resolution performance counter, with a DateTime path for when hiRes is false.
 */
using System;
using System.Runtime.InteropServices;


namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic
{
	/// <summary>
	/// Stop watch with 1 millisecond granularity.
	/// </summary>
	public class StopWatch
	{
		/// <summary>
		/// Shared by every instance; while it is true, the constructor requires performance counter
		/// support and throws without it.
		/// </summary>
		private static bool hiRes = true;
		private DateTime startTime;
		private long hiResStartTime;
		private long frequency;
		
		[DllImport("Kernel32.dll")]
		static extern bool QueryPerformanceCounter(out long count);

		[DllImport("Kernel32.dll")]
		static extern bool QueryPerformanceFrequency(out long frequency);
		
		public int Elapsed
		{
			get {
				if (hiRes) {
					long t;
					QueryPerformanceCounter(out t);
					// Ticks become milliseconds through the frequency: 3,000,000 ticks at
					// 10,000,000 per second gives 300 ms, and the cast truncates.
					return (int)((1.0 * (t - hiResStartTime) / frequency) * 1000);
				}
				else {
					return (int)(DateTime.UtcNow - startTime).TotalMilliseconds;
				}
			}
		}
		
		public StopWatch()
		{
			if (hiRes) {
				if (!QueryPerformanceFrequency(out frequency)) {
					throw new Exception("QueryPerformanceFrequency not supported");
				}
			}
			Start();
		}
		
		public void Start()
		{
			if (hiRes) {
				QueryPerformanceCounter(out hiResStartTime);
			}
			else {
				startTime = DateTime.UtcNow;
			}
		}

		public override string ToString()
		{
			return ("Elapsed:" + Elapsed);
		}

	}
	
}
