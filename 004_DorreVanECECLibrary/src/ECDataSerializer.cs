/*
 * Builds the "what's new" list for a home screen popup and writes it as an XML file.
 * serializeWhatsNew turns each experience of a category into an Element with its title, a category
 * id and an icon source, and can add an "update now" entry at the end. seralizeUpdateNow writes
 * that entry alone. Both hand an Elements collection to serialize, which wraps the XmlSerializer
 * output in UIRoot and in an element named after the popup's type. The update-now text is read
 * from the ECenter content XML and cached in a static field.
 */
namespace DorreVan.EC.ECLibrary
{
	using System;
	using System.Collections;
	using System.IO;
	using System.Xml;
	using System.Xml.Serialization;
    using System.Xml.XPath;
	using DorreVan.Common.Utility;
    using DorreVan.Common.Utility.Logging;



	/// <summary>
	/// Writes the "what's new" entries to an XML file.
	/// </summary>
	public class ECDataSerializer
	{
        /// <summary>
        /// Cached update-now text. While it is null, GetContentUpdateNow reads the content file
        /// again on its next call.
        /// </summary>
        static string contentUpdateNow = null;

        public static void serializeWhatsNew(ECCategory whatsnewCat, string fileName, bool addUpdateNow)
		{
			// Create an instance of the XmlSerializer class;
			// specify the type of object to serialize.
			Elements eles = new Elements();

			if (whatsnewCat != null)
			{
                string iconUrl;

				foreach (ECExperience obj in whatsnewCat.Experiences)
				{
					// Build thumbnail image source from Icon URL; however, ignore this
					// IconUrl if the embedded thumbnail is unavailable (this how ECenter2 treats
					// new UI and eliminates the Mozilla download cache creation error)
                    if (string.IsNullOrEmpty(obj.IconUrl))
                    {
                        iconUrl = String.Empty;
                    }
                    else
                    {
                        // A cached copy of an icon is stored in the EC cache directory under the
                        // MD5 hash of its URL. That local path is used when the file exists;
                        // otherwise the remote URL is written.
                        iconUrl = ECConstants.ECCacheDirectory + ECUtil.getMD5Hash(obj.IconUrl);
                        System.IO.FileInfo fileInfo = new System.IO.FileInfo(iconUrl);
                        if (!fileInfo.Exists)
                        {
                            iconUrl = obj.IconUrl;
                        }
                    }

                    ECCategory newcat = null;
                    if (obj.SpecifiedCats != null && obj.SpecifiedCats[0] != null)
                    {
                        newcat = obj.SpecifiedCats[0];
                    }
                    else
                    {
                        DorreVan.Common.Utility.Logging.Log.Debug("serializeWhatsNew - missing the SpecifiedCats for exp object " + obj.Title);
                    }

                    // When there is no first specified category, the entry's action parameter
                    // falls back to "_new". For example, an experience whose SpecifiedCats is null
                    // gets catID "_new".
                    string catID = null;
                    if (newcat != null)
                    {
                        catID = newcat.Id;
                    }
                    else
                    {
                        catID = "_new";
                    }

					// The title serves as both head and tooltip, and every entry uses action type
					// "eccategory" with the category id as its parameter.
					eles.addElement(obj.Title,
						obj.Title,
						"eccategory",
                        catID,
						iconUrl);
				}
			}

            // Add UpdateNow string that is recg'd specially by the Homescreen on click to call
            // EC.UpdateOffers(true)
            if (addUpdateNow)
            {
                // After a successful first call, the second GetContentUpdateNow call returns the
                // cached field without reading the file. The empty action parameter and the fixed
                // image set this entry apart from the experience entries.
                eles.addElement(GetContentUpdateNow(),
                    GetContentUpdateNow(),
                    "eccategory",
                    "",
                    "Resources/ECenter.png");
            }

			// The popup type name becomes the element that wraps the serialized list inside
			// UIRoot.
			serialize(fileName, "DorreVan.MainFrame.Controls.DockPopup.ForYou", eles);
		}

        public static void seralizeUpdateNow(string fileName)
        {
            // A null or empty file name writes nothing. serializeWhatsNew makes no such check
            // before opening the file.
            if (string.IsNullOrEmpty(fileName))
                return;

            Elements eles = new Elements();

            // Add UpdateNow string that is recg'd specially by the Homescreen on click to call
            // EC.UpdateOffers(true)
            eles.addElement(GetContentUpdateNow(),
                GetContentUpdateNow(),
                "eccategory",
                "",
                "Resources/ECenter.png");

            serialize(fileName, "DorreVan.MainFrame.Controls.DockPopup.ForYou", eles);
        }

		private static void serialize(string fileName, string assemblyName, Elements eles)
		{
			// For WriteStartDocument(), WriteEndDocument()
			using (TextWriter textWriter = new StreamWriter(fileName))
			{
				XmlTextWriter writer = new XmlTextWriter(textWriter);
				writer.Formatting = Formatting.Indented;
				// The output nests as UIRoot, then the assemblyName element, then Elements holding
				// one Element per entry.
				writer.WriteStartDocument();
				writer.WriteStartElement("UIRoot");
				writer.WriteStartElement(assemblyName);
				XmlSerializerNamespaces nmsp = new XmlSerializerNamespaces();
				// Mapping the empty prefix to the empty namespace keeps XmlSerializer from adding
				// xsi and xsd declarations to the Elements element.
				nmsp.Add("", "");
				XmlSerializer serializer =
					new XmlSerializer(typeof(DorreVan.EC.ECLibrary.ECDataSerializer.Elements));
				serializer.Serialize(writer, eles, nmsp);
				// Closing the XmlTextWriter also closes the UIRoot and outer elements that are
				// still open from WriteStartElement.
				writer.Close();
				textWriter.Close();
			}
		}

