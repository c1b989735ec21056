/*
 * Builds and keeps up to date the set of categories and experiences shown to the user, by merging
 * installed programs read from the uninstall registry with RSS feed items that are filtered
 * against this machine's properties. One BackgroundWorker pass runs under feedLock:
 * initFiltersAndFeeds reads the machine properties and queues feed URIs, readAllFeeds marks
 * everything stale and then reads ARP and every queued feed, and the pass finishes by rebuilding
 * the what's-new, orphan and shown/hidden sets and saving state. The two observable category
 * collections belong to the dispatcher thread, so each method that touches them re-invokes itself
 * there through Dispatcher.Invoke when it is called from the worker. ECInternalData persists
 * hidden categories, excluded guids, per-URL reload times and failure counts. nextUpdate,
 * needUpdate and the registry and locale change events decide when tick starts the next pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Schema;
using Microsoft.Win32;
using DorreVan.Common.Utility;
using DorreVan.Common.Utility.Logging;



namespace DorreVan.EC.ECLibrary
{
    /// <summary>
    /// A singleton that derives from DispatcherObject, so its Dispatcher is the one belonging to
    /// the thread that runs the constructor, and CheckAccess is true only on that thread.
    /// PropertyChanged is raised for InitialCategory and, after a reorder, for ShownCategories and
    /// HiddenCategories.
    /// </summary>
    public class ECData : DispatcherObject, INotifyPropertyChanged
    {
        /// <summary>
        /// States of the extra-pass request used by doReads and the completion handler. READY means
        /// one more pass may still be queued while a worker runs, START means that pass is queued,
        /// and DISABLED means the queued pass has already been used and no further one is queued
        /// until RemoteRead sets READY again.
        /// </summary>
        private enum WorkerStatus { DISABLED, READY, START };

        // Singleton
        public static ECData singleton = null;

        /// <summary>
        /// Set at the end of the constructor from ULUtilities.Is64bitOS. setBestValidCommandFromRSS
        /// compares it with an element's osbit attribute to skip commands meant for the other word
        /// size.
        /// </summary>
        private static bool isCurrentOS64Bit = false;
        public event PropertyChangedEventHandler PropertyChanged;
        private static String LogSource = "ECData";
        private String initialcategory = null;

        /// <summary>
        /// Raises PropertyChanged with the given property name, and does nothing when no handler is
        /// attached.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Changes raise PropertyChanged only when the new value differs from the stored one. The
        /// constructor sets it once from ECGadgetInterface.getInitialCategory.
        /// </summary>
        public String InitialCategory
        {
            get
            {
                return initialcategory;
            }
            set
            {
                if (value != initialcategory)
                {
                    initialcategory = value;
                    this.NotifyPropertyChanged("InitialCategory");
                }
            }
        }

        /// <summary>
        /// Categories currently visible. The collection is created once in the constructor and
        /// never replaced. Sorting and cleanup helpers take it by ref but only mutate it, so UI
        /// bindings to ShownCategories stay valid.
        /// </summary>
        private ObservableCollection<ECCategory> shown_Categories;
        public ObservableCollection<ECCategory> ShownCategories
        {
            get
            {
                return shown_Categories;
            }
        }

        /// <summary>
        /// Categories that exist but are not visible. New categories found in feeds are added here
        /// first, and cleanupShowHide later moves the non-empty ones that the user has not hidden
        /// over to shown_Categories.
        /// </summary>
        private ObservableCollection<ECCategory> hidden_Categories;
        public ObservableCollection<ECCategory> HiddenCategories
        {
            get
            {
                return hidden_Categories;
            }
        }

        class IntegerComparer : IComparer
        {
            public int Compare(Object l, Object r)
            {
                return int.Parse(l as String) - int.Parse(r as String);
            }
        }
        /// <summary>
        /// Plain String.Compare ordering, which is culture-sensitive. Inside this class the name
        /// hides System.StringComparer, so every `new StringComparer()` below means this nested
        /// comparer.
        /// </summary>
        class StringComparer : IComparer
        {
            public int Compare(Object l, Object r)
            {
                return String.Compare((String)l, (String)r);
            }
        }
        /// <summary>
        /// Because it compares r to l, GetByIndex(0) on a list that uses it returns the newest
        /// date. whatsNew relies on this when it takes the first two entries of nonNewDatedItems as
        /// the two latest items.
        /// </summary>
        class DateTimeComparer : IComparer
        {
            // Sorted backwards, newest first
            public int Compare(Object l, Object r)
            {
                DateTime a = (DateTime)l;
                return ((DateTime)r).CompareTo(a);
            }
        }
        // For managing the input stream

        private SortedList rssFeedSources = null;
        /// <summary>
        /// Map from lowercased feed title to raw URI template, rebuilt at the start of each
        /// selectAndQueueFeedURIs call. Entries come from the registry feed key and from the
        /// feed-entry items that readRSSItem_FeedEntry finds while the master listing is parsed.
        /// </summary>
        private SortedList rssFeedCandidates = null;
        /// <summary>
        /// Experiences with an effective date outside the what's-new window, keyed by (possibly
        /// nudged) effective date, newest first. It is recreated for each pass and used only as the
        /// filler for an empty what's-new category.
        /// </summary>
        private SortedList nonNewDatedItems = null;
        /// <summary>
        /// Uninstall key names found on the system. readARP fills it before any per-feed read in
        /// readAllFeeds, and readRSSItem_InstalledProgram matches excludeOnInstall entries against
        /// it.
        /// </summary>
        private String[] currentWUKList = null;

        /// Facts about the world
        // Selection criteria
        // These are statically read out of the system and used to exclude rss entries that do not 'aply' to this user or the capabilities of the hardware
        private String gbu;
        /// <summary>
        /// Machine selection values, refreshed by initFiltersAndFeeds at the start of every pass.
        /// They are used in three places: substitution into feed and link URLs, the offer/allbut
        /// filters in meetsCommonCriteria, and the link choice in readRSSItemBestLink.
        /// </summary>
        private String retailer;    // DGR or COM

        private String model;
        private String prodnumber;
        private String brand;
        private String language;    // en/zh-cn/zh-tw
        private String country;     // US/CA
        private String release;
        private String version;


        // Some other fields
        // The internal data control block will contain data that we need to persist across reboots
        private ECInternalData internalData = null;
        /// <summary>
        /// URL of the feed currently being read. readRSSChannel uses it as the key for TTL
        /// bookkeeping, and readArpHelper and the item readers stamp it into each experience's
        /// Feed. readAllFeeds sets it to null after each feed.
        /// </summary>
        private String currenturl;  // Saved in case we need global access for the internal data
        /// <summary>
        /// Key of the feed currently being read. It is used only in log messages.
        /// </summary>
        private String currentkey;
        /// <summary>
        /// Watches the uninstall key in the default registry view. regmon64a and regmon64b watch
        /// the 64-bit view of the uninstall and installer keys. All three raise OnUninstallChanged.
        /// </summary>
        private RegistryMonitor regmon32;

        /// <summary>
        /// Replaced by every readXML call with a manager that registers the two prefixes used by
        /// feed elements. Later SelectNodes and SelectSingleNode calls depend on it, so it must
        /// belong to the document that is currently being read.
        /// </summary>
        public XmlNamespaceManager Nsmgr
        {
            get { return m_Nsmgr; }
            set { m_Nsmgr = value; }
        }

        /// <summary>
        /// Set by tick when nextUpdate has passed, by registry and locale events, and cleared by
        /// doReads when a pass starts.
        /// </summary>
        public bool NeedUpdate
        {
            get { return needUpdate; }
            set { needUpdate = value; }
        }

        private RegistryMonitor regmon64a;
        private RegistryMonitor regmon64b;
        private XmlNamespaceManager m_Nsmgr = null;
        /// <summary>
        /// Time at which tick should start the next pass. Each pass resets it to one day ahead,
        /// then adjustNextUpdate pulls it earlier for TTLs and effective or expiry dates, and
        /// forceNextUpdate may push it out during failure backoff.
        /// </summary>
        private DateTime nextUpdate;
        private bool needUpdate = true;
        /// <summary>
        /// Loaded from the persisted internal data. While it is true, selectAndQueueFeedURIs stops
        /// queueing at the first candidate title that sorts after "4", and the completion handler
        /// clears it and starts another pass.
        /// </summary>
        private bool newConfigFile = false;

        /// <summary>
        /// True from the moment doReads starts the worker until RunWorkerCompleted, so a second
        /// RunWorkerAsync is never issued on the busy worker.
        /// </summary>
        private bool updateRunning = false;
        private BackgroundWorker worker = null;

        /// <summary>
        /// Created on first use in bitmapimageFromUrlHelper, and kept so that DisposeStreamSource
        /// can detach the same handler it was attached with.
        /// </summary>
        private EventHandler DisposeStreamSourceEventHandler = null;

        /// <summary>
        /// Static, and held by DoWork for a whole pass. Passes therefore cannot overlap, even if
        /// more than one instance were ever created.
        /// </summary>
        static private readonly Object feedLock = new Object();

        /// <summary>
        /// The getter reports Utilities.AllowToUpdate. The setter writes the new value there and
        /// saves the internal data, but only when the value differs from
        /// internalData.NetworkApproved; when it matches, nothing is written.
        /// </summary>
        public bool NetworkApproved
        {
            set
            {
                if (!internalData.NetworkApproved.Equals(value))
                {
                    Utilities.AllowToUpdate = value;
                    saveInternalData();
                }
            }

            get
            {
                return Utilities.AllowToUpdate;
            }
        }

        /// <summary>
        /// Starts as READY, so the first doReads call made while a pass is running can queue
        /// exactly one extra pass.
        /// </summary>
        private WorkerStatus wStatus = WorkerStatus.READY;

        //Force a read/update regardless. Called in the case that user explicitly selects update.
        public void RemoteRead()
        {
            // An explicit user update request re-arms the one-extra-pass allowance before asking
            // for a read. If a pass is already running, this queues a follow-up pass instead of
            // being dropped.
            wStatus = WorkerStatus.READY;
            doReads();
        }

        /// <summary>
        /// Static factory that will return or create the Database
        /// </summary>
        /// <returns></returns>
        public static ECData Create()
        {
            // The constructor stores itself in singleton as its very first step, so the result of
            // `new` can be discarded here. A second call returns the same instance.
            if (null == singleton)
                new ECData();

            return singleton;
        }

        /// <summary>
        /// Construct the singleton database object.  Will read cached data through
        /// out the system, may request reads
        /// </summary>
        private ECData()
        {
            // Assigned before anything else, so code reached during construction that reads
            // ECData.singleton (for example readAllFeeds checking singleton.NetworkApproved) sees
            // this instance.
            singleton = this;
            // Must run before doReads, because newConfigFile and internalData are read by the
            // worker pass and by the completion handler.
            loadInternalData();

            // Both collections have to exist before doReads, because the worker starts at once and
            // reads and fills them.
            shown_Categories = new ObservableCollection<ECCategory>();
            hidden_Categories = new ObservableCollection<ECCategory>();
            updateRunning = false;
            needUpdate = true;

            // Starts the first pass asynchronously. The rest of the constructor (monitors,
            // InitialCategory, isCurrentOS64Bit) runs while that pass may already be under way.
            doReads();

            // The registry monitors only set needUpdate. The actual re-read happens on the next
            // tick, which calls doReads.
            regmon32 = new RegistryMonitor(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");
            regmon32.RegChanged += new System.EventHandler(this.OnUninstallChanged);
            // Same key path as regmon32, but the additional SAM flag makes it watch the 64-bit
            // registry view, so installs recorded there are noticed too.
            regmon64a = new RegistryMonitor(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");
            // New in vista, allows opening the 64bit keys
            regmon64a.AdditionalSam = RegistrySAM.WOW64_64Key;
            regmon64a.RegChanged += new System.EventHandler(this.OnUninstallChanged);
            regmon64b = new RegistryMonitor(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Installer");
            // New in vista, allows opening the 64bit keys
            regmon64b.AdditionalSam = RegistrySAM.WOW64_64Key;
            regmon64b.RegChanged += new System.EventHandler(this.OnUninstallChanged);
            // Monitors are started only after every handler is attached, so no change notification
            // arrives before a handler exists.
            RegistryMonitorsRUN();
            // A locale change alters the language and country values used to filter feeds, so
            // OnPreferenceChanging flags an update.
            SystemEvents.UserPreferenceChanging += new UserPreferenceChangingEventHandler(this.OnPreferenceChanging);
            InitialCategory = ECGadgetInterface.getInitialCategory();
            isCurrentOS64Bit = ULUtilities.Is64bitOS;
        }

        /// <summary>
        /// Starts the monitors in a nested order: regmon64a is started only when regmon32 exists,
        /// and regmon64b only when both of the others exist.
        /// </summary>
        public void RegistryMonitorsRUN()
        {
            if (regmon32 != null)
            {
                regmon32.Start();

                if (regmon64a != null)
                {
                    regmon64a.Start();

                    if (regmon64b != null)
                    {
                        regmon64b.Start();
                    }
                }
            }

        }

        /// <summary>
        /// Stops the monitors, with the same nesting as RegistryMonitorsRUN.
        /// </summary>
        public void RegistryMonitorsSTOP()
        {
            if (regmon32 != null)
            {
                regmon32.Stop();

                if (regmon64a != null)
                {
                    regmon64a.Stop();

                    if (regmon64b != null)
                    {
                        regmon64b.Stop();
                    }
                }
            }

        }

        /// <summary>
        /// Entry point for every pass. It either starts the worker or, if a pass is running and
        /// READY still holds, records one queued pass for the completion handler. Example: a tick
        /// arrives mid-pass, so wStatus becomes START; the completion handler then calls doReads
        /// and sets DISABLED, so later mid-pass calls queue nothing until RemoteRead.
        /// </summary>
        private void doReads()
        {
            if (null == worker)
            {
                // Created once and reused for every pass. The handlers are attached only at
                // creation, so they never fire twice per pass.
                worker = new BackgroundWorker();
                worker.DoWork += new DoWorkEventHandler(_backgroundWorker_DoWork);
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_backgroudWorker_RunWorkerCompleted);
            }

            if (!updateRunning)
            {
                // Cleared when the pass starts. Events that arrive during the pass set it again,
                // and the next tick then triggers another read.
                needUpdate = false;
                updateRunning = true;
                worker.RunWorkerAsync();
            }
            else
            {
                // While a pass is running, the request is only recorded. Calls made in the START
                // or DISABLED state are ignored.
                if (wStatus == WorkerStatus.READY)
                    wStatus = WorkerStatus.START;
            }
        }

        /// <summary>
        /// Runs one pass on the worker thread while holding feedLock. Every step is retried as a
        /// whole when an exception escapes, and the final summary is logged with the elapsed
        /// milliseconds.
        /// </summary>
        private void _backgroundWorker_DoWork(Object sender, DoWorkEventArgs eventargs)
        {
            lock (feedLock)
            {
                // e counts exceptions. The loop ends on the first clean run, or after the eleventh
                // exception (e becomes 11, which is greater than 10), whichever comes first.
                Int32 e = 0;
                Boolean complete = false;
                DateTime startime = DateTime.Now;
                do
                {
                    // Each pass through here will result in a better database
                    // Pass 0, read the cached data or whatever we can
                    // Pass n, try and fetch new rss feeds
                    // Pass n+1, Done, quit
                    try
                    {
                        // Temp fix to make sure slide show doesn't reload depspite there being no change
                        shown_Categories.CollectionChanged -= ECGadgetInterface.updatehidden;

                        // Order matters. initFiltersAndFeeds resets nextUpdate and builds
                        // rssFeedSources, which readAllFeeds consumes. findARPBitmaps needs the
                        // experiences that readAllFeeds created, and doPendingFetch drains
                        // whatever fetches the reads queued.
                        initFiltersAndFeeds();
                        readAllFeeds();
                        findARPBitmaps();
                        doPendingFetch();

                        complete = true;
                    }
                    catch (Exception exception)
                    {
                        // Log.HandleException decides whether the exception is rethrown. A rethrow
                        // leaves DoWork and ends the pass through RunWorkerCompleted with the
                        // error.
                        Boolean rethrow = Log.HandleException(exception, MethodBase.GetCurrentMethod().DeclaringType);
                        Log.Error("Caught unexpected exception in background worker:" + exception);
                        e++;
                        if (e > 10)
                        {
                            complete = true;
                        }

                        if (rethrow)
                        {
                            throw;
                        }
                    }

                } while (!complete);

                // Reattached once, after the retry loop, so changes to shown_Categories made by
                // later code reach ECGadgetInterface.updatehidden again.
                shown_Categories.CollectionChanged += ECGadgetInterface.updatehidden;

                // Only when both collections are empty. The temporary category is added and
                // removed at once, which raises two CollectionChanged notifications on
                // shown_Categories with the handler attached while leaving both collections empty.
                if (shown_Categories.Count == 0 && hidden_Categories.Count == 0)
                {
                    // UL side we require at least one hidden category - this is a bug!
                    ECCategory dummy = new ECCategory("tmp");
                    AddShown(dummy);
                    RemoveShown(dummy);
                }
                // Wall-clock duration of the whole pass, retries included, reported together with
                // the exception count.
                DateTime endtime = DateTime.Now;
                TimeSpan span = endtime - startime;
                double seconds = span.TotalMilliseconds;
                Log.Info("Update completed at " + ECUtil.DateTime2String(ECUtil.Now()) + " taking " + seconds + " msecs with " + e + " exceptions.");
                Console.WriteLine("RSS Update took " + seconds + "msecs.");
            }
        }

        /// <summary>
        /// Recomputes needUpdate from the clock alone: true only once the current time is past
        /// nextUpdate. The result overwrites any true value set earlier by the registry or locale
        /// handlers.
        /// </summary>
        public Boolean isUpdateRequired()
        {
            if (ECUtil.Now().CompareTo(nextUpdate) > 0)
            {
                needUpdate = true;
            }
            else
            {
                needUpdate = false;
            }

            return needUpdate;
        }

        /// <summary>
        /// Raised by BackgroundWorker through the synchronization context that was current when
        /// RunWorkerAsync was called. updateRunning is cleared first, so the doReads calls below
        /// can start a new run.
        /// </summary>
        private void _backgroudWorker_RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
            Log.Debug("Next update at " + ECUtil.DateTime2String(nextUpdate));
            updateRunning = false;

            // This flag gets set if for some reason we are running against the bundled config file rather than the one at the service.
            if (newConfigFile)
            {
                // The flag is cleared before the re-read, so this extra pass happens once per load
                // of a new config file.
                newConfigFile = false;
                doReads();
            }

            // Parent thread did not like our first pass perhaps, try again.
            if (wStatus == WorkerStatus.START)
            {
                // Uses the one queued pass and then disables queueing. doReads starts the worker
                // because updateRunning was just cleared. If newConfigFile already started one,
                // the call finds the worker busy and does nothing, since the state is START rather
                // than READY.
                doReads();
                wStatus = WorkerStatus.DISABLED;
            }
        }

        /// <summary>
        /// Resets the per-pass state and gathers the machine values, then queues the feed URIs,
        /// which need those values for substitution.
        /// </summary>
        private void initFiltersAndFeeds()
        {
            // The default horizon is one day ahead. TTLs and item dates read later in the pass can
            // only pull it earlier, through adjustNextUpdate.
            nextUpdate = ECUtil.Now() + new TimeSpan(1, 0, 0, 0);
            Log.Debug(String.Format("Initializing next update to default '{0}'", ECUtil.DateTime2String(nextUpdate)));

            // Unsorted, legacy, from the customer
            rssFeedSources = new SortedList(new StringComparer());
            // Recreated each pass, so fallback candidates from earlier passes do not carry over.
            nonNewDatedItems = new SortedList(new DateTimeComparer());

            // Generate values to use for filtering.  
            gbu = ECUtil.getGBU();  // GBU Global Business Unit
            retailer = ECUtil.getRetailer();
            model = ECUtil.getModel();
            brand = ECUtil.getBrand();
            language = ECUtil.getLanguage();
            country = ECUtil.getCountry();
            release = ECUtil.getRelease();
            version = ECUtil.getVersion();
            prodnumber = ECUtil.getProdNumb();

            // Must come after the values above, because substitutePropertyStringsInURI replaces
            // the placeholders in candidate URIs with them.
            selectAndQueueFeedURIs();
        }

        /// <summary>
        /// Builds rssFeedSources from the registry feed list and from the feed-entry items of the
        /// master listing. The result maps each title key to a primary/alternate URI pair, with the
        /// placeholders already substituted.
        /// </summary>
        private void selectAndQueueFeedURIs()
        {
            // Find and queue all the feeds

            rssFeedCandidates = new SortedList(new StringComparer());

            // Before fetching take a look at the registry for additional feeds

            RegistryKey feeds = ECUtil.HKExperienceCenterFeeds();

            // Each value name under the registry feeds key is a feed title, and its data is the
            // URI. The key is closed once all values are copied.
            if (feeds != null)
            {
                String[] titles = feeds.GetValueNames();
                foreach (String title in titles)
                {
                    String uri = feeds.GetValue(title, null) as String;
                    // Titles are lowercased so that they match the lowercased ids added by
                    // readRSSItem_FeedEntry. SortedList.Add throws ArgumentException if a
                    // lowercased title is already present.
                    rssFeedCandidates.Add(title.ToLower(), uri);
                }
                feeds.Close();
            }

            // Get the master list of feeds and insert them into the list

            String uri1 = ECConstants.default_RemoteRSSFeedListing;
            try
            {
                // readXML on the master listing runs the normal item readers. Its feed-entry items
                // add or replace entries in rssFeedCandidates, and any other items in it are
                // processed as well. A failure is logged, and the registry candidates are still
                // queued.
                if (null != uri1 && uri1.Length > 0)  // Obsolete
                {
                    currenturl = uri1;
                    readXML(uri1);
                }
            }
            catch (Exception e)
            {
                Log.Error(String.Format("Caught exception while trying to load master feed '{0}' ':{1}", uri1, e));
                Log.HandleException(e, typeof(ECData));
            }

            // Sort the candidates, queue all the valid ones

            for (int i = 0; i < rssFeedCandidates.Count; i++)
            {
                // Candidates are visited in the sorted order of this list's comparer, so titles
                // with a low prefix are queued first.
                String title = (String)rssFeedCandidates.GetKey(i);
                String uri = (String)rssFeedCandidates.GetByIndex(i);

                // Remote feeds only when updates are allowed
                if (!Utilities.AllowToUpdate && uri.ToLower().IndexOf("http") == 0)
                    continue;

                // The unsubstituted URI is kept only for the log lines below.
                String olduri = uri;

                // Culture-sensitive comparison. With candidates "1main", "3x" and "5remote", the
                // first title greater than "4" is "5remote", and return stops queueing it and
                // every later title while newConfigFile is set.
                if (title.CompareTo("4") > 0 && newConfigFile)
                {
                    Log.Debug("Skipping the remote update feeds this time since new config file was created.");
                    return;
                }

                // Modify the URI to correct for our SKU
                uri = substitutePropertyStringsInURI(uri);

                // A null URI, or one that is empty after substitution, is not queued at all.
                if (null != uri && !uri.Equals(""))
                {
                    // Manage the PriURI/AltURI business
                    Int32 altsuffix = title.ToLower().IndexOf(ECConstants.ECAlternateFeedSuffix);
                    // A title that contains ECConstants.ECAlternateFeedSuffix is grouped under the
                    // text before the suffix. So "news" and "news" followed by the suffix share
                    // one ECFeedPair keyed "news"; the first fills PriURI and the second fills
                    // AltURI.
                    String titlekey = title;
                    if (altsuffix > -1) titlekey = title.Substring(0, altsuffix);

                    ECFeedPair uripair;
                    // The pair is created by whichever title of the group arrives first, and the
                    // other title fills in its half later.
                    if (!rssFeedSources.ContainsKey(titlekey))
                    {
                        uripair = new ECFeedPair();
                        rssFeedSources.Add(titlekey, uripair);
                    }
                    else
                    {
                        uripair = (ECFeedPair)rssFeedSources[titlekey];
                    }

                    // If two candidates map to the same half, the later one in sort order
                    // overwrites the URI.
                    if (altsuffix > -1)
                    {
                        uripair.AltURI = uri;
                        Log.Debug(String.Format("Queueing alternate '{0}' '{1}' as '{2}'", title, olduri, uri));
                    }
                    else
                    {
                        uripair.PriURI = uri;
                        Log.Debug(String.Format("Queueing '{0}' '{1}' as '{2}'", title, olduri, uri));
                    }
                }
            }
        }

        /// <summary>
        /// Replaces each %name% placeholder with the machine value read in initFiltersAndFeeds.
        /// Example: "...?lang=%lang%" becomes "...?lang=en" when language is "en". A null URL is
        /// returned unchanged.
        /// </summary>
        private String substitutePropertyStringsInURI(String url)
        {
            if (url != null)
            {
                url = url.Replace("%gbu%", gbu);
                url = url.Replace("%release%", release);
                url = url.Replace("%retailer%", retailer);
                url = url.Replace("%model%", model);
                url = url.Replace("%brand%", brand);
                url = url.Replace("%lang%", language);
                url = url.Replace("%cc%", country);
                url = url.Replace("%version%", version);
                url = url.Replace("%prodnumber%", prodnumber);
                // Also handles placeholders whose percent signs were URL-encoded as %25, but only
                // for gbu, model, lang, cc and prodnumber.
                url = url.Replace("%25gbu%25", gbu);
                url = url.Replace("%25model%25", model);
                url = url.Replace("%25lang%25", language);
                url = url.Replace("%25cc%25", country);
                url = url.Replace("%25prodnumber%25", prodnumber);
            }

            return url;
        }

        /// <summary>
        /// Moves nextUpdate earlier, but never to a time that has already passed. Example: now is
        /// 10:00, nextUpdate is tomorrow at 10:00 (the default), and t is 15:00 today, so
        /// nextUpdate becomes 15:00. A later t of 18:00 leaves it at 15:00.
        /// </summary>
        private void adjustNextUpdate(DateTime t)
        {
            DateTime now = ECUtil.Now();

            if (now.CompareTo(t) > 0)
                return;

            // Pick a better bound
            if (now.CompareTo(nextUpdate) > 0 || nextUpdate.CompareTo(t) > 0)
            {
                // Taken when nextUpdate is already in the past (any future t is better) or when t
                // comes sooner than the current nextUpdate.
                nextUpdate = t;
                Log.Debug(String.Format("Adjusting next update to '{0}'", ECUtil.DateTime2String(t)));
            }
        }

        /// <summary>
        /// Unlike adjustNextUpdate, this sets any future time, even one later than the current
        /// nextUpdate. The failure backoff uses it to push the next pass out.
        /// </summary>
        private void forceNextUpdate(DateTime t)
        {
            if (t > ECUtil.Now())
            {
                nextUpdate = t;
            }
        }
        // It is fundamental that the older ECExperiences be read and processed FIRST, this is because
        // once we find a GUID the program feed --> Description, etc ..., fields are final.  This implies
        // that the older RSS feeds will have the most accurate figures.  Also, if a newly published RSS feed suddenly
        // shows up as being bad, then when it is "removed" the previous experience will prevail.
        private void readAllFeeds()
        {
            // Mark phase: every existing category and experience becomes a non-keeper. The readers
            // set Keeper back to true on whatever they see in this pass, and cleanupShowHide later
            // drops the rest.
            setKeepers(false);

            // Ensures that the orphan and what's-new categories exist before anything looks them
            // up. readARP, whatsNew and adoption use find on them and expect a result.
            createDefaultCategories();

            // Clears the aggregate failure counter kept under the "All" key. Failures of
            // individual URLs are cleared only after a successful download.
            internalData.clrUrlFailure("All");

            Log.Debug("Start looking at all WUKs on system");
            // Installed programs are read before any feed. This also fills currentWUKList, which
            // feed items that carry excludeOnInstall are checked against.
            readARP();  // Should not stream reads that listing.

            Log.Debug("Ended processing all WUKs on system");

            // Sorted based on the key, everything with the same prefix first
            for (int i = 0; i < rssFeedSources.Count; i++)
            {
                // Feeds are read in key order of rssFeedSources, whose comparer is
                // culture-sensitive String.Compare. Keys "2b", "1a" and "10c" are read as "10c",
                // "1a", "2b", because "10c" and "1a" share a first character and '0' sorts before
                // 'a'.
                ECFeedPair uripair = (ECFeedPair)rssFeedSources.GetByIndex(i);
                String uri = uripair.PriURI;
                String alturi = uripair.AltURI;

                String alternate = "";
                bool triedalternateuri = false;
                // A non-empty primary URI is tried first. Otherwise the alternate is used
                // directly, and triedalternateuri is set so the loop below makes one attempt only.
                if (uri.Length > 0)
                {
                    currenturl = uri;
                }
                else if (alturi.Length >= 0)
                {
                    currenturl = alturi;
                    triedalternateuri = true;
                    alternate = " alternate ";
                }
                else
                {
                    continue;
                }

                currentkey = (String)rssFeedSources.GetKey(i);
                bool success = false;
                bool firstpass = false;
                // At most two attempts. The first attempt sets firstpass; if it fails, the second
                // iteration switches currenturl to the alternate and marks it tried. An empty
                // alternate ends the loop without a second read. A successful first read ends the
                // loop at once.
                do
                {
                    if (!triedalternateuri)
                    {
                        if (firstpass)
                        {
                            firstpass = true;
                            currenturl = alturi;
                            triedalternateuri = true;
                            alternate = "alternate";

                            if (currenturl.Length <= 0)
                                break;
                        }
                    }

                    try
                    {
                        firstpass = true;
                        Log.Debug(String.Format("Start loading '{0}' '{1}' '{2}'", currentkey, alternate, currenturl));
                        success = readXML(currenturl);
                    }
                    catch (Exception e)
                    {
                        Log.Error(String.Format("Caught exception while trying to load '{0}' '{1}':{2}", currentkey, currenturl, e));
                        Boolean rethrow = Log.HandleException(e, typeof(ECData));
                        success = false;
                        if (rethrow)
                        {
                            throw;
                        }
                    }
                } while (!triedalternateuri && !success);

                // Cleared so that code running after this feed does not attribute itself to it.
                currenturl = null;
                currentkey = null;
            }


            // Post-processing runs in a fixed order. whatsNew can move items into the orphan
            // category, adoption then strips from the orphan anything placed elsewhere,
            // cleanupShowHide drops stale entries and fixes visibility, and sorting comes last, so
            // it sees the final membership.
            whatsNew();
            adoption();
            cleanupShowHide();
            applySortingRules();

            // Persists the hidden-category, exclusion and URL timing state changed during the
            // pass.
            saveInternalData();

            // create ws serialized file.
            String wscachefilepath = ECConstants.ECForYouFile;
            // The what's-new category is serialized to the ECForYouFile path. The last argument is
            // true whenever the network is not approved.
            ECCategory category = find(ECConstants.NewCategoryID);

            if (category != null)
            {
                if (singleton.NetworkApproved)
                {
                    ECDataSerializer.serializeWhatsNew(category, wscachefilepath, false);
                }
                else
                {
                    ECDataSerializer.serializeWhatsNew(category, wscachefilepath, true);
                }
                // Passes the what's-new experiences to ECGadgetInterface.updateRegs.
                ECGadgetInterface.updateRegs(category.Experiences);
            }
            else
            {
                if (!singleton.NetworkApproved)
                {
                    ECDataSerializer.serializeWhatsNew(category, wscachefilepath, true);
                }
            }
        }

        /// <summary>
        /// needUpdate can already be true from a registry or locale event even before nextUpdate is
        /// reached. In that case the read starts on this tick regardless of the time.
        /// </summary>
        public void tick()  // Called on a timer once per minute
        {
            // We don't want to do everything at this high rate, we add a constant TTL on some
            //  items as well, so this just gets polls more coarsly than that
            if (ECUtil.Now().CompareTo(nextUpdate) > 0)
            {
                needUpdate = true;
            }

            if (needUpdate)
            {
                doReads();
            }
        }

        /// <summary>
        /// Any change under the watched uninstall or installer keys only flags the next tick.
        /// Nothing is read here.
        /// </summary>
        private void OnUninstallChanged(object sender, EventArgs e)
        {
            needUpdate = true;
        }

        // Added to capture display settings changes
        private void OnPreferenceChanging(object sender, UserPreferenceChangingEventArgs e)
        {
            // Only locale changes count. Other preference categories are ignored.
            if (e.Category == UserPreferenceCategory.Locale)
            {
                needUpdate = true;
            }
        }

        /// <summary>
        /// Removes from the orphan category every experience that also appears in another shown or
        /// hidden category. The orphan category exists here because createDefaultCategories ran
        /// earlier in the same pass, and cleanup, which may drop it, comes later.
        /// </summary>
        private void adoption()
        {   // When a new category shows up strip all those experiences out of this guy
            ECCategory orphan = find(ECConstants.OrphanCategoryID);

            foreach (ECCategory category in shown_Categories)
            {
                if (!category.Equals(orphan))
                {
                    foreach (ECExperience item in category.Experiences)
                    {
                        if (orphan.Contains(item))
                        {
                            orphan.Remove(item);
                        }
                    }
                }
            }

            foreach (ECCategory category in hidden_Categories)
            {
                if (!category.Equals(orphan))
                {
                    foreach (ECExperience item in category.Experiences)
                    {
                        if (orphan.Contains(item))
                        {
                            orphan.Remove(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the what's-new category with experiences whose effective date lies within
        /// ECConstants.WhatsNewWindow days, and removes ones that have aged out. When nothing
        /// qualifies, it falls back to the two newest older dated items.
        /// </summary>
        private void whatsNew()
        {
            ECCategory category = find(ECConstants.NewCategoryID);
            ECCategory orphan = find(ECConstants.OrphanCategoryID);

            // Works on a de-duplicated snapshot, so adding to or removing from the what's-new
            // category below does not disturb the loop.
            Collection<ECExperience> experiences = getAllExperiences();

            foreach (ECExperience experience in experiences)
            {
                DateTime effective = experience.Effective;
                // A DateTime that was never set has a binary value of 0, so undated experiences
                // are skipped entirely.
                if (effective.ToBinary() != 0)
                {
                    DateTime now = ECUtil.Now();
                    TimeSpan spread = now.Subtract(experience.Effective);

                    // spread.Days counts whole days. With a window of 30, an item that became
                    // effective 10 days ago is added, while one from 45 days ago is removed if
                    // present.
                    if (spread.Days < ECConstants.WhatsNewWindow)
                    {
                        // =>  Currently Effective, In Window
                        if (!category.Contains(experience))
                        {
                            category.Add(experience);
                        }
                    }
                    else
                    {
                        // => Currently Effective Out of Window
                        if (category.Contains(experience))
                        {
                            category.Remove(experience);
                            // Keep those orphans to a minimum!
                            ECExperience original = findguid(experience.Guid);
                            // findguid runs after the removal, so it finds the experience only if
                            // another category still holds it. Aged-out installed programs that
                            // are held nowhere else go to the orphan category; other kinds are
                            // simply dropped.
                            if (original == null)
                            {
                                // NOTE: Might be in some other category.
                                if (experience.Kind == ECExperience.InstalledProgram)
                                {
                                    Log.Debug(String.Format("Removing old item '{0}' from what's new leaves orphan.", experience.Guid));
                                    if (orphan != null)
                                    {
                                        orphan.Add(experience);
                                    }
                                }
                                else
                                {
                                    Log.Debug(String.Format("Dropping old item '{0}'.", experience.Guid));
                                }
                            }
                        }
                    }
                }
            }

            int uncat = category.Count;

            Log.Debug("There are " + uncat + " new items, and " + nonNewDatedItems.Count + " other items with older effective dates.");

            // Nothing new, fill in with the two latest dated items
            if (uncat < 1 && nonNewDatedItems.Count >= 2)
            {
                // nonNewDatedItems is sorted newest first, so indexes 0 and 1 are the two most
                // recent dated items that were not new. With only one such item nothing is added.
                for (int i = 0; i < 2; i++)
                {
                    ECExperience z = (ECExperience)nonNewDatedItems.GetByIndex(i);
                    category.Add(z);
                }
            }
        }


        /// <summary>
        /// Creates the orphan and what's-new categories if they are missing. Both are added as
        /// hidden and unhideable; cleanupShowHide later decides whether they become visible.
        /// </summary>
        private void createDefaultCategories()
        {
            ECCategory orphan = find(ECConstants.OrphanCategoryID);
            if (orphan == null)
            {
                orphan = new ECCategory(ECConstants.OrphanCategoryID);
                orphan.Title = ECDataLocalizedResources.OrphanCategoryTitle;
                orphan.Description = ECDataLocalizedResources.OrphanCategoryDescription;
                orphan.IconUrl = null;
                orphan.ImageUrl = null;
                orphan.Unhideable = true;
                orphan.Feed = "default";
                // The orphan category starts each pass as a non-keeper, so cleanupShowHide drops
                // it unless a feed item marks it as a keeper. The next pass then recreates it
                // here.
                orphan.Keeper = false;

                AddHidden(orphan);
            }
            else
            {
                orphan.Keeper = false;
            }

            ECCategory whatsnew = find(ECConstants.NewCategoryID);
            if (whatsnew == null)
            {
                whatsnew = new ECCategory(ECConstants.NewCategoryID);
                whatsnew.Title = ECDataLocalizedResources.NewCategoryTitle;
                whatsnew.Description = ECDataLocalizedResources.NewCategoryDescription;
                whatsnew.IconUrl = null;
                whatsnew.ImageUrl = null;
                whatsnew.Unhideable = true;
                whatsnew.Feed = "default";

                AddHidden(whatsnew);
            }
            else
            {
                // An existing what's-new category is kept as a keeper on each pass, so cleanup
                // does not drop it.
                whatsnew.Keeper = true;
            }
        }

        /// <summary>
        /// Sorts the collection in place using ECCategory's own comparison. If it is already in
        /// order, it returns without touching the collection, so no change notifications fire.
        /// </summary>
        private void sortCategoryCollection(ref ObservableCollection<ECCategory> collection)
        {
            List<ECCategory> sorted = null;
            sorted = new List<ECCategory>(collection);
            sorted.Sort();

            bool unsorted = false;
            for (int idx = 0; idx < sorted.Count; idx++)
            {
                if (!sorted[idx].Equals( collection[idx]))
                {
                    unsorted = true;
                    break;
                }
            }

            if (!unsorted)
                return; // No sorting needed, avoids PropertyChange event.

            // Clever hack, instead of trying to swap object elements in this list, clean it out
            // and put back all those elements that were removed from the visible portion
            foreach (ECCategory cat in sorted)
            {
                // Removing each item and re-adding it at the end, in sorted order, leaves the
                // collection sorted. Example: [B, A] becomes [B] then [B, A] for A, then [A] then
                // [A, B] for B. Each item produces one Remove and one Add notification.
                collection.Remove(cat);
                collection.Add(cat);
            }
        }
        private delegate void sortShown_delegate();
        /// <summary>
        /// Marshals to the dispatcher thread, sorts the shown categories, and then announces
        /// ShownCategories.
        /// </summary>
        private void sortShown()
        {
            if ( !CheckAccess() )
            {
                Dispatcher.Invoke( DispatcherPriority.Background, new sortShown_delegate( sortShown ) );
                return;
            }
            sortCategoryCollection( ref shown_Categories);
            NotifyPropertyChanged("ShownCategories");
        }

        private delegate void sortHidden_delegate();
        private void sortHidden()
        {
            if ( !CheckAccess() )
            {
                Dispatcher.Invoke( DispatcherPriority.Background, new sortHidden_delegate( sortHidden ) );
                return;
            }
            sortCategoryCollection( ref hidden_Categories);
            NotifyPropertyChanged("HiddenCategories");
        }

        /// <summary>
        /// Same sort-by-remove-and-re-add approach as sortCategoryCollection, applied to one
        /// category's experience list, using ECExperience's comparison.
        /// </summary>
        private void sortExperienceCollectionsHelper(ObservableCollection<ECExperience> exps)
        {
            List<ECExperience> sorted = null;
            sorted = new List<ECExperience>(exps);
            sorted.Sort();

            bool unsorted = false;
            for (int idx = 0; idx < sorted.Count; idx++)
            {
                if (!sorted[idx].Equals(exps[idx]))
                {
                    unsorted = true;
                    break;
                }
            }

            if (!unsorted)
                return; // No sorting needed, avoids PropertyChange event.

            // Clever hack, instead of trying to swap object elements in this list, clean it out
            // and put back all those elements that were removed from the visible portion
            foreach (ECExperience exp in sorted)
            {
                exps.Remove(exp);
                exps.Add(exp);
            }
        }

        /// <summary>
        /// Sorts the experiences inside every category of the given collection. The collection
        /// itself is not reordered.
        /// </summary>
        private void sortExperienceCollections(ref ObservableCollection<ECCategory> collection)
        {
            for (int i = 0; i < collection.Count; i++)
            {
                sortExperienceCollectionsHelper(collection[i].Experiences);
            }
        }
        
        private delegate void sortShownExperiences_delegate();
        /// <summary>
        /// Only experiences in shown categories are sorted. Hidden categories keep their insertion
        /// order.
        /// </summary>
        private void sortShownExperiences()
        {
            if ( !CheckAccess() )
            {
                Dispatcher.Invoke( DispatcherPriority.Background, new sortShownExperiences_delegate( sortShownExperiences ) );
                return;
            }
            sortExperienceCollections(ref shown_Categories);
            return;
        }

        /// <summary>
        /// Called once per pass, after cleanupShowHide, so only the categories that survived are
        /// ordered.
        /// </summary>
        private void applySortingRules()
        {
            sortShown();
            sortShownExperiences();
            sortHidden();
        }

        /// <summary>
        /// Returns the first index whose category does not sort before cat, or Count if cat sorts
        /// after all of them. Inserting there keeps an already sorted collection sorted. Example:
        /// [A, C] with B gives 1.
        /// </summary>
        private int findspot(ObservableCollection<ECCategory> col, ECCategory cat)
        {
            int i;
            for (i = 0; i < col.Count; i++)
            {
                if (cat.CompareTo(col[i]) <= 0) break;
            }

            return i;
        }

        private delegate void cleanupShowHide_delegate();
        /// <summary>
        /// Sweep phase of the keeper marking. It drops stale experiences and categories, then fixes
        /// visibility. It runs on the dispatcher thread because it mutates both bound collections.
        /// </summary>
        private void cleanupShowHide()
        {
            if ( !CheckAccess() )
            {
                Dispatcher.Invoke( DispatcherPriority.Background, new cleanupShowHide_delegate( cleanupShowHide ) );
                return;
            }
            // Drop any category in the wrong collection for whatever reason
            cleanupShowHide_FalseKeeper(ref shown_Categories);
            cleanupShowHide_FalseKeeper(ref hidden_Categories);

            // Drop any category that does not have a name, description or was marked as not the right one, have to adopt its experiences
            cleanupShowHide_NullTitleFalseKeeper(ref shown_Categories);
            cleanupShowHide_NullTitleFalseKeeper(ref hidden_Categories);

            // Visibility steps run in a fixed order: empty shown categories are hidden, then the
            // ones the user hid are hidden, and last, non-empty hidden categories that the user
            // did not hide are shown.
            cleanupShowHide_HideEmpty();
            cleanupShowHide_HideShown(); // Hides ones from local option or persistant storage set earlier
            cleanupShowHide_ShowHidden(); // Shows ones when local options or persistant storage say to
        }

        /// <summary>
        /// Removes every experience whose Keeper flag was not set again during this pass. Doomed
        /// items are collected first, because removing from category.Experiences while enumerating
        /// it would throw.
        /// </summary>
        private void cleanupShowHide_FalseKeeper(ref ObservableCollection<ECCategory> collection)
        {
            foreach (ECCategory category in collection)
            {   // Find and mark the ones that are not keepers  (depricated files?)
                Collection<ECExperience> trash = new Collection<ECExperience>();
                foreach (ECExperience experience in category.Experiences)
                {
                    if (!experience.Keeper)
                    {
                        Log.Debug(String.Format("Dropping experience '{0}', Keeper == false", experience.Guid));
                        trash.Add(experience);
                    }
                }
                // Remove the false ones
                foreach (ECExperience shouldnt in trash)
                {
                    category.Remove(shouldnt);
                }
            }
        }

        // Any hidden categories that are not selected should show (i.e. they are new).  If they are, by policy, Hideable this
        // call does nothing.  Be sure to cleanupShowHide_HideShown after calling this one
        private delegate void cleanupShowHide_ShowHidden_delegate();
        /// <summary>
        /// Shows every non-empty hidden category whose id is not in the persisted hidden list.
        /// </summary>
        private void cleanupShowHide_ShowHidden()
        {
            if ( !CheckAccess() )
            {
                Dispatcher.Invoke( DispatcherPriority.Background, new cleanupShowHide_ShowHidden_delegate( cleanupShowHide_ShowHidden ) );
                return;
            }
            // Sorting first makes the ids in toShow come out in category order.
            sortCategoryCollection(ref hidden_Categories);
            Collection<String> toShow = new Collection<String>();
            foreach (ECCategory c in hidden_Categories)
            {
                // Empty categories stay hidden even if the user never hid them.
                if (!internalData.isHiddenCategory(c.Id) && c.Count > 0)
                {
                    Log.Debug(String.Format("Showing NonSelected Hidden category '{0}'", c.Id));
                    toShow.Add(c.Id);
                }
            }
            // Need buffer since we modify one collection in the loop above, moving ids into this other bin.

            foreach (String id in toShow)
            {
                show(id);
            }
        }

        private delegate void cleanupShowHide_HideShown_delegate();
        /// <summary>
        /// Hides shown categories that the user has hidden before, as recorded in the internal
        /// data. Unhideable categories are not touched.
        /// </summary>
        private void cleanupShowHide_HideShown()
        {
            if ( !CheckAccess() )
            {
                Dispatcher.Invoke( DispatcherPriority.Background, new cleanupShowHide_HideShown_delegate( cleanupShowHide_HideShown ) );
                return;
            }
            Collection<String> toHide = new Collection<String>();

            foreach (ECCategory c in shown_Categories)
            {
                // The ids are buffered and hidden afterwards, because hide changes
                // shown_Categories, the collection being enumerated here.
                if (!c.Unhideable && internalData.isHiddenCategory(c.Id))
                {
                    Log.Debug(String.Format("Hiding Selected Shown category '{0}'", c.Id));
                    toHide.Add(c.Id);
                }
            }

            // Need buffer since we modify one collection in the loop above, moving ids into this other bin.

            foreach (String id in toHide)
            {
                hide(id);
            }
        }

        private delegate void cleanupShowHide_HideEmpty_delegate();
        /// <summary>
        /// Hides every shown category that has no experiences. hide accepts this even for
        /// unhideable categories, and, because the count is 0, it does not record the category as
        /// user-hidden.
        /// </summary>
        private void cleanupShowHide_HideEmpty()
        {
            if ( !CheckAccess() )
            {
                Dispatcher.Invoke( DispatcherPriority.Background, new cleanupShowHide_HideEmpty_delegate( cleanupShowHide_HideEmpty ) );
                return;
            }
            Collection<String> toHide = new Collection<String>();
            foreach (ECCategory c in shown_Categories)
            {
                if (0 == c.Count)
                {
                    Log.Debug(String.Format("Hiding category '{0}' because it is empty", c.Id));
                    toHide.Add(c.Id);
                }
            }

            // Need buffer since we modify one collection in the loop above, moving ids into this other bin.

            foreach (String id in toHide)
            {
                hide(id);
            }
        }

        // Drops categories lacking a name and description, also drops any experience in the cat marked keeper == false, we cannot have an empty prompt in the UI!
        private void cleanupShowHide_NullTitleFalseKeeper(ref ObservableCollection<ECCategory> collection)
        {
            // Titles and descriptions are trimmed in place, and blank ones become null. A category
            // with no title, no description, or Keeper false is then removed from the collection.
            Collection<ECCategory> trash = new Collection<ECCategory>();
            foreach (ECCategory category in collection)
            {   // Find and mark the ones that aren't !
                // A title made only of whitespace counts as missing.
                if (category.Title != null)
                {
                    category.Title = category.Title.Trim();
                    if (category.Title.Length == 0)
                    {
                        category.Title = null;
                    }
                }

                if (category.Description != null)
                {
                    category.Description = category.Description.Trim();
                    if (category.Description.Length == 0)
                    {
                        category.Description = null;
                    }
                }

                // The log reports only the first reason that applies, but any of the three reasons
                // drops the category.
                if (null == category.Description || null == category.Title || false == category.Keeper)
                {
                    if (null == category.Title)
                    {
                        Log.Debug(String.Format("Dropping category '{0}' because title is null or empty", category.Id));
                    }
                    else if (null == category.Description)
                    {
                        Log.Debug(String.Format("Dropping category '{0}' because description is null or empty", category.Id));
                    }
                    else if (!category.Keeper)
                    {
                        Log.Debug(String.Format("Dropping category '{0}', Keeper == false", category.Id));
                    }

                    trash.Add(category);
                }
            }

            // Bring over the children first
            foreach (ECCategory dead in trash)
            {
                // The dead category is removed before findguid runs, so findguid finds a child
                // only if some other category still holds it.
                collection.Remove(dead);

                ECCategory orphan = find(ECConstants.OrphanCategoryID);
                foreach (ECExperience child in dead.Experiences)
                {
                    // Children that exist nowhere else are either moved to the orphan category
                    // (installed programs) or dropped (anything else). If the orphan category
                    // itself was dropped earlier in this loop, find returns null and the child is
                    // dropped too.
                    ECExperience original = findguid(child.Guid);
                    if (original == null)
                    {
                        // NOTE: Might be in some other category.
                        if (child.Kind == ECExperience.InstalledProgram)
                        {
                            Log.Debug(String.Format("Moving activity '{0}' to orphan category", child.Guid));
                            if (orphan != null)
                            {
                                orphan.Add(child);
                            }
                        }
                        else
                        {
                            Log.Debug(String.Format("Dropping orphan experience '{0}'", child.Guid));
                        }
                    }
                }
            }
        }

        private delegate void removeARP_delegate(String guid);
        /// <summary>
        /// Removes the experience with this key from every shown and hidden category. The
        /// readArpHelper filters call it so that a program that no longer qualifies disappears from
        /// the catalogue.
        /// </summary>
        private void removeARP(String guid)
        {
            if ( !CheckAccess() )
            {
                Dispatcher.Invoke( DispatcherPriority.Background, new removeARP_delegate( removeARP ), guid );
                return;
            }
            foreach (ECCategory cat in shown_Categories)
            {   // If there is an ARPGUID in any cat, we might need to update those record if ARPGUID no longer meets criteria
                ECExperience e = cat.Find(guid);
                if (e != null)
                {
                    cat.Remove(e);
                }
            }

            foreach (ECCategory cat in hidden_Categories)
            {   // If there is an ARPGUID in any cat, we might need to update those record if ARPGUID no longer meets criteria
                ECExperience e = cat.Find(guid);
                if (e != null)
                {
                    cat.Remove(e);
                }
            }
        }

        /// <summary>
        /// Turns one uninstall key into an installed-program experience in arpcat, or removes that
        /// key's experience when the key fails a filter. The filters are checked in order: a
        /// missing key, a parent key, no display name or uninstall string, SystemComponent,
        /// NoRemove, and finally the exclusion list.
        /// </summary>
        private void readArpHelper(ECCategory arpcat, RegistryKey uninstall, RegistryKey arpcache, String wuk)
        {
            // The key no longer opens, so any experience built from it earlier is removed.
            if (null == uninstall)
            {
                removeARP(wuk);
                return;
            }

            // The cached binary info from the ARP cache key, if present, supplies a launch-path
            // name and a size.
            ECSlowInfoCache prefetch = null;
            if (arpcache != null)
            {
                if (null != arpcache.GetValue("SlowInfoCache", null))
                {
                    prefetch = new ECSlowInfoCache(arpcache.GetValue("SlowInfoCache") as byte[]);
                }
            }

            // Sub keys are used in the WI installer, we need to skip over those (these are activities uses to install, not anything to be found in WS, supposedly)
            String parentKeyName = uninstall.GetValue("ParentKeyName") as String;
            // Entries with ParentKeyName are sub-entries of another installation and are never
            // shown.
            if (null == parentKeyName)
            {
                // Must have a Display Name and a way to remove it to be useful to us
                // ProductName is a subst for DisplayName - not honored for older products like Office
                String disname = uninstall.GetValue("DisplayName", null) as String;
                // ProductName is used only when DisplayName is absent.
                if (disname == null)
                {
                    disname = uninstall.GetValue("ProductName", null) as String;
                }
                String uninstallstring = uninstall.GetValue("UninstallString", null) as String;
                if (null != disname && null != uninstallstring)
                {
                    // Always drop this as "Installed Program"
                    Object systemcomponent = uninstall.GetValue("SystemComponent");
                    // A SystemComponent value that parses to a non-zero integer hides the program.
                    // "1" is skipped; "0", an empty value or text that is not a number keeps it.
                    if (systemcomponent != null)
                    {
                        if (!systemcomponent.ToString().Equals(String.Empty))
                        {
                            Int32 temp = 0;
                            if (Int32.TryParse(systemcomponent.ToString(), out temp) && temp != 0)
                            {
                                Log.Debug(String.Format("ARP skipping '{0}', SystemComponent", wuk));
                                removeARP(wuk);
                                return;
                            }
                        }
                    }
                    Object noremove = uninstall.GetValue("NoRemove");
                    // NoRemove follows the same rule: a non-zero integer skips the program.
                    if (noremove != null)
                    {
                        Int32 temp = 0;
                        if (Int32.TryParse(noremove.ToString(), out temp) && temp != 0)
                        {
                            Log.Debug(String.Format("ARP skipping '{0}', NoRemove", wuk));
                            removeARP(wuk);
                            return;
                        }
                    }

                    // A cached name that equals the uninstall string, with or without surrounding
                    // quotes, is discarded, so that the uninstaller is not taken as the program's
                    // icon source.
                    String preferredIcon = (null != prefetch) ? prefetch.Name : null;

                    // Skip preferred if they match
                    if (uninstallstring.Equals(preferredIcon) || uninstallstring.Equals("\"" + preferredIcon + "\""))
                    {
                        preferredIcon = null;
                    }

                    // Uninstall key names serve as experience guids. Feed items that refer to this
                    // key through windowsUninstallKey therefore reach the same object.
                    String guid = wuk;

                    // Is it on our exclusion list
                    if (null != internalData && internalData.isExcludedExperience(guid))
                    {
                        Log.Debug(String.Format("ARP skipping '{0}', exclusion list", wuk));
                        removeARP(wuk);
                        return;
                    }

                    // An existing experience is updated in place, so categories that already hold
                    // it keep seeing the current data.
                    ECExperience experience = findguid(guid);

                    if (null == experience)
                    {
                        experience = new ECExperience(guid);
                    }

                    // Marks the program as seen in this pass, so cleanup keeps it.
                    experience.Keeper = true;
                    experience.Feed = currenturl;
                    experience.Title = disname;
                    experience.Kind = ECExperience.InstalledProgram;

                    String publisher = uninstall.GetValue("Publisher", null) as String;
                    if (null != publisher)
                    {
                        experience.Publisher = publisher;
                        // The publisher name doubles as the description until a feed item supplies
                        // one.
                        experience.Description = publisher;
                    }

                    String version = uninstall.GetValue("DisplayVersion", null) as String;
                    if (null != version)
                    {
                        experience.Version = version;
                    }

                    // EstimatedSize, when it parses as an integer, overrides the cached size that
                    // is set just before it.
                    if (null != prefetch)
                    {
                        experience.Size = prefetch.Size;
                    }

                    Object estsize = uninstall.GetValue("EstimatedSize");
                    Int32 size = 0;
                    if (null != estsize && Int32.TryParse(estsize.ToString(), out size))
                    {
                        experience.Size = size;
                    }


                    // Actions are rebuilt from scratch each time, in this order: modify, help
                    // link, uninstall.
                    experience.ClearActions();
                    if (preferredIcon != null)
                    {
                        experience.IconHint = preferredIcon;
                    }

                    // Actions we should be able to do
                    String modpath = uninstall.GetValue("ModifyPath", null) as String;
                    // ModifyPath becomes a RemoteMaint action.
                    if (null != modpath)
                    {
                        experience.Add(new ECAction(null, modpath, ECAction.RemoteMaint));
                    }

                    String info = uninstall.GetValue("URLInfoAbout", null) as String;
                    String moreinfo = "";
                    // A non-empty URLInfoAbout becomes a HelpURL action and is also remembered for
                    // the preview text.
                    if (info != null && info.Length != 0)
                    {
                        moreinfo = info;
                        experience.Add(new ECAction(null, info, ECAction.HelpURL));
                    }

                    // PreviewDescription
                    if (ECUtil.getPreviewDescription())
                    {
                        // In preview mode the key, help URL and launch hint are appended to the
                        // description, and the same text is logged on one line with "^" in place
                        // of the line breaks.
                        String navinfo = "";

                        // Order here must be same as that in readRSSItem_InstalledProgram
                        navinfo += "WUK: " + wuk;
                        if (moreinfo != null && moreinfo.Length != 0) navinfo += "\nHelpURL: " + moreinfo;
                        if (null != preferredIcon && preferredIcon.Length != 0) navinfo += "\nLAUNCH: " + preferredIcon;

                        // Now update description
                        experience.Description = experience.Description + "\n\n" + navinfo;
                        navinfo = navinfo.Replace("\n", "^");
                        // Now update log
                        Log.Debug(String.Format("Preview Prog ^'{0}'^{1}", experience.Title, navinfo));
                    }

                    // Added last. Every experience that passes the filters therefore has at least
                    // this uninstall action.
                    experience.Add(new ECAction(null, uninstallstring, ECAction.Uninstall));

                    // The program is added to arpcat (the orphan category) only once, even though
                    // an existing experience is reused on each pass.
                    if (!arpcat.Contains(experience))
                    {
                        arpcat.Add(experience);
                    }
                }
                else
                {
                    Log.Debug(String.Format("ARP skipping '{0}', no DisplayName or no UninstallString", wuk));
                    removeARP(wuk);
                    return;
                }
            }
            else
            {
                Log.Debug(String.Format("Debug skipping '{0}', has parent", wuk));
                removeARP(wuk);
                return;
            }
        }

        /// <summary>
        /// Reads every uninstall key on the system into the orphan category, from which feed items
        /// and later adoption may move the programs. It also refreshes currentWUKList.
        /// </summary>
        private void readARP()
        {   // Read all the currently installed programs from ARP
            // Installed programs start out in the orphan category. Feed-driven categories take
            // them over later, and adoption then removes them from here.
            ECCategory arpcat = find(ECConstants.OrphanCategoryID);

            // Assigns to global dyanmic array as well.
            currentWUKList = ECARPReg.allwuks();
            foreach (String wuk in currentWUKList)
            {
                RegistryKey arp = ECARPReg.regfromwuk(wuk);
                if (null != arp)
                {
                    RegistryKey arpcache = ECARPReg.arpcachefromwuk(wuk);
                    readArpHelper(arpcat, arp, arpcache, wuk);
                    // The registry keys are closed right after the helper has read them.
                    arp.Close();
                    if (arpcache != null)
                    {
                        arpcache.Close();
                    }
                }
                else
                {
                    Log.Debug(String.Format("Unable to open wuk '{0}'", wuk));
                }
            }
        }

        /// <summary>
        /// Reads a single uninstall key through readArpHelper and returns the resulting experience.
        /// It returns null when the key cannot be opened, or when the helper rejected the key and
        /// removed its experience.
        /// </summary>
        private ECExperience readOneARP(String wuk)
        {   // Read one installed program from ARP
            ECCategory arpcat = find( ECConstants.OrphanCategoryID );
            RegistryKey arp = ECARPReg.regfromwuk( wuk );
            RegistryKey arpcache = ECARPReg.arpcachefromwuk(wuk);
            if ( null != arp )
            {
                readArpHelper( arpcat, arp, arpcache, wuk );
                arp.Close();
                if (arpcache != null)
                {
                    arpcache.Close();
                }
                // The experience is looked up again by key because the helper returns nothing. A
                // rejected key has been removed by then, so this yields null.
                return findguid(wuk);
            }
            else
            {
                Log.Debug( String.Format( "Unable to open wuk '{0}'", wuk ) );
            }

            return null;
        }

        private delegate Collection<ECExperience> getAllExperiences_delegate();
        /// <summary>
        /// Returns each experience once, from the shown categories first and then the hidden ones.
        /// Each Contains check scans the list, so the cost grows with the square of the number of
        /// experiences.
        /// </summary>
        private Collection<ECExperience> getAllExperiences()
        {
            Collection<ECExperience> experiences = null;
            if ( !CheckAccess() )
            {
                experiences = Dispatcher.Invoke( DispatcherPriority.Background, new getAllExperiences_delegate( getAllExperiences ) ) as Collection<ECExperience>;
                return experiences;
            }
            experiences = new Collection<ECExperience>();
            foreach (ECCategory cat in shown_Categories)
            {
                foreach (ECExperience e in cat.Experiences)
                {
                    if (!experiences.Contains(e))
                    {
                        experiences.Add(e);
                    }
                }
            }

            foreach (ECCategory cat in hidden_Categories)
            {
                foreach (ECExperience e in cat.Experiences)
                {
                    if (!experiences.Contains(e))
                    {
                        experiences.Add(e);
                    }
                }
            }

            return experiences;
        }

        /// <summary>
        /// Calls ECPendingFetch.DoOne until ECPendingFetch.Remaining reports zero, so the pass ends
        /// only after every queued fetch has been processed.
        /// </summary>
        private void doPendingFetch()
        {   // If we got a success from any of these, we will be restarting wrt the caller, BackgroundWorker Stuff (?)
            while (ECPendingFetch.Remaining() != 0)
            {
                ECPendingFetch.DoOne();
            }
        }

        /// <summary>
        /// This iterates through the experiences without icons and calls findARPBitmap to check if they are installed ARP.
        /// </summary>
        private void findARPBitmaps()
        {
            // A table from program title to icon value, taken from the MSI icon data.
            // findARPBitmap consults it when the registry gives no icon.
            Hashtable name2icon = ECUtil.getMSIIconHashtable();

            Collection<ECExperience> experiences = getAllExperiences();
            foreach (ECExperience experience in experiences)
            {
                if (experience.Kind == ECExperience.InstalledProgram)
                {
                    findARPBitmap(name2icon, experience);
                }
            }
        }

        /// <summary>
        /// Gives an installed program a bitmap if it has none. Sources are tried in order: the
        /// registry DisplayIcon, then ProductIcon, then the MSI table entry for the title, then the
        /// preferred launch or uninstall path.
        /// </summary>
        private void findARPBitmap(Hashtable name2icon, ECExperience exp)
        {
            RegistryKey arpkey = ECARPReg.regfromwuk(exp.Guid);
            String preferredIcon = null;
            // IconHint from the ARP cache wins. A launch command accepted from a feed clears the
            // hint, so the first Launch or Uninstall action's parameter is then used instead.
            if (exp.IconHint != null)
            {
                preferredIcon = exp.IconHint;
            }
            else
            {
                foreach (ECAction action in exp.Actions)
                {
                    if (action.Kind == ECAction.Launch || action.Kind == ECAction.Uninstall)
                    {
                        preferredIcon = action.Parameter;
                        break;
                    }
                }
            }

            if (preferredIcon != null)
            {
                // Environment variables in the path are expanded before it is used as an icon
                // source.
                preferredIcon = Environment.ExpandEnvironmentVariables(preferredIcon); // not sure what to do about %ld etc wow.  I give up trying to run the cmd string!
            }

            // Experiences that already have a bitmap keep it; the registry key is still opened and
            // closed.
            if (exp.IconBitmap == null)
            {
                String filename_from_registry = null;
                if (null != arpkey)
                {
                    // Get display icon from registry
                    filename_from_registry = arpkey.GetValue("DisplayIcon", null) as String;
                    if (null == filename_from_registry)
                    {
                        // old non x.0. installers can have this instead
                        filename_from_registry = arpkey.GetValue("ProductIcon", null) as String;
                    }
                }

                // The lookup is by display title, so a program whose title was changed by a feed
                // item may no longer match its MSI entry.
                String hash_value_from_ar_installer = name2icon[exp.Title] as String;
                String pref = preferredIcon;

                // Each later source is tried only while IconBitmap is still null.
                if (null != filename_from_registry && null == exp.IconBitmap)
                {
                    exp.IconBitmap = obtainImageDisplayIcon(filename_from_registry);
                }

                if (null != hash_value_from_ar_installer && null == exp.IconBitmap)
                {   // then use the MSI icon table entry for the title
                    exp.IconBitmap = obtainImageDisplayIcon(hash_value_from_ar_installer);
                }

                if (null != pref && null == exp.IconBitmap)
                {   // Last fallback, the preferred launch path
                    exp.IconBitmap = obtainImagePathIcon(pref);
                }
            }

            if (null != arpkey)
            {
                arpkey.Close();
            }
        }

        /// <summary>
        /// Loads the URL through the TTL cache and processes each top-level rss element. It returns
        /// false only when no stream could be obtained. Parse errors and reader exceptions
        /// propagate to the caller.
        /// </summary>
        private Boolean readXML(String url)
        {
            XmlDocument doc = new XmlDocument();
            XmlReaderSettings settings = new XmlReaderSettings();
            // Fragment conformance accepts input with more than one top-level node, and validation
            // is off.
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            settings.ValidationType = ValidationType.None;
            settings.ValidationFlags = XmlSchemaValidationFlags.None;
            // Documents that contain a DTD are refused by the reader instead of being processed.
            settings.ProhibitDtd = true;

            XmlNamespaceManager mgr = new XmlNamespaceManager(doc.NameTable);
            mgr.AddNamespace("hpec", "http://feeds.example/ns/ExpCenter.htm");
            mgr.AddNamespace("hpswc", "http://feeds.example/ns/SWComponent.htm");
            // Stored for the XPath queries made while this document's items are read.
            Nsmgr = mgr;

            // A remote URL is downloaded only when its reload time has passed; otherwise, and for
            // local files, the cached copy is used.
            Stream stream = getCachedStreamWithTTL(url);

            if (stream == null)
            {
                Log.Error("Bailing on null stream after trying:" + url);
                return false;
            }

            XmlReader reader = XmlReader.Create(stream, settings);
            doc.Load(reader);

            // Only rss elements at the top level are read. Other top-level nodes are ignored.
            XmlNodeList feeds = doc.ChildNodes;
            for (int i = 0; i < feeds.Count; i++)
            {
                XmlNode feed = feeds[i];
                if (feed.Name != null && feed.Name.Equals("rss"))
                {
                    readRSS(feed);
                }
            }
            // A document that contains no rss element still counts as a successful read.
            return true;
        }

        /// <summary>
        /// Reads every channel element directly under an rss element.
        /// </summary>
        private void readRSS(XmlNode feed)
        {
            XmlNodeList feeds = feed.ChildNodes;
            for (int i = 0; i < feeds.Count; i++)
            {
                XmlNode child1 = feeds[i];

                if (child1.Name != null && child1.Name.Equals("channel"))
                {
                    readRSSChannel(child1);
                }
            }
        }

        /// <summary>
        /// Applies the channel TTL to the reload bookkeeping for currenturl, then reads every item,
        /// logging and skipping any item that throws unless Log.HandleException asks for a rethrow.
        /// </summary>
        private void readRSSChannel(XmlNode feed)
        {
            // Time to live in minutes, raised to the hard minimum when lower
            String ttl = readRSSItemValue(feed, "ttl");
            if (ttl != null)
            {
                Log.Debug(String.Format("got TTL of {0}", ttl));
                // Int32.Parse throws on a ttl that is not numeric. The exception leaves
                // readRSSChannel, and the caller's catch logs it for the whole feed.
                int mins = Int32.Parse(ttl);
                if (mins < ECConstants.MinimumTTL)
                {
                    mins = ECConstants.MinimumTTL;
                    Log.Debug(String.Format("setting TTL to hard minimum of {0}", ttl));
                }
                TimeSpan timeout = new TimeSpan(0, mins, 0);

                DateTime reloadtime = ECUtil.Now() + timeout;
                // If the stored reload time has passed, a new one (now plus the TTL, in minutes)
                // is stored and offered to adjustNextUpdate. Otherwise the still-pending stored
                // time is offered, so a pass does not postpone a reload that is already scheduled.
                DateTime t = internalData.getUrlReloadTime(currenturl);
                if (ECUtil.Now().CompareTo(t) > 0)
                {
                    internalData.addUrlReloadTime(currenturl, reloadtime);
                    adjustNextUpdate(reloadtime);
                }
                else
                {
                    adjustNextUpdate(t);
                }
            }

            // j counts items so that a failing one can be identified in the log.
            XmlNodeList feeds = feed.ChildNodes;
            int j = 0;
            for (int i = 0; i < feeds.Count; i++)
            {
                XmlNode child1 = feeds[i];

                if (child1.Name != null && child1.Name.Equals("item"))
                {
                    try
                    {
                        readRSSItem(child1);
                    }
                    catch (Exception e)
                    {
                        Log.Error(String.Format("Caught exception while trying to load '{0}' item '{1}':{2}", currenturl, j, e));
                        Boolean rethrow = Log.HandleException(e, typeof(ECData));
                        if (rethrow)
                        {
                            throw;
                        }
                        // Else skip this one, go on to next feed item.
                    }
                    j++;
                }
            }
        }

        /// <summary>
        /// Matches the child element name case-insensitively. With allowEmpty false, only an
        /// element whose text is non-empty counts. Names are compared with their prefix as written
        /// in the document, not by namespace.
        /// </summary>
        private Boolean containsRSSItemNode(XmlNode feed, String name, Boolean allowEmpty)
        {
            for (int i = 0; i < feed.ChildNodes.Count; i++)
            {
                // make it case insignificant
                if (name.ToLower().Equals(feed.ChildNodes[i].Name.ToLower()))
                {
                    String val = readRSSItemValue(feed, feed.ChildNodes[i].Name);
                    if (allowEmpty || (val != null && val.Length != 0))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The button attribute on the chosen link wins. Otherwise the non-empty text of the item's
        /// actionText element is used, and null means no caption.
        /// </summary>
        private String readRSSItemBestLinkButtonText(XmlNode feed, XmlNode bestlink)
        {
            String buttontext = readRSSItemAttribValue(bestlink, "button");
            String actiontext = null;

            XmlNode actionText = feed.SelectSingleNode("hpec:actionText", Nsmgr);
            if (null != actionText)
            {
                if (actionText.InnerText.Length > 0)
                {
                    actiontext = actionText.InnerText;
                }
            }

            if (null == buttontext && null != actiontext)
            {
                buttontext = actiontext;
            }

            return buttontext;
        }

        /// <summary>
        /// True only when a windowsUninstallKey element whose text is exactly wuk (case-sensitive)
        /// carries omit="true".
        /// </summary>
        private Boolean checkIfWUKOmitAttribute(XmlNode feed, String wuk)
        {
            Boolean rval = false;
            XmlNodeList wukList = feed.SelectNodes("hpswc:windowsUninstallKey", Nsmgr);
            foreach (XmlNode w in wukList)
            {
                if (w != null && w.InnerText.Equals(wuk))
                {
                    String omitted = readRSSItemAttribValue(w, "omit");
                    if (omitted != null && omitted.Equals("true"))
                    {
                        rval = true;
                        return rval;
                    }
                }
            }
            return rval;
        }

        /// <summary>
        /// Picks the link for an item. The default is the first plain link element; the first
        /// prefixed link element whose gbu, brand, retailer, release and model attributes all admit
        /// this machine replaces it. An attribute that is absent places no restriction.
        /// </summary>
        private XmlNode readRSSItemBestLink(XmlNode feed)
        {
            XmlNode bestlink = null;

            // First pass, insure there's a basic link for old-code to use
            for (int i = 0; i < feed.ChildNodes.Count; i++)
            {
                // The plain link is kept as the fallback when no prefixed link qualifies.
                if (feed.ChildNodes[i].Name.Equals("link"))
                {
                    bestlink = feed.ChildNodes[i];
                    break;
                }
            }

            // Second pass, now see if there's a better fit
            for (int i = 0; i < feed.ChildNodes.Count; i++)
            {
                XmlNode child = feed.ChildNodes[i];

                // Each attribute holds a delimited list. Example: brand="a,b" with the machine
                // brand "B" qualifies, because gbu, brand and model are compared in lowercase.
                if (child.Name.Equals("hpec:link"))
                {
                    String val = readRSSItemAttribValue(child, "gbu");
                    if (null != val)
                    {
                        val = val.ToLower();
                        List<String> vals = new List<String>(val.Split(ECConstants.DelimeterSplit));
                        if (!vals.Contains(gbu.ToLower())) continue;
                    }

                    val = readRSSItemAttribValue(child, "brand");
                    if (null != val)
                    {
                        val = val.ToLower();
                        List<String> vals = new List<String>(val.Split(ECConstants.DelimeterSplit));
                        if (!vals.Contains(brand.ToLower())) continue;
                    }

                    val = readRSSItemAttribValue(child, "retailer");
                    if (null != val)
                    {
                        // Retailer and release are compared exactly, without lowercasing.
                        List<String> vals = new List<String>(val.Split(ECConstants.DelimeterSplit));
                        if (!vals.Contains(retailer)) continue;
                    }

                    val = readRSSItemAttribValue(child, "release");
                    if (null != val)
                    {
                        List<String> vals = new List<String>(val.Split(ECConstants.DelimeterSplit));
                        if (!vals.Contains(release)) continue;
                    }

                    val = readRSSItemAttribValue(child, "model");
                    if (null != val)
                    {
                        val = val.ToLower();
                        List<String> vals = new List<String>(val.Split(ECConstants.DelimeterSplit));
                        if (!vals.Contains(model.ToLower())) continue;
                    }

                    bestlink = child;
                    break;
                }
            }

            // Update url just in case it hanv't been
            if (null != bestlink)
            {
                // The placeholders are substituted into the XML node itself, so later reads of
                // bestlink.InnerText see the final URL.
                String url = bestlink.InnerText;
                bestlink.InnerText = substitutePropertyStringsInURI(url);
            }

            return bestlink;
        }

        /// <summary>
        /// Returns the text of the first child whose name equals name exactly, including case and
        /// prefix, or null if there is none.
        /// </summary>
        private String readRSSItemValue(XmlNode feed, String name)
        {
            // <item><title>blah</title>...</item
            for (int i = 0; i < feed.ChildNodes.Count; i++)
            {
                if (name.Equals(feed.ChildNodes[i].Name))
                {
                    return feed.ChildNodes[i].InnerText;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the text of every child with this exact name, in document order. The result is
        /// empty, not null, when none match.
        /// </summary>
        private Collection<String> readRSSItemValues(XmlNode feed, String name)
        {
            Collection<String> vals = new Collection<String>();
            for (int i = 0; i < feed.ChildNodes.Count; i++)
            {
                if (name.Equals(feed.ChildNodes[i].Name))
                {
                    vals.Add(feed.ChildNodes[i].InnerText);
                }
            }

            return vals;
        }

        /// <summary>
        /// Like readRSSItemValue, but returns the child's inner XML markup rather than its text.
        /// </summary>
        private String readRSSItemXml(XmlNode feed, String name)
        {
            // <item><title>blah</title>...</item
            for (int i = 0; i < feed.ChildNodes.Count; i++)
            {
                if (name.Equals(feed.ChildNodes[i].Name))
                {
                    return feed.ChildNodes[i].InnerXml;
                }
            }

            return null;
        }

        /// <summary>
        /// Joins the texts of every child with this name, using ECConstants.DelimeterString. Two
        /// category elements "A" and "B" give "A", the delimiter, then "B". The result is "" when
        /// none match.
        /// </summary>
        private String readRSSItemCSV(XmlNode feed, String name)
        {
            // <item><title>blah</title>...</item
            String rval = "";

            for (int i = 0; i < feed.ChildNodes.Count; i++)
            {
                if (feed.ChildNodes[i].Name.Equals(name))
                {
                    if (rval.Length == 0)
                    {
                        rval = feed.ChildNodes[i].InnerText;
                    }
                    else
                    {
                        rval += ECConstants.DelimeterString + feed.ChildNodes[i].InnerText;
                    }
                }
            }

            return rval;
        }

        /// <summary>
        /// Exact-name lookup of an attribute on the node itself, returning null when the attribute
        /// is absent.
        /// </summary>
        private String readRSSItemAttribValue(XmlNode node, String attrib)
        {
            // <element attrib = "some attribute"></element>
            for (int i = 0; i < node.Attributes.Count; i++)
            {
                if (attrib.Equals(node.Attributes[i].Name))
                {
                    return node.Attributes[i].Value;
                }
            }

            return null;
        }

        /// <summary>
        /// These overloads wrap single names or attributes in arrays, so that every lookup goes
        /// through the array version below.
        /// </summary>
        private String readRSSItemAttribValue(XmlNode feed, String name, String attrib)
        {
            String[] names = { name };
            String[] attribs = { attrib };
            return readRSSItemAttribValue(feed, names, attribs);
        }

        private String readRSSItemAttribValue(XmlNode feed, String name, String[] attribs)
        {
            String[] names = { name };
            return readRSSItemAttribValue(feed, names, attribs);
        }

        private String readRSSItemAttribValue(XmlNode feed, String[] names, String attrib)
        {
            String[] attribs = { attrib };
            return readRSSItemAttribValue(feed, names, attribs);
        }

        /// <summary>
        /// Search order is name first, then attribute, then child position. For names {"icon"} and
        /// attributes {"url", "href"}, a url on any icon child wins over an href on the first one.
        /// </summary>
        private String readRSSItemAttribValue(XmlNode feed, String[] names, String[] attribs)
        {
            // <element attrib = "some attribute"></element>
            foreach (String name in names)
            {
                foreach (String attrib in attribs)
                {
                    for (int i = 0; i < feed.ChildNodes.Count; i++)
                    {
                        if (name.Equals(feed.ChildNodes[i].Name))
                        {
                            String value = readRSSItemAttribValue(feed.ChildNodes[i], attrib);
                            if (null != value)
                            {
                                return value;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns true (exclude) when the listed elements exist and none of their values equals
        /// value, ignoring case and surrounding spaces. Example: language values "en" and "fr" with
        /// language "de" excludes; with "FR" it keeps. If the elements are missing or empty, or
        /// value is null, the item is kept.
        /// </summary>
        private Boolean excludeOnCSV(XmlNode feed, String[] nodeNames, String value, String guid)
        {
            if (null == value || null == nodeNames)
            {
                return false;
            }

            String CSV = null;
            foreach (String name in nodeNames)
            {
                String val = readRSSItemCSV(feed, name);
                if (null != val && val.Length != 0)
                {
                    if (CSV == null)
                    {
                        CSV = val;
                    }
                    else
                    {
                        CSV += ECConstants.DelimeterString + val;
                    }
                }
            }

            // Missing elements place no restriction.
            if (null == CSV || 0 == CSV.Length)
            {
                return false;
            }

            String[] vals = CSV.Split(ECConstants.DelimeterSplit);
            foreach (String v in vals)
            {
                if (v.Trim().ToLower().Equals(value.Trim().ToLower()))
                {
                    return false;
                }
            }

            String desc = "Filtering '{0}' because '{1}'='{2}' does not contain '{3}'";
            Log.Debug(String.Format(desc, guid, String.Join(" ", nodeNames), CSV, value));

            return true;
        }

        /// <summary>
        /// The inverse rule: returns true (exclude) only when value appears in the listed elements.
        /// Example: allbut country values "US" and "CA" with country "ca" excludes, while "GB"
        /// keeps. If the elements are missing or empty, or value is null, the item is kept.
        /// </summary>
        private Boolean excludeOnAllBut(XmlNode feed, String[] nodeNames, String value, String guid)
        {
            if (null == value || null == nodeNames)
            {
                return false;
            }

            String CSV = null;
            foreach (String name in nodeNames)
            {
                String val = readRSSItemCSV(feed, name);
                if (null != val && val.Length != 0)
                {
                    if (CSV == null)
                    {
                        CSV = val;
                    }
                    else
                    {
                        CSV += ECConstants.DelimeterString + val;
                    }
                }
            }

            if (null == CSV || 0 == CSV.Length)
            {
                return false;
            }

            String[] vals = CSV.Split(ECConstants.DelimeterSplit);

            // NOTE IMPORTANT! ALGORITHM IS OPPOSITE FROM ABOVE!
            Boolean found = false;
            for (int i = 0; i < vals.Length; i++)
            {
                if (vals[i].Trim().ToLower().Equals(value.Trim().ToLower()))
                {
                    found = true;
                }
            }

            if (!found)
            {
                return false;
            }

            String desc = "Filtering '{0}' because '{1}'='{2}' contains '{3}'";
            Log.Debug(String.Format(desc, guid, String.Join(" ", nodeNames), CSV, value));

            return true;
        }

        /// <summary>
        /// Routes an item by the first marker it carries: an iscategory element (even an empty one)
        /// makes it a category; a non-empty windowsUninstallKey makes it an activity tied to
        /// installed programs; a non-empty isRegFeedEntry makes it a feed entry; anything else is
        /// read as an offered program.
        /// </summary>
        private void readRSSItem(XmlNode feed)
        {
            if (containsRSSItemNode(feed, "hpec:iscategory", true))
            {
                readRSSItem_Category(feed);
            }
            // subtle difference, when it has a guid element and the guid element has a guidref element inside and is not empty.
            else if (containsRSSItemNode(feed, "hpswc:windowsUninstallKey", false))
            {
                readRSSItem_Activity(feed);
            }
            else if (containsRSSItemNode(feed, "hpec:isRegFeedEntry", false))
            {
                readRSSItem_FeedEntry(feed);
            }
            else
            {
                readRSSItem_InstalledProgram(feed);
            }
        }

        /// <summary>
        /// Builds or updates an experience for a program that is not tied to an uninstall key. It
        /// is kept only if the item passes the exclusion list, the common criteria, the date range,
        /// the excludeOnInstall check and any local command behavior rule.
        /// </summary>
        private void readRSSItem_InstalledProgram(XmlNode feed)
        {   // Experience was not available on the system
            String val = null;
            String categories = readRSSItemCSV(feed, "category");
            String guid = readRSSItemValue(feed, "guid");

            // MOST IMPORTANT, IT MUST HAVE A GUID!
            if (guid != null)
            {
                // An existing experience with this guid is reused, and the fields below overwrite
                // it.
                ECExperience experience = findguid(guid);

                if (null == experience)
                {   // Must have GUID to have an experience
                    experience = new ECExperience(guid);

                    // By default, this is an empty experience (i.e. nothing to do), mark
                    // it as an "Installed Program" if it turns out we can actually do
                    // something with it
                    experience.Kind = ECExperience.OfferedProgram;
                }

                // If our exclusion list contains this guid we're done
                if (null != internalData && internalData.isExcludedExperience(experience.Guid))
                {
                    // Returning here leaves any existing experience untouched, so it stays with
                    // Keeper false and is dropped by cleanup.
                    Log.Debug(String.Format("Filtering '{0}' based on exclusion list", experience.Guid));
                    return;
                }

                // Categories are the non-exclusionary ones
                if (!meetsCommonCriteria(feed, experience.Guid)) return;

                // inDateRange removes the experience from every category when the item is not yet
                // effective or has already expired.
                if (!inDateRange(feed, experience)) return;

                // These really screw up the choice as to which program to install/intall-able, should be dropped along with its content pages
                Collection<String> excludeonwuk = readRSSItemValues(feed, "hpswc:excludeOnInstall");
                ECARPReg.allwuks();
                // Matching is case-insensitive. Any match removes the experience with
                // updateExclude set, which adds the guid to the persisted exclusion list, so from
                // then on the exclusion check at the top of this method filters it as well.
                foreach (String excludeWUK in excludeonwuk)
                {
                    foreach (String wuk in currentWUKList)
                    {
                        if (wuk.ToLower().Equals(excludeWUK.ToLower()))
                        {
                            remove(experience.Guid, true);
                            Log.Debug(String.Format("Filtering '{0}' based on presence of wuk {1}", experience.Guid, excludeWUK));
                            return;
                        }
                    }
                }

                // Ok, there's enough info to create something and add it to a category, something told us to admit this thing to the client (i.e. other non-exclusionary filters passed).
                experience.Keeper = true;
                // Records which feed last supplied this experience.
                experience.Feed = currenturl;

                val = readRSSItemValue(feed, "title");
                if (null != val && val.Length != 0)
                {
                    experience.Title = val;
                }

                val = readRSSItemValue(feed, "description");
                if (null != val && val.Length != 0)
                {
                    experience.Description = val;
                }

                val = readRSSItemValue(feed, "hpec:ranking");
                if (null != val && val.Length != 0)
                {
                    // A ranking that is not an integer throws. The exception is caught in
                    // readRSSChannel, which skips the item.
                    experience.Ranking = Int32.Parse(val);
                }


                // The icon comes from an icon element's url or href attribute, or failing that
                // from an enclosure url.
                val = readRSSItemAttribValue(feed, "hpec:icon", new string[] { "url", "href" });
                if (null != val && val.Length != 0)
                {
                    experience.IconUrl = val;
                }
                else //trying <enclosure
                {
                    val = readRSSItemAttribValue(feed, "enclosure", new string[] { "url" });
                    if (null != val && val.Length != 0)
                    {
                        experience.IconUrl = val;
                    }
                }

                // Moved here so ranking is set up prior to iconurl for mediaurl settings dependency (below)
                experience.IsNewItem = inNewDateRange(feed, experience);
                // New items get 2000 added to their ranking; an item ranked 50 ranks 2050 while it
                // is new.
                if (experience.IsNewItem)
                {
                    experience.Ranking = experience.Ranking + 2000;
                }

                // Missing or non-numeric height and width leave TryParse's result at 0.
                val = readRSSItemAttribValue(feed, "hpec:banner", new string[] { "url", "href" });
                if (null != val && val.Length != 0)
                {
                    experience.ImageUrl = val;
                    experience.ImageAltText = readRSSItemValue(feed, "hpec:banner");
                    experience.ImageMime = readRSSItemAttribValue(feed, "hpec:banner", "type");
                    Int32 temp = 0;
                    Int32.TryParse(readRSSItemAttribValue(feed, "hpec:banner", "height"), out temp);
                    experience.ImageHeight = temp;
                    temp = 0;
                    Int32.TryParse(readRSSItemAttribValue(feed, "hpec:banner", "width"), out temp);
                    experience.ImageWidth = temp;
                }

                // Actions are rebuilt on every read: link, then launch or install, then remove,
                // then media.
                experience.ClearActions();

                // Get a "visiting link" for this
                XmlNode bestlink = readRSSItemBestLink(feed);
                String linkurl = "";
                ECAction linkaction = null;
                if (null != bestlink)
                {
                    val = bestlink.InnerText;
                    // Links to the redirect host get the machine's brand, release, gbu, country
                    // and language appended as query parameters.
                    linkurl = redirectionDecoration(val);
                    String buttontext = readRSSItemBestLinkButtonText(feed, bestlink);
                    linkaction = new ECAction(buttontext, linkurl, ECAction.HelpURL);
                    experience.Add(linkaction);
                }

                // Enable any non-validating actions 

                String launch = setBestValidCommandFromRSS(feed, "hpswc:launch", ECAction.Launch, experience, null);
                String install = null;

                // Don't offer "install" unless the program has not been installed or has never had our gift of any options
                if (launch == null)
                {
                    // An install command is looked for only when no valid launch command was
                    // found.
                    install = setBestValidCommandFromRSS(feed, "hpswc:install", ECAction.Install, experience, null);
                }

                // Unknown values are only logged, and the item proceeds as if no behavior were
                // given.
                String localBehavior = readRSSItemValue(feed, "hpswc:localCmdBehavior");
                if (localBehavior != null)
                {
                    switch (localBehavior)
                    {
                        case "requireValidLaunch":
                            if (launch == null)
                            {
                                // We require a valid Launch XML element to bother showing this Experience
                                Log.Debug(String.Format("Filtering program:'{0}' with guid: '{1}' because no valid launch command found when one is required.", experience.Title, guid));
                                return;  // next please sir
                            }
                            else
                            {
                                // All is well
                            }
                            break;
                        // The item needs the link as a fallback. When a valid launch exists, the
                        // link action is removed, so the launch action stands alone.
                        case "linkOnInvalidLaunch":
                            // The item needs a link to fall back on
                            if (linkaction == null)
                            {
                                Log.Debug(String.Format("Filtering item:'{0}' with guid: '{1}' because no valid link or launch command found when either is required.", experience.Title, guid));
                                return;
                            }
                            else if (launch != null)
                            {
                                // A valid launch is there, drop the link action
                                experience.Remove(linkaction);
                            }
                            break;
                        // The item is kept if either a launch or an install command was accepted.
                        case "installOnInvalidLaunch":
                            if (install == null && launch == null)
                            {
                                // if neither install or launch cmd found, don't return this item
                                Log.Debug(String.Format("Filtering item:'{0}' with guid: '{1}' because no launch command found, but this program is, priori, installed!", experience.Title, guid));
                                return;
                            }
                            else
                            {
                                // All is well
                            }
                            break;
                        // The item is dropped when a valid launch command exists.
                        case "suppressOnValidLaunch":
                            // if a valid launch command is found, stop the processing of this item
                            if (launch != null)
                            {
                                Log.Debug(String.Format("Filtering item:'{0}' with guid: '{1}' because a valid launch command found when no valid executable is required. Cmd: '{2}'", experience.Title, guid, launch.ToString()));
                                return;
                            }
                            else
                            {
                                // All is well
                            }
                            break;
                        default:
                            Log.Debug("Found unhandled localCmdBehavior: " + localBehavior);
                            break;
                    }
                }

                // Starting as OfferedProgram, the experience is promoted to InstalledProgram as
                // soon as it has a valid launch or install command.
                if (launch != null || install != null)
                {
                    experience.Kind = (Int32)ECExperience.InstalledProgram;
                }

                // An explicit remove element becomes an Uninstall action. Otherwise a SmartRemove
                // action carrying the guid is added.
                val = readRSSItemValue(feed, "hpswc:remove");
                if (val != null)
                {
                    String buttontext = readRSSItemAttribValue(feed, "hpswc:remove", "button");
                    experience.Add(new ECAction(buttontext, val, ECAction.Uninstall));
                }
                else
                {
                    experience.Add(new ECAction(null, experience.Guid, ECAction.SmartRemove));
                }

                // Items that end up with no actions at all are dropped here, after the category
                // assignment has been skipped.
                if (experience.Actions.Count < 1)
                {
                    // Flunked due to the launch/install actions must be valid experience.add() calls
                    Log.Debug(String.Format("Filtering item:'{0}' with guid: '{1}' because no action  command found that can be validated, link nor program", experience.Title, guid));
                    return;
                }

                // All is well

                // Need right part, before description modified and while rank is available
                val = readRSSItemAttribValue(feed, "hpec:media", new string[] { "url", "href" });
                // A media element with a url or href adds a MediaURL action with its button
                // caption and type.
                String mediaurl = "";
                if (null != val && val.Length != 0)
                {
                    String buttontext = readRSSItemAttribValue(feed, "hpec:media", "button");
                    String type = readRSSItemAttribValue(feed, "hpec:media", "type");
                    mediaurl = val;
                    experience.Add(new ECAction(buttontext, val, ECAction.MediaURL, type));
                }

                // PreviewDescription
                if (ECUtil.getPreviewDescription())
                {
                    // In preview mode, guid, rank, feed, link, icon, media, launch and source URL
                    // are appended to the description and logged on one line.
                    String navinfo = "";

                    // Order here must be same as that in readRSSItem_InstalledProgram
                    navinfo += "GUID: " + experience.Guid;
                    navinfo += "\nRANK: " + experience.Ranking;
                    navinfo += "\nFEED: " + currenturl;
                    if (linkurl.Length != 0) navinfo += "\nLINK: " + linkurl;
                    if (experience.IconUrl != null && experience.IconUrl.Length != 0) navinfo += "\nICON: " + experience.IconUrl;
                    if (mediaurl.Length != 0) navinfo += "\nMEDIA: " + mediaurl;
                    if (launch != null && launch.Length != 0) navinfo += "\nLAUNCH: " + launch;

                    String sourceurl = "";
                    val = readRSSItemAttribValue(feed, "source", new string[] { "url" });
                    if (null != val && val.Length != 0)
                    {
                        sourceurl = val;
                        navinfo += "\nSRCURL: " + sourceurl;
                    }

                    // Now update description
                    experience.Description = experience.Description + "\n\n" + navinfo;
                    navinfo = navinfo.Replace("\n", "^");
                    // Now update log
                    Log.Debug(String.Format("Preview Map ^'{0}'^{1}", experience.Title, navinfo));
                }

                // First handle new categories, making sure that we don't add any duplicates

                foreach (String cat in categories.Split(ECConstants.DelimeterSplit))
                {
                    // Each listed category is looked up by id and created hidden if missing. The
                    // experience is added once, and AddCatReference records the category on the
                    // experience.
                    ECCategory parentcat = find(cat);
                    if (null == parentcat)
                    {
                        parentcat = new ECCategory(cat);
                        AddHidden(parentcat);
                    }

                    if (false == parentcat.Contains(experience))
                        parentcat.Add(experience);
                    experience.AddCatReference(parentcat);
                }
                // Sort out undated the new dates later

                if (experience.Effective.ToBinary() != 0 && !experience.IsNewItem && !nonNewDatedItems.ContainsValue(experience))
                {
                    // Items with equal dates would collide as keys, so t is nudged forward by a
                    // random 0 to 49 seconds, up to 20 times. The item is added only if a free key
                    // turns up while count is still above zero.
                    DateTime t = experience.Effective;
                    Random r = new Random();
                    int count = 20;
                    while (nonNewDatedItems.ContainsKey(t) && count > 0)
                    {
                        t = t.AddSeconds(r.Next(50));
                        count--;
                    }
                    if (count > 0)
                    {
                        nonNewDatedItems.Add(t, experience);
                    }
                }
            }
            else
            {
                Log.Debug(String.Format("Filtering item '{0}' without GUID", guid));
            }
        }

        /// <summary>
        /// Returns false, and removes the experience without adding it to the exclusion list, when
        /// a date fails to parse, the effective date is still in the future, or the expiry date has
        /// passed. Any future date it sees is offered to adjustNextUpdate.
        /// </summary>
        private Boolean inDateRange(XmlNode feed, ECExperience exp)
        {
            String aString = readRSSItemValue(feed, "hpec:effectiveDate");
            String anotherString = readRSSItemValue(feed, "hpec:expireDate");
            Boolean rval = true;
            DateTime effective = ECConstants.DefaultEffectiveDate;
            DateTime expires = ECConstants.DefaultExpireDate;

            if (null != aString)
            {
                try
                {
                    // After a parse failure, effective keeps the default, so the equality check
                    // below skips the rest of the effective-date handling.
                    effective = ECUtil.String2DateTime(aString);
                }
                catch (Exception e)
                {
                    Log.Error(String.Format("Filtering '{0}', invalid effectiveDate '{1}',Exception {2}", exp.Guid, aString, e));
                    remove(exp.Guid, false);
                    rval = false;
                    Boolean rethrow = Log.HandleException(e, typeof(ECData));
                    if (rethrow)
                    {
                        throw;
                    }
                }

                // The constant default stands for "no date given" and is not stored on the
                // experience.
                if (!effective.Equals(ECConstants.DefaultEffectiveDate))
                {
                    // A future effective date makes the next pass run when the item becomes
                    // effective. adjustNextUpdate ignores dates that have already passed.
                    adjustNextUpdate(effective);

                    DateTime now = ECUtil.Now();
                    if (now.CompareTo(effective) < 0)
                    {
                        Log.Debug(String.Format("Filtering '{0}', before effectiveDate '{1}'", exp.Guid, aString));
                        remove(exp.Guid, false);
                        rval = false;
                    }

                    // Stored even when the item is filtered, so whatsNew and the fallback list can
                    // see the date.
                    exp.Effective = effective;
                }
            }

            if (anotherString != null)
            {
                try
                {
                    expires = ECUtil.String2DateTime(anotherString);
                }
                catch (Exception e)
                {
                    Log.Error(String.Format("Filtering '{0}', invalid expireDate '{1}',Exception {2}", exp.Guid, anotherString, e));
                    remove(exp.Guid, false);
                    rval = false;
                    Boolean rethrow = Log.HandleException(e, typeof(ECData));
                    if (rethrow)
                    {
                        throw;
                    }
                }

                if (!expires.Equals(ECConstants.DefaultExpireDate))
                {
                    // A future expiry makes the next pass run when the item expires, so it is
                    // removed then.
                    adjustNextUpdate(expires);

                    if (ECUtil.Now().CompareTo(expires) > 0)
                    {
                        Log.Debug(String.Format("Filtering '{0}', after expireDate '{1}'", exp.Guid, anotherString));
                        remove(exp.Guid, false);
                        rval = false;
                    }

                    exp.Expires = expires;
                }
            }

            return rval;
        }

        /// <summary>
        /// Returns true and sets IsNewItem when the effective date lies within the last
        /// WhatsNewWindow days, or in the future. Without an effective date it returns false and
        /// leaves IsNewItem unset.
        /// </summary>
        private Boolean inNewDateRange(XmlNode feed, ECExperience exp)
        {
            String aString = readRSSItemValue(feed, "hpec:effectiveDate");
            Boolean rval = false;
            // If parsing fails and the exception is not rethrown, effective keeps this 2080
            // default, so the item is treated as new.
            DateTime effective = new DateTime(2080, 1, 1);  // If not given we are "new" - drop any detritus

            if (null != aString)
            {
                try
                {
                    effective = ECUtil.String2DateTime(aString);
                }
                catch (Exception e)
                {
                    Log.Error(String.Format("Filtering '{0}', invalid effectiveDate '{1}', Exception {2}", exp.Guid, aString, e));
                    remove(exp.Guid, false);
                    rval = false;
                    Boolean rethrow = Log.HandleException(e, typeof(ECData));
                    if (rethrow)
                    {
                        throw;
                    }
                }

                // Anything effective on or after the cutoff counts as new
                DateTime now = ECUtil.Now();
                // With a window of 30 days, the cutoff is 30 days ago. An item effective 10 days
                // ago (after the cutoff) is new; one effective 40 days ago is not.
                DateTime cutoff = now.AddDays(-1 * ECConstants.WhatsNewWindow);

                if (cutoff.CompareTo(effective) <= 0)
                {
                    rval = true;
                }

                // Stored on the experience here, and the callers then assign the same value to
                // IsNewItem again.
                exp.IsNewItem = rval;
            }

            return rval;
        }

        /// <summary>
        /// Appends the machine properties with a leading "&amp;" when the URL starts with the
        /// redirect host constant, ignoring case. Other URLs are returned unchanged.
        /// </summary>
        private String redirectionDecoration(String url)
        {
            if (url.StartsWith(ECConstants.HPRedirectHostURL, true, null ))
            {
                url += "&bd=" + brand + "&c=" + release + "&pf=" + gbu + "&cc=" + country + "&lang=" + language;
            }

            return url;
        }

        /// <summary>
        /// Returns the first action of the given kind, or null when there is none.
        /// </summary>
        private ECAction findAction(ObservableCollection<ECAction> actions, Int32 kind)
        {
            foreach (ECAction a in actions)
            {
                if (a.Kind == kind) return a;
            }

            return null;
        }

        /// <summary>
        /// Applies a feed item to each installed program named by its windowsUninstallKey elements.
        /// Each key that still qualifies on this machine is re-read from the registry, then given
        /// the feed's title, actions, dates, images and categories. The ARP actions that were saved
        /// are used as fallbacks.
        /// </summary>
        private void readRSSItem_Activity(XmlNode feed)
        {   // Experience was available on the system
            String guid = readRSSItemValue(feed, "guid");
            Collection<String> wuks = readRSSItemValues(feed, "hpswc:windowsUninstallKey");
            String val = null;
            Boolean missing = true;

            // The common criteria are checked once per item, before any key is read.
            if (!meetsCommonCriteria(feed, guid)) return;

            foreach (String wuk in wuks)
            {   // Update anything that's meaningfull
                // Activities come from ARP - They and their Cats live in the Orphanage along with anything else looking to be adopted
                // Read what you need individually
                ECExperience experience = readOneARP(wuk);

                // readOneARP returns null for keys that are absent or rejected, and those keys are
                // skipped.
                if (null != experience)
                {
                    // The experience leaves every category, the orphan one included. Surviving the
                    // filters below puts it back into the feed's categories; if a later return
                    // filters it, it stays out of all categories.
                    remove(wuk, false);  // Dup code find better place to unify, see below

                    val = readRSSItemValue(feed, "title");
                    if (null != val && val.Length != 0)
                    {   // This updates the title via ARP title untill we can fix the WI to capture the correct GUIDs
                        experience.Title = val;
                    }

                    // A date failure returns from the whole item, so keys listed after this one
                    // are not processed.
                    if (false == inDateRange(feed, experience)) return;

                    // An omit on this key also returns from the whole item, not only for this key.
                    if (true == checkIfWUKOmitAttribute(feed, wuk))
                    {
                        Log.Debug(String.Format("Filtering program:'{0}' with guid: '{1}' because of omit flag for wuk: {2}", experience.Title, guid, wuk));
                        return;
                    }

                    // Need to save the buttons to persist across multiple WUKs, i.e. on Nero, only the first update was showing (this allows all of them to show)
                    ObservableCollection<ECAction> savedActions = new ObservableCollection<ECAction>();
                    // The ARP actions are copied before they are cleared, so that a link, launch,
                    // install, modify, uninstall or media action can fall back to the registry
                    // version when the feed supplies none.
                    foreach (ECAction oa in experience.Actions)
                    {
                        savedActions.Add(oa);
                    }

                    experience.ClearActions();

                    // Enable any non-validating actions 
                    // Get a "visiting link" for this
                    XmlNode bestlink = readRSSItemBestLink(feed);
                    String linkurl = "";
                    ECAction linkaction = null;
                    // The chosen link is used unless its omit attribute is set to something other
                    // than empty or "false". With no link at all, the saved ARP help link is
                    // reused.
                    if (null != bestlink)
                    {
                        val = bestlink.InnerText;
                        String buttontext = readRSSItemBestLinkButtonText(feed, bestlink);
                        String omit = readRSSItemAttribValue(bestlink, "omit");
                        linkurl = redirectionDecoration(val);
                        if (omit == null || omit.Equals("") || omit.ToLower().Equals("false"))
                        {
                            linkaction = new ECAction(buttontext, linkurl, ECAction.HelpURL);
                            experience.Add(linkaction);
                        }
                    }
                    else
                    {
                        linkaction = findAction(savedActions, ECAction.HelpURL);
                        if (null != linkaction)
                        {
                            experience.Add(linkaction);
                            linkurl = linkaction.Parameter;
                        }
                    }

                    // Don't enable any validating ones
                    String launch = setBestValidCommandFromRSS(feed, "hpswc:launch", ECAction.Launch, experience, savedActions);
                    String install = null;
                    // As with offered programs, install is considered only when no launch command
                    // qualified.
                    if (null == launch)
                    {
                        install = setBestValidCommandFromRSS(feed, "hpswc:install", ECAction.Install, experience, savedActions);
                    }

                    String localBehavior = readRSSItemValue(feed, "hpswc:localCmdBehavior");
                    if (localBehavior != null)
                    {
                        switch (localBehavior)
                        {
                            case "requireValidLaunch":
                                if (launch == null)
                                {
                                    Log.Debug(String.Format("Filtering program:'{0}' with guid: '{1}' because no valid launch command found when one is required.", experience.Title, guid));
                                    return;  // next please sir
                                }
                                else
                                {
                                    // All is well
                                }
                                break;
                            // When a launch is valid, only the saved ARP help link is removed; a
                            // link from the feed remains. Without a launch and without any link
                            // the item is dropped.
                            case "linkOnInvalidLaunch":
                                // we should just go ahead and return the item because we have link
                                if (launch == null && linkaction == null)
                                {
                                    // if neither link or launch cmd found, don't return this item
                                    Log.Debug(String.Format("Filtering item:'{0}' with guid: '{1}' because no valid link or launch command found when either is required.", experience.Title, guid));
                                    return;
                                }
                                else if (launch != null)
                                {
                                    // A valid launch is there, remove the saved link action
                                    ECAction savedlink = findAction(savedActions, ECAction.HelpURL);
                                    if (null != savedlink)
                                    {
                                        experience.Remove(savedlink);
                                    }
                                }
                                break;
                            case "installOnInvalidLaunch":
                                if (install == null && launch == null)
                                {
                                    // if neither install or launch cmd found, don't return this item
                                    Log.Debug(String.Format("Filtering item:'{0}' with guid: '{1}' because no valid install or launch command found, where one of them is required.", experience.Title, guid));
                                    return;
                                }
                                break;
                            case "suppressOnValidLaunch":
                                // if a valid launch command is found, stop the processing of this item
                                if (launch != null)
                                {
                                    Log.Debug(String.Format("Filtering item:'{0}' with guid: '{1}' because a valid launch command found when no valid executable is required. Cmd: '{2}'", experience.Title, guid, launch.ToString()));
                                    return;
                                }
                                break;
                            default:
                                Log.Debug("Found unhandled localCmdBehavior: " + localBehavior);
                                break;
                        }
                    }

                    // The modify and uninstall commands from the feed replace the ARP ones when
                    // valid. The saved ones are kept as fallbacks, unless the feed explicitly
                    // omitted that command.
                    setBestValidCommandFromRSS(feed, "hpswc:modify", ECAction.RemoteMaint, experience, savedActions);
                    setBestValidCommandFromRSS(feed, "hpswc:uninstall", ECAction.Uninstall, experience, savedActions);

                    // Need right part, before description modified and while rank is available
                    val = readRSSItemValue(feed, "hpec:ranking");
                    if (null != val && val.Length != 0)
                    {
                        experience.Ranking = Int32.Parse(val);
                    }

                    val = readRSSItemValue(feed, "description");
                    if (null != val && val.Length != 0)
                    {
                        experience.Description = val;
                    }

                    val = readRSSItemAttribValue(feed, "hpec:icon", new string[] { "url", "href" });
                    if (null != val && val.Length != 0)
                    {
                        experience.IconUrl = val;
                    }
                    else // trying <enclosure
                    {
                        val = readRSSItemAttribValue(feed, "enclosure", new string[] { "url" });
                        if (null != val && val.Length != 0)
                        {
                            experience.IconUrl = val;
                        }
                    }

                    // Moved here so ranking is set up prior to iconurl for mediaurl settings dependency (below)
                    experience.IsNewItem = inNewDateRange(feed, experience);
                    // New items get the same 2000 ranking boost as offered programs.
                    if (experience.IsNewItem)
                    {
                        experience.Ranking = experience.Ranking + 2000;
                    }

                    val = readRSSItemAttribValue(feed, "hpec:banner", new string[] { "url", "href" });
                    if (null != val && val.Length != 0)
                    {
                        experience.ImageUrl = val;
                        experience.ImageAltText = readRSSItemValue(feed, "hpec:banner");
                        experience.ImageMime = readRSSItemAttribValue(feed, "hpec:banner", "type");
                        Int32 temp = 0;
                        Int32.TryParse(readRSSItemAttribValue(feed, "hpec:banner", "height"), out temp);
                        experience.ImageHeight = temp;
                        temp = 0;
                        Int32.TryParse(readRSSItemAttribValue(feed, "hpec:banner", "width"), out temp);
                        experience.ImageWidth = temp;
                    }

                    // Now drop the media action in. After launch, install or other commands plus the link
                    val = readRSSItemAttribValue(feed, "hpec:media", new string[] { "url", "href" });
                    String mediaurl = "";
                    // A media element without an omit value adds its action. Without a media
                    // element, the saved ARP media action, if any, is reused.
                    if (null != val)
                    {
                        String buttontext = readRSSItemAttribValue(feed, "hpec:media", "button");
                        String omit = readRSSItemAttribValue(feed, "hpec:media", "omit");
                        String type = readRSSItemAttribValue(feed, "hpec:media", "type");
                        mediaurl = val;
                        if (omit == null || omit.Equals("") || omit.ToLower().Equals("false"))
                        {
                            experience.Add(new ECAction(buttontext, val, ECAction.MediaURL, type));
                        }
                    }
                    else
                    {
                        ECAction oldone = findAction(savedActions, ECAction.MediaURL);
                        if (null != oldone)
                        {
                            experience.Add(oldone);
                        }
                    }

                    // Without any action the experience stays removed from every category.
                    if (experience.Actions.Count < 1)
                    {
                        // Flunked due to the launch/install actions must be valid experience.add() calls
                        Log.Debug(String.Format("Filtering item:'{0}' with guid: '{1}' because no action  command found that can be validated, link nor program", experience.Title, guid));
                        return;
                    }
                    else
                    {   // Good to go

                        // PreviewDescription
                        if (ECUtil.getPreviewDescription())
                        {
                            String navinfo = "";

                            // Order here must be same as that in readRSSItem_InstalledProgram
                            navinfo += "WUK: " + experience.Guid;
                            navinfo += "\nGUID: " + guid;
                            navinfo += "\nRANK: " + experience.Ranking;
                            navinfo += "\nFEED: " + currenturl;
                            if (linkurl.Length != 0) navinfo += "\nLINK: " + linkurl;
                            if (experience.IconUrl != null && experience.IconUrl.Length != 0) navinfo += "\nICON: " + experience.IconUrl;
                            if (mediaurl.Length != 0) navinfo += "\nMEDIA: " + mediaurl;
                            if (launch != null && launch.Length != 0) navinfo += "\nLAUNCH: " + launch;

                            String sourceurl = "";
                            val = readRSSItemAttribValue(feed, "source", new string[] { "url" });
                            if (null != val && val.Length != 0)
                            {
                                sourceurl = val;
                                navinfo += "\nSRCURL: " + sourceurl;
                            }

                            // Now update description
                            experience.Description = experience.Description + "\n\n" + navinfo;
                            navinfo = navinfo.Replace("\n", "^");
                            // Now update log
                            Log.Debug(String.Format("Preview Offer ^'{0}'^{1}", experience.Title, navinfo));
                        }

                        // The activity joins the feed's categories, which are created hidden when
                        // they are missing.
                        String categories = readRSSItemCSV(feed, "category");
                        foreach (String cat in categories.Split(ECConstants.DelimeterSplit)) // new cats on RSS
                        {
                            ECCategory parentcat = find(cat);
                            if (null == parentcat)
                            {
                                parentcat = new ECCategory(cat);
                                AddHidden(parentcat);
                            }
                            if (false == parentcat.Contains(experience))
                                parentcat.Add(experience);
                            experience.AddCatReference(parentcat);
                        }

                        // Sort out undated the new dates later
                        if (experience.Effective.ToBinary() != 0 && !experience.IsNewItem && !nonNewDatedItems.ContainsValue(experience))
                        {
                            DateTime t = experience.Effective;
                            Random r = new Random();
                            int count = 20;
                            while (nonNewDatedItems.ContainsKey(t) && count > 0)
                            {
                                t = t.AddSeconds(r.Next(50));
                                count--;
                            }
                            if (count > 0)
                            {
                                nonNewDatedItems.Add(t, experience);
                            }
                        }

                        // Set once any key yields a kept experience, so the log line below is
                        // written only when no key did.
                        missing = false;
                    }
                }
            }

            // Drop it, it needs at least one wuk
            if (missing)
            {
                // Only logged. Nothing is removed at this point.
                Log.Debug(String.Format("Filtering '{0}' because of missing uninstall key(s)", guid));
            }
        }

        //  This looks weird.  Each step will set up an action collection.  The steps are ordered so that each one overrides the previous one (i.e. IF it is valid to do so).
        //  At the end one of them, if added, will have really overridden the previous one, and been validated - and only one element will be persisted into the
        //     Experience.
        private String setBestValidCommandFromRSS(XmlNode feed, String actionElementName, Int32 actionCode, ECExperience exp, ObservableCollection<ECAction> arpButtons)
        {
            // Adds at most one action of actionCode, taken from the first element of
            // actionElementName that is not omitted, suits this OS's word size and is launchable.
            // It returns that command. Otherwise, unless an element was explicitly omitted, it
            // reuses the saved ARP action of the same kind. It returns null when nothing is added.
            String val = null;
            Boolean didOmitElement = false;

            // The element name is resolved through Nsmgr, so it must use a prefix registered by
            // readXML for this document.
            XmlNodeList launchNodes = feed.SelectNodes(actionElementName, Nsmgr);

            foreach (XmlNode node in launchNodes)
            {
                val = node.InnerText;

                String omit = readRSSItemAttribValue(node, "omit");

                // Only omit="true" (any case) counts as omitted. Any other value, or no omit
                // attribute, lets the element through.
                if (omit == null || omit.Equals("") || !omit.ToLower().Equals("true"))
                {
                    // Support for restricting "osbit" controls ("X-Logo" being provided by index.html in legacy SWGs)
                    String bitpref = readRSSItemAttribValue(node, "osbit");
                    if ((bitpref != null) && (bitpref.Length > 0))
                    {
                        // An osbit of "64" is skipped on a 32-bit OS and "32" on a 64-bit OS. Any
                        // other value places no restriction.
                        if (bitpref == "64" && !isCurrentOS64Bit || bitpref == "32" && isCurrentOS64Bit)
                        {
                            Log.Debug(String.Format("Command '{0}' not meant for OS bit size in '{1}'", val, exp.Guid));
                            val = null;
                            continue;
                        }
                    }

                    // ULUtilities.IsLaunchable decides whether the command can be run on this
                    // machine. Rejected commands set val back to null, so the next element gets a
                    // turn.
                    Boolean launchable = ULUtilities.IsLaunchable(val);
                    if (!launchable)
                    {
                        Log.Debug(String.Format("Command '{0}' not launchable for '{1}'", val, exp.Guid));
                        val = null;
                        continue;
                    }
                    else
                    {
                        // Rule found, add it and break out of this loop
                        String buttontext = readRSSItemAttribValue(node, "button");
                        // Clearing IconHint makes findARPBitmap take the icon from this command
                        // rather than from the ARP cached name.
                        exp.IconHint = null;
                        exp.Add(new ECAction(buttontext, val, actionCode));
                        break;
                    }
                }
                else
                {   // Legacy SWG control (administration of "Install/Launch")
                    Log.Debug(String.Format("Command '{0}' was to marked to omit for '{1}'", val, exp.Guid));
                    didOmitElement = true;
                    val = null;
                    continue;
                }
            }

            // Always do arpbuttons this way, so they are FIRST, and FIRST ENABLED, and thus the fall back to this rule supercedes all!
            if (!didOmitElement && val == null && arpButtons != null)
            {
                // Having an omitted element blocks this fallback, so a feed can suppress an ARP
                // action by marking its element omit. The returned text is the action's ToString.
                ECAction oldone = findAction(arpButtons, actionCode);
                if (null != oldone)
                {
                    exp.Add(oldone);
                    val = oldone.ToString();
                }
            }

            return val;
        }

        /// <summary>
        /// Creates or updates a category from an item. Items from a domain that is not EC are
        /// ignored, and categories that fail the criteria or have expired are left with Keeper
        /// false, so cleanup drops them.
        /// </summary>
        private void readRSSItem_Category(XmlNode feed)
        {
            String name = null;
            String catname = readRSSItemValue(feed, "category");

            String domain = readRSSItemAttribValue(feed, "category", "domain");

            // A domain that is given and does not contain "ec" skips the item. "ec-main" passes;
            // "news" is skipped; an empty or missing domain passes.
            if (domain != null && domain != "" && !domain.Contains("ec"))
            {
                Log.Debug(String.Format("Filtering category '{0}' for non-EC domain '{1}'", catname, domain));
                return;
            }

            // The category is created before the criteria check, so a filtered category briefly
            // exists as a non-keeper until cleanupShowHide removes it.
            ECCategory category = find(catname);
            if (null == category)
            {
                category = new ECCategory(catname);
                AddHidden(category);
            }

            if (!meetsCommonCriteria(feed, category.Id)) return;

            String anotherString = readRSSItemValue(feed, "hpec:expireDate");
            // Without an expiry element, the 2100 default keeps the category from expiring.
            DateTime expires = new DateTime(2100, 1, 1);

            if (null != anotherString)
            {

                try
                {
                    expires = ECUtil.String2DateTime(anotherString);
                }
                catch (Exception e)
                {
                    Log.Error(String.Format("Filtering '{0}', invalid expireDate '{1}', Exception {2}", category.Id, anotherString, e));
                    Boolean rethrow = Log.HandleException(e, typeof(ECData));
                    if (rethrow)
                    {
                        throw;
                    }
                    return;
                }
                // A future expiry makes the next pass run when the category expires.
                adjustNextUpdate(expires);

                if (ECUtil.Now().CompareTo(expires) > 0)
                {
                    Log.Debug(String.Format("Filtering '{0}', after expireDate '{1}'", category.Id, anotherString));
                    return;
                }
            }
            // The orphan category is marked a keeper only in orphan preview mode. Otherwise it
            // stays a non-keeper, and cleanup drops it at the end of the pass.
            if (catname == ECConstants.OrphanCategoryID && !ECUtil.getPreviewOrphans())
            {
                category.Keeper = false;
            }
            else
            {
                category.Keeper = true;
            }

            // Records the feed that last defined this category.
            category.Feed = currenturl;

            name = readRSSItemValue(feed, "title");
            if (null != name && name.Length != 0)
            {
                category.Title = name;
            }

            name = readRSSItemValue(feed, "description");
            if (null != name && name.Length != 0)
            {
                category.Description = name;
            }

            name = readRSSItemAttribValue(feed, new string[] { "hpec:icon" }, new string[] { "url", "href" });
            if (null != name && name.Length != 0)
            {
                category.IconUrl = name;
            }

            // An enclosure url takes over the icon
            name = readRSSItemAttribValue(feed, "enclosure", new string[] { "url" });
            if (null != name && name.Length != 0)
            {
                category.IconUrl = name;
            }

            name = readRSSItemValue(feed, "hpec:ranking");
            if (null != name && name.Length != 0)
            {
                // A ranking that is not an integer throws. The item is then skipped in
                // readRSSChannel, after the earlier fields have already been applied.
                category.Ranking = Int32.Parse(name);
            }
        }

        /// <summary>
        /// Adds a feed to rssFeedCandidates, keyed by the lowercased isRegFeedEntry text and
        /// pointing at the item's best link. Most useful while the master listing is read in
        /// selectAndQueueFeedURIs, where the candidates are turned into the feed list for the pass.
        /// </summary>
        private void readRSSItem_FeedEntry(XmlNode feed)
        {
            String guid = readRSSItemValue(feed, "guid");

            if (!meetsCommonCriteria(feed, guid)) return;

            // The feed id
            String isEnabled = readRSSItemValue(feed, "hpec:isRegFeedEntry").ToLower();

            // The best link has already had its placeholders substituted, so the URL stored here
            // is final.
            XmlNode bestlink = readRSSItemBestLink(feed);
            String linkurl = null;
            if (bestlink != null)
            {
                linkurl = bestlink.InnerText;
            }

            // Both an id and a link are required.
            if (isEnabled == null || isEnabled.Length < 1 || linkurl == null)
            {
                Log.Error(String.Format("Filtering feed URL '{0}', because missing id or url", guid));
                return;
            }

            String anotherString = readRSSItemValue(feed, "hpec:expireDate");
            DateTime expires = new DateTime(2100, 1, 1);

            if (null != anotherString)
            {
                try
                {
                    expires = ECUtil.String2DateTime(anotherString);
                }
                catch (Exception e)
                {
                    Log.Error(String.Format("Filtering '{0}', invalid expireDate '{1}', Exception {2}", isEnabled, anotherString, e));
                    Boolean rethrow = Log.HandleException(e, typeof(ECData));
                    if (rethrow)
                    {
                        throw;
                    }
                    return;
                }

                if (ECUtil.Now().CompareTo(expires) > 0)
                {
                    Log.Debug(String.Format("Filtering '{0}', after expireDate '{1}'", isEnabled, anotherString));
                    return;
                }
            }

            try
            {
                // Handling duplicates in this file's processing - the later entry wins.
                if (rssFeedCandidates.ContainsKey(isEnabled))
                {
                    Log.Debug(String.Format("Found a duplicate feedID: '{0}', with value ,'{1}',. Replacing it with '{2}'",
                    isEnabled, rssFeedCandidates.GetByIndex(rssFeedCandidates.IndexOfKey(isEnabled)), linkurl));
                    // A later entry with the same id replaces the earlier one, so within a
                    // document the last occurrence wins.
                    rssFeedCandidates.Remove(isEnabled);
                }
                // Any exception from the list is passed to Log.HandleException and not rethrown.
                rssFeedCandidates.Add(isEnabled, linkurl);
            }
            catch (Exception e)
            {
                Log.HandleException(e, "");
            }
        }

        /// <summary>
        /// The first filter that excludes the item returns false. Language, gbu and country are
        /// checked first, then the software filter, then the remaining offer lists, and then the
        /// allbut lists.
        /// </summary>
        private Boolean meetsCommonCriteria(XmlNode feed, String debuginfo)
        {
            // The actual filters
            if (excludeOnCSV(feed, new String[] { "hpec:lang" }, language, debuginfo)) return false;
            if (excludeOnCSV(feed, new String[] { "hpec:offer-gbu" }, gbu, debuginfo)) return false;
            if (excludeOnCSV(feed, new String[] { "hpec:cc" }, country, debuginfo)) return false;
            // software filter
            String swfilter = readRSSItemXml(feed, "hpswc:swFilters");
            if (swfilter != null)
            {
                // ECUtil.SriniFilter receives the inner XML of the swFilters element. A false
                // result filters the item.
                Boolean result = ECUtil.SriniFilter(swfilter);
                if (!result)
                {
                    Log.Debug(String.Format("Filtering '{0}'; software filter returned false", debuginfo));
                    return false;
                }

            }
            if (excludeOnCSV(feed, new String[] { "hpec:offer-model" }, model, debuginfo)) return false;
            if (excludeOnCSV(feed, new String[] { "hpec:offer-brand" }, brand, debuginfo)) return false;
            if (excludeOnCSV(feed, new String[] { "hpec:offer-retailer" }, retailer, debuginfo)) return false;
            if (excludeOnCSV(feed, new String[] { "hpec:offer-release" }, release, debuginfo)) return false;
            if (excludeOnCSV(feed, new String[] { "hpec:offer-version" }, version, debuginfo)) return false;
            if (excludeOnCSV(feed, new String[] { "hpec:offer-prodnumber" }, prodnumber, debuginfo)) return false;

            // The allbut lists exclude the machines they name, unlike the offer lists, which admit
            // only the machines they name.
            if (excludeOnAllBut(feed, new String[] { "hpec:allbut-cc" }, country, debuginfo)) return false;
            if (excludeOnAllBut(feed, new String[] { "hpec:allbut-version" }, version, debuginfo)) return false;
            if (excludeOnAllBut(feed, new String[] { "hpec:allbut-brand" }, brand, debuginfo)) return false;
            if (excludeOnAllBut(feed, new String[] { "hpec:allbut-retailer" }, retailer, debuginfo)) return false;
            if (excludeOnAllBut(feed, new String[] { "hpec:allbut-release" }, release, debuginfo)) return false;
            if (excludeOnAllBut(feed, new String[] { "hpec:allbut-model" }, model, debuginfo)) return false;
            // Compared against the fixed ECConstants.DefaultTouchpoint value rather than a machine
            // property.
            if (excludeOnAllBut(feed, new String[] { "hpec:allbut-tpoint" }, ECConstants.DefaultTouchpoint, debuginfo)) return false;

            return true;
        }

        private delegate void show_delegate(String id);
        /// <summary>
        /// Moves the first hidden category with this id into its sorted place among the shown
        /// categories, removes the id from the persisted hidden list, and saves. Unknown ids do
        /// nothing.
        /// </summary>
        public void show(String id)
        {
            if ( !CheckAccess() )
            {
                Dispatcher.Invoke( DispatcherPriority.Background, new show_delegate( show ), id );
                return;
            }
            foreach (ECCategory c in hidden_Categories)
            {
                if (c.Id.Equals(id))
                {
                    hidden_Categories.Remove(c);
                    shown_Categories.Insert(findspot(shown_Categories, c), c);
                    if (null != internalData)
                    {
                        internalData.removeHiddenCategory(c.Id);
                    }
                    saveInternalData();
                    // Leaving the loop right after the move is needed, because hidden_Categories
                    // was changed while it was being enumerated.
                    break;
                }
            }
        }

        private delegate void hide_delegate(String id);
        /// <summary>
        /// Moves a shown category to its sorted place among the hidden ones, provided it is
        /// hideable or empty. Unhideable categories with content stay shown.
        /// </summary>
        public void hide(String id)
        {
            if ( !CheckAccess() )
            {
                Dispatcher.Invoke( DispatcherPriority.Background, new hide_delegate( hide ), id );
                return;
            }
            foreach (ECCategory c in shown_Categories)
            {   // We have some categories that we cannot hideable, mostly data management odds and ends.
                // An unhideable category can still be hidden while it is empty, which is how
                // cleanupShowHide_HideEmpty hides an empty what's-new category.
                if (c.Id.Equals(id) && (!c.Unhideable || 0 == c.Count))
                {
                    shown_Categories.Remove(c);
                    hidden_Categories.Insert(findspot(hidden_Categories, c), c);
                    // Only save it if it was sucessful, presumably from an explicit user request
                    if (0 != c.Count)
                    {
                        // Only a non-empty category is recorded as user-hidden. Hiding an empty
                        // one is an automatic step and leaves no record, so the category can come
                        // back once it has content.
                        if (null != internalData)
                        {
                            internalData.addHiddenCategory(c.Id);
                        }
                        saveInternalData();
                    }
                    break;
                }
            }
        }

        // Find a category by id
        private delegate ECCategory find_delegate(String id);
        /// <summary>
        /// Looks in shown and then hidden categories without stopping early, so the last match
        /// wins; a hidden category shares an id with a shown one is returned instead of the shown
        /// one. It returns null when the id is absent.
        /// </summary>
        public ECCategory find(String id)
        {
            ECCategory target = null;
            if ( !CheckAccess() )
            {
                target = Dispatcher.Invoke( DispatcherPriority.Background, new find_delegate( find ), id ) as ECCategory;
                return target;
            }
            foreach (ECCategory c in shown_Categories)
            {
                if (c.Id.Equals(id))
                {
                    target = c;
                }
            }

            foreach (ECCategory c in hidden_Categories)
            {
                if (c.Id.Equals(id))
                {
                    target = c;
                }
            }
            return target;
        }

        // Find an experience by guid
        private delegate ECExperience findguid_delegate(String guid);
        /// <summary>
        /// Same last-match rule as find, using each category's Find by guid. It returns null when
        /// no category holds the guid.
        /// </summary>
        public ECExperience findguid(String guid)
        {
            ECExperience target = null;
            if ( !CheckAccess() )
            {
                target = Dispatcher.Invoke( DispatcherPriority.Background, new findguid_delegate( findguid ), guid ) as ECExperience;
                return target;
            }
            foreach (ECCategory c in shown_Categories)
            {
                ECExperience holder = c.Find(guid);
                if (holder != null)
                {
                    target = holder;
                }
            }

            foreach (ECCategory c in hidden_Categories)
            {
                ECExperience holder = c.Find(guid);
                if (holder != null)
                {
                    target = holder;
                }
            }
            return target;
        }

        // Remove an experience by guid (use when not applies any more)
        private delegate void remove_delegate(String guid, Boolean updateExclude);
        /// <summary>
        /// Removes the experience from every category. Shown categories that become empty and are
        /// hideable are hidden afterwards. With updateExclude, the guid is also added to the
        /// persisted exclusion list, which readArpHelper and readRSSItem_InstalledProgram check
        /// before building an experience.
        /// </summary>
        public void remove(String guid, Boolean updateExclude)
        {
            if ( !CheckAccess() )
            {
                Dispatcher.Invoke( DispatcherPriority.Background, new remove_delegate( remove ), guid, updateExclude );
                return;
            }

            // Ids are buffered because hide changes shown_Categories, the collection the loop
            // enumerates. The local name shadows the hide method, hence this.hide below.
            Collection<String> hide = new Collection<String>();
            foreach (ECCategory c in shown_Categories)
            {
                ECExperience e = c.Find(guid);
                if (e != null)
                {
                    c.Remove(e);
                    if (0 == c.Count && !c.Unhideable)
                    {   // Principal use of this is to get rid of auto-hide=0 empties that should have not been there in the first place
                        Log.Debug(String.Format("Hiding category '{0}', exclusion leaves empty category", c.Id));

                        hide.Add(c.Id);
                    }
                }
            }

            //  Need buffer since we modify one collection in the loop above, moving ids into this other bin.
            foreach (String id in hide)
            {
                this.hide(id);
            }

            foreach (ECCategory c in hidden_Categories)
            {
                ECExperience e = c.Find(guid);
                if (e != null)
                {
                    c.Remove(e);
                }
            }

            if (updateExclude)
            {
                if (null != internalData)
                {
                    internalData.addExcludedExperience(guid);
                }
                saveInternalData();
            }
        }

        public delegate void log_delegate(String s);
        private static void ValidationCallback(object sender, ValidationEventArgs args)
        { }

        // Experimental idea to see errors on the console
        public void visuallog(String s)
        {
        }

        // Beyond this point are routines to support managing the internal data (local to ECData only)

        private void loadInternalData()
        {
            // The parameterless persistence object supplies the stored data. newConfigFile is
            // taken from it before the first pass starts.
            ECInternalDataPersistence pm = new ECInternalDataPersistence();
            newConfigFile = pm.InternalData.NewConfigFile;
            internalData = pm.InternalData;
        }

        /// <summary>
        /// Constructing the persistence object with the data is the whole save step; nothing else
        /// is called. A fresh ECInternalData is created first if none was loaded.
        /// </summary>
        private void saveInternalData()
        {
            if (null == internalData)
            {
                internalData = new ECInternalData();
            }
            ECInternalDataPersistence pm = new ECInternalDataPersistence( internalData );
        }

        private delegate System.Windows.Media.ImageSource obtainImageDisplayIcon_delegate(String arg);
        /// <summary>
        /// Turns an icon location into a bitmap, or returns null. The location is either an
        /// existing file path, or a path followed by a comma and a number, or a delimited registry
        /// value; the file part goes to ECIconUtil.GetAssociatedFileIcon.
        /// </summary>
        private System.Windows.Media.ImageSource obtainImageDisplayIcon(String arg)
        {
            if (!CheckAccess())
            {
                return Dispatcher.Invoke( DispatcherPriority.Background, new obtainImageDisplayIcon_delegate( obtainImageDisplayIcon ), arg ) as ImageSource;
            }
            System.Drawing.Icon icon = null;
            String[] parts = null;
            String filepart = null;
            Regex commaintindex = new Regex(",[0-9]+$");

            // Reject anything with invalid path characters
            if (-1 != arg.IndexOfAny(Path.GetInvalidPathChars()))
            {
                return null;
            }

            // Example: "C:\app\a.exe" that exists is used whole. "C:\app\a.exe,0" does not exist
            // as written, but it matches the trailing comma-and-number pattern, so the text before
            // the comma is used.
            if (File.Exists(arg))
            {   // No commas, just path name 
                filepart = arg;
                parts = new String[1];
                parts[0] = arg;
            }
            else if (commaintindex.IsMatch(arg))
            {   // MSI writes commas-int suffix on icon tables
                // Split on ECConstants.CommaSplit, taking the first piece as the file.
                parts = arg.Split(ECConstants.CommaSplit);
                filepart = parts[0];
            }
            else
            {   // Registry writes int in fields-delimeted-by-comma ... so check for that (its a mess)
                parts = arg.Split(ECConstants.DelimeterSplit);
                filepart = parts[0];
            }

            Int32 index = 0;
            if (parts.Length > 1)
            {
                try
                {
                    if (!int.TryParse(parts[1], out index))
                    {
                        index = 0;
                    }
                }
                catch (Exception e)
                {
                    Boolean rethrow = Log.HandleException(e, typeof(ECData));
                    if (rethrow)
                    {
                        throw;
                    }
                }
            }

            if (null == icon)
            {
                try
                {
                    ECIconUtil iu = new ECIconUtil();
                    // A failure to get the icon is passed to Log.HandleException, and unless
                    // rethrown the method returns null.
                    icon = iu.GetAssociatedFileIcon( filepart );
                }
                catch (Exception e)
                {
                    Boolean rethrow = Log.HandleException(e, typeof(ECData));
                    if (rethrow)
                    {
                        throw;
                    }
                }
            }

            if(null!=icon)
            {
                // The icon is saved to a memory stream and decoded from it, giving an image that
                // WPF bindings can display.
                MemoryStream memorystream = new MemoryStream();
                icon.Save(memorystream);
                memorystream.Position = 0;
                BitmapImage ret = new BitmapImage();
                ret.BeginInit();
                ret.StreamSource = memorystream;
                ret.EndInit();
                return ret;
            }

            return null;
        }

        private delegate System.Windows.Media.ImageSource obtainImagePathIcon_delegate(String path);
        /// <summary>
        /// Splits a command line with ECUtil.tokenize and tries each piece in turn as an icon
        /// source, stopping at the first one that yields an image. Surrounding quotes are stripped,
        /// and empty pieces or pieces with invalid path characters are skipped.
        /// </summary>
        private System.Windows.Media.ImageSource obtainImagePathIcon(String path)
        {
            if ( !CheckAccess() )
            {
                return Dispatcher.Invoke( DispatcherPriority.Background, new obtainImagePathIcon_delegate( obtainImagePathIcon ), path ) as ImageSource;
            }
            System.Windows.Media.ImageSource icon = null;

            // Try each sub string until one succeeds in returning an icon
            String[] parts = ECUtil.tokenize(path);
            foreach (String arg in parts)
            {
                String ledor = arg.Trim();

                if (ledor.Length > 0)
                {
                    // Example: the piece "\"C:\Prog\x.exe\"" becomes C:\Prog\x.exe before the
                    // lookup.
                    if (ledor.StartsWith("\"") && ledor.EndsWith("\""))
                        ledor = ledor.Substring(1, ledor.Length - 2);

                    if (ledor.Length > 0)
                    {
                        if (-1 == ledor.IndexOfAny(Path.GetInvalidPathChars()))
                        {
                            icon = obtainImageDisplayIcon(ledor);
                            if (null != icon) break;  // Take the first one that works
                        }
                    }
                }
            }
            return icon;
        }

        /// <summary>
        /// Returns a stream for the feed URL. Remote URLs whose reload time has passed are
        /// downloaded and written to the cache. Local URLs, remote ones still within their TTL, and
        /// failed downloads fall back to the cached copy. When no cached copy exists, the URL's
        /// next reload is pushed out by setExponentialDelayForReload.
        /// </summary>
        private Stream getCachedStreamWithTTL(String uri_string)
        {
            if (uri_string == null || uri_string.Length <= 0) return null;

            // ECUtil.unescape adjusts the text before it is parsed as a Uri.
            uri_string = ECUtil.unescape(uri_string);  // Fixup for file://drive:/ kind of stuff

            try
            {
                Uri uri = new Uri(uri_string);

                // Only http and https are downloaded. Every other scheme goes straight to the
                // cache lookup below.
                if (uri.Scheme.Equals("http") || uri.Scheme.Equals("https"))
                {
                    DateTime ttl = internalData.getUrlReloadTime(uri_string);
                    // A reload time that is still in the future means the cached copy is fresh
                    // enough, and no request is made.
                    if (ECUtil.Now().CompareTo(ttl) > 0)
                    {
                        Log.Debug(String.Format("Forcing reload of '{0}' due to TTL", uri));

                        // HttpWebRequest.DefaultCachePolicy is process-wide, so this Reload policy
                        // also applies to later requests made elsewhere in the process.
                        HttpRequestCachePolicy cp = new HttpRequestCachePolicy(HttpRequestCacheLevel.Reload);
                        HttpWebRequest.DefaultCachePolicy = cp;

                        WebRequest request = WebRequest.Create(uri.OriginalString);
                        // Timeout:  Max Value, 60 definitely causes problems.  Cannot use Zero.
                        if (ECConstants.default_RemoteRSSFeedMsecTimeout != -1)
                        {
                            // A constant of -1 keeps the request's default timeout, 0 becomes an
                            // infinite timeout (-1), and any other value is used in milliseconds.
                            if (ECConstants.default_RemoteRSSFeedMsecTimeout != 0)
                            {
                                request.Timeout = ECConstants.default_RemoteRSSFeedMsecTimeout;
                            }
                            else
                            {
                                request.Timeout = -1;
                            }
                        }

                        WebResponse response = request.GetResponse();
                        Stream istream = response.GetResponseStream();
                        Log.Debug(String.Format("Retrieved from internet '{0}' ", uri_string));
                        // A successful download resets this URL's failure count, so the next
                        // failure backs off again from one hour.
                        internalData.clrUrlFailure(uri_string);

                        // ECUtil.putcache stores the downloaded data under the URL and returns the
                        // stream that is then parsed.
                        Stream ostream = ECUtil.putcache(uri_string, istream);
                        return ostream;
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including an invalid URI or a timeout, is logged, and the cached
                // copy is used instead.
                Log.Error("Exception while fetching with TTL: " + e);
            }

            // The cache is also consulted after a failed download. The backoff applies only when
            // nothing is cached.
            Stream cachedStream = ECUtil.getCachedStream(uri_string);
            if (cachedStream == null)
            {
                setExponentialDelayForReload(uri_string);
            }

            return cachedStream;
        }

        /// <summary>
        /// Delays the next reload by 2 raised to the number of earlier failures, in hours, capped
        /// at 32 hours. The count is read before it is incremented. With 0 earlier failures the
        /// delay is 1 hour, with 3 it is 8, and with 6 it is 64, which is capped at 32.
        /// </summary>
        private void setExponentialDelayForReload(String uri_string)
        {
            if (null != internalData)
            {   // Check if it is a little early to go out on the net again.
                // The shift happens before the count is incremented, so the first failure waits 1
                // hour.
                Int32 delay = (1 << internalData.getUrlFailures(uri_string));
                internalData.addUrlFailure("All");
                internalData.addUrlFailure(uri_string);
                // The cap keeps a URL that keeps failing from being retried more rarely than every
                // 32 hours.
                if (delay > 32)
                {
                    delay = 32;
                }
                DateTime ttl = ECUtil.Now() + new TimeSpan(delay, 0, 0);
                Log.Debug("Shifting reload to " + ECUtil.DateTime2String(ttl));
                internalData.addUrlReloadTime(uri_string, ttl);
                // forceNextUpdate is used so the next pass is scheduled at the backoff time even
                // when that is later than the current nextUpdate.
                forceNextUpdate(ttl);
            }
        }

        private delegate void setKeepers_delegate(Boolean value);
        /// <summary>
        /// Sets the Keeper flag of every category and every experience in both collections.
        /// readAllFeeds calls it with false at the start of a pass as the mark step.
        /// </summary>
        private void setKeepers(Boolean value)
        {
            if ( !CheckAccess() )
            {
                Dispatcher.Invoke( DispatcherPriority.Background, new setKeepers_delegate( setKeepers ), value );
                return;
            }
            foreach (ECCategory c in shown_Categories)
            {
                c.Keeper = value;
                foreach (ECExperience e in c.Experiences)
                {
                    e.Keeper = value;
                }
            }

            foreach (ECCategory c in hidden_Categories)
            {
                c.Keeper = value;
                foreach (ECExperience e in c.Experiences)
                {
                    e.Keeper = value;
                }
            }
        }

        #region global storage lock-safe functions
        /// <summary>
        /// Each of these helpers changes one bound collection on the dispatcher thread. From the
        /// worker thread they block in Dispatcher.Invoke until the change has been made.
        /// </summary>
        private delegate void AddShown_delegate( ECCategory cat );
        private void AddShown(ECCategory cat)
        {
            if ( !CheckAccess() )
            {
                Dispatcher.Invoke( DispatcherPriority.Background, new AddShown_delegate( AddShown ), cat );
                return;
            }
            shown_Categories.Add(cat);
        }

        private delegate void RemoveShown_delegate( ECCategory cat );
        private void RemoveShown(ECCategory cat)
        {
            if ( !CheckAccess() )
            {
                Dispatcher.Invoke( DispatcherPriority.Background, new RemoveShown_delegate( RemoveShown ), cat );
                return;
            }
            shown_Categories.Remove(cat);
        }

        private delegate void AddHidden_delegate( ECCategory cat );
        private void AddHidden(ECCategory cat)
        {
            if ( !CheckAccess() )
            {
                Dispatcher.Invoke( DispatcherPriority.Background, new AddHidden_delegate( AddHidden ), cat );
                return;
            }
            hidden_Categories.Add(cat);
        }

        private delegate void RemoveHidden_delegate( ECCategory cat );
        private void RemoveHidden(ECCategory cat)
        {
            if ( !CheckAccess() )
            {
                Dispatcher.Invoke( DispatcherPriority.Background, new RemoveHidden_delegate( RemoveHidden ), cat );
                return;
            }
            hidden_Categories.Remove(cat);
        }

        /// <summary>
        /// Attached to DownloadCompleted. It closes and disposes the stream that fed the image,
        /// clears StreamSource and detaches itself.
        /// </summary>
        private void DisposeStreamSource(object sender, EventArgs args)
        {
            BitmapImage bi = sender as BitmapImage;
            if (null != bi)
            {
                bi.BeginInit();
                bi.StreamSource.Close();
                bi.StreamSource.Dispose();
                bi.StreamSource = null;
                bi.DownloadCompleted -= DisposeStreamSourceEventHandler;
                bi.EndInit();
            }
        }

        private delegate BitmapImage bitmapimageFromUrlHelper_delegate(Stream s, String url);

        /// <summary>
        /// Decodes the stream into a BitmapImage on the dispatcher thread. It returns null for an
        /// empty stream, and also for a stream that fails to decode unless Log.HandleException asks
        /// for a rethrow.
        /// </summary>
        private BitmapImage bitmapimageFromUrlHelper(Stream s, String url)
        {
            if ( !singleton.CheckAccess() )
            {
                return Dispatcher.Invoke( DispatcherPriority.Background, new bitmapimageFromUrlHelper_delegate( bitmapimageFromUrlHelper ), s, url ) as BitmapImage;
            }
            // Created once, so that DisposeStreamSource can later remove the same delegate
            // instance that was attached.
            if (null == DisposeStreamSourceEventHandler)
            {
                DisposeStreamSourceEventHandler = new EventHandler(DisposeStreamSource);
            }

            BitmapImage b = null;
            try
            {
                b = new BitmapImage();
                // An empty stream yields null before decoding is attempted.
                if (0 == s.Length)
                    return null;
                b.BeginInit();
                // OnLoad makes the image read the whole stream during EndInit, so the image does
                // not depend on the stream afterwards.
                b.CacheOption = BitmapCacheOption.OnLoad;

                b.StreamSource = s;
                b.EndInit();
                // Only an image that is still downloading after EndInit gets the cleanup handler.
                if (b.IsDownloading)
                {
                    b.DownloadCompleted += DisposeStreamSourceEventHandler;
                }
            }
            catch ( Exception e )
            {
                Log.Error( String.Format( "Problem loading bitmap from '{0}':{1}", url, e ) );
                b = null;
                Boolean rethrow = Log.HandleException(e, typeof(ECData));
                if (rethrow)
                {
                    throw;
                }
            }

            return b;
        }

        /// <summary>
        /// Builds an image from the cached copy of url only; no download is made here. URLs ending
        /// in ".swf" return null, and so do missing or empty cached streams.
        /// </summary>
        public BitmapImage bitmapimageFromUrl(String url)
        {
            if (url.EndsWith(".swf")) return null;

            Stream s = ECUtil.getCachedStream(url);
            BitmapImage ret = null;
            if (null != s )
                if(0 != s.Length)
                    ret = bitmapimageFromUrlHelper(s, url);

            return ret;
        }
        #endregion
    }
}
