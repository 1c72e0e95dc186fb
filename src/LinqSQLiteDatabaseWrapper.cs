using System;
using System.Collections.Generic;
using TELTATRO.CoreKit;
using TELTATRO.LinqKit;

namespace TELTATRO.SQLiteKit
{
	/// <summary>
	/// Keeps one data context per connection string across instances when ShareDataContexts is set,
	/// counting how many wrappers hold each one.
	/// </summary>
	public class LinqSQLiteDatabaseWrapper : SQLiteDatabaseWrapper
	{
		public SharedDataContext DataContext
		{
			get
			{
				// A wrapper that does not share hands back its own context.
				if(!ShareDataContexts)
				{
					return mDataContext;
				}
				
				// No open connection means no context is created, cached or held.
				string key = ContextKey;
				if(!IsOpen)
				{
					return null;
				}
    			
				lock(DataContexts)
				{
					if(!DataContexts.TryGetValue(key, out mDataContext))
					{
						mDataContext = CreateDataContext();
						DataContexts.Add(key, mDataContext);
					}
					else
					{
						if(mDataContext.IsStale)
						{
							// A stale context is swapped for a fresh one under the same key, and
							// its holder count is carried over so later releases still reach zero.
							int refCnt = mDataContext.RefCount;
							mDataContext.Dispose();
							mDataContext = CreateDataContext();
							mDataContext.RefCount = refCnt;
							DataContexts[mDataContext.Key] = mDataContext;
						}
					}
				}
    			
				return mDataContext;
			}
		}
    
		public bool ShareDataContexts
		{
			get; set;
		}
		
		public string ContextKey
		{
			get
			{
				string key = null;
				if(Connection != null)
				{
					// The key is the connection string, so wrappers for the same file share one
					// entry.
					key = Connection.ConnectionString;
				}
				return key;
			}
		}
		private static Dictionary<string, SharedDataContext> DataContexts
		{
			get 
			{
				if(smDataContexts == null)
				{
					smDataContexts = new Dictionary<string, SharedDataContext>();
				}
				return smDataContexts;
			}
		}
		private static Dictionary<string, SharedDataContext> smDataContexts = new Dictionary<string, SharedDataContext>();
		private SharedDataContext mDataContext;
        	
		public LinqSQLiteDatabaseWrapper(IUrl url) : base(url)
		{
		}
        
		public override void Close()
		{
			base.Close();
			CloseDataContext();
		}
		
		public override void Connect()
		{
			// Runs once per instance; a context already held means the wrapper is connected.
			if(mDataContext == null)
			{	
				if(!IsOpen)
				{
					if(mConnection == null)
					{
						mConnection = CreateConnection();
					}
					if(mConnection.State == System.Data.ConnectionState.Closed)
					{
						mConnection.Open();
					}
				}
				
				// Opening the connection must come first because the context is built on
				// Connection.
				base.Connect();	
				mDataContext = CreateSharedDataContext();
			}
		}
        
		protected void CloseDataContext()
		{
			lock(DataContexts)
			{
				if(mDataContext != null)
				{
					var disposeDataContext = false;
					
					if(ShareDataContexts)
					{
						// Only the release that drops the count to zero removes the entry and
						// disposes the context.
						mDataContext.RefCount--;
						
						if(mDataContext.RefCount == 0)
						{
							DataContexts.Remove(mDataContext.Key);
							disposeDataContext = true;
						}
					}
					else
					{
						disposeDataContext = true;
					}
					
					if(disposeDataContext)
					{
						try
						{
							mDataContext.Dispose();
						}
						catch(Exception)
						{
							// infamous DataContext INTERNAL/race condition workaround
						}
					}
					
					// Cleared on every release, even when Dispose throws, so a later Connect
					// takes a new hold.
					mDataContext = null;
				}
			}
		}
        
		public virtual SharedDataContext CreateDataContext()
		{
			return new SharedDataContext(Connection);
		}
		
		public SharedDataContext CreateSharedDataContext()
		{
			if(!ShareDataContexts)
			{
				return CreateDataContext();
			}
			
			var dc = DataContext;
			// Every shared handout must be matched by one CloseDataContext, or the entry is never
			// removed.
			dc.RefCount++;
			return dc;
		}
		
		/// <summary>
		/// Drops the current DataContext and resets to a new one.  Usually used when
		/// doing bulk updates.
		/// </summary>
		public void RenewDataContext()
		{
			if(ShareDataContexts)
			{
				throw new InvalidOperationException("Shared DataContexts cannot be renewed.");
			}
			if(mDataContext != null)
			{
				mDataContext.Dispose();
			}
			SetDataContext(CreateDataContext());
		}
		
		public virtual void SetDataContext(SharedDataContext dc)
		{
			if(ShareDataContexts)
			{
				throw new InvalidOperationException("Shared DataContexts cannot be set.");
			}
			mDataContext = dc;
		}
        
		public override System.Data.Common.DbTransaction BeginTransaction()
		{
			// A null transaction leaves the context untouched.
			var trans = base.BeginTransaction();
			
			if(trans == null)
			{
				return null;
			}
			
			// Required for this to work with LinqToSql.
			DataContext.Transaction = Transaction;
			
			return Transaction;
		}
        
		/// <summary>
		/// Without an open transaction the context keeps its current Transaction.
		/// </summary>
		public override void CommitTransaction()
		{
			if(Transaction == null)
			{
				return;
			}
			
			base.CommitTransaction();
        
			// Required for this to work with LinqToSql.
			DataContext.Transaction = null;
		}
        
		public override void RollBackTransaction()
		{
			if(Transaction == null)
			{
				return;
			}
			
			base.RollBackTransaction();
        
			// Required for this to work with LinqToSql.
			DataContext.Transaction = null;
		}
	}
}
