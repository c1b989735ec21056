/*
 * Models one feed item as a bindable object whose setters raise PropertyChanged only when the
 * value actually changes. Identity is the guid string alone: Equals, GetHashCode and ToString all
 * use it, while CompareTo orders by descending ranking and then by title. Setting IconUrl or
 * ImageUrl passes the new URL to ECPendingFetch together with a callback. That callback loads the
 * bitmap through ECData.singleton and then announces the bitmap property. Add, Remove and
 * ClearActions re-invoke themselves on ECData.singleton's dispatcher when called from another
 * thread, so the actions collection is only changed on that thread.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Security;
using System.Security.AccessControl;
using System.Windows.Media;
using System.Windows.Threading;

namespace DorreVan.EC.ECLibrary
{
    public class ECExperience : INotifyPropertyChanged, IComparable
    {
        public const int OPPORTUNITY = 0;
        public const int ACTIVITY = 1;
        private string guid, title, description, iconurl, iconhint, imageurl, imagealttext, imagemime, publisher, version;
        private ImageSource iconbitmap, imagebitmap;
        private int imageheight, imagewidth;
        private long size;
        private DateTime effective, expires;
        private int ranking, kind;
        private string feed; // this is only for caching, when part of cache, this will have reference to the origin RSS feed from which this is cached
        private bool keeper; // this is only for caching, if this is cached for user selections, no matter
        private bool isNewItem;
        private ObservableCollection<ECAction> actions;
        private ObservableCollection<ECCategory> specifiedCats;

        #region constructor, comparaters, event handlers

        /// <summary>
        /// The guid is stored as given and can never be changed later. A null guid makes Equals and
        /// GetHashCode throw a NullReferenceException.
        /// </summary>
        public ECExperience(string guid)
        {
            this.guid = guid;
            actions = new ObservableCollection<ECAction>();
            specifiedCats = new ObservableCollection<ECCategory>();
        }

        public override bool Equals(object obj)
        {
            // Requires the exact same runtime type, so an instance of a subclass never equals a
            // plain ECExperience, even with the same guid.
            if (obj == null || GetType() != obj.GetType()) return false;
            ECExperience e = (ECExperience) obj;
            
            return guid.Equals(e.guid);
        }

        public override int GetHashCode()
        {
            // Consistent with Equals, so two instances with the same guid fall into the same slot
            // in a hash set or dictionary.
            return guid.GetHashCode();
        }
        public override string ToString()
        {
            return guid;
        }

        /// <summary>
        /// Higher ranking sorts first: with this.ranking 2 and e.ranking 5 the result is 5 - 2 = 3,
        /// placing this after e. A null title sorts before any non-null title. Because of the "as"
        /// cast, passing anything other than an ECExperience leaves e null and throws on e.ranking.
        /// </summary>
        public int CompareTo(object obj)
        {
            ECExperience e = obj as ECExperience;
            if (ranking != e.ranking) return e.ranking - ranking;
            if (title == null && e.title == null) return 0;
            if (e.title == null) return 1;
            if (title == null) return -1;
            return title.CompareTo(e.title);
        }

        // property change notification event - handled whenever we make a change in public property of this class
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        #endregion
        
        #region properties

        public string Guid
        {
            get { return guid; }
        }

        public string Feed
        {
            get { return feed; }
            set
            {
                // Returning early on an equal value keeps change notifications from firing
                // repeatedly; the other setters follow the same pattern.
                if (value != feed)
                {
                    feed = value;
                    NotifyPropertyChanged("Feed");
                }
            }
        }

        public string Title
        {
            get { return title; }
            set
            {
                if (value != title)
                {
                    title = value;
                    NotifyPropertyChanged("Title");
                }
            }
        }

        public int Kind
        {
            get { return kind; }
            set
            {
                if (value != kind)
                {
                    kind = value;
                    NotifyPropertyChanged("Kind");
                }
            }
        }

        public string Description
        {
            get { return description; }
            set
            {
                if (value != description)
                {
                    description = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        public string IconUrl
        {
            get { return iconurl; }
            set
            {
                if (value != iconurl)
                {
                    iconurl = value;
                    NotifyPropertyChanged("IconUrl");
                    // Passes the new URL and IconBitmapFromUrl, as a callback taking a URL string,
                    // to ECPendingFetch; the instance is not stored on this object.
                    ECPendingFetch pf = new ECPendingFetch(value, IconBitmapFromUrl);
                }
            }
        }
        /// <summary>
        /// Writes the field directly instead of going through the IconBitmap setter, so
        /// PropertyChanged("IconBitmap") fires even if the loaded image is the same reference as
        /// before.
        /// </summary>
        public void IconBitmapFromUrl(string url)
        {
            iconbitmap = ECData.singleton.bitmapimageFromUrl(url);
            NotifyPropertyChanged("IconBitmap");
        }
        
        public ImageSource IconBitmap
        {
            get { return iconbitmap; }
            set
            {
                if (value != iconbitmap)
                {
                    iconbitmap = value;
                    NotifyPropertyChanged("IconBitmap");
                }
            }
        }

        public string IconHint
        {
            get { return iconhint; }
            set
            {
                if (value != iconhint)
                {
                    iconhint = value;
                }
            }
        }

        public string ImageUrl
        {
            get { return imageurl; }
            set
            {
                if (value != imageurl)
                {
                    imageurl = value;
                    NotifyPropertyChanged("ImageUrl");
                    // Same hand-off as in IconUrl, here with ImageBitmapFromUrl as the callback.
                    ECPendingFetch pf = new ECPendingFetch(value, ImageBitmapFromUrl);
                }
            }
        }        
        /// <summary>
        /// Like IconBitmapFromUrl, this bypasses the setter's equality check and always raises
        /// ImageBitmap.
        /// </summary>
        public void ImageBitmapFromUrl(string url)
        {
            imagebitmap = ECData.singleton.bitmapimageFromUrl(url);
            NotifyPropertyChanged("ImageBitmap");
        }
        public ImageSource ImageBitmap
        {
            get { return imagebitmap; }
            set
            {
                if (value != imagebitmap)
                {
                    imagebitmap = value;
                    NotifyPropertyChanged("ImageBitmap");
                }
            }
        }

        public string ImageAltText
        {
            get { return imagealttext; }
            set
            {
                if (value != imagealttext)
                {
                    imagealttext = value;
                    NotifyPropertyChanged("ImageAltText");
                }
            }
        }

        public string ImageMime
        {
            get { return imagemime; }
            set
            {
                if (value != imagemime)
                {
                    imagemime = value;
                    NotifyPropertyChanged("ImageMime");
                }
            }
        }

        public int ImageHeight
        {
            get { return imageheight; }
            set
            {
                if (value != imageheight)
                {
                    imageheight = value;
                    NotifyPropertyChanged("ImageHeight");
                }
            }
        }

        public int ImageWidth
        {
            get { return imagewidth; }
            set
            {
                if (value != imagewidth)
                {
                    imagewidth = value;
                    NotifyPropertyChanged("ImageWidth");
                }
            }
        }

        public string Publisher
        {
            get { return publisher; }
            set
            {
                if (value != publisher)
                {
                    publisher = value;
                    NotifyPropertyChanged("Publisher");
                }
            }
        }

        public string Version
        {
            get { return version; }
            set
            {
                if (value != version)
                {
                    version = value;
                    NotifyPropertyChanged("Version");
                }
            }
        }

        public long Size
        {
            get { return size; }
            set
            {
                if (value != size)
                {
                    size = value;
                    NotifyPropertyChanged("Size");
                }
            }
        }

        /// <summary>
        /// Until assigned, Effective and Expires hold default(DateTime), which is
        /// DateTime.MinValue.
        /// </summary>
        public DateTime Effective
        {
            get { return effective; }
            set
            {
                if (value != effective)
                {
                    effective = value;
                    NotifyPropertyChanged("Effective");
                }
            }
        }

        public DateTime Expires
        {
            get { return expires; }
            set
            {
                if (value != expires)
                {
                    expires = value;
                    NotifyPropertyChanged("Expires");
                }
            }
        }

        public int Ranking
        {
            get { return ranking; }
            set
            {
                if (value != ranking)
                {
                    ranking = value;
                    NotifyPropertyChanged("Ranking");
                }        
            }
        }

        /// <summary>
        ///     Observable collection of experience action
        /// </summary>
        public ObservableCollection<ECAction> Actions
        {
            get { return actions; }
            set
            {
                if (value != actions)
                {
                    // Swaps in a different collection object. Add only sets Parent on actions it
                    // appends itself, not on the items of a collection assigned here.
                    actions = value;
                    NotifyPropertyChanged("Actions");
                }
            }
        }

        public ObservableCollection<ECCategory> SpecifiedCats
        {
            get { return specifiedCats; }
            set
            {
                if (value != specifiedCats)
                {
                    specifiedCats = value;
                    NotifyPropertyChanged("SpecifiedCats");
                }
            }
        }

        public bool Keeper
        {
            get { return keeper; }
            set
            {
                if (value != keeper)
                {
                    keeper = value;
                    NotifyPropertyChanged("Keeper");
                }
            }
        }
        public bool IsNewItem
        {
            get { return isNewItem; }
            set
            {
                if (value != isNewItem)
                {
                    isNewItem = value;
                    NotifyPropertyChanged("IsNewItem");
                }
            }
        }

        #endregion

        /// <summary>
        /// Matches Add's signature so Add can be queued on the dispatcher and called again there
        /// with the same argument.
        /// </summary>
        public delegate void Add_delegate(ECAction action);
        public void Add(ECAction action)
        {
            // CheckAccess is false when the caller is not on the dispatcher's thread. Invoke is
            // synchronous, so the calling thread waits at Background priority until the re-entered
            // Add has finished.
            if( !ECData.singleton.CheckAccess() )
            {
                ECData.singleton.Dispatcher.Invoke(DispatcherPriority.Background, new Add_delegate(this.Add), action);
            }
            else
            {
                // Parent is set before the item is appended, so CollectionChanged handlers already
                // see it linked to this experience.
                action.Parent = this;
                actions.Add(action);
            }
        }

        public delegate void Remove_delegate(ECAction action);
        public void Remove(ECAction action)
        {
            if( !ECData.singleton.CheckAccess() )
            {
                ECData.singleton.Dispatcher.Invoke(DispatcherPriority.Background, new Remove_delegate(this.Remove), action);
            }
            else
            {
                // Parent is cleared even when the action is not in the list;
                // ObservableCollection.Remove then just returns false without throwing.
                action.Parent = null;
                actions.Remove(action);
            }
        }

        public delegate void ClearActions_delegate();
        public void ClearActions()
        {
            if( !ECData.singleton.CheckAccess() )
            {
                ECData.singleton.Dispatcher.Invoke(DispatcherPriority.Background, new ClearActions_delegate(this.ClearActions));
            }
            else
            {
                // Clear raises a single Reset notification instead of one removal per item.
                actions.Clear();
            }
        }

        public void AddCatReference(ECCategory ecat)
        {
            // Duplicates are skipped, using ECCategory's own equality for Contains. Unlike the
            // action methods, this one has no dispatcher check and changes specifiedCats on
            // whatever thread calls it.
            if (!specifiedCats.Contains(ecat)) specifiedCats.Add(ecat);
        }
    }

}