        private static string GetContentUpdateNow()
        {
        	try {
                if (contentUpdateNow == null)
                {
                    // Construct the absolute path to the Content.xml file
                    string contentXMLFilePath = HPCultureInfo.DynamicContentFolder + "\\Pillars\\ECenter\\DorreVan.ECenter.Content.xml";
                    XPathDocument xPathDoc = new XPathDocument(contentXMLFilePath);
                    XPathNavigator xPathNav = xPathDoc.CreateNavigator();

                    // Selects the Element children of the content root whose id attribute is
                    // UpdateNow.
                    string xPathSearchStr = ("/DorreVan.ECenter.Content/Element[@id='UpdateNow']");

                    XPathNodeIterator xPathNodeIterator = xPathNav.Select(xPathSearchStr);
                   
                    // Matches are scanned in document order, and the first one with non-empty
                    // inner XML is kept. If every match is empty, the field holds the last one's
                    // empty text. With no match, the field stays null, null is returned, and the
                    // file is read again on the next call.
                    while (xPathNodeIterator.MoveNext())
                    {
                        contentUpdateNow = xPathNodeIterator.Current.InnerXml;
                        if (contentUpdateNow != null && contentUpdateNow != String.Empty)
                        {
                            break; // we found the node we were looking for!
                        }
                    }
                }
        	} catch(System.Exception ex) {
				DorreVan.Common.Utility.Logging.Log.Error("Exception when accessing content for UpdateNow: " + ex.Message);
                // On any failure, such as a missing file or bad XML, the error is logged and an
                // empty string is returned without caching, so the next call tries the file again.
                return "";
			}
            return contentUpdateNow;
        }
    
    
		//-----------------------------------------------
		//
		// inner classes needed for xml serializer
		//
		//-----------------------------------------------

		// used to serialize collection of Element
		[XmlRoot("Elements")]
		public class Elements
		{
			/// <summary>
			/// Backing list of Element objects in insertion order. XmlSerializer reaches it only
			/// through ElementArray.
			/// </summary>
			ArrayList m_elements = new ArrayList();

			public Elements()
			{
			}

			/// <summary>
			/// Returns the new element so a caller can add nested children to it through
			/// addElements.
			/// </summary>
			public Element addElement(string head, string tooltip,
				string actionType, string actionParam, string imgSource)
			{
				Element ele = new Element(head, tooltip, actionType,
					actionParam, imgSource);
				m_elements.Add(ele);
				return ele;
			}

			[XmlElement("Element")]
			public Element[] ElementArray
			{
				get
				{
					// XmlSerializer reads this snapshot array, so changing the array does not
					// change m_elements.
					Element[] eles = new Element[m_elements.Count];
					m_elements.CopyTo(eles);
					return eles;
				}
				set
				{
					// When deserializing, a null array leaves the current list untouched.
					// Otherwise the list is replaced by the array's elements.
					if (value == null) return;
					Element[] eles = (Element[])value;
					this.m_elements.Clear();
					foreach (Element ele in eles)
						this.m_elements.Add(ele);
				}
			}
		}

		// serializable element class
		public class Element
		{
			string m_head;
			/// <summary>
			/// The tooltip field has no serialized property, so the XML carries only Head,
			/// ActionType, ActionParams, Image and any nested Elements.
			/// </summary>
			string m_tooltip;
			string m_actionType;
			string m_actionParam;
			string m_imageSource;
			Elements m_elements;

			/// <summary>
			/// XmlSerializer requires a parameterless constructor for the types it handles.
			/// </summary>
			public Element()
			{}

			public Element(string head, string tooltip, string type,
				string param, string imgSource)
			{
				m_head = head;
				m_tooltip = tooltip;
				m_actionType = type;
				m_actionParam = param;
				m_imageSource = imgSource;
			}

			/// <summary>
			/// Creates the nested list on the first call and returns the same list afterwards.
			/// While the list stays null, XmlSerializer omits the child Elements element.
			/// </summary>
			public Elements addElements()
			{
				if (m_elements == null)
					m_elements = new Elements();
				return m_elements;
			}

			[XmlElement("Head")]
			public string Head
			{
				get { return m_head; }
				set { m_head = value; }
			}

			[XmlElement("ActionType")]
			public string ActionType
			{
				get { return m_actionType; }
				set { m_actionType = value; }
			}

			[XmlElement("ActionParams")]
			public string ActionParam
			{
				get { return m_actionParam; }
				set { m_actionParam = value; }
			}

			[XmlElement("Image")]
			public string ImageSrc
			{
				get { return m_imageSource; }
				set { m_imageSource = value; }
			}

			[XmlElement("Elements")]
			public Elements Elements
			{
				get { return m_elements; }
				set { m_elements = value; }
			}
		}

	}
}
