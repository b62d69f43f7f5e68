/*
 * Raises Changed when one file is changed, created, deleted or renamed, or when its folder is
 * renamed in a way that affects it. Start builds two FileSystemWatchers under a shared lock: one
 * on the file's folder, filtered to its name, and one on the parent folder that listens only for
 * renames. Stop disposes both, and Start calls Stop first so that a restart never leaves duplicate
 * watchers. Start logs any failure instead of throwing it.
 */
namespace Plugins.CustomTitle
{
	public class CustomTitleFileWatcher
	{
		private readonly object syncObject = new();

		public event EventHandler Changed = delegate { };

		private readonly string path;

		private FileSystemWatcher? fileWatcher;

		private FileSystemWatcher? directoryWatcher;

		private readonly string filter;

		private readonly string directoryPath;

		private readonly string parentDirectoryPath;

		public CustomTitleFileWatcher(string path)
		{
			this.path = path;
			// For example, the path C:\a\b\t.txt gives directoryPath C:\a\b, filter t.txt and
			// parentDirectoryPath C:\a.
			this.directoryPath = Path.GetDirectoryName(path);
			this.filter = Path.GetFileName(path);
			this.parentDirectoryPath = Path.GetDirectoryName(this.directoryPath);
		}

		public void Start()
		{
			lock (this.syncObject)
			{
				try
				{
					this.Stop();

					this.fileWatcher = new FileSystemWatcher(this.directoryPath, this.filter);

					this.fileWatcher.Changed += this.Watcher_FileEventHandler;
					this.fileWatcher.Created += this.Watcher_FileEventHandler;
					this.fileWatcher.Deleted += this.Watcher_FileEventHandler;
					this.fileWatcher.Renamed += this.Watcher_FileEventHandler;
					this.fileWatcher.IncludeSubdirectories = false;
					this.fileWatcher.EnableRaisingEvents = true;

					// Renames of the file's own folder show up only in its parent, so this second
					// watcher is needed to see them.
					this.directoryWatcher = new FileSystemWatcher(this.parentDirectoryPath);

					this.directoryWatcher.Renamed += this.Watcher_DirectoryRenamed;
					this.directoryWatcher.IncludeSubdirectories = false;
					this.directoryWatcher.EnableRaisingEvents = true;
				}
				catch (Exception e)
				{
					Finkit.ManicTime.Shared.Logging.ApplicationLog.WriteError(e);
				}
			}
		}

		public void Stop()
		{
			lock (this.syncObject)
			{
				if (this.fileWatcher is not null)
				{
					this.fileWatcher.EnableRaisingEvents = false;
					this.fileWatcher.Deleted -= this.Watcher_FileEventHandler;
					this.fileWatcher.Renamed -= this.Watcher_FileEventHandler;
					this.fileWatcher.Changed -= this.Watcher_FileEventHandler;
					this.fileWatcher.Created -= this.Watcher_FileEventHandler;
					this.fileWatcher.Dispose();
					this.fileWatcher = null;
				}

				if (this.directoryWatcher is not null)
				{
					this.directoryWatcher.EnableRaisingEvents = false;
					this.directoryWatcher.Renamed -= this.Watcher_DirectoryRenamed;
					this.directoryWatcher.Dispose();
					this.directoryWatcher = null;
				}
			}
		}

		private void Watcher_FileEventHandler(object sender, FileSystemEventArgs e)
		{
			lock (this.syncObject)
			{
				// Events queued before Stop cleared the watcher are dropped here.
				if (this.fileWatcher is not null)
				{
					// The name filter alone could let other names through, so only an exact,
					// case-insensitive match on the full path raises Changed.
					if (string.Compare(e.FullPath, this.path, StringComparison.OrdinalIgnoreCase) == 0)
					{
						this.OnChanged();
					}
				}
			}
		}

		private void Watcher_DirectoryRenamed(object sender, RenamedEventArgs e)
		{
			// This fires when the watched folder is renamed away or back into place and the file
			// exists under the new name, or when an entry at the file's own path is renamed. It
			// runs without the lock.
			if (string.Compare(e.OldFullPath, this.directoryPath, StringComparison.OrdinalIgnoreCase) == 0 && File.Exists(Path.Combine(e.FullPath, this.filter))
			   || string.Compare(e.FullPath, this.directoryPath, StringComparison.OrdinalIgnoreCase) == 0 && File.Exists(Path.Combine(e.FullPath, this.filter))
			   || string.Compare(e.OldFullPath, this.path, StringComparison.OrdinalIgnoreCase) == 0)
			{
				this.OnChanged();
			}
		}

		private void OnChanged()
		{
			// Changed starts with an empty handler, so Invoke needs no null check. Handlers run on
			// the watcher's callback thread, and for file events they also run while the lock is
			// held.
			this.Changed.Invoke(this, EventArgs.Empty);
		}
	}
}
