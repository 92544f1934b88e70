/*
 * Keeps the UI's editable copy of the protection settings: protected file types, per-program
 * allowed file types and blocked extensions as observable tile collections, plus two on/off flags.
 * Load reads them through Configuration, strips the leading '*' from stored extensions and matches
 * them case-insensitively against the scanner's extensions, creating scanner Programs for unknown
 * file names. The Add/Remove methods keep tiles free of duplicates and set HasChanges. Save writes
 * everything on a BackgroundWorker between BeginSave and CommitChanges and reports percent
 * progress, with the file watcher off meanwhile. When the settings file changes on disk, a 500 ms
 * debounce reloads a snapshot on the UI dispatcher and merges bindings whose Ids are new.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using System.IO;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ZALLAFEN.PrivacyFence.Models;

namespace ZALLAFEN.PrivacyFence.UI.Models
{
	public class SettingsRepository : NotifyPropertyChangedBase
	{
		/// <summary>
		/// Snapshot taken at Load, after each committed Save and after each external reload;
		/// binding Ids missing from it are treated as new when the file changes.
		/// </summary>
		private SettingsSnapshot _currentSnapshot;
		/// <summary>
		/// Watches only LastWrite of the settings file; its events are on after Load and after each
		/// save completes, and off during Save and while an external change is merged.
		/// </summary>
		private System.IO.FileSystemWatcher m_FSWatcher;
		/// <summary>
		/// One-shot timer (AutoReset false): each file change restarts it, so a burst of writes
		/// closer together than 500 ms leads to a single reload after the last one.
		/// </summary>
		private System.Timers.Timer UpdateWaitTimer;

		private ObservableCollection<FileTypeTile> _ProtectedFileTypeTiles;
		/// <summary>
		/// Created on first access; the private field is never replaced, so bindings to this
		/// instance stay valid.
		/// </summary>
		public ObservableCollection<FileTypeTile> ProtectedFileTypeTiles
		{
			get
			{
				if (_ProtectedFileTypeTiles == null)
					_ProtectedFileTypeTiles = new ObservableCollection<FileTypeTile>();

				return _ProtectedFileTypeTiles;
			}
		}

		public ObservableCollection<ApplicationTile> _TrustedApplicationTiles;
		public ObservableCollection<ApplicationTile> TrustedApplicationTiles
		{
			get
			{
				if (_TrustedApplicationTiles == null)
					_TrustedApplicationTiles = new ObservableCollection<ApplicationTile>();

				return _TrustedApplicationTiles;
			}
		}

		private bool _IsSaving = false;
		/// <summary>
		/// True from just before the save worker starts until its completion handler runs.
		/// </summary>
		public bool IsSaving
		{
			get
			{
				return _IsSaving;
			}

			set
			{
				if (_IsSaving != value)
				{
					_IsSaving = value;
					RaisePropertyChanged("IsSaving");
				}
			}
		}

		private bool _IsLoaded = false;
		public bool IsLoaded
		{
			get
			{
				return _IsLoaded;
			}

			set
			{
				if (_IsLoaded != value)
				{
					_IsLoaded = value;
					RaisePropertyChanged("IsLoaded");
				}
			}
		}

		/// <summary>
		/// Under CommonApplicationData; the constructor splits this path into the watcher's
		/// directory and file-name filter.
		/// </summary>
		public string SettingsFileName
		{
			get
			{
				return System.IO.Path.Combine(
					Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
					@"Pelnevia Grand\Privacy Fence\settings.fdb");
			}
		}

		private int _SaveProgress = 0;
		public int SaveProgress
		{
			get
			{
				return _SaveProgress;
			}

			set
			{
				if (_SaveProgress != value)
				{
					_SaveProgress = value;
					RaisePropertyChanged("SaveProgress");
				}
			}
		}

		private bool _HasChanges;
		/// <summary>
		/// Raises a notification only when the value actually changes.
		/// </summary>
		public bool HasChanges
		{
			get
			{
				return _HasChanges;
			}

			set
			{
				if (_HasChanges != value)
				{
					_HasChanges = value;
					RaisePropertyChanged("HasChanges");
				}
			}
		}

		private bool _IsSecurityEnabled = false;
		public bool IsSecurityEnabled
		{
			get
			{
				return _IsSecurityEnabled;
			}

			// Always raises and always sets HasChanges, even for an unchanged value; Load clears
			// HasChanges after using this setter.
			set
			{
				_IsSecurityEnabled = value;
				RaisePropertyChanged("IsSecurityEnabled");
				this.HasChanges = true;
			}
		}

		private bool _TrustSignedApplications = false;
		public bool TrustSignedApplications
		{
			get
			{
				return _TrustSignedApplications;
			}

			set
			{
				_TrustSignedApplications = value;
				RaisePropertyChanged("TrustSignedApplications");
				this.HasChanges = true;
			}
		}

		/// <summary>
		/// Not cached: every get and set opens and disposes its own Configuration.
		/// </summary>
		public bool InitialSetup
		{
			get
			{
				using (var configuration = new Configuration())
				{
					return configuration.GetInitialSetup();
				}
				
			}

			set
			{
				using (var configuration = new Configuration())
				{
					configuration.SetInitialSetup(value);
					RaisePropertyChanged("InitialSetup");
				}
			}
		}

		/// <summary>
		/// FileSystemWatcher starts with EnableRaisingEvents false, so no change events arrive
		/// before Load. Its constructor throws if the settings directory does not exist.
		/// </summary>
		public SettingsRepository()
		{
			this.UpdateWaitTimer = new System.Timers.Timer(500);
			this.UpdateWaitTimer.AutoReset = false;
			this.UpdateWaitTimer.Elapsed += UpdateWaitTimer_Elapsed;

			this.m_FSWatcher = new System.IO.FileSystemWatcher(
				System.IO.Path.GetDirectoryName(SettingsFileName),
				System.IO.Path.GetFileName(SettingsFileName));

			this.m_FSWatcher.NotifyFilter = System.IO.NotifyFilters.LastWrite;
			this.m_FSWatcher.Changed += FSWatcher_FileChanged;
		}

		/// <summary>
		/// Appends to the tile collections without clearing them; every add is checked for
		/// duplicates, so a repeated Load does not duplicate tiles, but tiles absent from storage
		/// are not removed.
		/// </summary>
		public void Load()
		{
			Configuration configuration = new Configuration();
			this._currentSnapshot = configuration.GetCurrentSettingsSnapshot();

			// These setters mark HasChanges; it is reset once loading is done.
			this.IsSecurityEnabled = configuration.GetSecurityEnabled();
			this.TrustSignedApplications = configuration.GetTrustSignedApplications();

			// Add protected file types
			Scanner scanner = (Application.Current as App).Scanner;
			var restrictedExtensions = configuration.GetProtectedFileTypes();
			foreach (var restrictedExtension in restrictedExtensions)
			{
				// Save writes each extension as "*" + Extension, so trimming the '*' recovers the
				// scanner's Extension value for comparison.
				string storedExtension = restrictedExtension.Extension.TrimStart('*');
				// Case-insensitive and first match wins; an extension the scanner doesn't know
				// gives null and is skipped, and a type reached through several stored extensions
				// gets only one tile.
				FileType type = (from ext in scanner.FileExtensions
								where string.Compare(ext.Extension, storedExtension, true) == 0
								select ext.FileType).FirstOrDefault();

				if (type != null && !(from t in ProtectedFileTypeTiles
									where t.FileType == type
									select t).Any())
					ProtectedFileTypeTiles.Add(new FileTypeTile(type));
			}

			// Add trusted applications
			var trustedApplications = configuration.GetTrustedApplications();
			configuration.Dispose();
			foreach (var application in trustedApplications)
			{
				// Set only when this loop creates the Program, and only then are stored allowed
				// types copied into program.FileTypes; programs the scanner already knew keep
				// their own types.
				bool addedNewFileType = false;
				var program = scanner.Programs.Where(prog => string.Compare(prog.FileName, application.Filename, true) == 0).FirstOrDefault();
				if (program == null)
				{
					program = new Program();
					program.FileName = application.Filename;
					// Added to the scanner so later lookups, including other stored rules for the
					// same file name, find this instance.
					scanner.Programs.Add(program);
					addedNewFileType = true;
				}

				var programTile = (from t in TrustedApplicationTiles
								  where t.Program == program
								  select t).FirstOrDefault();

				// A new tile is added to the collection only after its allowed and blocked lists
				// are filled.
				bool addedProgramTile = false;
				if (programTile == null)
				{
					programTile = new ApplicationTile(program);
					addedProgramTile = true;
				}

				// Add the allowed extension
				foreach (var extension in application.AllowedExtensions)
				{
					string storedExtension = extension.TrimStart('*');
					FileType type = (from ext in scanner.FileExtensions
									where string.Compare(ext.Extension, storedExtension, true) == 0
									select ext.FileType).FirstOrDefault();

					// type is null for an extension that the scanner doesn't know, which is skipped
					// here as in the tile check below.
					if (addedNewFileType && type != null && !program.FileTypes.Contains(type))
						program.FileTypes.Add(type);

					if (type != null && !(from t in programTile.AllowedFileTypes
													  where t.FileType == type
													  select t).Any())
						programTile.AllowedFileTypes.Add(new FileTypeTile(type));
				}

				// Add blocked extensions
				foreach(var extension in application.BlockedExtensions)
				{
					string storedExtension = extension.TrimStart('*');

					// Blocked rules are kept per extension, not per file type, so the
					// FileExtension itself is looked up.
					FileExtension ext = (from fe in scanner.FileExtensions
										 where string.Compare(fe.Extension, storedExtension, true) == 0
										 select fe).FirstOrDefault();

					if (ext != null && !programTile.BlockedFileExtensions.Contains(ext))
						programTile.BlockedFileExtensions.Add(ext);
				}

				if (addedProgramTile)
					TrustedApplicationTiles.Add(programTile);
			}

			// Runs after all setters above, so loading itself does not count as an unsaved edit.
			this.HasChanges = false;
			this.IsLoaded = true;

			this.MonitorDatabaseForChanges();
		}

		/// <summary>
		/// Returns at once; the work runs in Save_DoWork. When Save is called on the UI thread, the
		/// completion and progress handlers also run there. On error HasChanges stays set, a
		/// message box shows the error, and completedAction is still called.
		/// </summary>
		public void Save(Action completedAction)
		{
			// Keeps the repository's own write from being picked up as an external change.
			this.StopMonitoringDatabase();

			System.ComponentModel.BackgroundWorker saveWorker = new System.ComponentModel.BackgroundWorker();
			saveWorker.DoWork += Save_DoWork;
			saveWorker.WorkerReportsProgress = true;
			saveWorker.RunWorkerCompleted += (s, e) =>
			{
				this.IsSaving = false;
				// A failed save leaves the edits unsaved and tells the user why.
				if (e.Error != null)
					MessageBox.Show(e.Error.Message, (Application.Current as App).Name, MessageBoxButton.OK, MessageBoxImage.Error);
				else
					this.HasChanges = false;
				this.MonitorDatabaseForChanges();

				if (completedAction != null)
					completedAction();
			};
			saveWorker.ProgressChanged += (s, e) => { this.SaveProgress = e.ProgressPercentage; };
			
			this.IsSaving = true;
			saveWorker.RunWorkerAsync();
		}

		/// <summary>
		/// Progress total is 2 plus each protected type's extension count plus, per application,
		/// its allowed type count and blocked extension count. Example: one protected type with 3
		/// extensions and one app with 1 allowed type and 2 blocked extensions gives 8; after the
		/// two flags progress is 2*100/8 = 25, and the last step reaches 100. With no tiles the
		/// total stays 2, so it never divides by zero.
		/// </summary>
		private void Save_DoWork(object sender, DoWorkEventArgs e)
		{
			var worker = (System.ComponentModel.BackgroundWorker)sender;
			worker.ReportProgress(0);

			int count = 0;
			double totalExtensionCount = 2; // security setting and signed applications setting
			foreach (var type in ProtectedFileTypeTiles.Select(t => t.FileType))
				totalExtensionCount += type.FileExtensions.Count;

			foreach (var program in TrustedApplicationTiles)
				totalExtensionCount += program.AllowedFileTypes.Count + program.BlockedFileExtensions.Count;

			var configuration = new Configuration();
			try
			{
				// Every write below sits between BeginSave and CommitChanges; if any throws, the
				// commit and snapshot update are skipped, the finally block disposes the
				// configuration, and the error reaches RunWorkerCompleted.
				configuration.BeginSave();

				configuration.SetSecurityEnabled(this.IsSecurityEnabled);
				count += 1;
				worker.ReportProgress((int)(count * 100d / totalExtensionCount));

				configuration.SetTrustSignedApplications(this.TrustSignedApplications);
				count += 1;
				worker.ReportProgress((int)(count * 100d / totalExtensionCount));

				foreach (var type in ProtectedFileTypeTiles.Select(t => t.FileType))
				{
					foreach(var extension in type.FileExtensions)
					{
						// Stored with a leading '*', which Load and the merge methods trim off
						// again.
						string changedExtension = String.Format("*{0}", extension.Extension);
						configuration.AddRestrictedExtension(changedExtension);

						count += 1;
						worker.ReportProgress((int)(count * 100d / totalExtensionCount));
					}
				}

				foreach (var app in TrustedApplicationTiles)
				{
					// One progress step per allowed type, even though each of its extensions is
					// written, matching how the total counts it.
					foreach (var type in app.AllowedFileTypes.Select(t => t.FileType))
					{
						foreach (var extension in type.FileExtensions)
						{
							string changedExtension = String.Format("*{0}", extension.Extension);
							configuration.AddAllowedProgram(app.Program.FileName, changedExtension);
						}

						count += 1;
						worker.ReportProgress((int)(count * 100d / totalExtensionCount));
					}

					foreach (var extension in app.BlockedFileExtensions)
					{
						string changedExtension = String.Format("*{0}", extension.Extension);
						configuration.AddBlockedProgram(app.Program.FileName, changedExtension);

						count += 1;
						worker.ReportProgress((int)(count * 100d / totalExtensionCount));
					}
				}

				configuration.CommitChanges();

				// Taken after the commit so this save's own bindings are not treated as new on the
				// next external change.
				this._currentSnapshot = configuration.GetCurrentSettingsSnapshot();
			}
			finally
			{
				if (configuration != null)
					configuration.Dispose();
			}
		}

		/// <summary>
		/// A type already protected keeps its tile. With addAssociatedPrograms, every program in
		/// type.Programs is trusted for the type; that path calls back here with false, which stops
		/// the recursion.
		/// </summary>
		public FileTypeTile AddProtectedFileType(FileType type, bool addAssociatedPrograms)
		{
			var typeTile = (from t in ProtectedFileTypeTiles
							where t.FileType == type
							select t).FirstOrDefault();
			if (typeTile == null)
			{
				typeTile = new FileTypeTile(type);
				ProtectedFileTypeTiles.Add(typeTile);
				this.HasChanges = true;
			}

			if (addAssociatedPrograms)
			{
				foreach (var program in type.Programs)
				{
					AddAllowedFileTypeToTrustedApplication(program, type);
				}
			}

			return typeTile;
		}

		public void RemoveProtectedFileType(FileTypeTile tile)
		{
			// ToList is needed because removing the type can drop an application tile from
			// TrustedApplicationTiles, and changing an ObservableCollection while a live query
			// enumerates it throws.
			var relatedTrustedApplications = (from t in TrustedApplicationTiles
											  where (from f in t.AllowedFileTypes
													 where f.FileType == tile.FileType
													 select f).Any()
											  select t).ToList();

			foreach (var app in relatedTrustedApplications)
				RemoveAllowedFileTypeFromTrustedApplication(app.Program, tile.FileType);

			ProtectedFileTypeTiles.Remove(tile);
			this.HasChanges = true;
		}

		/// <summary>
		/// With allowAssociatedFileTypes, the tile is created by the first
		/// AddAllowedFileTypeToTrustedApplication call; if program.FileTypes is empty no tile is
		/// created and null is returned.
		/// </summary>
		public ApplicationTile AddTrustedApplication(Program program, bool allowAssociatedFileTypes)
		{
			if (allowAssociatedFileTypes)
			{
				foreach (var type in program.FileTypes)
					AddAllowedFileTypeToTrustedApplication(program, type);
			}
			else
			{
				var programTile = (from a in TrustedApplicationTiles
								   where a.Program == program
								   select a).FirstOrDefault();

				if (programTile == null)
				{
					programTile = new ApplicationTile(program);
					TrustedApplicationTiles.Add(programTile);
				}
			}

			this.HasChanges = true;
			return (from a in TrustedApplicationTiles
					where a.Program == program
					select a).FirstOrDefault();
		}

		public void RemoveTrustedApplication(ApplicationTile app)
		{
			TrustedApplicationTiles.Remove(app);
			this.HasChanges = true;
		}

		public void AddAllowedFileTypeToTrustedApplication(Program program, FileType type)
		{
			var programTile = (from a in TrustedApplicationTiles
							   where a.Program == program
							   select a).FirstOrDefault();

			if (programTile == null)
			{
				// AddTrustedApplication with false adds a bare tile and returns it.
				programTile = AddTrustedApplication(program, false);
				this.HasChanges = true;
			}

			// A type with a ".*" extension can be allowed for a program without being added to the
			// protected types.
			if (!type.FileExtensions.Select(e => e.Extension).Contains(".*"))
				AddProtectedFileType(type, false);

			if (!(from t in programTile.AllowedFileTypes
				  where t.FileType == type
				  select t).Any())
			{
				programTile.AllowedFileTypes.Add(new FileTypeTile(type));
				this.HasChanges = true;
			}
		}

		public void RemoveAllowedFileTypeFromTrustedApplication(Program program, FileType type)
		{
			var programTile = (from a in TrustedApplicationTiles
							   where a.Program == program
							   select a).FirstOrDefault();

			if (programTile != null)
			{
				var typeTile = (from t in programTile.AllowedFileTypes
								where t.FileType == type
								select t).FirstOrDefault();

				if (typeTile != null)
					programTile.AllowedFileTypes.Remove(typeTile);

				// An application left with no allowed types and no blocked extensions is removed
				// entirely.
				if (!programTile.AllowedFileTypes.Any() && !programTile.BlockedFileExtensions.Any())
				{
					this.RemoveTrustedApplication(programTile);
				}
			}

			// Set even when the program or type was not found.
			this.HasChanges = true;
		}

		public void AddBlockedFileExtensionToApplication(Program program, FileExtension extension)
		{
			var programTile = (from a in TrustedApplicationTiles
							   where a.Program == program
							   select a).FirstOrDefault();

			if (programTile == null)
				programTile = AddTrustedApplication(program, false);

			// An extension already in the blocked list is not added again.
			var existingExtension = (from e in programTile.BlockedFileExtensions
									 where e == extension
									 select e).FirstOrDefault();

			if (existingExtension == null)
				programTile.BlockedFileExtensions.Add(extension);

			this.HasChanges = true;
		}

		public void RemoveBlockedFileExtensionFromApplication(Program program, FileExtension extension)
		{
			var programTile = (from a in TrustedApplicationTiles
							   where a.Program == program
							   select a).FirstOrDefault();

			if (programTile != null)
			{
				programTile.BlockedFileExtensions.Remove(extension);

				// Same rule as for allowed types: an empty tile is removed.
				if (!programTile.BlockedFileExtensions.Any() && !programTile.AllowedFileTypes.Any())
				{
					this.RemoveTrustedApplication(programTile);
				}
			}

			this.HasChanges = true;
		}

		/// <summary>
		/// Begins monitoring the database for changes in other apps.
		/// </summary>
		private void MonitorDatabaseForChanges()
		{
			this.m_FSWatcher.EnableRaisingEvents = true;
		}

		/// <summary>
		/// Stops monitoring the database for changes in other apps.
		/// </summary>
		private void StopMonitoringDatabase()
		{
			this.m_FSWatcher.EnableRaisingEvents = false;
		}

		private void FSWatcher_FileChanged(object sender, FileSystemEventArgs e)
		{
			// Case-insensitive full-path check, since the watcher filter matches by file name.
			if (string.Compare(e.FullPath, this.SettingsFileName, true) == 0)
			{
				// The file may still be locked right after a change, so
				// waiting a few milliseconds before trying to load avoids
				// the issue. The timer will do this.
				this.UpdateWaitTimer.Stop();
				this.UpdateWaitTimer.Start();
			}
		}

		/// <summary>
		/// Timer events arrive on a thread-pool thread, so the merge is sent to the UI dispatcher,
		/// where the observable collections may be changed.
		/// </summary>
		private void UpdateWaitTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			(Application.Current as App).UIDispatcher.BeginInvoke(new Action(() =>
			{
				// When we update the programs collection in the scanner
				// (called later on) we risk it being modified. We need
				// to be able to stop listening to it and then reset later
				// because we may end up with an infinite loop if we
				// don't unlink the two.
				bool hasChanges = this.HasChanges;
				this.StopMonitoringDatabase();

				SettingsSnapshot newSnapshot = null;

				using (var configuration = new Configuration())
				{
					newSnapshot = configuration.GetCurrentSettingsSnapshot();
				}
				// The merge only adds bindings whose Ids are new; bindings deleted from the file
				// and changes to the flags or protected types are not reflected here.
				ResolveAllowedProgramExtensionBindings(_currentSnapshot, newSnapshot);
				ResolveBlockedProgramExtensionBindings(_currentSnapshot, newSnapshot);

				this._currentSnapshot = newSnapshot;
				this.HasChanges = hasChanges;
				this.MonitorDatabaseForChanges();
			}));
		}

		/// <summary>
		/// Each First below expects the binding's ProgramId and ExtensionId to exist in the same
		/// snapshot and throws otherwise.
		/// </summary>
		private void ResolveAllowedProgramExtensionBindings(SettingsSnapshot oldSnapshot, SettingsSnapshot newSnapshot)
		{
			IEnumerable<long> oldBindingIds = from e in oldSnapshot.AllowedProgramExtensionBindings
										 select e.Id;

			IEnumerable<long> newBindingIds = from e in newSnapshot.AllowedProgramExtensionBindings
										 select e.Id;

			Scanner scanner = (Application.Current as App).Scanner;
			foreach(long id in (from i in newBindingIds
								where !oldBindingIds.Contains(i)
								select i))
			{
				var binding = (from b in newSnapshot.AllowedProgramExtensionBindings
								where b.Id == id
								select b).First();

				string programName = (from p in newSnapshot.Programs
								where p.Id == binding.ProgramId
								select p.Name).First();

				string extensionName = (from e in newSnapshot.Extensions
								   where e.Id == binding.ExtensionId
								   select e.Name).First();

				// Stored extensions carry a leading '*', as Save writes them.
				string trimmedExtensionName = extensionName.TrimStart('*');

				Program program = (from p in scanner.Programs
								where string.Compare(p.FileName, programName, true) == 0
								select p).FirstOrDefault();

				// An unknown program name gets a new scanner Program, as in Load, though here no
				// file types are copied into it.
				if (program == null)
				{
					program = new Program();
					program.FileName = programName;
					scanner.Programs.Add(program);
				}

				// A rule for an extension that the scanner doesn't know is skipped, as in Load.
				FileType type = (from f in scanner.FileExtensions
								where string.Compare(f.Extension, trimmedExtensionName, true) == 0
								select f.FileType).FirstOrDefault();

				// The called method also adds the type to the protected types unless it has a ".*"
				// extension.
				if (type != null)
					AddAllowedFileTypeToTrustedApplication(program, type);
			}
		}

		/// <summary>
		/// Mirrors the allowed-binding merge, but matches a single FileExtension and adds it as
		/// blocked.
		/// </summary>
		private void ResolveBlockedProgramExtensionBindings(SettingsSnapshot oldSnapshot, SettingsSnapshot newSnapshot)
		{
			IEnumerable<long> oldBindingIds = from e in oldSnapshot.BlockedProgramExtensionBindings
											  select e.Id;

			IEnumerable<long> newBindingIds = from e in newSnapshot.BlockedProgramExtensionBindings
											  select e.Id;

			Scanner scanner = (Application.Current as App).Scanner;
			foreach (long id in (from i in newBindingIds
								 where !oldBindingIds.Contains(i)
								 select i))
			{
				var binding = (from b in newSnapshot.BlockedProgramExtensionBindings
							   where b.Id == id
							   select b).First();

				string programName = (from p in newSnapshot.Programs
									  where p.Id == binding.ProgramId
									  select p.Name).First();

				string extensionName = (from e in newSnapshot.Extensions
										where e.Id == binding.ExtensionId
										select e.Name).First();

				string trimmedExtensionName = extensionName.TrimStart('*');

				Program program = (from p in scanner.Programs
								   where string.Compare(p.FileName, programName, true) == 0
								   select p).FirstOrDefault();

				if (program == null)
				{
					program = new Program();
					program.FileName = programName;
					scanner.Programs.Add(program);
				}

				FileExtension ext = (from f in scanner.FileExtensions
									 where string.Compare(f.Extension, trimmedExtensionName, true) == 0
									 select f).FirstOrDefault();

				// A blocked rule for an extension that the scanner doesn't know is skipped.
				if (ext != null)
					AddBlockedFileExtensionToApplication(program, ext);
			}
		}
	}
}
