using System;

namespace DorreVan.Common.Messaging.Server
{
	/// <summary>
	/// Base class for Alert Service Exceptions
	/// </summary>
	public class ASExceptions : Exception
	{		
		string  m_desc;
		Exception m_inner;

		public ASExceptions(string desc,Exception inner):base(desc,inner)
		{
			m_desc  = desc;
			m_inner = inner;

		}

		public string Description
		{
			get
			{
				return m_desc;
			}
		}

		public Exception Inner
		{
			get
			{
				return m_inner;
			}
		}

	}


	/// <summary>
	/// Inner exception could be of any type which has something to do with connection
	/// </summary>
	public class ASConnectionException :ASExceptions 
	{	

		public ASConnectionException(Exception inner) :this("error connection to db",inner)
		{		
		}

		public ASConnectionException(string desc,Exception inner):base(desc,inner)
		{
		}

		
	}

	/// <summary>
	/// Inner exception could be of any type which has something to do with reading db
	/// </summary>
	public class ASReadException : ASExceptions
	{

		public ASReadException(Exception inner) :this("error reading db",inner)
		{		
		}

		public ASReadException(string desc,Exception inner):base(desc,inner)
		{
		}

	}


	/// <summary>
	/// Inner exception could be of any type which has something to do with updating the db
	/// </summary>
	public class ASUpdateException : ASExceptions
	{

		public ASUpdateException(Exception inner) :this("error reading db",inner)
		{		
		}

		public ASUpdateException(string desc,Exception inner):base(desc,inner)
		{
		}
	}


	/// <summary>
	/// Inner exception could be of any type which has something to do scheduling a task
	/// </summary>
	public class ASSchedulerException : ASExceptions
	{

		public ASSchedulerException(Exception inner) :this("error in scheduler",inner)
		{		
		}

		public ASSchedulerException(string desc,Exception inner):base(desc,inner)
		{
		}
	}


	/// <summary>
	/// Inner exception could be of any type which has something to do with running an event
	/// </summary>
	public class ASEventDispatcherException : ASExceptions
	{

		public ASEventDispatcherException(Exception inner) :this("error in event dispathcer",inner)
		{		
		}

		public ASEventDispatcherException(string desc,Exception inner):base(desc,inner)
		{
		}
	}
}
