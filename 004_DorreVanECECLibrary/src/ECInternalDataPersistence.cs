using System;
using System.Xml;
using System.IO;

using DorreVan.Common.Utility.Logging;

namespace DorreVan.EC.ECLibrary
{
	/// <summary>
	/// xml persistence implementation for the ECenter internaldata
	/// </summary>
	/// 
	internal class ECInternalDataPersistence
    {
        private static string LogSource = "ECInternalDataPersistence";

        private string xmlDataURL;
        private bool internalDataLoaded;     
		private Exception whyInternalDataNotLoaded;

		private bool internalDataSaved;
		private Exception whyInternalDataNotSaved;

        private ECInternalData internalData;

        /// <summary>
        /// open and load the default internal data from xml URL and returns an instance of this data
        /// </summary>
        public ECInternalDataPersistence()
		{
			// get default xml data URL
			this.xmlDataURL = ECConstants.default_ECInternalDataURL;

			// verify xml file stored in deserarated directory and create directory if doesn't exists.
			VerifyDataDirectory();

			// get the saved data from xml      
			load();
		}

        /// <summary>
		/// open and load the internal data from xml URL and returns an instance of this data
		/// </summary>
		/// <param name="xmlDataURL">Xml Data Uri</param>
		public ECInternalDataPersistence(string xmlDataURL)
        {
            if (xmlDataURL == null || xmlDataURL.Length <= 0)
            {
                this.xmlDataURL = ECConstants.default_ECInternalDataURL;
            }
            else
            {
                this.xmlDataURL = xmlDataURL;
            }

			// verify xml file stored in deserarated directory and create directory if doesn't exists.
			VerifyDataDirectory();

            // get the saved data from xml      
            load();
		}

		/// <summary>
		/// update the xml using the specified internal data, then this reload the xml which results to loading the xml data to the internaldata object.
		/// </summary>
		/// <param name="internalData"></param>
		public ECInternalDataPersistence(ECInternalData internalData)
        {
            xmlDataURL = ECConstants.default_ECInternalDataURL;

			// verify xml file stored in deserarated directory and create directory if doesn't exists.
			VerifyDataDirectory();

            if (internalData == null)
            {
                internalData = new ECInternalData();
			}

			this.internalData = internalData;

			if(save() == true)
			{
				load();
			}
			else
			{
				Log.Info("** Unable to Save Internal Data, Memory and Disk out of Sync!");
			}
		}

        /// <summary>
		/// Gets or sets XML Data Uri
		/// </summary>
        public string XmlDataURL
		{
            get
            {
                return xmlDataURL;
            }
            set
            {
                xmlDataURL = value;
            }
		}

		/// <summary>
		/// Gets a value indicating whether as of last load operation, internal data is loaded from saved xml. If false, you can determine why internal data was not loaded by checking on the Exception returned by WhyInternalDataNotLoaded.
		/// </summary>
        public bool InternalDataLoaded
		{
            get
            {
                return internalDataLoaded;
            }
        }
        
        /// <summary>
		/// Gets a value indicating whether as of last save operation, internal data is saved. If false, you can determine why internal data was not saved by checking on the Exception returned by WhyInternalDataNotSaved.
		/// </summary>
		public bool InternalDataSaved
		{
			get
			{
				return internalDataSaved;
			}
		}

        /// <summary>
        /// Gets a value indicating the saved ECInternalData loaded
		/// </summary>
        public ECInternalData InternalData
        {
            get
            {
                if (internalDataLoaded == true)
                {
                    return internalData;
                }
                return new ECInternalData();
            }
        }
        
        /// <summary>
		/// Gets the Exception if as of last load operation, the internal data settings is not loaded.
		/// </summary>
        public Exception WhyInternalDataNotLoaded
		{
            get
            {
                return whyInternalDataNotLoaded;
            }
        }

        /// <summary>
		/// Gets the Exception if as of last save operation, the internal data settings is not saved.
		/// </summary>
        public Exception WhyInternalDataNotSaved
		{
			get
			{
				return whyInternalDataNotSaved;
			}
        }

