/*
 * Disposable timer for a using block. The stopwatch starts in the constructor, and Dispose logs at
 * Debug level the calling member, the description and the elapsed milliseconds.
 */
using NLog;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Dorlarel.Shared
{
	public class Measure : IDisposable
	{
		private System.Diagnostics.Stopwatch stopwatch;
		private string _caller;
		private string _description;

		private Logger logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// CallerMemberName fills caller with the calling member's name when the argument is
		/// omitted, and a null description prints as empty text.
		/// </summary>
		public Measure(object description = null, [CallerMemberName] string caller = null)
		{
			_caller = caller;
			_description = description?.ToString();
			stopwatch = Stopwatch.StartNew();
		}

		public void Dispose()
		{
			stopwatch.Stop();
			logger.Debug($"{_caller}: {_description} took {stopwatch.ElapsedMilliseconds} ms");
		}
	}
}
