using System;
using System.IO;
using System.Windows;

namespace FileBrowser
{
	public sealed partial class MainWindow
	{
		/// <summary>
		/// The body of a transfer's worker thread: records the thread and the item while it runs,
		/// copies through the item, then gives the limiter slot back and moves the item to the
		/// history list.
		/// </summary>
		private void RunTransfer(Transfer item, TransferLimiter limiter, Transfer.State state, Func<Stream> openInput, Func<Stream> openOutput)
		{
			lock (processIds)
			{
				processIds.Add(AppDomain.GetCurrentThreadId());
			}
			lock (activeItems)
			{
				activeItems.Add(item);
			}
			item.SetState(state);
			try
			{
				bool finished;
				using (Stream input = openInput())
				using (Stream output = openOutput())
				{
					finished = item.Copy(input, output);
				}
				item.SetState(finished ? Transfer.State.Completed : Transfer.State.Failed);
				item.StateText = Localization.Text(finished ? "Completed" : "Stopped");
			}
			catch (Exception ex)
			{
				item.SetState(Transfer.State.Failed);
				item.StateText = Localization.Text(LookupStrings.Get(1774004988)) + LookupStrings.Get(1774004667) + ex.Message;
			}
			finally
			{
				lock (activeItems)
				{
					activeItems.Remove(item);
				}
				lock (completedItems)
				{
					completedItems.Add(item);
				}
				limiter.Release();
				QueueListView.Dispatcher.BeginInvoke(new Action(() =>
				{
					QueueListView.Items.Remove(item);
					HistoryList.Items.Add(item);
				}));
			}
		}

		/// <summary>
		/// Moves a transfer that is not made to the skipped list.
		/// </summary>
		private void SkipItem(Transfer item)
		{
			item.SetState(Transfer.State.Skipped);
			item.StateText = Localization.Text("Skipped");
			QueueListView.Items.Remove(item);
			TrashList.Items.Add(item);
		}

		private void ShowStatus(Exception error)
		{
			StatusLabel.Content = error.Message;
		}

		private sealed partial class DownloadContext
		{
			/// <summary>
			/// Queues the selected entries until the queueing pass is cancelled; an entry's error is
			/// shown and the rest go on.
			/// </summary>
			public void QueueSelected()
			{
				foreach (StorageEntry entry in selectedItems)
				{
					if (!owner.isQueueing)
					{
						break;
					}
					try
					{
						owner.QueueDownload(entry, destinationPath);
					}
					catch (Exception ex)
					{
						DownloadErrorState state = new DownloadErrorState();
						state.owner = this;
						state.error = ex;
						owner.StatusLabel.Dispatcher.Invoke(new Action(state.ShowError));
					}
				}
				owner.DownloadButton.Dispatcher.Invoke(new Action(() => owner.OnFooterCancelClick(null, null)));
			}

			internal sealed partial class DownloadErrorState
			{
				public void ShowError()
				{
					owner.owner.ShowStatus(error);
				}
			}
		}

		private sealed partial class DropUploadContext
		{
			/// <summary>
			/// Queues the files picked in the open dialog as CopyFilesWork queues dropped ones.
			/// </summary>
			public void QueuePickedFiles()
			{
				DropWorkerContext worker = new DropWorkerContext();
				worker.owner = owner;
				worker.targetPath = targetPath;
				worker.localPaths = fileNames;
				worker.CopyFilesWork();
			}
		}

		private sealed partial class DropWorkerContext
		{
			internal sealed partial class DropWorkerErrorState
			{
				public void ShowError()
				{
					owner.owner.ShowStatus(error);
				}
			}
		}

		private sealed partial class CacheContext
		{
			public void AddToQueueList()
			{
				owner.QueueListView.Items.Add(item);
			}
		}

		private sealed partial class UploadContext
		{
			public void AddToQueueList()
			{
				owner.QueueListView.Items.Add(item);
			}
		}

		private sealed partial class QueueItemContext
		{
			/// <summary>The local file that is in the way can't be read.</summary>
			public void SkipUnreadable()
			{
				owner.SkipItem(item);
			}

			/// <summary>The user chose not to overwrite.</summary>
			public void SkipDeclined()
			{
				owner.SkipItem(item);
			}

			/// <summary>The remembered answer is not to overwrite.</summary>
			public void SkipRemembered()
			{
				owner.SkipItem(item);
			}

			/// <summary>The entry is no file.</summary>
			public void SkipNoFile()
			{
				owner.SkipItem(item);
			}

			/// <summary>The download worker.</summary>
			public void Download()
			{
				owner.RunTransfer(item, owner.DownloadLimiter, Transfer.State.Downloading, () => item.Storage.OpenRead(item.RemotePath), () =>
				{
					Directory.CreateDirectory(Path.GetDirectoryName(item.LocalPath));
					return File.Create(item.LocalPath);
				});
			}
		}

		private sealed partial class ActiveItemContext
		{
			/// <summary>The user chose not to overwrite.</summary>
			public void SkipDeclined()
			{
				owner.SkipItem(item);
			}

			/// <summary>The remembered answer is not to overwrite.</summary>
			public void SkipRemembered()
			{
				owner.SkipItem(item);
			}

			/// <summary>The upload worker.</summary>
			public void Upload()
			{
				owner.RunTransfer(item, owner.UploadLimiter, Transfer.State.Uploading, () => File.OpenRead(item.LocalPath), () => item.Storage.OpenWrite(item.RemotePath));
			}
		}
	}
}
