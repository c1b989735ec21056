using System;
using System.Reflection;
using System.Threading;
using DorreVan.Common.Utility.Logging;

namespace DorreVan.Common.Messaging.Server
{
	/// <summary>
	/// Callback used to report non fatal errors
	/// </summary>
	internal delegate void NotifyWarningDelegate(object sender, Exception e);


	/// <summary>
	/// Responsible for scheduling automated running tasks
	/// </summary>
	internal interface IScheduleingService
	{
		/// <summary>
		/// Lock the database
		/// </summary>
		void Lock();


		/// <summary>
		/// Unlock the database
		/// </summary>
		void UnLock();


		/// <summary>
		/// Delete Expired Messages in the database
		/// </summary>
		void DeleteExpiredMessages();


		/// <summary>
		/// Update Next Alert Date and NumberOfOccurance in the database
		/// </summary>
		void UpdateAlertProperties();


		/// <summary>
		/// Query the minimum ExpireOn date in the database
		/// </summary>
		DateTime GetMinExpireOnDate();


		/// <summary>
		/// Query the minimum next alert date of the messages with alerts remaining in thd database
		/// </summary>
		DateTime GetMinNextAlertDate();

	} //end IScheduleingService


	/// <summary>
	/// Responsible for scheduling automated tasks
	/// </summary>
	internal class AlertServiceScheduler
	{
		IScheduleingService m_serviceInterface;
		Thread m_workerThread;
		bool m_bSwitch;
        NotifyWarningDelegate   m_warningCallback;
        object m_sharedLock = new object();

		public AlertServiceScheduler(IScheduleingService serviceInterface,NotifyWarningDelegate warningCallback)
		{
			m_serviceInterface = serviceInterface;
            m_warningCallback = warningCallback;
		}


		public void Start()
		{
           
			m_bSwitch = true;
			m_workerThread = new Thread(new ThreadStart(this.Process));
			m_workerThread.Start();
          

		}


		public void Stop()
		{
          
			try
			{
				System.Threading.Monitor.Enter(m_sharedLock);
				m_bSwitch = false;
				System.Threading.Monitor.Pulse(m_sharedLock);
			}
			finally
			{
				System.Threading.Monitor.Exit(m_sharedLock);
			}
			

		}


        public void Notify()
        {
            try
            {
                Monitor.Enter(m_sharedLock);
                Monitor.Pulse(m_sharedLock);
            }
            finally
            {
                Monitor.Exit(m_sharedLock);
            }

        }



		public  void Process()
		{
			while(m_bSwitch)
			{
				try
				{
					TimeSpan sleepDuration;
					
					try
					{
						m_serviceInterface.Lock();	
						System.Threading.Monitor.Enter(m_sharedLock);
						if(!m_bSwitch)
						{
							break; //get out of loop
						}

						DateTime dtMinDate = m_serviceInterface.GetMinExpireOnDate();
						DateTime dtMinNextAlert = m_serviceInterface.GetMinNextAlertDate();

						if(DateTime.Now >= dtMinDate)
						{
							m_serviceInterface.DeleteExpiredMessages();
							dtMinDate = m_serviceInterface.GetMinExpireOnDate();
						}

						if(DateTime.Now >= dtMinNextAlert)
						{
							m_serviceInterface.UpdateAlertProperties();
							dtMinNextAlert = m_serviceInterface.GetMinNextAlertDate();
						}

                        
                        if (dtMinNextAlert < dtMinDate)
                        {
                            sleepDuration = dtMinNextAlert - DateTime.Now;                            
                        }
                        else
                        {
                            sleepDuration = dtMinDate - DateTime.Now;
                            
                        }


					}
					finally
					{
						m_serviceInterface.UnLock();
					}

					if (sleepDuration.TotalMilliseconds > 0)
					{
						if (sleepDuration.TotalMilliseconds > int.MaxValue)
						{
							System.Threading.Monitor.Wait(m_sharedLock, int.MaxValue);
						}
						else
						{
							System.Threading.Monitor.Wait(m_sharedLock, sleepDuration);
						}
					}
					
					
				}
				catch(Exception ex)
				{				
					bool bRethrow = Log.HandleException(ex, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);               
					if (bRethrow)
					{
						throw;
					}
					else
					{						
                        if (System.Threading.Monitor.IsEntered(m_sharedLock))
                            System.Threading.Monitor.Exit(m_sharedLock);                       
						m_warningCallback(this, new ASSchedulerException(ex));	
					}
				}
				finally
				{
					try
					{
						if (System.Threading.Monitor.IsEntered(m_sharedLock))
							System.Threading.Monitor.Exit(m_sharedLock);
					}
					catch (Exception ex)
					{
						bool bRethrow = Log.HandleException(ex, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);               
						if (bRethrow)
						{
							throw;
						}
					}
				}

			}//end while

		}//end Process


	} //end AlertServiceScheduler

}
