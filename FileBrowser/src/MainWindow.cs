/*
 * Runs the main window of a storage browser. The user picks a source, OpenSource connects to or
 * reuses a Storage, the roots load into EntryList on a background worker, and choosing a root
 * lists its current folder into QueueList on a second worker. Preparer threads turn selections and
 * dropped files into Transfer items in two static queues. ProcessDownloads and ProcessUploads
 * drain those queues, starting one foreground thread per item within the count held by a
 * TransferLimiter. isPaused, isStopped, resumeEvent, pausedItems and each active item's gate tie
 * pause, resume and stop together, while MonitorTransfers refreshes the transfer list and reloads
 * the folder once the watched threads have ended.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace FileBrowser
{
	public sealed partial class MainWindow : Window
	{
		/// <summary>
		/// When true, the transfer loops ask the UI thread to refresh QueueListView as each item
		/// starts or fails to start. These are the only places it is read.
		/// </summary>
		private bool autoRefresh;

		/// <summary>
		/// Set only by the constructor when elevated is true. It is passed on to the SourceDialog,
		/// InputDialog, OverwriteDialog and AboutDialog instances this window opens.
		/// </summary>
		public bool IsElevated;

		/// <summary>
		/// Account and key from the chosen Source. OpenSource uses both to find a cached storage
		/// through Matches and to connect a new one. A null value at load time makes OnWindowLoaded
		/// show the source dialog first.
		/// </summary>
		public string CurrentArchive;

		public string CurrentArchiveKey;

		/// <summary>
		/// Root name that OpenSource selects and opens when it is called with selectTarget true and
		/// the storage reports that root as existing.
		/// </summary>
		public string SelectedTarget;

		/// <summary>
		/// Source name that OnWindowLoaded hands to OpenSource. When no archive was set beforehand,
		/// it comes from the dialog's GetStorage.
		/// </summary>
		public string PendingPath;

		/// <summary>
		/// The storage that all browsing, deleting and transfer code works on. OpenSource replaces
		/// it, either with a cached entry of storages or with a new instance.
		/// </summary>
		private Storage storage;

		/// <summary>
		/// While true, OnEntrySelectionChanged ignores selection changes, so clearing and refilling
		/// EntryList does not start a folder listing.
		/// </summary>
		private bool suppressSelection;

		/// <summary>
		/// Static, so every MainWindow shares these queues. QueueDownload and QueueUpload fill
		/// them, and DequeueItem drains them for the transfer loops.
		/// </summary>
		private static ConcurrentQueue<Transfer> downloadQueue = new ConcurrentQueue<Transfer>();

		private static ConcurrentQueue<Transfer> uploadQueue = new ConcurrentQueue<Transfer>();

		/// <summary>
		/// Limit how many transfers of each direction run at once. OnWindowLoaded builds both, and
		/// OnToggleClick builds fresh ones after a stop from downloadLimit and uploadLimit.
		/// </summary>
		public TransferLimiter DownloadLimiter;

		public TransferLimiter UploadLimiter;

		/// <summary>
		/// A new loop thread is started only when the field is null or its thread has ended,
		/// whether by queueing or by resume.
		/// </summary>
		private Thread downloadThread;

		private Thread uploadThread;

		/// <summary>
		/// Background STA threads that walk a user's selection or dropped paths and queue each
		/// file, so the UI stays responsive during deep folder walks.
		/// </summary>
		private Thread downloadPrepareThread;

		private Thread uploadPrepareThread;

		/// <summary>
		/// Shared by both directions. Whichever loop finds it null or ended starts a new monitor,
		/// and the other loop leaves a live one alone.
		/// </summary>
		private Thread monitorThread;

		/// <summary>
		/// Static and reused for every root load. LoadRoots detaches and reattaches its handlers
		/// each time so that each handler runs once per load.
		/// </summary>
		private static AbortableWorker rootWorker = new AbortableWorker();

		/// <summary>
		/// Replaced by a new worker for every folder listing. A listing still running is aborted
		/// first through isListing.
		/// </summary>
		private static AbortableWorker folderWorker = new AbortableWorker();

		/// <summary>
		/// Passed to Localization.Load whenever the view language changes.
		/// </summary>
		public string CurrentFolder = string.Empty;

		/// <summary>
		/// Storages created so far. OpenSource reuses a matching one instead of building and
		/// connecting another.
		/// </summary>
		private List<Storage> storages = new List<Storage>();

		/// <summary>
		/// Path below the selected root, kept without a trailing separator. It is empty at the root
		/// itself. OpenFolder, OnUpClick and the create, delete and download code all build paths
		/// from it.
		/// </summary>
		private string currentPath = string.Empty;

		/// <summary>
		/// Saved limits, starting at 2. The limit buttons keep them in step with the limiters, so
		/// rebuilding after a stop keeps the user's choice.
		/// </summary>
		private int downloadLimit = 2;

		private int uploadLimit = 2;

		/// <summary>
		/// Thread ids that MonitorTransfers checks against the live threads of this process. Ids
		/// whose thread is gone are pruned under this list's lock, and the monitor ends once the
		/// list is empty.
		/// </summary>
		public List<int> processIds = new List<int>();

		/// <summary>
		/// Transfers currently running. Pause, resume, stop and window closing each walk it under
		/// its own lock.
		/// </summary>
		public List<Transfer> activeItems = new List<Transfer>();

		/// <summary>
		/// Items that a loop held when it saw isStopped. NextItem hands these out before anything
		/// from the queues, so a restart continues where the stop left off.
		/// </summary>
		private List<Transfer> pausedItems = new List<Transfer>();

		public List<Transfer> completedItems = new List<Transfer>();

		/// <summary>
		/// Starts unset. A pause resets it and a resume sets it, and a loop blocks on it after
		/// taking a slot while isPaused is true.
		/// </summary>
		private ManualResetEvent resumeEvent = new ManualResetEvent(initialState: false);

		private static MainWindow instance = null;

		public string BasePath = string.Empty;

		/// <summary>
		/// True from the start of a root load until OnRootsLoaded or a cancel. Only then does
		/// OnWindowSizeChanged recentre the overlay, and only then does a failed load show its
		/// status text.
		/// </summary>
		private bool isLoading;

		private bool targetMode;

		/// <summary>
		/// Copy of the main window's position, updated on load and on every move. The transfer loop
		/// threads read these ints to place the overwrite dialog instead of reading the window from
		/// another thread.
		/// </summary>
		public int WindowTop;

		public int WindowLeft;

		/// <summary>
		/// True while selections are being queued. QueueDownload returns at once when it is false,
		/// which is how the footer cancel stops a walk. Drops, menu downloads and retries are
		/// refused while it is true.
		/// </summary>
		private bool isQueueing;

		/// <summary>
		/// True from OpenFolder until a completed OnFolderLoaded or a cancel. It decides whether
		/// the current folderWorker must be aborted before anything replaces the list.
		/// </summary>
		private bool isListing;

		/// <summary>
		/// A stop sets isStopped and clears isPaused. The next toggle clears isStopped, treats the
		/// state as paused and so resumes.
		/// </summary>
		private bool isPaused;

		private bool isStopped;

		/// <summary>
		/// One margin value that is reused each time the loading panel is centred.
		/// </summary>
		private Thickness loadingMargin = default(Thickness);

		/// <summary>
		/// Reset to true before every root load and cleared by LoadRootsWork when GetRoots throws.
		/// </summary>
		private bool listingSucceeded = true;

		/// <summary>
		/// Count of failed deletes for one run. It is reset before the worker starts, raised on the
		/// worker thread and read by OnDeleteCompleted.
		/// </summary>
		public int FailureCount = 0;

		/// <summary>
		/// Blur radius and duration, in milliseconds, for the overlay fade in ShowLoading and
		/// HideLoading.
		/// </summary>
		private int blurRadius = 15;

		private int blurDuration = 150;

		private Point dragStartPoint;

		/// <summary>
		/// Filled on the root worker thread and copied into EntryList by OnRootsLoaded on the UI
		/// thread after the worker has finished.
		/// </summary>
		private List<string> loadedRoots = new List<string>();

		public string CopyLabel { get; set; }

		public string MoveLabel { get; set; }

		public string DeleteLabel { get; set; }

		public string SearchLabel { get; set; }

		public string RefreshLabel { get; set; }

		public string OpenLabel { get; set; }

		public MainWindow(string basePath, string mode, bool elevated = false)
		{
			BasePath = basePath;
			// The mode string is compared before the UI exists. Only an exact match sets
			// targetMode.
			if (mode == LookupStrings.Get(1774003808))
			{
				targetMode = true;
			}
			// InitializeComponent creates the named elements, so it must run before any of them,
			// such as ElevatedMenu, is touched.
			InitializeComponent();
			if (elevated)
			{
				IsElevated = true;
				ElevatedMenu.Visibility = Visibility.Visible;
				AdminMenu.Visibility = Visibility.Visible;
				ElevatedOnlyMenu.Visibility = Visibility.Visible;
				RootWindow.Icon = new BitmapImage(new Uri(LookupStrings.Get(1774003816)));
			}
			else
			{
				RootWindow.Icon = new BitmapImage(new Uri(LookupStrings.Get(1774003760)));
			}
			// Captions are set and the browsing controls stay disabled until a source has loaded,
			// at which point HideLoading enables them.
			ApplyTexts();
			DisableControls();
			instance = this;
		}

		/// <summary>
		/// Runs again after every language change, so it assigns each caption outright rather than
		/// appending to it.
		/// </summary>
		private void ApplyTexts()
		{
			FileMenu.Header = Localization.Text(LookupStrings.Get(1774003967));
			SourceMenu.Header = LookupStrings.Get(1774172526) + Localization.Text(LookupStrings.Get(1774003907));
			ExitMenu.Header = LookupStrings.Get(1774172526) + Localization.Text(LookupStrings.Get(1774003933));
			ChangeSourceMenu.Header = LookupStrings.Get(1774172526) + Localization.Text(LookupStrings.Get(1774003874));
			PathText.Text = Localization.Text(LookupStrings.Get(1774003844));
			NameColumn.Header = Capitalize(Localization.Text(LookupStrings.Get(1774003857)));
			QueueSizeColumn.Header = Localization.Text(LookupStrings.Get(1774002531));
			QueueStateColumn.Header = Localization.Text(LookupStrings.Get(1774002547));
			QueueProgressColumn.Header = Localization.Text(LookupStrings.Get(1774002505));
			CopyButton.ToolTip = Localization.Text(LookupStrings.Get(1774002471));
			MoveButton.ToolTip = Localization.Text(LookupStrings.Get(1774002486));
			DeleteButton.ToolTip = Localization.Text(LookupStrings.Get(1774002447));
			RenameButton.ToolTip = Localization.Text(LookupStrings.Get(1774002660));
			DownloadButton.ToolTip = Localization.Text(LookupStrings.Get(1774002666));
			UploadButton.ToolTip = Localization.Text(LookupStrings.Get(1774002680));
			ActiveNameColumn.Header = Localization.Text(LookupStrings.Get(1774002637));
			ActiveSizeColumn.Header = Localization.Text(LookupStrings.Get(1774002651));
			ActiveStateColumn.Header = Localization.Text(LookupStrings.Get(1774002609));
			ActiveProgressColumn.Header = string.Empty;
			ActiveSpeedColumn.Header = Capitalize(Localization.Text(LookupStrings.Get(1774002565)));
			ActiveEtaColumn.Header = Localization.Text(LookupStrings.Get(1774002582));
			TrashNameColumn.Header = Localization.Text(LookupStrings.Get(1774002637));
			TrashSizeColumn.Header = Localization.Text(LookupStrings.Get(1774002651));
			TrashDateColumn.Header = Localization.Text(LookupStrings.Get(1774002609));
			TrashTypeColumn.Header = Localization.Text(LookupStrings.Get(1774002582));
			HistoryNameColumn.Header = Localization.Text(LookupStrings.Get(1774002637));
			HistorySizeColumn.Header = Localization.Text(LookupStrings.Get(1774002651));
			HistoryDateColumn.Header = Localization.Text(LookupStrings.Get(1774002609));
			HistoryStateColumn.Header = Localization.Text(LookupStrings.Get(1774002582));
			CancelButton.Content = Localization.Text(LookupStrings.Get(1774002279));
			// DeleteSelectedItems swaps this label while deleting, and OnDeleteCompleted restores
			// it with this same text.
			LoadingLabel.Content = Localization.Text(LookupStrings.Get(1774002293)) + LookupStrings.Get(1774159690);
			CopyLabel = Localization.Text(LookupStrings.Get(1774002660));
			MoveLabel = Localization.Text(LookupStrings.Get(1774002666));
			DeleteLabel = Localization.Text(LookupStrings.Get(1774002660));
			SearchLabel = Localization.Text(LookupStrings.Get(1774002248));
			RefreshLabel = Localization.Text(LookupStrings.Get(1774002214));
			OpenLabel = Localization.Text(LookupStrings.Get(1774002228));
			LeftLimitLabel.Content = Localization.Text(LookupStrings.Get(1774002191)) + LookupStrings.Get(1774004667);
			RightLimitLabel.Content = Localization.Text(LookupStrings.Get(1774002402)) + LookupStrings.Get(1774004667);
			// The bindings are rebuilt on every run because their StringFormat holds localised
			// text. SetBinding replaces the previous binding on the same property.
			Binding sizeBinding = new Binding();
			sizeBinding.ElementName = LookupStrings.Get(1774002375);
			sizeBinding.Path = new PropertyPath(LookupStrings.Get(1774002399));
			sizeBinding.StringFormat = Capitalize(Localization.Text(LookupStrings.Get(1774002565))) + LookupStrings.Get(1774002345);
			TotalSizeText.SetBinding(TextBlock.TextProperty, sizeBinding);
			Binding speedBinding = new Binding();
			speedBinding.ElementName = LookupStrings.Get(1774002366);
			speedBinding.Path = new PropertyPath(LookupStrings.Get(1774002399));
			speedBinding.StringFormat = Localization.Text(LookupStrings.Get(1774005146)) + LookupStrings.Get(1774002345);
			SpeedText.SetBinding(TextBlock.TextProperty, speedBinding);
			Binding trashBinding = new Binding();
			trashBinding.ElementName = LookupStrings.Get(1774002325);
			trashBinding.Path = new PropertyPath(LookupStrings.Get(1774002399));
			trashBinding.StringFormat = Capitalize(Localization.Text(LookupStrings.Get(1774003041))) + LookupStrings.Get(1774002345);
			TrashCountText.SetBinding(TextBlock.TextProperty, trashBinding);
			ActionLabel.Content = Localization.Text(LookupStrings.Get(1774003062)) + LookupStrings.Get(1774159690);
			FooterLabel.Content = Localization.Text(LookupStrings.Get(1774003062)) + LookupStrings.Get(1774159690);
			AdminMenu.Header = LookupStrings.Get(1774172526) + Localization.Text(LookupStrings.Get(1774003021));
			ResumeButton.ToolTip = LookupStrings.Get(1774003026);
		}

		/// <summary>
		/// Upper-cases only the first character and leaves the rest unchanged, so "speed" becomes
		/// "Speed". Null or empty input returns an empty string instead of failing on
		/// characters[0].
		/// </summary>
		private string Capitalize(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return string.Empty;
			}
			char[] characters = text.ToCharArray();
			characters[0] = char.ToUpper(characters[0]);
			return new string(characters);
		}

		private void OnWindowLoaded(object sender, RoutedEventArgs e)
		{
			RootWindow.Focus();
			LoadingProgress.IsIndeterminate = false;
			// Both limiters are created from the saved counts here, before any transfer can be
			// queued.
			DownloadLimiter = new TransferLimiter(downloadLimit);
			UploadLimiter = new TransferLimiter(uploadLimit);
			// With no archive yet, the source dialog runs first. If it returns null, the method
			// ends with the controls still disabled and the window position left uncopied.
			if (CurrentArchive == null)
			{
				SourceDialog dialog = new SourceDialog(BasePath, IsElevated);
				dialog.Owner = this;
				dialog.ShowDialog();
				Source source = dialog.GetSource();
				if (source == null)
				{
					return;
				}
				CurrentArchive = source.GetAccount();
				CurrentArchiveKey = source.GetKey();
				ActionLog.Record(LookupStrings.Get(1774002981));
				DisableControls();
				// Offsets the panel 125 left and 50 above the overlay centre. An 800 by 600
				// overlay gives Left 275 and Top 250.
				loadingMargin.Left = OverlayGrid.ActualWidth / 2.0 - 125.0;
				loadingMargin.Top = OverlayGrid.ActualHeight / 2.0 - 50.0;
				LoadingPanel.Margin = loadingMargin;
				ShowLoading();
				// Set before OpenSource because OnRootsLoaded reads both flags when the background
				// root load completes.
				isLoading = true;
				listingSucceeded = true;
				PendingPath = source.GetStorage();
				OpenSource(PendingPath, false);
			}
			else
			{
				DisableControls();
				loadingMargin.Left = OverlayGrid.ActualWidth / 2.0 - 125.0;
				loadingMargin.Top = OverlayGrid.ActualHeight / 2.0 - 50.0;
				LoadingPanel.Margin = loadingMargin;
				ShowLoading();
				isLoading = true;
				listingSucceeded = true;
				// A preset SelectedTarget makes OpenSource open that root as soon as the source is
				// connected.
				if (SelectedTarget != null)
				{
					OpenSource(PendingPath, true);
				}
				else
				{
					OpenSource(PendingPath, false);
				}
			}
			// Seeds WindowLeft and WindowTop for the transfer loops. After that,
			// OnWindowLocationChanged keeps them current.
			WindowLeft = Convert.ToInt32(Application.Current.MainWindow.Left);
			WindowTop = Convert.ToInt32(Application.Current.MainWindow.Top);
		}

		private void OnHomepageClick(object sender, RoutedEventArgs e)
		{
			Process.Start(LookupStrings.Get(1774003000));
		}

		/// <summary>
		/// Each view option passes a different key to Localization.Load along with CurrentFolder. Every label
		/// is then reapplied so that the change shows straight away.
		/// </summary>
		private void OnViewOption1Click(object sender, RoutedEventArgs e)
		{
			Localization.Load(LookupStrings.Get(1774003138), CurrentFolder);
			ApplyTexts();
		}

		private void OnViewOption2Click(object sender, RoutedEventArgs e)
		{
			Localization.Load(LookupStrings.Get(1774003152), CurrentFolder);
			ApplyTexts();
		}

		private void OnViewOption3Click(object sender, RoutedEventArgs e)
		{
			Localization.Load(LookupStrings.Get(1774003110), CurrentFolder);
			ApplyTexts();
		}

		private void OnViewOption4Click(object sender, RoutedEventArgs e)
		{
			Localization.Load(LookupStrings.Get(1774003115), CurrentFolder);
			ApplyTexts();
		}

		private void OnViewOption5Click(object sender, RoutedEventArgs e)
		{
			Localization.Load(LookupStrings.Get(1774003129), CurrentFolder);
			ApplyTexts();
		}

		private void OnViewOption6Click(object sender, RoutedEventArgs e)
		{
			Localization.Load(LookupStrings.Get(1774003086), CurrentFolder);
			ApplyTexts();
		}

		private void OnViewOption7Click(object sender, RoutedEventArgs e)
		{
			Localization.Load(LookupStrings.Get(1774003097), CurrentFolder);
			ApplyTexts();
		}

		private void OnViewOption8Click(object sender, RoutedEventArgs e)
		{
			Localization.Load(LookupStrings.Get(1774002799), CurrentFolder);
			ApplyTexts();
		}

		private void OnViewOption9Click(object sender, RoutedEventArgs e)
		{
			Localization.Load(LookupStrings.Get(1774002812), CurrentFolder);
			ApplyTexts();
		}

		private void OnViewOption10Click(object sender, RoutedEventArgs e)
		{
			Localization.Load(LookupStrings.Get(1774002752), CurrentFolder);
			ApplyTexts();
		}

		private void OnViewOption11Click(object sender, RoutedEventArgs e)
		{
			Localization.Load(LookupStrings.Get(1774002771), CurrentFolder);
			ApplyTexts();
		}

		private void OnViewOption12Click(object sender, RoutedEventArgs e)
		{
			Localization.Load(LookupStrings.Get(1774002733), CurrentFolder);
			ApplyTexts();
		}

		private void OnViewOption13Click(object sender, RoutedEventArgs e)
		{
			Localization.Load(LookupStrings.Get(1774002748), CurrentFolder);
			ApplyTexts();
		}

		/// <summary>
		/// Same sequence as the first load in OnWindowLoaded, but the dialog's storage name goes
		/// straight to OpenSource, PendingPath is left unchanged and no target is selected.
		/// </summary>
		private void OnChangeSourceClick(object sender, RoutedEventArgs e)
		{
			SourceDialog dialog = new SourceDialog(BasePath, IsElevated);
			dialog.Owner = this;
			dialog.ShowDialog();
			Source source = dialog.GetSource();
			if (source == null)
			{
				return;
			}
			CurrentArchive = source.GetAccount();
			CurrentArchiveKey = source.GetKey();
			loadingMargin.Left = OverlayGrid.ActualWidth / 2.0 - 125.0;
			loadingMargin.Top = OverlayGrid.ActualHeight / 2.0 - 50.0;
			LoadingPanel.Margin = loadingMargin;
			ShowLoading();
			isLoading = true;
			listingSucceeded = true;
			OpenSource(source.GetStorage(), false);
		}

		/// <summary>
		/// EnableControls and DisableControls switch the same ten controls. ShowLoading and
		/// HideLoading call them, so the overlay and the enabled state change together.
		/// </summary>
		private void EnableControls()
		{
			NewFolderButton.IsEnabled = true;
			PathText.IsEnabled = true;
			MoveButton.IsEnabled = true;
			EntryList.IsEnabled = true;
			QueueList.IsEnabled = true;
			CopyButton.IsEnabled = true;
			DeleteButton.IsEnabled = true;
			RenameButton.IsEnabled = true;
			DownloadButton.IsEnabled = true;
			UploadButton.IsEnabled = true;
		}

		private void DisableControls()
		{
			NewFolderButton.IsEnabled = false;
			PathText.IsEnabled = false;
			MoveButton.IsEnabled = false;
			EntryList.IsEnabled = false;
			QueueList.IsEnabled = false;
			CopyButton.IsEnabled = false;
			DeleteButton.IsEnabled = false;
			RenameButton.IsEnabled = false;
			DownloadButton.IsEnabled = false;
			UploadButton.IsEnabled = false;
		}

		/// <summary>
		/// Reuses a storage whose Matches test matches the name and the current keys. Otherwise it
		/// creates a new one only for a known name. An unknown name just hides the loading overlay.
		/// </summary>
		private void OpenSource(string name, bool selectTarget)
		{
			// The lower-cased name is what Matches and the known-name checks compare, so the
			// source name's casing does not matter.
			bool found = false;
			foreach (Storage item in storages)
			{
				if (item.Matches(name.ToLower(), CurrentArchive, CurrentArchiveKey))
				{
					found = true;
					storage = item;
					break;
				}
			}
			if (!found)
			{
				string lowerName = name.ToLower();
				// Only a name equal to the first known key builds a new BlobStorage bound to this
				// window, and it is cached before Connect runs.
				if (lowerName == LookupStrings.Get(1774002689))
				{
					storage = new BlobStorage(this);
					storages.Add(storage);
				}
				else if (lowerName != LookupStrings.Get(1774002709))
				{
					HideLoading();
					return;
				}
			}
			try
			{
				// Only a storage created just now is connected. A cached match is used as it is.
				if (!found)
				{
					storage.Connect(CurrentArchive, CurrentArchiveKey);
				}
				// Calling GetRoots here on the UI thread lets a connection failure land in the
				// catch below. The background load then calls it again for the list.
				storage.GetRoots();
				currentPath = string.Empty;
				CountLabel.Content = storage.GetLocation(currentPath);
				// Loads in the background. The overlay is hidden by OnRootsLoaded, not here.
				LoadRoots(true);
				QueueList.Items.Clear();
			}
			catch (Exception ex)
			{
				StatusLabel.Content = Localization.Text(LookupStrings.Get(1774005099)) + LookupStrings.Get(1774004667) + ex.Message;
				isLoading = false;
				EntryList.Items.Clear();
				QueueList.Items.Clear();
				// DisableControls comes after HideLoading because HideLoading enables the controls
				// again.
				HideLoading();
				DisableControls();
				return;
			}
			// A failed connection has already returned, so the target root is opened only on a
			// storage that loaded.
			if (selectTarget && storage.RootExists(SelectedTarget))
			{
				EntryList.SelectedValue = SelectedTarget;
				OpenFolder(EntryList.SelectedValue.ToString(), string.Empty);
			}
			StatusLabel.Content = Localization.Text(LookupStrings.Get(1774002718));
		}

		private void HideLoading()
		{
			EnableControls();
			LoadingProgress.IsIndeterminate = false;
			// Animates the blur from blurRadius down to 0 over blurDuration milliseconds.
			// ShowLoading runs the reverse animation.
			DoubleAnimation doubleAnimation = new DoubleAnimation(blurRadius, 0.0, new TimeSpan(0, 0, 0, 0, blurDuration));
			ContentBlur.BeginAnimation(BlurEffect.RadiusProperty, doubleAnimation);
			LoadingCanvas.Visibility = Visibility.Hidden;
		}

		private void ShowLoading()
		{
			DisableControls();
			LoadingProgress.IsIndeterminate = true;
			DoubleAnimation doubleAnimation = new DoubleAnimation(0.0, blurRadius, new TimeSpan(0, 0, 0, 0, blurDuration));
			ContentBlur.BeginAnimation(BlurEffect.RadiusProperty, doubleAnimation);
			LoadingCanvas.Visibility = Visibility.Visible;
		}

		private void LoadRoots(bool inBackground)
		{
			// Set before the list is cleared so the selection changes it causes do not open
			// folders. The background path clears it in OnRootsLoaded, the direct path at the end.
			suppressSelection = true;
			if (inBackground)
			{
				rootWorker.WorkerSupportsCancellation = true;
				// The worker is static and kept between loads, so the handlers of an earlier load
				// are taken off before they are added again.
				rootWorker.DoWork -= LoadRootsWork;
				rootWorker.DoWork += LoadRootsWork;
				rootWorker.RunWorkerCompleted -= OnRootsLoaded;
				rootWorker.RunWorkerCompleted += OnRootsLoaded;
				rootWorker.RunWorkerAsync();
				return;
			}
			// Direct path, run on the UI thread: GetRoots is called synchronously and EntryList is
			// rebuilt at once.
			EntryList.Items.Clear();
			foreach (string item in storage.GetRoots())
			{
				EntryList.Items.Add(item);
			}
			suppressSelection = false;
		}

		private void OnRootsLoaded(object sender, RunWorkerCompletedEventArgs e)
		{
			// Runs on the UI thread after LoadRootsWork returns. loadedRoots may be partial or
			// empty if GetRoots failed.
			EntryList.Items.Clear();
			foreach (string root in loadedRoots)
			{
				EntryList.Items.Add(root);
			}
			suppressSelection = false;
			HideLoading();
			// The failure text is shown only when the load was not cancelled, because
			// OnCancelLoadingClick clears isLoading first.
			if (!listingSucceeded && isLoading)
			{
				StatusLabel.Content = Localization.Text(LookupStrings.Get(1774005099));
			}
			isLoading = false;
		}

		private void LoadRootsWork(object sender, DoWorkEventArgs e)
		{
			// Cleared first so that a repeated load replaces the earlier roots instead of
			// appending to them.
			loadedRoots.Clear();
			try
			{
				foreach (string item in storage.GetRoots())
				{
					loadedRoots.Add(item);
				}
			}
			catch (Exception)
			{
				listingSucceeded = false;
				return;
			}
		}

		private void OnEntrySelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (!suppressSelection && EntryList.SelectedValue != null)
			{
				// A new root starts at its top level: currentPath is cleared and OpenFolder with
				// an empty folder lists the root itself.
				currentPath = string.Empty;
				OpenFolder(EntryList.SelectedValue.ToString(), string.Empty);
				CountLabel.Content = storage.GetLocation(currentPath);
			}
		}

		protected void OnEntryDoubleClick(object sender, MouseButtonEventArgs e)
		{
			StorageEntry entry = ((ListViewItem)sender).Content as StorageEntry;
			// Only folders, meaning entries with a null SizeText, are opened. Their name is
			// appended to currentPath by OpenFolder, so with currentPath "a" a double click on "b"
			// lists a, then the separator, then b.
			if (entry.SizeText == null)
			{
				OpenFolder(EntryList.SelectedValue.ToString(), entry.fileName);
			}
		}

		protected void OnEntryDoubleClickEmpty(object sender, MouseButtonEventArgs e)
		{
		}

		/// <summary>
		/// Joins the folder onto currentPath and trims one trailing separator. Any listing still in
		/// progress is cancelled through Abort, and a new worker is started for the root followed by
		/// the path.
		/// </summary>
		private void OpenFolder(string root, string folder)
		{
			string path = string.Empty;
			// At the root the folder name becomes the path. Otherwise the joining string and the
			// folder name are added, so currentPath "a" and folder "b" give the joined path of a
			// and b.
			if (currentPath.Length == 0)
			{
				path = folder;
			}
			else
			{
				path = currentPath + LookupStrings.Get(1774168040) + folder;
			}
			currentPath = path;
			// An empty folder name leaves the path ending in the joining string, and this trim
			// drops its one character. OpenFolder(root, "") therefore reloads the current folder.
			if (currentPath.EndsWith(LookupStrings.Get(1774168040)))
			{
				currentPath = currentPath.Substring(0, currentPath.Length - 1);
			}
			CountLabel.Content = storage.GetLocation(currentPath);
			if (isListing)
			{
				folderWorker.Abort();
			}
			// Each listing gets its own worker with its own handlers, so an aborted worker's
			// completion never refers to the new one.
			folderWorker = new AbortableWorker();
			folderWorker.WorkerSupportsCancellation = true;
			folderWorker.DoWork += LoadFolderWork;
			folderWorker.RunWorkerCompleted += OnFolderLoaded;
			// The argument is the root, '/', and currentPath. Root "docs" with currentPath "a"
			// gives "docs/a", and at the top level it gives "docs/".
			folderWorker.RunWorkerAsync(root + '/' + currentPath);
			isListing = true;
			ActionPanel.Visibility = Visibility.Visible;
			ActionProgress.IsIndeterminate = true;
		}

		private void OnFolderLoaded(object sender, RunWorkerCompletedEventArgs e)
		{
			bool completed = true;
			try
			{
				// Reading Result rethrows the worker's exception, or throws if the run was
				// cancelled, so completed is false for a failed or aborted listing.
				_ = e.Result;
			}
			catch
			{
				completed = false;
			}
			// On a failed or aborted run the busy panel stays as it is, which fits the newer
			// listing that OpenFolder has already started.
			if (completed)
			{
				isListing = false;
				ActionPanel.Visibility = Visibility.Hidden;
				ActionProgress.IsIndeterminate = false;
			}
		}

		private void LoadFolderWork(object sender, DoWorkEventArgs e)
		{
			IconContext iconContext = new IconContext();
			iconContext.owner = this;
			// Invoke waits for the UI thread, so the old folder's entries are gone before the
			// first new entry is added.
			QueueList.Dispatcher.Invoke(new Action(ClearQueueList));
			string folderPath = (string)e.Argument;
			try
			{
				foreach (StorageEntry item in storage.List(folderPath, false, true))
				{
					ItemIconContext itemContext = new ItemIconContext();
					itemContext.iconContext = iconContext;
					itemContext.entry = item;
					// A non-empty SizeText marks a file and gets an icon by extension. A null or
					// empty SizeText gets the folder icon.
					if (itemContext.entry.SizeText != null && itemContext.entry.SizeText.Length > 0)
					{
						string extension = string.Empty;
						try
						{
							// "report.pdf" gives ".pdf". A name without a dot makes LastIndexOf
							// return -1, Substring throws, and the fallback extension is used.
							extension = itemContext.entry.fileName.Substring(itemContext.entry.fileName.LastIndexOf('.'));
						}
						catch (Exception)
						{
							extension = LookupStrings.Get(1774002925);
						}
						try
						{
							if (itemContext.entry.ShowsIcon())
							{
								// The image is cloned and frozen so the UI thread can read what
								// this worker thread built. Invoke blocks until ApplyIcon runs, so
								// the shared icon field is read before the next item overwrites
								// it.
								iconContext.icon = IconConverter.ToImageSource(iconHelper.GetFileIcon(extension, iconHelper.IconSize.Small)).Clone();
								iconContext.icon.Freeze();
								Dispatcher.Invoke(new Action(itemContext.ApplyIcon));
							}
						}
						catch (Exception)
						{
						}
					}
					else
					{
						try
						{
							if (itemContext.entry.ShowsIcon())
							{
								iconContext.icon = IconConverter.ToImageSource(iconHelper.GetFolderIcon(iconHelper.IconSize.Small));
								iconContext.icon.Freeze();
								Dispatcher.Invoke(new Action(itemContext.ApplyIconFallback));
							}
						}
						catch (Exception)
						{
						}
					}
					// Entries are added one at a time as they are ready, so a large folder fills
					// the list as it goes.
					QueueList.Dispatcher.Invoke(new Action(itemContext.AddEntryToList));
				}
			}
			catch (Exception ex)
			{
				// A listing failure reports its message in StatusLabel. Entries already added stay
				// in the list.
				ErrorContext errorContext = new ErrorContext();
				errorContext.iconContext = iconContext;
				errorContext.error = ex;
				StatusLabel.Dispatcher.Invoke(new Action(errorContext.ShowError));
			}
		}

		private void OnUpClick(object sender, RoutedEventArgs e)
		{
			// With currentPath "a/b/c", the last '/' is at index 3, so the parent is "a/b".
			// currentPath is cleared first so that OpenFolder rebuilds the path from that parent
			// alone.
			if (currentPath.Length > 0)
			{
				int slash = -1;
				try
				{
					slash = currentPath.LastIndexOf('/');
				}
				catch (Exception)
				{
				}
				if (slash != -1)
				{
					string parent = currentPath.Substring(0, slash);
					currentPath = string.Empty;
					OpenFolder(EntryList.SelectedValue.ToString(), parent);
				}
				else
				{
					// A single-level path such as "a" has no '/', so Up returns to the root
					// listing.
					currentPath = string.Empty;
					OpenFolder(EntryList.SelectedValue.ToString(), string.Empty);
				}
			}
			else
			{
				// Already at the root, Up simply relists it.
				OpenFolder(EntryList.SelectedValue.ToString(), currentPath);
			}
		}

		private void OnNewFolderClick(object sender, RoutedEventArgs e)
		{
			InputDialog inputDialog = new InputDialog(Localization.Text(LookupStrings.Get(1774002885)), Localization.Text(LookupStrings.Get(1774002844)), IsElevated);
			inputDialog.Owner = this;
			inputDialog.ShowDialog();
			// An empty answer creates nothing. A new root is followed by a synchronous reload of
			// EntryList.
			if (inputDialog.GetText().Length > 0)
			{
				try
				{
					if (storage.CreateRoot(inputDialog.GetText()))
					{
						LoadRoots(false);
					}
					else
					{
						MessageBox.Show(Localization.Text(LookupStrings.Get(1774009706)));
					}
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message);
				}
			}
		}

		private void OnDeleteRootClick(object sender, RoutedEventArgs e)
		{
			DeleteEntry(EntryList.SelectedValue.ToString());
		}

		public void DeleteEntry(string name)
		{
			// An empty name returns before asking. Any answer except No goes on to delete.
			if (name.Length <= 0)
			{
				return;
			}
			if (MessageBox.Show(Localization.Text(LookupStrings.Get(1774009694)), Localization.Text(LookupStrings.Get(1774009617)), MessageBoxButton.YesNo, MessageBoxImage.Exclamation) != MessageBoxResult.No)
			{
				if (storage.DeleteRoot(name))
				{
					// On success the roots are reloaded and the folder list is cleared, since it
					// may belong to the removed root.
					LoadRoots(false);
					QueueList.Items.Clear();
				}
				else
				{
					MessageBox.Show(Localization.Text(LookupStrings.Get(1774009824)));
				}
			}
		}

		private void OnEntryKeyUp(object sender, KeyEventArgs e)
		{
			// Delete in the root list removes the selected root after the same confirmation.
			if (e.Key == Key.Delete)
			{
				DeleteEntry(EntryList.SelectedValue.ToString());
			}
		}

		private void OnRefreshRootsClick(object sender, RoutedEventArgs e)
		{
			LoadRoots(false);
		}

		private void OnCreateFolderClick(object sender, RoutedEventArgs e)
		{
			// Needs a selected root. The new folder is created under currentPath, so with
			// currentPath "a" and the name "b" CreateFolder receives a, the joining string and b,
			// and at the root just "b".
			if (EntryList.SelectedValue == null)
			{
				return;
			}
			InputDialog inputDialog = new InputDialog(Localization.Text(LookupStrings.Get(1774009802)), Localization.Text(LookupStrings.Get(1774002447)), IsElevated);
			inputDialog.Owner = this;
			inputDialog.ShowDialog();
			if (inputDialog.GetText().Length == 0)
			{
				return;
			}
			string parentPath = currentPath;
			if (parentPath.Length > 0)
			{
				parentPath += LookupStrings.Get(1774168040);
			}
			try
			{
				if (storage.CreateFolder(parentPath + inputDialog.GetText()))
				{
					// After creation the current folder is relisted so the new folder appears.
					OpenFolder(EntryList.SelectedValue.ToString(), string.Empty);
				}
				else
				{
					MessageBox.Show(Localization.Text(LookupStrings.Get(1774009784)));
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		private void OnDeleteItemsClick(object sender, RoutedEventArgs e)
		{
			DeleteSelectedItems();
		}

		private void DeleteSelectedItems()
		{
			// Nothing is asked when no entries are selected. The question shows how many entries
			// will be deleted.
			IList selectedItems = QueueList.SelectedItems;
			if (selectedItems == null || selectedItems.Count == 0)
			{
				return;
			}
			string question = Localization.Text(LookupStrings.Get(1774009452)) + LookupStrings.Get(1774117714) + Localization.Text(LookupStrings.Get(1774009431)) + LookupStrings.Get(1774004667) + selectedItems.Count;
			if (MessageBox.Show(question, Localization.Text(LookupStrings.Get(1774009386)), MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
			{
				return;
			}
			// Any listing still running is aborted because the delete worker walks QueueList's
			// selection while a listing would clear and refill QueueList.
			if (isListing)
			{
				folderWorker.Abort();
			}
			isListing = false;
			ActionPanel.Visibility = Visibility.Hidden;
			ActionProgress.IsIndeterminate = false;
			loadingMargin.Left = OverlayGrid.ActualWidth / 2.0 - 125.0;
			loadingMargin.Top = OverlayGrid.ActualHeight / 2.0 - 50.0;
			LoadingPanel.Margin = loadingMargin;
			// Cancel is disabled during the delete because OnCancelLoadingClick only cancels root
			// loads.
			CancelButton.IsEnabled = false;
			LoadingLabel.Content = Localization.Text(LookupStrings.Get(1774009359)) + LookupStrings.Get(1774159690);
			ShowLoading();
			BackgroundWorker backgroundWorker = new BackgroundWorker();
			backgroundWorker.DoWork += DeleteItemsWork;
			backgroundWorker.RunWorkerCompleted += OnDeleteCompleted;
			FailureCount = 0;
			// The live SelectedItems collection is handed to the worker, and FailureCount is
			// zeroed just before it starts.
			backgroundWorker.RunWorkerAsync(selectedItems);
		}

		private void OnDeleteCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// With any failures only the count is reported and the folder is not relisted. A clean
			// run relists it.
			if (FailureCount > 0)
			{
				MessageBox.Show(Localization.Text(LookupStrings.Get(1774009568)) + LookupStrings.Get(1774004667) + FailureCount, Localization.Text(LookupStrings.Get(1774004988)), MessageBoxButton.OK, MessageBoxImage.Hand);
			}
			else
			{
				OpenFolder(EntryList.SelectedValue.ToString(), string.Empty);
			}
			HideLoading();
			LoadingLabel.Content = Localization.Text(LookupStrings.Get(1774002293)) + LookupStrings.Get(1774159690);
			CancelButton.IsEnabled = true;
		}

		private void DeleteItemsWork(object sender, DoWorkEventArgs e)
		{
			foreach (StorageEntry item in (IList)e.Argument)
			{
				// An entry with no SizeText value is treated as a folder when it is deleted.
				bool isFolder = item.SizeText == null;
				string path = string.Empty;
				if (currentPath.Length > 0)
				{
					// Each name is placed under currentPath with the joining string, so item "x"
					// in folder "a" deletes the joined path of a and x, and at the root just "x".
					path = currentPath + LookupStrings.Get(1774168040) + item.fileName;
				}
				else
				{
					path = item.fileName;
				}
				// A delete that throws counts as failed, and the remaining items are still deleted.
				try
				{
					if (!storage.Delete(path, isFolder))
					{
						FailureCount++;
					}
				}
				catch (Exception)
				{
					FailureCount++;
				}
			}
		}

		private void OnRefreshClick(object sender, RoutedEventArgs e)
		{
			object selectedItem = new object();
			bool hadSelection = false;
			if (EntryList.SelectedValue != null)
			{
				// The current folder is relisted first and the selected root remembered, because
				// LoadRoots(false) clears EntryList and its selection.
				OpenFolder(EntryList.SelectedValue.ToString(), string.Empty);
				selectedItem = EntryList.SelectedItem;
				hadSelection = true;
			}
			LoadRoots(false);
			if (hadSelection)
			{
				// The old selection is restored with suppressSelection set, so it does not trigger
				// a second listing.
				suppressSelection = true;
				EntryList.SelectedItem = selectedItem;
				suppressSelection = false;
			}
		}

		private void OnDownloadClick(object sender, RoutedEventArgs e)
		{
			DownloadSelected();
		}

		private void DownloadSelected()
		{
			DownloadContext context = new DownloadContext();
			context.owner = this;
			IList selectedItems = QueueList.SelectedItems;
			// An empty selection returns before any folder prompt.
			if (selectedItems == null || selectedItems.Count == 0)
			{
				return;
			}
			context.destinationPath = string.Empty;
			ActionLog.Record(LookupStrings.Get(1774009565));
			context.selectedItems = new List<StorageEntry>();
			// The selection is copied into a list owned by the context, because the preparer
			// thread must not read QueueList, which later listings may change.
			try
			{
				foreach (StorageEntry item in selectedItems)
				{
					context.selectedItems.Add(item);
				}
			}
			catch
			{
			}
			try
			{
				// The anw dialog is tried first. Any result other than xy.Ok returns without
				// queueing.
				anw folderDialog = new anw();
				folderDialog.mhr(true);
				xy result = folderDialog.acej();
				if (result != xy.Ok)
				{
					return;
				}
				context.destinationPath = folderDialog.acep();
			}
			catch (Exception)
			{
				// If the anw dialog throws, the Windows Forms folder picker is used. An empty
				// SelectedPath means the user chose nothing.
				System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
				folderBrowserDialog.Description = LookupStrings.Get(1774009512);
				folderBrowserDialog.ShowDialog();
				if (folderBrowserDialog.SelectedPath == string.Empty)
				{
					return;
				}
				context.destinationPath = folderBrowserDialog.SelectedPath;
			}
			FooterPanel.Visibility = Visibility.Visible;
			FooterProgress.IsIndeterminate = true;
			DownloadButton.IsEnabled = false;
			UploadButton.IsEnabled = false;
			// isQueueing must be true for QueueDownload to queue anything. Both transfer buttons
			// stay disabled while the walk runs.
			isQueueing = true;
			DownloadIcon.Opacity = 0.5;
			UploadIcon.Opacity = 0.5;
			downloadPrepareThread = new Thread(context.QueueSelected);
			// STA lets the preparer thread host any WPF windows or COM objects it needs.
			downloadPrepareThread.SetApartmentState(ApartmentState.STA);
			downloadPrepareThread.IsBackground = true;
			downloadPrepareThread.Start();
		}

		private void QueueDownload(StorageEntry entry, string destination)
		{
			CacheContext context = new CacheContext();
			context.owner = this;
			// Returns at once once queueing has been cancelled, which also ends the recursion
			// through child folders.
			if (!isQueueing)
			{
				return;
			}
			string path;
			// An entry with an empty path is looked up again by root and name. If that throws, it
			// is treated as a folder and its children under currentPath are queued one by one.
			if (entry.GetPath() == string.Empty)
			{
				try
				{
					entry = storage.GetEntry(EntryList.SelectedValue.ToString() + '/' + entry.fileName + '/');
				}
				catch (Exception)
				{
					try
					{
						string folderPath = currentPath != string.Empty ? EntryList.SelectedValue.ToString() + '/' + currentPath + '/' + entry.fileName + '/' : EntryList.SelectedValue.ToString() + '/' + entry.fileName + '/';
						foreach (StorageEntry child in storage.List(folderPath, true, false))
						{
							// Each child's local destination is the current destination joined
							// with the folder's name by the local joining string, so the folder
							// layout is kept on disk.
							QueueDownload(child, destination + LookupStrings.Get(1774158564) + entry.fileName);
						}
						return;
					}
					catch (Exception ex)
					{
						// If the folder cannot be listed either, the error is shown and the
						// current folder relisted. The original entry then goes through the checks
						// below.
						MessageBox.Show(ex.Message, Localization.Text(LookupStrings.Get(1774004988)), MessageBoxButton.OK, MessageBoxImage.Asterisk);
						if (EntryList.SelectedValue == null)
						{
							return;
						}
						OpenFolder(EntryList.SelectedValue.ToString(), string.Empty);
					}
				}
			}
			// A file is an entry with a SizeText whose name does not end in the joining string.
			// Anything else is expanded through storage.List.
			if (entry.SizeText != null && !entry.fileName.EndsWith(LookupStrings.Get(1774168040)))
			{
				path = entry.GetPath();
				bool alreadyQueued = false;
				try
				{
					// A path that is already downloading or queued is skipped. A finished or
					// failed transfer of the same path does not block a new one.
					foreach (Transfer item in QueueListView.Items)
					{
						if (item.RemotePath == path && (item.GetState() == Transfer.State.Downloading || item.GetState() == Transfer.State.Queued))
						{
							alreadyQueued = true;
						}
					}
				}
				catch
				{
				}
				if (alreadyQueued)
				{
					return;
				}
				context.item = new Transfer();
				context.item.SetEntry(entry);
				context.item.SetStorageName(storage.Name);
				context.item.SetStorage(storage);
				context.item.fileName = entry.fileName;
				context.item.RemotePath = path;
				context.item.LocalPath = storage.GetLocalPath(path, destination, entry.fileName);
				context.item.SetState(Transfer.State.Queued);
				context.item.StateText = Localization.Text(LookupStrings.Get(1774005146));
				context.item.SizeText = entry.SizeText;
				context.item.SetDate(DateTime.Now);
				context.item.SetSize(entry.GetSize());
				context.item.SetDirection(Transfer.Direction.Download);
				// The resource path is '/', the account, '/' and the remote path with backslashes
				// turned into '/'. Account "acct" and "docs\a.txt" give "/acct/docs/a.txt".
				context.item.SetResourcePath('/' + storage.GetAccount() + '/' + context.item.RemotePath.Replace('\\', '/'));
				// Invoke waits until the item is in QueueListView, so it is listed before any loop
				// can pick it up.
				QueueListView.Dispatcher.Invoke(new Action(context.AddToQueueList));
				lock (downloadQueue)
				{
					downloadQueue.Enqueue(context.item);
				}
				// No loop starts while stopped; OnToggleClick restarts it. While paused a loop
				// still starts, but it blocks on resumeEvent, so the running icon is shown only
				// when not paused.
				if (!isStopped && (downloadThread == null || !downloadThread.IsAlive))
				{
					downloadThread = new Thread(DownloadThreadStart);
					downloadThread.SetApartmentState(ApartmentState.STA);
					downloadThread.IsBackground = true;
					if (!isPaused)
					{
						ToggleIcon.Dispatcher.Invoke(new Action(ShowRunningIconOnDownload));
					}
					downloadThread.Start();
				}
			}
			else
			{
				foreach (StorageEntry child in storage.List(entry.GetPath(), true, false))
				{
					QueueDownload(child, destination + LookupStrings.Get(1774158564) + entry.fileName);
				}
			}
		}

		private void QueueUpload(string localPath, string remotePath)
		{
			UploadContext context = new UploadContext();
			context.owner = this;
			bool alreadyQueued = false;
			// File.GetAttributes throws for a path that does not exist. Callers such as
			// CopyFilesWork catch this and report it.
			FileAttributes attributes = File.GetAttributes(localPath);
			if ((attributes & FileAttributes.Directory) == FileAttributes.Directory)
			{
				// Folders are walked level by level: the files matching the pattern and then the
				// subfolders are queued under remotePath plus this folder's name, so "C:\x\docs"
				// into "root/a" puts its files under "root/a/docs".
				foreach (string current in Directory.EnumerateFiles(localPath, LookupStrings.Get(1774009493), SearchOption.TopDirectoryOnly))
				{
					if (remotePath.EndsWith(LookupStrings.Get(1774168040)))
					{
						QueueUpload(current, remotePath + localPath.Substring(localPath.LastIndexOf('\\') + 1));
					}
					else
					{
						QueueUpload(current, remotePath + '/' + localPath.Substring(localPath.LastIndexOf('\\') + 1));
					}
				}
				foreach (string item in Directory.EnumerateDirectories(localPath))
				{
					if (remotePath.EndsWith(LookupStrings.Get(1774168040)))
					{
						QueueUpload(item, remotePath + localPath.Substring(localPath.LastIndexOf('\\') + 1));
					}
					else
					{
						QueueUpload(item, remotePath + '/' + localPath.Substring(localPath.LastIndexOf('\\') + 1));
					}
				}
			}
			else
			{
				context.item = new Transfer();
				StorageEntry entry = new StorageEntry();
				entry.SetShowsIcon(false);
				// Files that ReadLocalFile rejects are dropped without a message.
				if (!entry.ReadLocalFile(localPath))
				{
					return;
				}
				string remoteFile = string.Empty;
				// A remotePath already ending in the joining string gets the file name appended
				// directly. Otherwise '/' is put between them, so "root/a" and "b.txt" give
				// "root/a/b.txt".
				if (remotePath.EndsWith(LookupStrings.Get(1774168040)))
				{
					remoteFile = remotePath + entry.fileName;
				}
				else
				{
					remoteFile = remotePath + '/' + entry.fileName;
				}
				try
				{
					foreach (Transfer queued in QueueListView.Items)
					{
						// An upload to the same remote path that is still uploading or queued is
						// skipped without a message.
						if (queued.RemotePath == remoteFile && (queued.GetState() == Transfer.State.Uploading || queued.GetState() == Transfer.State.Queued))
						{
							alreadyQueued = true;
						}
					}
				}
				catch
				{
				}
				if (alreadyQueued)
				{
					return;
				}
				context.item.SetEntry(entry);
				context.item.SetStorageName(storage.Name);
				context.item.SetStorage(storage);
				context.item.fileName = entry.fileName;
				context.item.RemotePath = remoteFile;
				context.item.LocalPath = localPath;
				context.item.SetState(Transfer.State.Queued);
				context.item.StateText = Localization.Text(LookupStrings.Get(1774005146));
				context.item.SizeText = entry.SizeText;
				context.item.SetDate(DateTime.Now);
				context.item.SetSize(entry.GetSize());
				context.item.SetDirection(Transfer.Direction.Upload);
				context.item.SetResourcePath('/' + storage.GetAccount() + '/' + context.item.RemotePath.Replace('\\', '/'));
				// The root is the part before the first '/', so "root/a/docs" gives "root".
				// Callers always pass a path containing '/', since the targets are built as root
				// plus '/'.
				context.item.SetRoot(remotePath.Substring(0, remotePath.IndexOf('/')));
				QueueListView.Dispatcher.Invoke(new Action(context.AddToQueueList));
				uploadQueue.Enqueue(context.item);
				if (!isStopped && (uploadThread == null || !uploadThread.IsAlive))
				{
					uploadThread = new Thread(UploadThreadStart);
					uploadThread.SetApartmentState(ApartmentState.STA);
					uploadThread.IsBackground = true;
					if (!isPaused)
					{
						ToggleIcon.Dispatcher.Invoke(new Action(ShowRunningIconOnUpload));
					}
					uploadThread.Start();
				}
			}
		}

		private Transfer NextItem(bool download)
		{
			// pausedItems are served before the queues, so work parked by a stop resumes first.
			if (pausedItems.Count == 0)
			{
				return DequeueItem(download);
			}
			lock (pausedItems)
			{
				foreach (Transfer paused in pausedItems)
				{
					if (download)
					{
						if (paused.GetDirection() == Transfer.Direction.Download)
						{
							// The item is removed and returned at once, so the enumeration never
							// goes on after the list has changed. Paused items of the other
							// direction stay for their own loop.
							pausedItems.Remove(paused);
							return paused;
						}
					}
					else if (paused.GetDirection() == Transfer.Direction.Upload)
					{
						pausedItems.Remove(paused);
						return paused;
					}
				}
			}
			return DequeueItem(download);
		}

		private Transfer DequeueItem(bool download)
		{
			Transfer result;
			if (download)
			{
				lock (downloadQueue)
				{
					if (downloadQueue.TryDequeue(out result))
					{
						return result;
					}
				}
			}
			else
			{
				lock (uploadQueue)
				{
					if (uploadQueue.TryDequeue(out result))
					{
						return result;
					}
				}
			}
			// A null result ends the calling loop. A later QueueDownload, QueueUpload or resume
			// starts a new one.
			return null;
		}

		/// <summary>
		/// Runs on the download thread. It takes items one at a time and starts one worker thread
		/// per item, within the limit held by DownloadLimiter. Every path that does not start a worker
		/// calls Release to give back the slot taken by Take. Any path that skipped Release would slowly
		/// shrink the number of parallel transfers.
		/// </summary>
		private void ProcessDownloads()
		{
			try
			{
				StorageEntry entry = new StorageEntry();
				// rememberChoice and overwrite carry one dialog answer across later conflicts of
				// this run only. Each new loop thread starts with both false.
				bool rememberChoice = false;
				bool overwrite = false;
				bool hasNext = true;
				Transfer next = NextItem(true);
				if (next == null)
				{
					hasNext = false;
				}
				while (hasNext)
				{
					QueueItemContext context = new QueueItemContext();
					context.owner = this;
					context.item = next;
					// The slot is taken before the pause wait, so a paused loop holds at most this
					// one slot while it waits.
					DownloadLimiter.Take();
					if (isPaused)
					{
						// The event stays set from a resume until the next pause, so one Set
						// releases both transfer loops.
						resumeEvent.WaitOne();
					}
					if (isStopped)
					{
						lock (pausedItems)
						{
							// Parked items keep their place for NextItem. The loop then exits, and
							// OnToggleClick starts a new one after the stop.
							pausedItems.Add(context.item);
						}
						DownloadLimiter.Release();
						break;
					}
					try
					{
						// A conflict means the local target file already exists. Without a
						// remembered answer the existing file is read for the dialog, and an
						// unreadable one is marked and skipped.
						if (File.Exists(context.item.LocalPath))
						{
							if (!rememberChoice)
							{
								if (!entry.ReadLocalFile(context.item.LocalPath))
								{
									QueueListView.Dispatcher.BeginInvoke(new Action(context.SkipUnreadable));
									DownloadLimiter.Release();
									next = NextItem(true);
									if (next == null)
									{
										hasNext = false;
									}
									continue;
								}
								OverwriteDialog overwriteDialog = new OverwriteDialog(context.item.GetEntry(), entry, IsElevated);
								// The dialog is placed 100 pixels right of and below the cached
								// window position. It opens on this STA loop thread and blocks the
								// loop until it is answered.
								overwriteDialog.WindowStartupLocation = WindowStartupLocation.Manual;
								overwriteDialog.Top = WindowTop + 100;
								overwriteDialog.Left = WindowLeft + 100;
								overwriteDialog.ShowDialog();
								// A value of 1 in Remember stores the answer for later conflicts. A
								// value of 0 in Overwrite means skip this file and move on to the next
								// one.
								if (overwriteDialog.Remember == 1)
								{
									rememberChoice = true;
								}
								if (overwriteDialog.Remember == 0)
								{
									rememberChoice = false;
								}
								// Remember 1 with Overwrite 1 overwrites this file and every later
								// conflict without asking. Remember 1 with Overwrite 0 skips this
								// file and, through the branch below, every later conflict. Other
								// values leave both flags as they were.
								if (overwriteDialog.Overwrite == 1)
								{
									overwrite = true;
								}
								if (overwriteDialog.Overwrite == 0)
								{
									overwrite = false;
									QueueListView.Dispatcher.BeginInvoke(new Action(context.SkipDeclined));
									DownloadLimiter.Release();
									next = NextItem(true);
									if (next == null)
									{
										hasNext = false;
									}
									continue;
								}
							}
							else if (!overwrite)
							{
								QueueListView.Dispatcher.BeginInvoke(new Action(context.SkipRemembered));
								DownloadLimiter.Release();
								next = NextItem(true);
								if (next == null)
								{
									hasNext = false;
								}
								continue;
							}
						}
					}
					catch (Exception)
					{
						// A failure while checking the local file drops this item without changing
						// its state and goes on to the next.
						DownloadLimiter.Release();
						next = NextItem(true);
						if (next == null)
						{
							hasNext = false;
						}
						continue;
					}
					// The monitor is started before the worker so that the list refreshes while
					// the transfer runs.
					if (monitorThread == null || !monitorThread.IsAlive)
					{
						monitorThread = new Thread(DownloadMonitorStart);
						monitorThread.SetApartmentState(ApartmentState.STA);
						monitorThread.IsBackground = true;
						monitorThread.Start();
					}
					// An item with no entry path is marked through SkipNoFile and skipped without ever
					// starting a worker.
					if (context.item.GetEntry().SizeText == null)
					{
						QueueListView.Dispatcher.BeginInvoke(new Action(context.SkipNoFile));
						DownloadLimiter.Release();
						next = NextItem(true);
						if (next == null)
						{
							hasNext = false;
						}
						continue;
					}
					// The item is set to Running with progress 0 on this thread before its worker
					// starts. QueueListView shows the change on its next refresh.
					context.item.SetState(Transfer.State.Running);
					context.item.StateText = Localization.Text(LookupStrings.Get(1774002293));
					context.item.SetProgress(0);
					if (autoRefresh)
					{
						QueueListView.Dispatcher.BeginInvoke(new Action(RefreshOnDownloadStart));
					}
					try
					{
						Thread thread = new Thread(context.Download);
						thread.SetApartmentState(ApartmentState.STA);
						// Foreground worker threads keep the process alive until each transfer
						// ends. OnWindowClosing flags and releases them for that reason.
						thread.IsBackground = false;
						thread.Start();
					}
					catch (Exception)
					{
						// If the thread cannot start, the slot is returned and the item is marked
						// Failed so that it does not look queued.
						DownloadLimiter.Release();
						context.item.SetState(Transfer.State.Failed);
						context.item.StateText = Localization.Text(LookupStrings.Get(1774004988));
						if (autoRefresh)
						{
							QueueListView.Dispatcher.BeginInvoke(new Action(RefreshOnDownloadError));
						}
					}
					next = NextItem(true);
					if (next == null)
					{
						hasNext = false;
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// The upload counterpart of ProcessDownloads, limited by UploadLimiter. Here a conflict
		/// means the remote path already exists in storage, not the local file.
		/// </summary>
		private void ProcessUploads()
		{
			try
			{
				// Same loop as ProcessDownloads, with its own remembered answers, except that no
				// SizeText check is made before starting a worker.
				StorageEntry entry = new StorageEntry();
				bool rememberChoice = false;
				bool overwrite = false;
				bool hasNext = true;
				Transfer next = NextItem(false);
				if (next == null)
				{
					hasNext = false;
				}
				while (hasNext)
				{
					ActiveItemContext context = new ActiveItemContext();
					context.owner = this;
					context.item = next;
					UploadLimiter.Take();
					if (isPaused)
					{
						resumeEvent.WaitOne();
					}
					if (isStopped)
					{
						lock (pausedItems)
						{
							pausedItems.Add(context.item);
						}
						UploadLimiter.Release();
						break;
					}
					try
					{
						// A conflict here is an existing remote path. The remote entry is fetched
						// so the dialog can show both sides.
						if (storage.Exists(context.item.RemotePath))
						{
							if (!rememberChoice)
							{
								entry = storage.GetEntry(context.item.RemotePath);
								OverwriteDialog overwriteDialog = new OverwriteDialog(context.item.GetEntry(), entry, IsElevated);
								overwriteDialog.WindowStartupLocation = WindowStartupLocation.Manual;
								overwriteDialog.Top = WindowTop + 100;
								overwriteDialog.Left = WindowLeft + 100;
								overwriteDialog.ShowDialog();
								if (overwriteDialog.Remember == 1)
								{
									rememberChoice = true;
								}
								if (overwriteDialog.Remember == 0)
								{
									rememberChoice = false;
								}
								if (overwriteDialog.Overwrite == 1)
								{
									overwrite = true;
								}
								if (overwriteDialog.Overwrite == 0)
								{
									overwrite = false;
									QueueListView.Dispatcher.BeginInvoke(new Action(context.SkipDeclined));
									UploadLimiter.Release();
									next = NextItem(false);
									if (next == null)
									{
										hasNext = false;
									}
									continue;
								}
							}
							else if (!overwrite)
							{
								QueueListView.Dispatcher.BeginInvoke(new Action(context.SkipRemembered));
								UploadLimiter.Release();
								next = NextItem(false);
								if (next == null)
								{
									hasNext = false;
								}
								continue;
							}
						}
					}
					catch (Exception)
					{
						UploadLimiter.Release();
						next = NextItem(false);
						if (next == null)
						{
							hasNext = false;
						}
						continue;
					}
					// The monitor thread is shared with downloads. This starts it only when no
					// monitor is alive, whichever loop created the last one.
					if (monitorThread == null || !monitorThread.IsAlive)
					{
						monitorThread = new Thread(UploadMonitorStart);
						monitorThread.SetApartmentState(ApartmentState.STA);
						monitorThread.IsBackground = true;
						monitorThread.Start();
					}
					context.item.SetState(Transfer.State.Running);
					context.item.StateText = Localization.Text(LookupStrings.Get(1774002293));
					context.item.SetProgress(0);
					if (autoRefresh)
					{
						QueueListView.Dispatcher.BeginInvoke(new Action(RefreshOnUploadStart));
					}
					try
					{
						Thread thread = new Thread(context.Upload);
						thread.SetApartmentState(ApartmentState.STA);
						thread.IsBackground = false;
						thread.Start();
					}
					catch (Exception)
					{
						UploadLimiter.Release();
						context.item.SetState(Transfer.State.Failed);
						context.item.StateText = Localization.Text(LookupStrings.Get(1774004988));
						if (autoRefresh)
						{
							QueueListView.Dispatcher.BeginInvoke(new Action(RefreshOnUploadError));
						}
					}
					next = NextItem(false);
					if (next == null)
					{
						hasNext = false;
					}
				}
			}
			catch
			{
			}
		}

		private void MonitorTransfers(MainWindow window)
		{
			int pass = 0;
			bool running = true;
			while (running)
			{
				// Each pass waits 300 ms and then refreshes QueueListView on the UI thread through
				// BeginInvoke, without waiting for it.
				Thread.Sleep(300);
				QueueListView.Dispatcher.BeginInvoke(new Action(RefreshActiveList));
				// Every seventh pass, about every 2.1 seconds and starting with the first, ids
				// whose thread no longer exists in this process are removed from processIds.
				if (pass % 7 == 0)
				{
					List<int> ended = new List<int>();
					ProcessThreadCollection threads = Process.GetCurrentProcess().Threads;
					lock (processIds)
					{
						foreach (int id in processIds)
						{
							bool alive = false;
							foreach (ProcessThread thread in threads)
							{
								if (thread.Id == id)
								{
									alive = true;
									break;
								}
							}
							if (!alive)
							{
								ended.Add(id);
							}
						}
						foreach (int id in ended)
						{
							processIds.Remove(id);
						}
					}
					// The monitor ends when no watched thread is left, including when the list is
					// empty at the first check.
					if (processIds.Count == 0)
					{
						running = false;
					}
				}
				pass++;
				// Wrapping well before int.MaxValue keeps pass++ from overflowing on very long
				// runs. After the wrap the modulo-7 cadence simply restarts.
				if (pass > 2000000000)
				{
					pass = 0;
				}
			}
			// Once all watched transfers are gone, the current folder is relisted so that it shows
			// their results.
			QueueList.Dispatcher.BeginInvoke(new Action(ReloadCurrentFolder));
		}

		private void OnUploadClick(object sender, RoutedEventArgs e)
		{
			// Uploads need a selected, non-empty root to build the remote target.
			if (EntryList.SelectedValue == null || EntryList.SelectedValue.ToString() == string.Empty)
			{
				return;
			}
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.Multiselect = true;
			if (openFileDialog.ShowDialog() == true)
			{
				DropUploadContext context = new DropUploadContext();
				context.owner = this;
				ActionLog.Record(LookupStrings.Get(1774009503));
				context.fileNames = openFileDialog.FileNames;
				FooterPanel.Visibility = Visibility.Visible;
				FooterProgress.IsIndeterminate = true;
				DownloadButton.IsEnabled = false;
				UploadButton.IsEnabled = false;
				isQueueing = true;
				DownloadIcon.Opacity = 0.5;
				UploadIcon.Opacity = 0.5;
				// The target is the root, '/' and currentPath. Root "photos" at its top level
				// gives "photos/".
				context.targetPath = EntryList.SelectedValue.ToString() + '/' + currentPath;
				uploadPrepareThread = new Thread(context.QueuePickedFiles);
				uploadPrepareThread.SetApartmentState(ApartmentState.STA);
				uploadPrepareThread.IsBackground = true;
				uploadPrepareThread.Start();
			}
		}

		public static string FormatBytes(long bytes)
		{
			// The unit table has seven entries. Because long.MaxValue is below 1024 to the power
			// 7, the computed index never goes past 6.
			string[] units = new string[7]
			{
				LookupStrings.Get(1774063485),
				LookupStrings.Get(1774010216),
				LookupStrings.Get(1774010225),
				LookupStrings.Get(1774010234),
				LookupStrings.Get(1774010179),
				LookupStrings.Get(1774010196),
				LookupStrings.Get(1774010205)
			};
			// Zero is handled on its own because the logarithm of 0 is negative infinity and
			// cannot pick a unit.
			if (bytes == 0L)
			{
				return LookupStrings.Get(1774010150) + units[0];
			}
			long magnitude = Math.Abs(bytes);
			// The unit is the floor of the base-1024 logarithm. 1536 gives log 1.06, so unit 1 and
			// 1536 / 1024 = 1.5. Math.Abs throws OverflowException for long.MinValue.
			int unit = Convert.ToInt32(Math.Floor(Math.Log(magnitude, 1024.0)));
			double scaled = Math.Round((double)magnitude / Math.Pow(1024.0, unit), 2);
			// The sign is put back after scaling, so -2048 gives -2 with unit 1. The number and
			// the unit are joined by the separator string.
			return (Math.Sign(bytes) * scaled) + LookupStrings.Get(1774117714) + units[unit];
		}

		private void OnQueueMouseDown(object sender, MouseButtonEventArgs e)
		{
			dragStartPoint = e.GetPosition(null);
		}

		/// <summary>
		/// Before shutting down, each active transfer is flagged and its GetGate() is released. Worker
		/// threads are foreground threads, and a blocked worker would otherwise keep the process
		/// alive.
		/// </summary>
		private void OnWindowClosing(object sender, CancelEventArgs e)
		{
			if (activeItems.Count != 0)
			{
				lock (activeItems)
				{
					foreach (Transfer item in activeItems)
					{
						item.SetStopped(true);
						item.SetPaused(false);
						try
						{
							item.GetGate().Release();
						}
						catch
						{
						}
					}
				}
			}
			Application.Current.Shutdown();
		}

		private void OnQueueKeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Delete)
			{
				DeleteSelectedItems();
			}
		}

		private void OnQueueDragEnter(object sender, DragEventArgs e)
		{
			// With autoConvert false, only data that is exactly in the file-drop format is
			// accepted, so text or other drags show no drop effect.
			if (e.Data.GetDataPresent(DataFormats.FileDrop, autoConvert: false))
			{
				e.Effects = DragDropEffects.All;
			}
			else
			{
				e.Effects = DragDropEffects.None;
			}
		}

		private void OnQueueDrop(object sender, DragEventArgs e)
		{
			DropWorkerContext context = new DropWorkerContext();
			context.owner = this;
			// A drop is ignored while another queueing walk is running or when no root is
			// selected, because the target path needs a root.
			if (!isQueueing && EntryList.SelectedValue != null)
			{
				FooterPanel.Visibility = Visibility.Visible;
				FooterProgress.IsIndeterminate = true;
				DownloadButton.IsEnabled = false;
				UploadButton.IsEnabled = false;
				isQueueing = true;
				DownloadIcon.Opacity = 0.5;
				UploadIcon.Opacity = 0.5;
				context.targetPath = EntryList.SelectedValue.ToString() + '/' + currentPath;
				context.localPaths = (string[])e.Data.GetData(DataFormats.FileDrop, autoConvert: false);
				if (context.localPaths.Length > 0)
				{
					ActionLog.Record(LookupStrings.Get(1774009503));
				}
				uploadPrepareThread = new Thread(context.CopyFilesWork);
				uploadPrepareThread.SetApartmentState(ApartmentState.STA);
				uploadPrepareThread.IsBackground = true;
				uploadPrepareThread.Start();
			}
		}

		private void OnExitClick(object sender, RoutedEventArgs e)
		{
			Application.Current.Shutdown();
		}

		private void OnInfoClick(object sender, RoutedEventArgs e)
		{
			AboutDialog infoDialog = new AboutDialog(IsElevated);
			infoDialog.Owner = this;
			infoDialog.ShowDialog();
		}

		private void OnWindowSizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Only while a root load is in progress is the loading panel recentred with the same
			// offsets as before.
			if (isLoading)
			{
				loadingMargin.Left = OverlayGrid.ActualWidth / 2.0 - 125.0;
				loadingMargin.Top = OverlayGrid.ActualHeight / 2.0 - 50.0;
				LoadingPanel.Margin = loadingMargin;
			}
		}

		/// <summary>
		/// Only the root loading can be cancelled from here. A busy worker is stopped with Abort and
		/// disposed before the overlay is hidden.
		/// </summary>
		private void OnCancelLoadingClick(object sender, RoutedEventArgs e)
		{
			if (isLoading)
			{
				// The cancel request is sent first, and a worker still busy is aborted and
				// disposed. Clearing isLoading first stops OnRootsLoaded from showing the failure
				// text.
				rootWorker.CancelAsync();
				isLoading = false;
				if (rootWorker.IsBusy)
				{
					rootWorker.Abort();
					rootWorker.Dispose();
				}
				HideLoading();
				StatusLabel.Content = Localization.Text(LookupStrings.Get(1774010159));
			}
		}

		private void OnFooterCancelClick(object sender, RoutedEventArgs e)
		{
			DownloadIcon.Opacity = 1.0;
			UploadIcon.Opacity = 1.0;
			// Clearing isQueueing stops the preparer threads at their next check. Items already
			// queued keep transferring.
			isQueueing = false;
			DownloadButton.IsEnabled = true;
			UploadButton.IsEnabled = true;
			FooterPanel.Visibility = Visibility.Hidden;
			FooterProgress.IsIndeterminate = false;
		}

		private void OnActionCancelClick(object sender, RoutedEventArgs e)
		{
			if (isListing)
			{
				// Only the listing is stopped. Entries it already added stay in QueueList.
				folderWorker.Abort();
			}
			isListing = false;
			ActionPanel.Visibility = Visibility.Hidden;
			ActionProgress.IsIndeterminate = false;
		}

		/// <summary>
		/// The count can only be set between 1 and 10. The value is also kept in uploadLimit so that
		/// the limiter can be rebuilt after a stop.
		/// </summary>
		private void OnLeftLimitUpClick(object sender, RoutedEventArgs e)
		{
			if (UploadLimiter.GetLimit() < 10)
			{
				UploadLimiter.SetLimit(UploadLimiter.GetLimit() + 1);
				LeftLimitText.Text = UploadLimiter.GetLimit().ToString();
				uploadLimit = UploadLimiter.GetLimit();
			}
		}

		private void OnLeftLimitDownClick(object sender, RoutedEventArgs e)
		{
			if (UploadLimiter.GetLimit() > 1)
			{
				UploadLimiter.SetLimit(UploadLimiter.GetLimit() - 1);
				LeftLimitText.Text = UploadLimiter.GetLimit().ToString();
				uploadLimit = UploadLimiter.GetLimit();
			}
		}

		/// <summary>
		/// The count can only be set between 1 and 10, and it is kept in downloadLimit for rebuilding
		/// the limiter after a stop.
		/// </summary>
		private void OnRightLimitUpClick(object sender, RoutedEventArgs e)
		{
			if (DownloadLimiter.GetLimit() < 10)
			{
				DownloadLimiter.SetLimit(DownloadLimiter.GetLimit() + 1);
				RightLimitText.Text = DownloadLimiter.GetLimit().ToString();
				downloadLimit = DownloadLimiter.GetLimit();
			}
		}

		private void OnRightLimitDownClick(object sender, RoutedEventArgs e)
		{
			if (DownloadLimiter.GetLimit() > 1)
			{
				DownloadLimiter.SetLimit(DownloadLimiter.GetLimit() - 1);
				RightLimitText.Text = DownloadLimiter.GetLimit().ToString();
				downloadLimit = DownloadLimiter.GetLimit();
			}
		}

		private void OnDeleteRootMenuClick(object sender, RoutedEventArgs e)
		{
			DeleteEntry(EntryList.SelectedValue.ToString());
		}

		private void OnDownloadMenuClick(object sender, RoutedEventArgs e)
		{
			// A second download walk is refused while one is already queueing.
			if (isQueueing)
			{
				MessageBox.Show(Localization.Text(LookupStrings.Get(1774010175)), Localization.Text(LookupStrings.Get(1774009617)), MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
			else
			{
				DownloadSelected();
			}
		}

		private void OnDeleteMenuClick(object sender, RoutedEventArgs e)
		{
			DeleteSelectedItems();
		}

		private void OnClearTrashClick(object sender, RoutedEventArgs e)
		{
			TrashList.Items.Clear();
		}

		private void OnRemoveTrashClick(object sender, RoutedEventArgs e)
		{
			// The selection is copied first, because removing items changes
			// TrashList.SelectedItems while it is being enumerated.
			ArrayList selection = new ArrayList(TrashList.SelectedItems);
			foreach (Transfer item in selection)
			{
				TrashList.Items.Remove(item);
			}
		}

		private void OnRemoveHistoryClick(object sender, RoutedEventArgs e)
		{
			// Copied for the same reason: removing items changes the live SelectedItems during the
			// loop.
			ArrayList selection = new ArrayList(HistoryList.SelectedItems);
			foreach (Transfer item in selection)
			{
				HistoryList.Items.Remove(item);
			}
		}

		private void OnClearHistoryClick(object sender, RoutedEventArgs e)
		{
			HistoryList.Items.Clear();
		}

		private void OnRetryHistoryClick(object sender, RoutedEventArgs e)
		{
			if (isQueueing)
			{
				MessageBox.Show(Localization.Text(LookupStrings.Get(1774010175)), Localization.Text(LookupStrings.Get(1774009617)), MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return;
			}
			// isQueueing is set here because QueueDownload returns at once without it. The finally
			// block clears it even if a requeue throws.
			isQueueing = true;
			try
			{
				foreach (Transfer selectedItem in HistoryList.SelectedItems)
				{
					if (selectedItem.GetDirection() == Transfer.Direction.Download)
					{
						// The local path is the destination with the file name added; a file of a
						// folder's download keeps its subfolders in that name.
						QueueDownload(selectedItem.GetEntry(), selectedItem.LocalPath.Substring(0, selectedItem.LocalPath.Length - selectedItem.fileName.Length));
					}
					else
					{
						// The upload target is the remote folder, kept with its trailing '/', so
						// "root/a/b.txt" is requeued into "root/a/".
						QueueUpload(selectedItem.LocalPath, selectedItem.RemotePath.Substring(0, selectedItem.RemotePath.LastIndexOf('/') + 1));
					}
				}
				// Retried items leave the history only after all of them have been requeued.
				ArrayList selection = new ArrayList(HistoryList.SelectedItems);
				foreach (Transfer item in selection)
				{
					HistoryList.Items.Remove(item);
				}
			}
			finally
			{
				isQueueing = false;
			}
		}

		private void OnWindowLocationChanged(object sender, EventArgs e)
		{
			// Cached on the UI thread so that the transfer loop threads can place their dialogs
			// without touching the window.
			WindowLeft = Convert.ToInt32(Application.Current.MainWindow.Left);
			WindowTop = Convert.ToInt32(Application.Current.MainWindow.Top);
		}

		private void OnToggleClick(object sender, RoutedEventArgs e)
		{
			// After a stop, the state is treated as paused so that the block below resumes. New
			// limiters start from the saved counts.
			if (isStopped)
			{
				isStopped = false;
				isPaused = true;
				DownloadLimiter = new TransferLimiter(downloadLimit);
				UploadLimiter = new TransferLimiter(uploadLimit);
			}
			if (isPaused)
			{
				// With nothing running, parked or queued there is nothing to resume, and the early
				// return leaves isPaused unchanged.
				if (activeItems.Count == 0 && pausedItems.Count == 0 && downloadQueue.Count == 0 && uploadQueue.Count == 0)
				{
					return;
				}
				if (activeItems.Count != 0)
				{
					lock (activeItems)
					{
						foreach (Transfer item in activeItems)
						{
							// Each running transfer is unpaused and its gate released, so a worker
							// blocked on its gate continues.
							item.SetPaused(false);
							try
							{
								item.GetGate().Release();
							}
							catch
							{
							}
						}
					}
				}
				// Wakes every transfer loop that is blocked in resumeEvent.WaitOne.
				resumeEvent.Set();
				bool hasDownloads = false;
				bool hasUploads = false;
				lock (pausedItems)
				{
					foreach (Transfer paused in pausedItems)
					{
						if (paused.GetDirection() == Transfer.Direction.Download)
						{
							hasDownloads = true;
						}
						if (paused.GetDirection() == Transfer.Direction.Upload)
						{
							hasUploads = true;
						}
					}
				}
				// A loop is started only for a direction with queued or parked work and no live
				// loop thread.
				if ((downloadQueue.Count > 0 || hasDownloads) && (downloadThread == null || !downloadThread.IsAlive))
				{
					downloadThread = new Thread(ResumeDownloads);
					downloadThread.SetApartmentState(ApartmentState.STA);
					downloadThread.IsBackground = true;
					downloadThread.Start();
				}
				if ((uploadQueue.Count > 0 || hasUploads) && (uploadThread == null || !uploadThread.IsAlive))
				{
					uploadThread = new Thread(ResumeUploads);
					uploadThread.SetApartmentState(ApartmentState.STA);
					uploadThread.IsBackground = true;
					uploadThread.Start();
				}
				SetRunningIcon();
			}
			else
			{
				if (activeItems.Count != 0)
				{
					lock (activeItems)
					{
						foreach (Transfer active in activeItems)
						{
							// Pausing flags each running transfer. Resetting resumeEvent below
							// makes each loop block after taking its next slot.
							active.SetPaused(true);
						}
					}
				}
				resumeEvent.Reset();
				SetPausedIcon();
			}
			// Flipping at the end means a resume leaves isPaused false and a pause leaves it true.
			// After a stop, the forced true becomes false.
			isPaused = !isPaused;
		}

		/// <summary>
		/// Stop marks every active item and releases its GetGate(). The transfer loops then see
		/// isStopped, park their current item and exit.
		/// </summary>
		private void OnStopClick(object sender, RoutedEventArgs e)
		{
			if (activeItems.Count == 0 && pausedItems.Count == 0 && downloadQueue.Count == 0 && uploadQueue.Count == 0)
			{
				return;
			}
			if (activeItems.Count != 0)
			{
				lock (activeItems)
				{
					foreach (Transfer item in activeItems)
					{
						item.SetStopped(true);
						item.SetPaused(false);
						try
						{
							item.GetGate().Release();
						}
						catch
						{
						}
					}
				}
			}
			// isPaused is cleared so that the next toggle goes through the restart path, and the
			// paused icon signals that transfers are halted.
			isStopped = true;
			isPaused = false;
			SetPausedIcon();
		}

		private void SetRunningIcon()
		{
			BitmapImage bitmapImage = new BitmapImage();
			// BeginInit and EndInit let UriSource be set before the image loads, as BitmapImage
			// requires.
			bitmapImage.BeginInit();
			bitmapImage.UriSource = new Uri(LookupStrings.Get(1774010141));
			bitmapImage.EndInit();
			ToggleIcon.Source = bitmapImage;
			ToggleButton.ToolTip = Localization.Text(LookupStrings.Get(1774010330));
		}

		private void SetPausedIcon()
		{
			BitmapImage bitmapImage = new BitmapImage();
			bitmapImage.BeginInit();
			bitmapImage.UriSource = new Uri(LookupStrings.Get(1774010286));
			bitmapImage.EndInit();
			ToggleIcon.Source = bitmapImage;
			ToggleButton.ToolTip = LookupStrings.Get(1774009962);
		}

		private void ClearQueueList()
		{
			QueueList.Items.Clear();
		}

		private void DownloadThreadStart()
		{
			ProcessDownloads();
		}

		private void ShowRunningIconOnDownload()
		{
			SetRunningIcon();
		}

		private void UploadThreadStart()
		{
			ProcessUploads();
		}

		private void ShowRunningIconOnUpload()
		{
			SetRunningIcon();
		}

		private void DownloadMonitorStart()
		{
			MonitorTransfers(this);
		}

		private void RefreshOnDownloadStart()
		{
			QueueListView.Items.Refresh();
		}

		private void RefreshOnDownloadError()
		{
			QueueListView.Items.Refresh();
		}

		private void UploadMonitorStart()
		{
			MonitorTransfers(this);
		}

		private void RefreshOnUploadStart()
		{
			QueueListView.Items.Refresh();
		}

		private void RefreshOnUploadError()
		{
			QueueListView.Items.Refresh();
		}

		private void RefreshActiveList()
		{
			QueueListView.Items.Refresh();
		}

		private void ReloadCurrentFolder()
		{
			try
			{
				// Relists the current folder. The catch covers the case where no root is selected,
				// in which SelectedValue is null.
				OpenFolder(EntryList.SelectedValue.ToString(), string.Empty);
			}
			catch
			{
			}
		}

		private void ResumeDownloads()
		{
			ProcessDownloads();
		}

		private void ResumeUploads()
		{
			ProcessUploads();
		}

		private sealed partial class DownloadContext
		{
			public string destinationPath;

			public List<StorageEntry> selectedItems;

			public MainWindow owner;

			internal sealed partial class DownloadErrorState
			{
				public DownloadContext owner;

				public Exception error;
			}
		}

		private sealed partial class CacheContext
		{
			public Transfer item;

			public MainWindow owner;
		}

		private sealed partial class UploadContext
		{
			public Transfer item;

			public MainWindow owner;
		}

		/// <summary>
		/// Shared by every entry of one listing. Its icon field holds the icon most recently made,
		/// and owner gives access to the window's lists.
		/// </summary>
		private sealed class IconContext
		{
			public ImageSource icon;

			public MainWindow owner;
		}

		private sealed partial class QueueItemContext
		{
			public Transfer item;

			public MainWindow owner;
		}

		private sealed partial class ActiveItemContext
		{
			public Transfer item;

			public MainWindow owner;
		}

		private sealed partial class DropUploadContext
		{
			public string[] fileNames;

			public string targetPath;

			public MainWindow owner;

			internal sealed class DropUploadErrorState
			{
				public DropUploadContext owner;

				public Exception error;
			}
		}

		private sealed partial class DropWorkerContext
		{
			public string targetPath;

			public string[] localPaths;

			public MainWindow owner;

			public void CopyFilesWork()
			{
				// Runs on the preparer thread. isQueueing is checked before each path, so the
				// footer cancel stops the walk between dropped items.
				foreach (string path in localPaths)
				{
					if (!owner.isQueueing)
					{
						break;
					}
					try
					{
						// QueueUpload recurses into dropped folders. An exception for one path is
						// reported through StatusLabel's dispatcher, and the remaining paths are
						// still queued.
						owner.QueueUpload(path, targetPath);
					}
					catch (Exception ex)
					{
						DropWorkerErrorState state = new DropWorkerErrorState();
						state.owner = this;
						state.error = ex;
						owner.StatusLabel.Dispatcher.Invoke(new Action(state.ShowError));
					}
				}
				// When the walk ends or is cancelled, the buttons, icons and footer are restored
				// on the UI thread and isQueueing is cleared.
				owner.DownloadButton.Dispatcher.Invoke(new Action(ResetUploadControls));
			}

			private void ResetUploadControls()
			{
				owner.DownloadIcon.Opacity = 1.0;
				owner.UploadIcon.Opacity = 1.0;
				owner.isQueueing = false;
				owner.DownloadButton.IsEnabled = true;
				owner.UploadButton.IsEnabled = true;
				owner.FooterPanel.Visibility = Visibility.Hidden;
				owner.FooterProgress.IsIndeterminate = false;
			}

			internal sealed partial class DropWorkerErrorState
			{
				public DropWorkerContext owner;

				public Exception error;
			}
		}

		private sealed class ItemIconContext
		{
			public IconContext iconContext;

			public StorageEntry entry;

			/// <summary>
			/// ApplyIcon and ApplyIconFallback both copy the shared icon onto this entry. They run
			/// through Invoke while the icon field still holds this entry's image.
			/// </summary>
			public void ApplyIcon()
			{
				entry.Icon = iconContext.icon;
			}

			public void ApplyIconFallback()
			{
				entry.Icon = iconContext.icon;
			}

			public void AddEntryToList()
			{
				// Called through the QueueList dispatcher so that the entry is added on the UI
				// thread.
				iconContext.owner.QueueList.Items.Add(entry);
			}
		}

		private sealed class ErrorContext
		{
			public IconContext iconContext;

			public Exception error;

			public void ShowError()
			{
				// Shows the listing exception's message in the status bar. It is called on the UI
				// thread through Invoke.
				iconContext.owner.StatusLabel.Content = error.Message;
			}
		}
	}
}
