using System;

namespace Dorlarel.Configuration
{
	/// <summary>
	/// One object dictionary entry to write, as BaseCANDevice.Configure reads it from JSON.
	/// </summary>
	public class CANSetting
	{
		/// <summary>
		/// The object index as hex text, with or without "0x", for example "6011".
		/// </summary>
		public string Index { get; set; }

		public uint IndexAsUint => Convert.ToUInt32(Index, 16);

		public byte SubIndex { get; set; }

		/// <summary>
		/// The value to write; a setting without a value is skipped.
		/// </summary>
		public object Value { get; set; }

		/// <summary>
		/// The node is put into pre-operational before the writes and reset after them.
		/// </summary>
		public bool PreOperational { get; set; }

		/// <summary>
		/// The device's password is sent before the writes.
		/// </summary>
		public bool Protected { get; set; }
	}
}
