/*
 * Turns abstract folder and registry-value identifiers into concrete per-user locations: callers
 * pass an enum and get back either a filesystem path or a registry hive, view, subkey and value
 * name. Both lookups are stateless switches, and any enum value without a case throws
 * NotImplementedException.
 */
using Milaren.LocalComServer.Abstractions;
using Microsoft.Win32;
using System;
using System.IO;

namespace Milaren.LocalComServer.Environment.PerUser
{
	public class LocalComServerEnvironmentPerUser : ILocalComServerEnvironment
	{
		public string GetFolderPath(LocalComServerFolder folder)
		{
			switch (folder)
			{
				case LocalComServerFolder.Program:
					// Every folder except ProgramData resolves under the current user's local
					// application data folder.
					return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), @"Fabrikam", @"Fabrikam Local Com Server");
				case LocalComServerFolder.ProgramData:
					// ProgramData resolves under the all-users common application data folder
					// instead.
					return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), @"Fabrikam", @"Fabrikam Local Com Server");
				case LocalComServerFolder.ProgramDataLogs:
					return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), @"Fabrikam", @"Fabrikam Local Com Server", @"Logs");
				case LocalComServerFolder.ProgramDataLogsAdmins:
					return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), @"Fabrikam", @"Fabrikam Tools ActiveX Add-on", @"Logs");
				default:
					throw new NotImplementedException();
			}
		}

		/// <summary>
		/// The tuple holds the hive, view, subkey path and value name, in that order; both cases
		/// use the current user's 32-bit registry view.
		/// </summary>
		public Tuple<RegistryHive, RegistryView, string, string> GetRegistryValuePath(LocalComServerRegistryValueName valueName)
		{
			switch (valueName)
			{
				case LocalComServerRegistryValueName.DebugLogging:
					return Tuple.Create(RegistryHive.CurrentUser, RegistryView.Registry32, @"Software\Fabrikam\Fabrikam Local Com Service", @"DebugLogging");
				case LocalComServerRegistryValueName.TrustedDomains:
					return Tuple.Create(RegistryHive.CurrentUser, RegistryView.Registry32, @"Software\Fabrikam\Fabrikam Local Com Service\Domains", string.Empty);
				default:
					throw new NotImplementedException();
			}
		}
	}
}