		/// <summary>
		/// open and load the internaldata settings from xml URL and loads the data to the internaldata.
		/// </summary>
        private void load()
        {
            // Create an internal data instance
            internalData = new ECInternalData();
            
            XmlNodeList nodeList;

            XmlDocument xmldoc = null;

            XmlTextReader reader = null;

            internalDataLoaded = false;
            whyInternalDataNotLoaded = null;

            if (xmlDataURL == null)
            {
                // no need to log or throw any message because when Custom Properties is there is no memory, we would still 
                // initialize it with defaults so for all intents and purposes it is okay for internal data not to be loaded at times.
                return;
			}

            FileInfo file = new FileInfo(xmlDataURL);

            // We check if the file is available first before we load the values in it
            // if it does not exist we need to create it.
            if (file.Exists == false)
            {
                // Signal we need to update the internal data
                internalData.NewConfigFile = true;

                // Create the new config file
                create(xmlDataURL);
            }
            else
            {
                // Signal we don't need to update the internal data
                internalData.NewConfigFile = false;
            }

			Log.Debug("Starting Load of ECenter Internal Data from:[" + xmlDataURL + "]");

			try
			{
				xmldoc = new XmlDocument();

				reader = new XmlTextReader(xmlDataURL);
				reader.XmlResolver = null;
				reader.Read();

				xmldoc.Load(reader);

				XmlElement root = xmldoc.DocumentElement;

				internalData.CreateDate = root.Attributes[ECConstants.EC_INTERNAL_DATA_CREATE_DATE_ATTRIBUTE_NAME].InnerText;
				internalData.ModifyDate = root.Attributes[ECConstants.EC_INTERNAL_DATA_MODIFY_DATE_ATTRIBUTE_NAME].InnerText;
				internalData.Language = root.Attributes[ECConstants.EC_INTERNAL_DATA_LANGUAGE_ATTRIBUTE_NAME].InnerText;

				nodeList = root.ChildNodes;

				foreach (XmlNode child in nodeList)
				{
					if (child.Name != null)
					{
						if (child.Name.Equals(ECConstants.EC_INTERNAL_DATA_HIDDEN_CAT_ELEMENT_NAME) == true)
						{
							loadHiddenCategories(child, internalData);
						}
						else if (child.Name.Equals(ECConstants.EC_INTERNAL_DATA_EXCLUDED_EXP_ELEMENT_NAME) == true)
						{
							loadExcludedExperiences(child, internalData);
						}
						else if ( child.Name.Equals(ECConstants.EC_INTERNAL_DATA_RELOAD_TIME_ELEMENT_NAME) == true)
						{
							loadUrlReloadTimes(child, internalData);
						}
						else if ( child.Name.Equals(ECConstants.EC_INTERNAL_DATA_OTHER_CONFIG_ELEMENT_NAME) == true)
						{
							loadOtherConfig(child, internalData);
						}
					}
				}

				Log.Debug("Internal Data Create Date:[" + internalData.CreateDate + "]");
				Log.Debug("Internal Data Modify Date:[" + internalData.ModifyDate + "]");
				Log.Debug("Internal Data Language:[" + internalData.Language + "]");
				Log.Debug("Hidden Categories:[" + internalData.HiddenCategories.Count + "]");
				Log.Debug("Excluded Experiences:[" + internalData.ExcludedExperiences.Count + "]");

				this.internalDataLoaded = true;
				this.whyInternalDataNotLoaded = null;
				
				Log.Debug("Load of ECenter Internal Data Successful.");
			}
			catch (System.Exception ex)
			{
				Log.Error("Load of ECenter Internal Data Not Successful, Exception Encountered!" + ex);

				this.internalDataLoaded = false;
				this.whyInternalDataNotLoaded = ex;

				bool rethrow = Log.HandleException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
				if(rethrow)
				{
					throw;
				}
			}
			finally
			{
				if(reader != null)
				{
					reader.Close();
				}
			}
        }

		/// <summary>
		/// save the internaldata to xml at URL
		/// </summary>
		/// <returns>true for success</returns>
		private bool save()
		{
            this.internalDataSaved = false;
            this.whyInternalDataNotSaved = null;

			// check if we have a valid xml uri, if we don't then return with failure
			// no need to log because at Init we don't have a File Uri, thus this is a normal situation.
			if (xmlDataURL == null)
			{
				return false;
			}


			// check if we have valid data passed, if we don't then return with failure
			if (internalData == null)
			{
				return false;
			}

			Log.Debug("Starting Save of ECenter Internal Data to:[" + xmlDataURL + "]");

            try
            {
                XmlDocument doc = new XmlDocument();

                // create the xml header
                XmlNode node = doc.CreateNode(XmlNodeType.XmlDeclaration, "", "");
                doc.AppendChild(node);

                // create main element Internal Data
                XmlElement root = doc.CreateElement(ECConstants.EC_INTERNAL_DATA_ELEMENT_NAME);
                doc.AppendChild(root);

                root.SetAttribute(ECConstants.EC_INTERNAL_DATA_CREATE_DATE_ATTRIBUTE_NAME, internalData.CreateDate);
                root.SetAttribute(ECConstants.EC_INTERNAL_DATA_MODIFY_DATE_ATTRIBUTE_NAME, getFormattedTimeOfDay());
                root.SetAttribute(ECConstants.EC_INTERNAL_DATA_LANGUAGE_ATTRIBUTE_NAME, internalData.Language);

				// create each data type
                saveHiddenCategories(doc, root, internalData);
                saveExcludedExperiences(doc, root, internalData);
                saveUrlReloadTimes(doc, root, internalData);
                saveOtherConfig(doc, root, internalData);
                
                // save the data to the file
				doc.Save(xmlDataURL);

				this.internalDataSaved = true;

				return true;
			}
			catch (System.Exception ex)
			{
				Log.Error("Save of ECenter Internal Data Not Successful, Exception Encountered!" + ex);

				this.internalDataSaved = false;
				this.whyInternalDataNotSaved = ex;

				bool rethrow = Log.HandleException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
				if(rethrow)
				{
					throw;
				}
			}

			return false;
		}

