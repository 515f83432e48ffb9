/*
 * Base for device drivers in which every virtual member is a no-op or returns an empty default: a
 * null list, a zero serial, an empty string or a null average. A subclass overrides only what its
 * hardware supports. Enabled starts false, and the base never reads Mode or Options itself.
 */
using NLog;
using System;
using System.Collections.Generic;

namespace Dorlarel.Shared
{
	public class Device
	{
		protected Logger logger = LogManager.GetCurrentClassLogger();

		public bool Enabled { get; set; } = false;

		public DeviceMode Mode { get; set; }


		public DeviceOptions Options { get; set; }

		
		protected virtual string GetVersionDescription()
		{
			return string.Empty;
		}

		/// <summary>
		/// Reads through the virtual GetVersionDescription on every access, so a subclass changes
		/// this value by overriding that method.
		/// </summary>
		public string SoftwareVersion { get => GetVersionDescription();
			
		}

		public virtual void Connect()
		{
					
		}

		public virtual void Disconnect()
		{
					
		}

		public virtual void SwitchMode(DeviceMode mode)
		{

		}

		public virtual void FactoryReset()
		{

		}


		public virtual void BeginMeasure()
		{
			
		}

		public virtual List<Measurement> EndMeasure()
		{
			return null;
		}

		public virtual int SerialNo { get => 0; }

		public virtual UInt32 GetSerialNo()
		{
			return 0;
		}

		public virtual void Configure(string settings, bool suppressReset = false)
		{

		}

		public virtual string ReadConfig()
		{
			return string.Empty;
		}

		public virtual decimal? CalculateAverage(List<Measurement> measurements, string axis)
		{
			return null;
		
		}
	}
}
