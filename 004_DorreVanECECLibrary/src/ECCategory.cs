using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media;

namespace DorreVan.EC.ECLibrary
{
	/// <summary>
	/// a class to hold information about an ECExperience category.
	/// </summary>
	public class ECCategory : INotifyPropertyChanged, IComparable 
	{
		string id;
		string title;
        string extendedtitle;
		string description;
		string iconurl;
		ImageSource iconbitmap;
		string imageurl;
		ImageSource imagebitmap;
		int ranking;
		bool unhideable; // cannot be hidden
		ObservableCollection<ECExperience> experiences;
        
        int newItemCnt;
        
        bool keeper; // this is a keeper folder, so don't reap it.

		FilterTypes filter;
		
		public enum FilterTypes
		{
			ALL,
			PROGRAMS,
			OFFERS
		};

		string feed;

		// --------------------------- construction

		/// <summary>
		/// a class to hold information about an ECExperience category.
		/// </summary>
		/// <param name="id">unique id of this category, should never change</param>
		public ECCategory(string id)
		{
			this.id = id;

			this.title = null;
            this.extendedtitle = null;
			this.description = null;
			this.iconurl = null;
			this.imageurl = null;
			this.unhideable = false;
			this.iconbitmap = null;
			this.imagebitmap = null;
            this.newItemCnt = 0;

			this.experiences = new ObservableCollection<ECExperience>();
		}

		// --------------------------- boilerplate

		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType()) 
			{
				return false;
			}

