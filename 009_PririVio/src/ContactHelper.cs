/*
 * Exposes the contact and warranty box service lists by forwarding each call to its own
 * ConfiguratorClass, created with true. Unlike ConfigHelper, it never calls loadXML.
 */
using System;
using Configurator;
using System.Collections;

namespace PririVio
{
	public class ContactHelper
	{
		private ConfiguratorClass helper;
		private ArrayList serviceProperties = new ArrayList();
		private String currentLocation = "";


		public ContactHelper()
		{
			helper = new ConfiguratorClass(true);
		}

		public ArrayList getContactServices()
		{
			return helper.getContactServices();
		}

		public ArrayList getWarrantyBoxServices()
		{
			return helper.getWarrantyBoxServices();
		}

	}

}
