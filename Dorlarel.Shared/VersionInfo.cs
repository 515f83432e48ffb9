/*
 * Reads the file version resource of the file at the assembly's Location through FileVersionInfo.
 */
using System.Diagnostics;
using System.Reflection;

namespace Dorlarel.Shared
{
	public class VersionInfo
	{
		public static string GetVersion(Assembly assembly)
		{
			return FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion;
		}
	}
}
