/*
 * Mutable progress record with a cancel flag; Done starts true.
 */
using System;

namespace Dorlarel.Shared
{
	public class JobInfo
	{
		public int Progress { get; set; }
		public string CurrentInfo { get; set; }

		public bool Cancel { get; set; }

		public bool Done { get; set; } = true;
	}
}