        /// <summary>
        /// create the xml to store the internaldata at URL
        /// </summary>
        /// 
        /// <param name="xmlDataURL"></param>
        private void create(string xmlDataURL)
        {
            XmlDocument doc;

			try
			{
				doc = new XmlDocument();
                doc.LoadXml(
                        "<" + ECConstants.EC_INTERNAL_DATA_ELEMENT_NAME +
						" " +
						ECConstants.EC_INTERNAL_DATA_CREATE_DATE_ATTRIBUTE_NAME +
						"=\"" +
						getFormattedTimeOfDay() +
						"\" " +
						ECConstants.EC_INTERNAL_DATA_MODIFY_DATE_ATTRIBUTE_NAME +
						"=\"" +
						getFormattedTimeOfDay() +
						"\" " +
						ECConstants.EC_INTERNAL_DATA_LANGUAGE_ATTRIBUTE_NAME +
						"=\"" +
						ECConstants.DefaultLanguage +
						"\">" +
						"</" +
						ECConstants.EC_INTERNAL_DATA_ELEMENT_NAME + ">");
                
                doc.Save(xmlDataURL);
			}
			catch (System.Exception ex)
			{
				Log.Error("Unable to Save ECenter Internal Data Not Successful, Exception Encountered!" + ex);

				bool rethrow = Log.HandleException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
				if(rethrow)
				{
					throw;
				}
			}
		}

        #region "HIDDEN CATEGORIES"
        private void loadHiddenCategories(XmlNode node, ECInternalData ecid)
        {
            ecid.clearHiddenCategories();
            
            if (node == null || node.HasChildNodes == false)
            {
                return;
            }

            XmlNodeList nodeList = node.ChildNodes;

            foreach (XmlNode child in nodeList)
            {
                if (child.Name != null && child.Name.Equals(ECConstants.ECCATEGORY_ELEMENT_NAME) == true)
                {
                    ecid.addHiddenCategory(child.Attributes[ECConstants.EC_INTERNAL_DATA_ID_ATTRIBUTE_NAME].InnerText);
                }
            }
        }
        
        private void saveHiddenCategories(XmlDocument doc, XmlElement parent, ECInternalData ecid)
        {
            if (ecid.HiddenCategories.Count <= 0)
            {
                return;
            }

			XmlElement hiddenCatRoot = doc.CreateElement(ECConstants.EC_INTERNAL_DATA_HIDDEN_CAT_ELEMENT_NAME);

			foreach (string ecCatId in ecid.HiddenCategories)
            {
                if (ecCatId != null && ecCatId.Trim().Length > 0)
                {
                    XmlElement ecCatElement = doc.CreateElement(ECConstants.ECCATEGORY_ELEMENT_NAME);
                    
                    ecCatElement.SetAttribute(ECConstants.EC_INTERNAL_DATA_ID_ATTRIBUTE_NAME, ecCatId);
                    
                    hiddenCatRoot.AppendChild(ecCatElement);
                }
            }

            parent.AppendChild(hiddenCatRoot);
        }
        #endregion


        #region "EXCLUDED EXPERIENCES"
        private void loadExcludedExperiences(XmlNode node, ECInternalData ecid)
        {
            ecid.clearExcludedExperiences();
            
			if (node == null || node.HasChildNodes == false)
			{
				return;
			}

			XmlNodeList nodeList = node.ChildNodes;

			foreach (XmlNode child in nodeList)
			{
				if (child.Name != null && child.Name.Equals(ECConstants.ECEXPERIENCE_ELEMENT_NAME) == true)
				{
                    ecid.addExcludedExperience(child.Attributes[ECConstants.EC_INTERNAL_DATA_ID_ATTRIBUTE_NAME].InnerText);
				}
			}
		}
        
