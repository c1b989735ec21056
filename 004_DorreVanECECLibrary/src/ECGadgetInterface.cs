namespace DorreVan.EC.ECLibrary
{
	using System;
	using System.Collections.ObjectModel;
	using System.Collections.Specialized;
	using Microsoft.Win32;
    using DorreVan.Common.Utility.Logging;

	/// <summary>
	/// This is the interface to the EC Gadget: the small tool that sits hidden off the right of
	/// the screen and reveals the latest downloadable items from the Experience Center.
	/// This interface updates a collection in the regsitry furnishing the nitty gritty
	/// details needed for each item.
	/// </summary>
	class ECGadgetInterface
	{
		private static string denull(string s)
		{
			if (s == null)
				return "";
			return s;
		}

		/// <summary>
		/// Update called when user "hides" an item. the Experience Center code will retrieve
		/// moved items from AT_HIDDEN category when piecing together its category list.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		public static void updatehidden(object sender, NotifyCollectionChangedEventArgs args)
		{
			ECData ecdata = ECData.singleton;
			if (ecdata == null) return;
			ECCategory newcat = ecdata.find(ECConstants.NewCategoryID);
			if (newcat == null) return;

			update(newcat.Experiences, args);
		}

		/// <summary>
		/// Get the initial category used to select the tab
		/// </summary>
		/// <returns></returns>
		public static string getInitialCategory()
		{
			RegistryKey regKey = Registry.CurrentUser.OpenSubKey(ECConstants.GadgetRegPath, true);
			if (regKey == null) return null;
			string ret = (string)regKey.GetValue("Launching", null);
			if (ret == null)
			{
				regKey.Close();
				return null;
			}
			regKey.DeleteValue("Launching");
			regKey.Close();
			return ret;
		}

		/// <summary>
		/// version of update that doesn't take eventargs.
		/// </summary>
		/// <param name="sender"></param>
		public static void updateRegs(object sender)
		{
			update(sender, null);
		}

		/// <summary>
		/// This function is called when the New collection of experiences is modified.
		/// It writes, for each shown category holding new items, its id, title, icon and
		/// count of new items to the gadget's registry key, together with the totals.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		public static void update(object sender, NotifyCollectionChangedEventArgs args)
		{
			try
			{
				// init
				ECData ecdata = ECData.singleton;
				int cnt = 0;
				int total = 0;
				if (ecdata == null)
				{
					DorreVan.Common.Utility.Logging.Log.Info("Updating Gadget: ecdata is null.");
					return;
				}

				ObservableCollection<ECExperience> newlist = sender as ObservableCollection<ECExperience>;

				RegistryKey regKey = Registry.CurrentUser.OpenSubKey(ECConstants.GadgetRegPath, true);
				if (regKey == null)
				{
					regKey = Registry.CurrentUser.CreateSubKey(ECConstants.GadgetRegPath);
					if (regKey == null)
					{
						DorreVan.Common.Utility.Logging.Log.Info("Cannot create EC Gadget regkey: " + ECConstants.GadgetRegPath + " throwing ApplicationException...");
						throw new ApplicationException("Cannot create EC Gadget regkey: " + ECConstants.GadgetRegPath);
					}
				}

				// Delete all the values whose names are entirely lower case.
				string[] keys = regKey.GetValueNames();
				foreach (string k in keys)
				{
					if (!string.IsNullOrEmpty(k) && k.Equals(k.ToLower()))
					{
						regKey.DeleteValue(k);
					}
				}

				ObservableCollection<ECCategory> newcats = new ObservableCollection<ECCategory>();
				foreach (ECCategory c in ecdata.ShownCategories)
				{
					newcats.Add(c);
				}
				foreach (ECCategory c in newcats)
				{
					int xcnt = 0;
					if (newlist != null)
					{
						foreach (ECExperience e in newlist)
						{
							if (c.Contains(e)) xcnt++;
						}
						c.NewItemCnt = xcnt;
						if (xcnt > 0)
						{
							regKey.SetValue(string.Format("{0}.id", cnt),
								denull(c.Id), RegistryValueKind.String);
							regKey.SetValue(string.Format("{0}.title", cnt),
								denull(c.Title), RegistryValueKind.String);
							regKey.SetValue(string.Format("{0}.icon", cnt),
								denull(c.IconUrl), RegistryValueKind.String);
							regKey.SetValue(string.Format("{0}.count", cnt),
								xcnt, RegistryValueKind.String);
							cnt++;
						}
					}
				}
				regKey.SetValue("count", cnt, RegistryValueKind.String);
				if (newlist != null) total = newlist.Count;
				regKey.SetValue("total", total, RegistryValueKind.String);
				regKey.Close();
			}
			catch (Exception exc)
			{
                if (DorreVan.Common.Utility.Logging.Log.HandleException(exc, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType))
					throw;
			}
		}
	}
}
