namespace DorreVan.EC.ECLibrary
{
	using System;
	using System.Collections.Generic;
	using System.Collections;
    using System.Xml.Serialization;
	using DorreVan.Common.Utility;
	using DorreVan.Common.Utility.Logging;

	/// <summary>
	/// This is a serialization class whose purpose is to help the EC ignore the things in
	/// experiences.xml that should be stored elsewhere while still maintaining historical
	/// compatibility.
	/// </summary>
	internal class ECInternalData
	{
		private string createDate;
		private string modifyDate;
		private string language;
		private LinkedList<string> hiddenCategories;
		private LinkedList<string> excludedExperiences;
		private Hashtable urlReloadTimes;
		private Hashtable urlFailures;
        private Hashtable otherconfig;
        //
        // NewConfigFile will be true when you create a new Experiences.xml,
        // so it will be true when you first create one, or when you do an
        // upgrade to cause a new file to be created.
        //
        private bool newConfigFile;

		public ECInternalData()
		{
			this.hiddenCategories = new LinkedList<string>();
			this.excludedExperiences = new LinkedList<string>();
			this.urlReloadTimes = new Hashtable();
            this.urlFailures = new Hashtable();
            this.otherconfig = new Hashtable();
		}
        #region Public members and methods

        public Hashtable UrlReloadTimes
        {
            get { return urlReloadTimes; }
            set { urlReloadTimes = value; }
        }
        //
        // By putting this in here, this value will be carried around with the
        // EC_Internal class, and once it's been set, it won't be forgotten,
        // and then it will be kept in the object for the lifetime of the app.
        //
        public bool NewConfigFile
        {
            get { return newConfigFile; }
            set { newConfigFile = value; }
        }

        public Hashtable UrlFailures
        {
            get { return urlFailures; }
            set { urlFailures = value; }
        }

        public Hashtable OtherConfig
        {
            get { return otherconfig; }
            set { otherconfig = value; }
        }

        public void addUrlReloadTime(string url, DateTime nextReload)
        {
	        // Set the next reload time for an RSS URL
            this.urlReloadTimes[url] = nextReload;
        }

        public DateTime getUrlReloadTime(string url)
        {
	        // Get the next reload time for an RSS URL
            if (this.urlReloadTimes.ContainsKey(url))
            {
                return (DateTime)this.urlReloadTimes[url];
            }
	        else
	        {
		        return ECUtil.Now() - new TimeSpan(0, 10, 0);
	        }
        }

		public void addUrlFailure(string url)
		{
			this.urlFailures[url] = getUrlFailures(url)+1;
		}

		public void clrUrlFailure(string url)
		{
			this.urlFailures.Remove(url);
		}

		public int getUrlFailures(string url)
		{
			if (this.urlFailures.ContainsKey(url))
			{
				int n = (int)this.urlFailures[url];
				return n;
			}
			return 0;
		}

        public void clearUrlReloadTimes()
        {
            this.urlReloadTimes = new Hashtable();
        }

		/// <summary>
		/// Key hidden categories
		/// </summary>
		public LinkedList<string> HiddenCategories
		{
			get { return this.hiddenCategories; }
			set { this.hiddenCategories = value; }
		}

		public void addHiddenCategory(string hiddenCategory)
		{
			if (!this.hiddenCategories.Contains(hiddenCategory))
			{
				this.hiddenCategories.AddLast(hiddenCategory);
			}
		}

		public void removeHiddenCategory(string hiddenCategory)
		{
			this.hiddenCategories.Remove(hiddenCategory);
		}

		public void clearHiddenCategories()
		{
			this.hiddenCategories.Clear();
		}

		public bool isHiddenCategory(string hiddenCategory)
		{
			return this.hiddenCategories.Contains(hiddenCategory);
		}

		/// <summary>
		/// Key excluded experiences
		/// </summary>
		public LinkedList<string> ExcludedExperiences
		{
			get { return this.excludedExperiences; }
			set { this.excludedExperiences = value; }
		}

		public void addExcludedExperience(string excludedExperience)
		{
			if (!this.excludedExperiences.Contains(excludedExperience))
			{
				this.excludedExperiences.AddLast(excludedExperience);
			}
		}

		public void removeExcludedExperience(string excludedExperience)
		{
			this.excludedExperiences.Remove(excludedExperience);
		}

		public void clearExcludedExperiences()
		{
			this.excludedExperiences.Clear();
		}

		public bool isExcludedExperience(string excludedExperience)
		{
			return this.excludedExperiences.Contains(excludedExperience);
		}


        public string CreateDate
        {
            get { return this.createDate; }
            set { this.createDate = value; }
        }

        public string ModifyDate
        {
            get { return this.modifyDate; }
            set { this.modifyDate = value; }
        }

        public string Language
        {
            get { return this.language; }
            set { this.language = value; }
        }

        public bool NetworkApproved
        {
            get
            {
                bool val;
                if (otherconfig.ContainsKey("NetworkApproved") && bool.TryParse(otherconfig["NetworkApproved"].ToString(), out val))
                {
                    return val;
                }
                else
                {
                    return false;
                }
            }
            set { otherconfig["NetworkApproved"] = value.ToString(); }
        }

        #endregion
    }
}