		private void saveExcludedExperiences(XmlDocument doc, XmlElement parent, ECInternalData ecid)
		{
            if (ecid.ExcludedExperiences.Count <= 0)
			{
				return;
			}

			XmlElement excludedExpRoot = doc.CreateElement(ECConstants.EC_INTERNAL_DATA_EXCLUDED_EXP_ELEMENT_NAME);

            foreach (string ecExpId in ecid.ExcludedExperiences)
			{
				if (ecExpId != null && ecExpId.Trim().Length > 0)
				{
					XmlElement ecExpElement = doc.CreateElement(ECConstants.ECEXPERIENCE_ELEMENT_NAME);

					ecExpElement.SetAttribute(ECConstants.EC_INTERNAL_DATA_ID_ATTRIBUTE_NAME, ecExpId);

					excludedExpRoot.AppendChild(ecExpElement);
				}
			}

			parent.AppendChild(excludedExpRoot);
		}
        #endregion


        #region "Url Reload Times"
        private void loadUrlReloadTimes(XmlNode node, ECInternalData ecid)
		{
            ecid.clearUrlReloadTimes();
            
			if (node == null || node.HasChildNodes == false)
			{
				return;
			}

			XmlNodeList nodeList = node.ChildNodes;

			foreach (XmlNode child in nodeList)
			{
				if (child.Name != null && child.Name.Equals(ECConstants.ECRELOAD_ELEMENT_NAME) == true)
				{
					string url = child.Attributes[ECConstants.EC_INTERNAL_DATA_URL_ATTRIBUTE_NAME].InnerText;
					DateTime lastreload = ECUtil.String2DateTime(child.Attributes[ECConstants.EC_INTERNAL_DATA_TIME_ATTRIBUTE_NAME].InnerText);

                    ecid.addUrlReloadTime(url, lastreload);
				}
			}
		}
        
        private void loadOtherConfig(XmlNode node, ECInternalData ecid)
        {
            ecid.OtherConfig.Clear();
            
            if (node == null || node.HasChildNodes == false)
            {
                return;
            }
            
            XmlNodeList nodeList = node.ChildNodes;
            
            foreach (XmlNode child in nodeList)
            {
                if (child.Name != null)
                {
                    ecid.OtherConfig.Add(child.Name, child.InnerText);       
                }
            }
        }
        
		private void saveUrlReloadTimes(XmlDocument doc, XmlElement parent, ECInternalData ecid)
		{
            if (ecid.UrlReloadTimes.Count <= 0)
			{
				return;
			}

			XmlElement urlReloadRoot = doc.CreateElement(ECConstants.EC_INTERNAL_DATA_RELOAD_TIME_ELEMENT_NAME);

            foreach (string url in ecid.UrlReloadTimes.Keys)
			{
				if (url != null && url.Trim().Length > 0)
				{
					XmlElement reloadElement = doc.CreateElement(ECConstants.ECRELOAD_ELEMENT_NAME);

					reloadElement.SetAttribute(ECConstants.EC_INTERNAL_DATA_URL_ATTRIBUTE_NAME, url);

                    DateTime lastreload = (DateTime)ecid.UrlReloadTimes[url];
					reloadElement.SetAttribute(ECConstants.EC_INTERNAL_DATA_TIME_ATTRIBUTE_NAME, ECUtil.DateTime2String(lastreload));

					urlReloadRoot.AppendChild(reloadElement);
				}
			}

			parent.AppendChild(urlReloadRoot);
        }
        
        private void saveOtherConfig(XmlDocument doc, XmlElement parent, ECInternalData ecid)
        {
            if (ecid.OtherConfig.Count <= 0)
            {
                return;
            }
            
            XmlElement urlOtherConfigRoot = doc.CreateElement(ECConstants.EC_INTERNAL_DATA_OTHER_CONFIG_ELEMENT_NAME);
            
			foreach (string name in ecid.OtherConfig.Keys)
			{
				if (name != null && name.Trim().Length > 0)
				{
					XmlElement otherConfigElement = doc.CreateElement(name);
                    
					otherConfigElement.InnerText = ecid.OtherConfig[name].ToString();
                    
					urlOtherConfigRoot.AppendChild(otherConfigElement);
                }
			}
			
			parent.AppendChild(urlOtherConfigRoot);
		}
        #endregion


        private string getFormattedTimeOfDay()
        {
            return ECUtil.DateTime2String(DateTime.Now);
        }
        
        private void VerifyDataDirectory()
        {
            if (xmlDataURL == null || xmlDataURL.Length <= 0)
            {
                //not enough data to proceed
                return;
            }

            FileInfo file = new FileInfo(xmlDataURL);
            DirectoryInfo dir = file.Directory;

            if (dir.Exists == false)
            {
                Directory.CreateDirectory(dir.ToString());
            }
        }
    }
}
