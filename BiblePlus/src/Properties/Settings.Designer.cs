namespace BiblePlus.Properties
{
	# region Resharper Settings

	// ReSharper disable PartialTypeWithSinglePart
	// ReSharper disable RedundantNameQualifier
	// ReSharper disable InconsistentNaming
	// ReSharper disable RedundantUsingDirective

	# endregion
	using System;
	using System.CodeDom.Compiler;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.Configuration;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.IO;
	using System.Runtime.CompilerServices;
	using System.Windows;

	using JetBrains.Annotations;

	using core.talleVia.thread;

	using core.pelmeTia;

	[CompilerGenerated]
	[GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.0.1.0")]
	internal sealed class Settings : ApplicationSettingsBase
	{
		private static readonly Lazy<DelayedAction> DelayedSaveAction = new Lazy<DelayedAction>(() => new DelayedAction());

		private static Settings defaultInstance = ((Settings)SettingsBase.Synchronized(new Settings()));

		static Settings()
		{
			try
			{
				if (Default.UpgradeRequired)
				{
					// This code is executed if the user has not yet upgraded settings to use the most recent
					// version of the program
					Default.Upgrade();
					Default.UpgradeRequired = false;
					Default.Save();
				}

				Default.PropertyChanged += Default_PropertyChanged;
			}
			catch (ConfigurationErrorsException ex)
			{
				Trace.Write(ex.ToFullString());
				if (HandleCorruptedSettings(ex))
				{
					Process.Start(Application.ResourceAssembly.Location);
				}

				Process.GetCurrentProcess().Kill();
			}
		}

		private static bool HandleCorruptedSettings([NotNull] ConfigurationErrorsException e)
		{
			// All of the arguments to the original exception are stored in it's inner exception
			var outerException = e.InnerException as ConfigurationErrorsException;

			if (outerException == null)
			{
				return false;
			}

			var fileName = outerException.Filename; // This is the full path to the corrupt file

			// show the user a message
			if (MessageBox.Show("We have detected that your user settings file has become corrupted.\r\n" + "This may be due to a crash or improper exit of the program. We must reset your settings in order to continue.\r\n\r\n"
			                    + "Click OK to attempt automatic recovery, or click cancel if you wish to " + "contact support@bible-app.example about a manual repair.\r\n",
			                    "Corrupt user settings",
			                    MessageBoxButton.OKCancel,
			                    MessageBoxImage.Hand) != MessageBoxResult.OK)
			{
				return false;
			}

			File.Delete(fileName);
			return true;
		}

		private static void Default_PropertyChanged([NotNull] object sender, [NotNull] PropertyChangedEventArgs e)
		{
			if (!(sender is ApplicationSettingsBase target))
			{
				return;
			}

			DelayedSaveAction.Value.Touch(target.Save, 5000);
		}

		public static Settings Default
		{
			get
			{
				return defaultInstance;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue(null)]
		public List<NameValuePair> UrlManagerOverrides
		{
			get
			{
				return ((List<NameValuePair>)(this["UrlManagerOverrides"]));
			}
			set
			{
				this["UrlManagerOverrides"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("0")]
		public int CompletedMigrationVersion
		{
			get
			{
				return ((int)(this["CompletedMigrationVersion"]));
			}
			set
			{
				this["CompletedMigrationVersion"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("1")]
		public Placement VerseReferencePlacementInCopy
		{
			get
			{
				return ((Placement)(this["VerseReferencePlacementInCopy"]));
			}
			set
			{
				this["VerseReferencePlacementInCopy"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("2")]
		public Placement TranslationPlacementInCopy
		{
			get
			{
				return ((Placement)(this["TranslationPlacementInCopy"]));
			}
			set
			{
				this["TranslationPlacementInCopy"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		public string IgnoreUpdateVersion
		{
			get
			{
				return ((string)(this["IgnoreUpdateVersion"]));
			}
			set
			{
				this["IgnoreUpdateVersion"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("1200")]
		public double MainWindowWidth
		{
			get
			{
				return ((double)(this["MainWindowWidth"]));
			}
			set
			{
				this["MainWindowWidth"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("800")]
		public double MainWindowHeight
		{
			get
			{
				return ((double)(this["MainWindowHeight"]));
			}
			set
			{
				this["MainWindowHeight"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("-1")]
		public double MainWindowLeft
		{
			get
			{
				return ((double)(this["MainWindowLeft"]));
			}
			set
			{
				this["MainWindowLeft"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("-1")]
		public double MainWindowTop
		{
			get
			{
				return ((double)(this["MainWindowTop"]));
			}
			set
			{
				this["MainWindowTop"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("Normal")]
		public WindowState MainWindowState
		{
			get
			{
				return ((WindowState)(this["MainWindowState"]));
			}
			set
			{
				this["MainWindowState"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool UseColorSettingsEverywhere
		{
			get
			{
				return ((bool)(this["UseColorSettingsEverywhere"]));
			}
			set
			{
				this["UseColorSettingsEverywhere"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool isQAMode
		{
			get
			{
				return ((bool)(this["isQAMode"]));
			}
			set
			{
				this["isQAMode"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		public StringCollection UsersNeedingManifestDownload
		{
			get
			{
				return ((StringCollection)(this["UsersNeedingManifestDownload"]));
			}
			set
			{
				this["UsersNeedingManifestDownload"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool BiblesCollapsed
		{
			get
			{
				return ((bool)(this["BiblesCollapsed"]));
			}
			set
			{
				this["BiblesCollapsed"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool FavoritesCollapsed
		{
			get
			{
				return ((bool)(this["FavoritesCollapsed"]));
			}
			set
			{
				this["FavoritesCollapsed"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool StoreCollapsed
		{
			get
			{
				return ((bool)(this["StoreCollapsed"]));
			}
			set
			{
				this["StoreCollapsed"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string LastUpdateVersionPrompted
		{
			get
			{
				return ((string)(this["LastUpdateVersionPrompted"]));
			}
			set
			{
				this["LastUpdateVersionPrompted"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool IncludeVerseReferenceInCopy
		{
			get
			{
				return ((bool)(this["IncludeVerseReferenceInCopy"]));
			}
			set
			{
				this["IncludeVerseReferenceInCopy"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool IncludeTitleInCopy
		{
			get
			{
				return ((bool)(this["IncludeTitleInCopy"]));
			}
			set
			{
				this["IncludeTitleInCopy"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool VerseReferenceInCopyAtBeginning
		{
			get
			{
				return ((bool)(this["VerseReferenceInCopyAtBeginning"]));
			}
			set
			{
				this["VerseReferenceInCopyAtBeginning"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool TitleInCopyAtBeginning
		{
			get
			{
				return ((bool)(this["TitleInCopyAtBeginning"]));
			}
			set
			{
				this["TitleInCopyAtBeginning"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool VerseReferenceInCopyOnItsOwnLine
		{
			get
			{
				return ((bool)(this["VerseReferenceInCopyOnItsOwnLine"]));
			}
			set
			{
				this["VerseReferenceInCopyOnItsOwnLine"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool TitleInCopyOnItsOwnLine
		{
			get
			{
				return ((bool)(this["TitleInCopyOnItsOwnLine"]));
			}
			set
			{
				this["TitleInCopyOnItsOwnLine"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool EnableSpellCheckInNotes
		{
			get
			{
				return ((bool)(this["EnableSpellCheckInNotes"]));
			}
			set
			{
				this["EnableSpellCheckInNotes"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool UpgradeRequired
		{
			get
			{
				return ((bool)(this["UpgradeRequired"]));
			}
			set
			{
				this["UpgradeRequired"] = value;
			}
		}
	}
}
