using System;

namespace DorreVan.Common.Messaging.Server
{
	/// <summary>
	/// Repsosible for creating and destroying Alert Service instance
	/// </summary>
	public class AlertServiceManager
	{
        static string ID_NEED_SHUTDOWN = "0C1D28D1-BB8C-46e9-BC0E-BA17C284E399";
		static AlertSericeImpl m_AlertSvcImpl = null;
        static string SHARED_ACCESS = "AlertServiceFactoryLock";


        /// <summary>
        /// Gets the the IMessagingServer object interface
        /// </summary>
        /// <returns>Interface of IMessagingServer</returns>
        public static DorreVan.Common.Messaging.Interface.IMessagingServer GetAlertService()
        {
            try
            {
                System.Threading.Monitor.Enter(SHARED_ACCESS);
                if (m_AlertSvcImpl == null)
                {
                    m_AlertSvcImpl = new AlertSericeImpl();
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(SHARED_ACCESS);
            }
            return m_AlertSvcImpl;
        }




		/// <summary>
		/// Shutdown the Alert Service
		/// </summary>
		public static void ShutDown(string GUID)
		{
			if(ID_NEED_SHUTDOWN.Equals(GUID) && m_AlertSvcImpl != null)
			{
				m_AlertSvcImpl.ShutDown();
			}
		}
	}
}
