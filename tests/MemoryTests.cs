using System;
using System.Diagnostics;
using Xunit;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Tests
{
	public class MemoryTests
	{
		[Fact]
		public void TrashEntryIsFoundAgainThenExpires()
		{
			object item = new object();
			Key key = new Key(item);
			Trash.Put(key, item, 1);

			// A key made anew for the same object finds the entry.
			Assert.Same(item, Trash.Get(new Key(item)));

			// The collector runs on the finalizer thread every two seconds: an untouched entry is
			// marked on one pass and dropped on the next.
			Stopwatch watch = Stopwatch.StartNew();
			while (Trash.ContainsKey(key) && watch.ElapsedMilliseconds < 20000)
			{
				GC.Collect();
				GC.WaitForPendingFinalizers();
				System.Threading.Thread.Sleep(200);
			}
			Assert.False(Trash.ContainsKey(key));
			Assert.Null(Trash.Get(key));
		}
	}
}
