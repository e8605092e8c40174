using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace FileBrowser
{
	/// <summary>
	/// A queued transfer: a download of a storage file to a local path, or an upload of a local file.
	/// </summary>
	public sealed class cvc
	{
		public enum cvg
		{
			Queued,
			Running,
			Downloading,
			Uploading,
			Completed,
			Failed,
			Skipped
		}

		public enum cvh
		{
			Download,
			Upload
		}

		public string fileName { get; set; }

		/// <summary>The path in the storage, from its root.</summary>
		public string l1lilliIililI { get; set; }

		/// <summary>The local path.</summary>
		public string ii1i1i1IIlll { get; set; }

		/// <summary>The state as text.</summary>
		public string I1iIil1Il1II { get; set; }

		/// <summary>The size as text.</summary>
		public string iilIIiiiliIl { get; set; }

		public int Progress { get; private set; }

		public string Speed { get; private set; }

		public string Eta { get; private set; }

		public DateTime Date { get; private set; }

		public bea Storage { get; private set; }

		private cuz entry;

		private string storageName;

		private string resourcePath;

		private string root;

		private cvg state;

		private cvh direction;

		private long size;

		private bool paused;

		private bool stopped;

		private readonly SemaphoreSlim gate = new SemaphoreSlim(0, 1);

		public void wgu(cuz entry)
		{
			this.entry = entry;
		}

		public cuz aehu()
		{
			return entry;
		}

		public void wgu(string storageName)
		{
			this.storageName = storageName;
		}

		public void wgu(bea storage)
		{
			Storage = storage;
		}

		public void wgu(cvg state)
		{
			this.state = state;
		}

		public cvg aehz()
		{
			return state;
		}

		public void wgu(DateTime date)
		{
			Date = date;
		}

		public void wgu(cvh direction)
		{
			this.direction = direction;
		}

		public cvh aeia()
		{
			return direction;
		}

		/// <summary>Pauses or resumes the transfer.</summary>
		public void wgu(bool paused)
		{
			this.paused = paused;
		}

		public void wgv(long size)
		{
			this.size = size;
		}

		/// <summary>The progress in percent.</summary>
		public void wgv(int progress)
		{
			Progress = progress;
		}

		/// <summary>Stops the transfer.</summary>
		public void wgv(bool stopped)
		{
			this.stopped = stopped;
		}

		/// <summary>The resource path, "/account/root/path".</summary>
		public void wha(string resourcePath)
		{
			this.resourcePath = resourcePath;
		}

		/// <summary>The root that an upload goes into.</summary>
		public void whb(string root)
		{
			this.root = root;
		}

		/// <summary>Released to wake a paused transfer.</summary>
		public SemaphoreSlim aeic()
		{
			return gate;
		}

		/// <summary>
		/// Copies in chunks, showing progress, speed and time left; waits on aeic() while paused.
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
				wgv(size > 0 ? (int)(done * 100 / size) : 100);
				Speed = MainWindow.FormatBytes((long)rate) + "/s";
				Eta = TimeSpan.FromSeconds(Math.Max(size - done, 0) / rate).ToString("hh\\:mm\\:ss");
			}
			wgv(100);
			return true;
		}
	}
}
