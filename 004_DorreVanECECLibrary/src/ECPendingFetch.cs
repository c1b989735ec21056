namespace DorreVan.EC.ECLibrary
{
	using System;
    using System.Collections.ObjectModel;
	using DorreVan.Common.Utility;
	using DorreVan.Common.Utility.Logging;

	/// <summary>
	/// ECPendingFetch represents an URL that is pending retrieval. Each pending
	/// fetch is queued and handed to its callback at idle time.
	/// </summary>
	class ECPendingFetch
	{   
		/*
		 * This delegate defines the header of the function that you need to hand the system
		 * so it can call you back when something interesting happens.
		 */
        public delegate void Callback(string s);
		
		private static Collection<ECPendingFetch> pending = new Collection<ECPendingFetch>();

		private string url;
		private Callback callback;

        /// <summary>
        /// Makes a new pending fetch that will be fulfilled by calling
        /// callback with the specified url.
        /// </summary>
        /// <param name="url">URL being fetched</param>
        /// <param name="callback">Callback function to call when complete</param>
        public ECPendingFetch(string url, Callback callback)
		{
       		this.url = url;
       		this.callback = callback;
        	lock (pending)
        	{
         		pending.Add(this);
            }
		}

        /// <summary>
        /// Returns the number of pending fetches
        /// </summary>
        /// <returns></returns>
        public static int Remaining()
        {
            int sz = -1;
            lock (pending)
            {
                sz = pending.Count;
            }
            return sz;
        }

        /// <summary>
        /// Called at Idle time, this will trigger one of the callbacks with the queued url.
        /// </summary>
        public static void DoOne()
        {
            ECPendingFetch fetch = null;
            lock (pending)
            {
                if (pending.Count != 0)
                {
                    fetch = pending[0];
                    pending.Remove(fetch);
                }
            }
            if (fetch == null)
                return;
            try
            {
                fetch.callback(fetch.url);
            }
            catch (Exception ex)
            {
				DorreVan.Common.Utility.Logging.Log.Error("Exception in DoOne:" + ex);
                if (DorreVan.Common.Utility.Logging.Log.HandleException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType))
                    throw;
            }
        }
	}
}
