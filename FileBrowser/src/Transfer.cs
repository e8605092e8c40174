using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace FileBrowser
{
	/// <summary>
	/// A queued transfer: a download of a storage file to a local path, or an upload of a local file.
	/// </summary>
	public sealed class Transfer
	{
		public enum State
		{
			Queued,
			Running,
			Downloading,
			Uploading,
			Completed,
			Failed,
			Skipped
		}

		public enum Direction
		{
			Download,
			Upload
		}

		public string fileName { get; set; }

		/// <summary>The path in the storage, from its root.</summary>
		public string RemotePath { get; set; }

		/// <summary>The local path.</summary>
		public string LocalPath { get; set; }

		/// <summary>The state as text.</summary>
		public string StateText { get; set; }

		/// <summary>The size as text.</summary>
		public string SizeText { get; set; }

		public int Progress { get; private set; }

		public string Speed { get; private set; }

		public string Eta { get; private set; }

		public DateTime Date { get; private set; }

		public Storage Storage { get; private set; }

		private StorageEntry entry;

		private string storageName;

		private string resourcePath;

		private string root;

		private State state;

		private Direction direction;

		private long size;

		private bool paused;

		private bool stopped;

		private readonly SemaphoreSlim gate = new SemaphoreSlim(0, 1);

		public void SetEntry(StorageEntry entry)
		{
			this.entry = entry;
		}

		public StorageEntry GetEntry()
		{
			return entry;
		}

		public void SetStorageName(string storageName)
		{
			this.storageName = storageName;
		}

		public void SetStorage(Storage storage)
		{
			Storage = storage;
		}

		public void SetState(State state)
		{
			this.state = state;
		}

		public State GetState()
		{
			return state;
		}

		public void SetDate(DateTime date)
		{
			Date = date;
		}

		public void SetDirection(Direction direction)
		{
			this.direction = direction;
		}

		public Direction GetDirection()
		{
			return direction;
		}

		/// <summary>Pauses or resumes the transfer.</summary>
		public void SetPaused(bool paused)
		{
			this.paused = paused;
		}

		public void SetSize(long size)
		{
			this.size = size;
		}

		/// <summary>The progress in percent.</summary>
		public void SetProgress(int progress)
		{
			Progress = progress;
		}

		/// <summary>Stops the transfer.</summary>
		public void SetStopped(bool stopped)
		{
			this.stopped = stopped;
		}

		/// <summary>The resource path, "/account/root/path".</summary>
		public void SetResourcePath(string resourcePath)
		{
			this.resourcePath = resourcePath;
		}

		/// <summary>The root that an upload goes into.</summary>
		public void SetRoot(string root)
		{
			this.root = root;
		}

		/// <summary>Released to wake a paused transfer.</summary>
		public SemaphoreSlim GetGate()
		{
			return gate;
		}

		/// <summary>
		/// Copies in chunks, showing progress, speed and time left; waits on GetGate() while paused.
		/// False when stopped.
		/// </summary>
		public bool Copy(Stream input, Stream output)
		{
			byte[] buffer = new byte[81920];
			Stopwatch watch = Stopwatch.StartNew();
			long done = 0;
			int read;
			while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
			{
				while (paused && !stopped)
				{
					gate.Wait();
				}
				if (stopped)
				{
					return false;
				}
				output.Write(buffer, 0, read);
				done += read;
				double rate = done / Math.Max(watch.Elapsed.TotalSeconds, 0.001);
				SetProgress(size > 0 ? (int)(done * 100 / size) : 100);
				Speed = MainWindow.FormatBytes((long)rate) + "/s";
				Eta = TimeSpan.FromSeconds(Math.Max(size - done, 0) / rate).ToString("hh\\:mm\\:ss");
			}
			SetProgress(100);
			return true;
		}
	}
}