			ECCategory o = (ECCategory)obj;
			return this.id.Equals(o.id);
		}

		public override int GetHashCode()
		{
			return this.id.GetHashCode();
		}

		public override string ToString()
		{
			return this.id;
		}

		public int CompareTo(Object obj)
		{
			ECCategory o = obj as ECCategory;
			
			// ranking is business issue, most important
			if (this.ranking != o.ranking)
			{
				return o.ranking - this.ranking;
			}
      
			// next we order by title
			if (this.title == null && o.title == null)
			{
				return 0; 
			}

			if (o.title == null)
			{
				return 1; 
			}

			if (this.title == null)
			{
				return -1; 
			}

			return this.title.CompareTo(o.title);
		}

		// --------------------------- INotifyPropertyChanged

		/// <summary>
		/// this event is called when any public properties are changed.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// helper function to call PropertyChanged event.
		/// </summary>
		/// <param name="info">identifies the property that has changed, like "Title"</param>
		private void NotifyPropertyChanged(String info)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(info));
			}
		}

		// --------------------------- public properties

		/// <summary>
		/// a unique id for the experience category. Typically the remote feed id.
		/// </summary>
		public string Id
		{
			get { return this.id; }
		}

		/// <summary>
		/// the remote feed url from which this experience category is generated
		/// </summary>
		public string Feed
		{
			get 
			{ 
				return this.feed;
			}
			
			set 
			{ 
				if (value != this.feed)
				{
					this.feed = value; 
                    NotifyPropertyChanged("Feed");
				}
			}
		}

		/// <summary>
		/// provide a list of ECExperiences that belong to this ECCategory
		/// </summary>
		public ObservableCollection<ECExperience> Experiences
		{
			get 
			{ 
				// straight copy
				if (filter == FilterTypes.ALL)
				{
					return this.experiences; 
				}

				// empty result
				ObservableCollection<ECExperience> ret = new ObservableCollection<ECExperience>();
				
				// copy those that match filter
				foreach (ECExperience exp in this.experiences)
				{
					switch (filter)
					{
						case FilterTypes.OFFERS:
							if (exp.Kind == ECExperience.ECExperienceKinds.OFFER)
								ret.Add(exp);
							break;
						
						case FilterTypes.PROGRAMS:
							if (exp.Kind == ECExperience.ECExperienceKinds.PROGRAM)
								ret.Add(exp);
							break;
					}
				}

				return ret;
			}

			set 
			{ 
				if (value != this.experiences)
				{
					this.experiences = value; 
					NotifyPropertyChanged("Experiences");
				}
			}
		}

		/// <summary>
		/// friendly title for this experience category
		/// </summary>
		public string Title
		{
			get 
			{ 
				return this.title;
			}
			
			set 
			{ 
				if (value != this.title)
				{
                    // if they title they are trying to set contains the "::" token, it means they are setting the extended title, not the title!
                    if (value == null || value.Contains("::") == false)
                    {
    					this.title = value;
                        NotifyPropertyChanged("Title");
                    }
                    else
                    {
                        int lastsep = value.IndexOf("::");
                        string first = value.Substring( 0, lastsep );
                        string last = value.Substring(lastsep + 2);
                        
                        this.title = first.Trim();
                        NotifyPropertyChanged("Title");

                        this.extendedtitle = last.Trim();
                        NotifyPropertyChanged("ExtendedTitle");
                    }
                }
			}
		}

        /// <summary>
        /// extended title for this experience category
        /// </summary>
        public string ExtendedTitle
        {
            get { return this.extendedtitle; }

            set
            {
                if (value != this.extendedtitle)
                {
                    this.extendedtitle = value;
                    NotifyPropertyChanged("ExtendedTitle");
                }
            }
        }
    
		/// <summary>
		/// description for this experience category
		/// </summary>
		public string Description
		{
			get 
			{ 
				return this.description;
			}
			
			set 
			{ 
				if (value != this.description)
				{
					this.description = value;
					NotifyPropertyChanged("Description");
				}
			}
		}

		/// <summary>
		/// specifies the location of an icon to be associated with this experience item
		/// </summary>
		public string IconUrl
		{
			get 
			{ 
				return this.iconurl;
			}
			
			set 
			{ 
				if (value != this.iconurl)
				{
					this.iconurl = value;
					NotifyPropertyChanged("IconUrl");
					new ECPendingFetch(value, new ECPendingFetch.Callback(IconBitmapFromUrl));
				}
			}
		}

		/// <summary>
		/// loads the icon bitmap from the given url
		/// </summary>
		/// <param name="url">location of the icon</param>
		public void IconBitmapFromUrl(string url)
		{
			this.iconbitmap = ECData.singleton.bitmapimageFromUrl(url);
			NotifyPropertyChanged("IconBitmap");
		}

		/// <summary>
		/// the bitmap associated with the icon
		/// </summary>
		public ImageSource IconBitmap
		{
			get 
			{ 
				return this.iconbitmap;
			}
			
			set 
			{ 
				if (value != this.iconbitmap)
				{
					this.iconbitmap = value;
					NotifyPropertyChanged("IconBitmap");
				}
			}
		}

		/// <summary>
		/// specifies the location of an image to be associated with this experience item
		/// </summary>
		public string ImageUrl
		{
			get 
			{ 
				return this.imageurl;
			}
			
			set 
			{ 
				if (value != this.imageurl)
				{
					this.imageurl = value;
					NotifyPropertyChanged("ImageUrl");
					new ECPendingFetch(value, new ECPendingFetch.Callback(ImageBitmapFromUrl));
				}
			}
		}

		/// <summary>
		/// loads the image bitmap from the given url
		/// </summary>
		/// <param name="url">location of the image</param>
		public void ImageBitmapFromUrl(string url)
		{
			this.imagebitmap = ECData.singleton.bitmapimageFromUrl(url);
			NotifyPropertyChanged("ImageBitmap");
		}

		/// <summary>
		/// the bitmap associated with the image
		/// </summary>
		public ImageSource ImageBitmap
		{
			get 
			{ 
				return this.imagebitmap;
			}
			
			set 
			{ 
				if (value != this.imagebitmap)
				{
					this.imagebitmap = value;
					NotifyPropertyChanged("ImageBitmap");
				}
			}
		}

		/// <summary>
		/// for soting purposes.
		/// </summary>
		public int Ranking
		{
			get 
			{ 
				return this.ranking;
			}
			
			set 
			{ 
				if (value != this.ranking)
				{
					this.ranking = value;
					NotifyPropertyChanged("Ranking");
				}
			}
		}

        /// <summary>
        /// number of new items in this category
        /// </summary>
        public int NewItemCnt
        {
            get
            {
                return this.newItemCnt;
            }

            set
            {
                if (value != this.newItemCnt)
                {
                    this.newItemCnt = value;
                    NotifyPropertyChanged("NewItemCnt");
                }
            }
        }

		/// <summary>
		/// determines if user can hide this content permanently
		/// </summary>
		public bool Unhideable
		{
			get 
			{ 
                return this.unhideable;
			}
			
			set 
			{ 
				if (value != this.unhideable)
				{
                    this.unhideable = value;
					NotifyPropertyChanged("Unhideable");
				}
			}
        }

        /// <summary>
        /// determines if we can forget about this content.
        /// a "keeper" category is one in which the board is not to reap the content
        /// </summary>
        public bool Keeper
        {
            get
            {
                return this.keeper;
            }

            set
            {
                if (value != this.keeper)
                {
                    this.keeper = value;
                    NotifyPropertyChanged("Keeper");
                }
            }
        }

		// --------------------------- actions

		/// <summary>
		/// add an experience to this category
		/// </summary>
		/// <param name="exp">The experience to add</param>
		public void Add(ECExperience exp)
		{
			if (!ECData.singleton.CheckAccess())
			{
				ECData.singleton.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
					new Add_delegate(Add), exp);
	            return;
			}

            this.experiences.Add(exp);
            NotifyPropertyChanged("Experiences");
		}

		/// <summary>
		/// remove an experience from this category
		/// </summary>
		/// <param name="exp">The experience to remove</param>
		public void Remove(ECExperience exp)
		{
			if (!ECData.singleton.CheckAccess())
			{
				ECData.singleton.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
					new Remove_delegate(Remove), exp);
	            return;
	        }

            this.experiences.Remove(exp);
            NotifyPropertyChanged("Experiences");
        }

		/// <summary>
		/// retrieves experience given a guid
		/// </summary>
		/// <param name="guid">the guid of the experience you seek</param>
		/// <returns>the experience or null if none found</returns>
		public ECExperience Find(string guid)
		{
            for (int i = 0; i < this.experiences.Count; i++)
			{
				if (guid.Equals(this.experiences[i].Guid))
				{
					return this.experiences[i];
				}
			}
			return null;
		}

		/// <summary>
        /// returns if the experience collection contains the specified experience
		/// </summary>
        /// <param name="exp">
        /// The experience to search for in the collection of experiences.
        /// </param>
        /// <returns>
        /// Trus if the experience is found in the collection, false if it is not found
        /// </returns>
		public bool Contains(ECExperience exp)
		{
			return this.experiences.Contains(exp);
		}

		/// <summary>
		/// sets the way the the contained experiences are filtered
		/// </summary>
		/// <param name="filter">the filter to apply to this collection of experiences</param>
		public void Filter(FilterTypes filter)
		{
			this.filter = filter;
			NotifyPropertyChanged("Experiences");
		}

		/// <summary>
		/// delegate version of Add method, for thread safe accesse
		/// </summary>
		/// <param name="exp">the experience to add</param>
		private delegate void Add_delegate(ECExperience exp);

		/// <summary>
		/// delegate version of remove method, for thread safe accesse
		/// </summary>
		/// <param name="exp">the Experience that <i>was</i> in this category</param>
		private delegate void Remove_delegate(ECExperience exp);

		/// <summary>
		/// returns the number of experiences in this category
		/// </summary>
		public int Count
		{
			get 
			{ 
                 return this.experiences.Count;
			}
        }
    }
}
