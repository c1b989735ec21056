/*
 * Wraps a ConfiguratorClass. Each constructor creates one with true, has it load its XML, and then
 * copies the six section property objects into fields. The section getters return those cached
 * objects without asking the configurator again. The executable, localization and location lookups
 * still go to the configurator on every call.
 */
using System;
using System.Xml;
using Configurator;

namespace PririVio
{
	public class ConfigHelper
	{
		private XmlDocument xmlDoc = new XmlDocument();
		private const int HELPFILE = 0;
		private const int HTTPFILE = 1;
		private const int EXECRESOURCE = 2;
		
		private General general;
		private Warranty warranty;
		private Troubleshoot troubleshoot;
		private Maintain maintain;
		private GetAssist getAssist;
		private Learn learn;

		private ConfiguratorClass cf;

		public ConfigHelper()
		{
			cf = new ConfiguratorClass(true);
			// The six sections are fetched only after loadXML has been called on this configurator
			// instance.
			cf.loadXML();
			
			general = cf.getGeneralProperties();
			warranty = cf.getWarrantyProperties();
			troubleshoot = cf.getTroubleshootProperties();
			maintain = cf.getMaintainProperties();
			getAssist = cf.getGetAssistProperties();
			learn = cf.getLearnProperties();
			
		}

		public ConfigHelper(bool loadWarranty)
		{
			cf = new ConfiguratorClass(true);
			cf.loadXML();

			general = cf.getGeneralProperties();
			warranty = cf.getWarrantyProperties();
			troubleshoot = cf.getTroubleshootProperties();
			maintain = cf.getMaintainProperties();
			getAssist = cf.getGetAssistProperties();
			learn = cf.getLearnProperties();

			// With false, this constructor does the same work as the parameterless one. When true,
			// callWarranty runs after all six sections are cached, so the stored warranty object
			// is the one fetched before that call.
			if (loadWarranty)
			{
				cf.callWarranty("/a");
			}
		}

		public XmlDocument getXML()
		{
			return xmlDoc;
		}


		/// <summary>
		/// Returns the object cached at construction; it is not fetched again from the
		/// configurator.
		/// </summary>
		public General getGeneralProperties()
		{
			return general;
		}

		public Warranty getWarrantyProperties()
		{
			return warranty;
		}

		public Troubleshoot getTroubleshootProperties()
		{
			return troubleshoot;
		}

		public Maintain getMaintainProperties()
		{
			return maintain;
		}

		public GetAssist getGetAssistProperties()
		{
			return getAssist;
		}

		public Learn getLearnProperties()
		{
			return learn;
		}

		public String getExecutablePath(String path)
		{
			return cf.getExecutablePath(path);
		}

		public String getExecutableName(String command)
		{
			return cf.getExecutableName(command);
		}

		public String getExecutableArguments(String command)
		{
			return cf.getExecutableArguments(command);
		}

		public String getLocalization(String name, String locale)
		{
			return cf.getLocalization(name, locale);
		}

		public String getCurrentLocation()
		{
			return cf.getCurrentLocation();
		}

	}
}
