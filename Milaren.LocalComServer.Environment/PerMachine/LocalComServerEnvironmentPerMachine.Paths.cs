/*
 * Maps symbolic folder and registry-value identifiers to concrete machine-wide locations. Folder
 * identifiers become paths built on a Windows special folder, and any other identifier is passed
 * to the base class. Registry identifiers become a tuple pointing into the 32-bit view of the
 * local machine hive, and any other identifier throws.
 */
using System;
using Milaren.LocalComServer.Abstractions;
using Microsoft.Win32;

namespace Milaren.LocalComServer.Environment.PerMachine
{
	/// <summary>
	/// The per-machine version does not know about users specifically.
	/// </summary>
	public partial class LocalComServerEnvironmentPerMachine : ILocalComServerEnvironment
	{
		/// <summary>
		/// Each path joins a special-folder root with fixed subfolders through Path.Combine, so the
		/// result depends on the machine and account running the code.
		/// </summary>
		private string GetInstallFolderPath(LocalComServerFolder folder)
		{
			switch (folder)
			{
				case LocalComServerFolder.RootInstallFolder:
					return System.IO.Path.Combine(
						   System.Environment.GetFolderPath(
							   System.Environment.SpecialFolder.ProgramFilesX86),
							   "Milaren",
						   "Milaren Local Com Server"
					);
				// UserProfile resolves to the shared CommonApplicationData folder, not a per-user
				// folder, in line with the per-machine scope.
				case LocalComServerFolder.UserProfile:
					return System.IO.Path.Combine(
						   System.Environment.GetFolderPath(
							   System.Environment.SpecialFolder.CommonApplicationData),
							   "Milaren",
						   "Milaren Local Com Server"
					);
				case LocalComServerFolder.Logs:
					return System.IO.Path.Combine(
						   System.Environment.GetFolderPath(
							   System.Environment.SpecialFolder.ProgramFilesX86),
							   "Milaren",
							   "Milaren Local Com Server",
							   "Logs"
					);
				// LocalApplicationData is resolved for the calling account.
				case LocalComServerFolder.Upgrade:
					return System.IO.Path.Combine(
						   System.Environment.GetFolderPath(
							   System.Environment.SpecialFolder.LocalApplicationData),
							   "Milaren",
							   "Milaren Tools ActiveX Add-on",
							   "Logs"
					);
			}
			// Identifiers without a case here go to the base class's GetFolderPath.
			return base.GetFolderPath(folder);
		}

		/// <summary>
		/// Tuple items are hive, view, key path and value name in that order. Registry32 makes
		/// 64-bit processes read the same 32-bit view as 32-bit ones.
		/// </summary>
		public Tuple<RegistryHive, RegistryView, string, string> GetRegistryValuePath(LocalComServerRegistryValueName valueName)
		{
			switch (valueName)
			{
				case LocalComServerRegistryValueName.DebugLogging:
					return Tuple.Create<RegistryHive, RegistryView, string, string>(
				 RegistryHive.LocalMachine,
				 RegistryView.Registry32,
				 @"Software\Milaren\Milaren Local Com Service",
				 "DebugLogging"
				);
				// An empty value name refers to the key's default value.
				case LocalComServerRegistryValueName.PassKey:
					return Tuple.Create<RegistryHive, RegistryView, string, string>(
				 RegistryHive.LocalMachine,
				 RegistryView.Registry32,
				 @"Software\Milaren\Milaren Local Com Service\Domains",
				 String.Empty
				);
			}
			// Any identifier without a case above throws NotImplementedException.
			throw new NotImplementedException();
		}
	}
}
