using System.Security;
using System.Threading;

namespace QuaveTix
{
	public enum RequestStatus
	{
		Idle = 0,
		DataPending = 1,
		Finished = 2,
		Watching = 3,
		Expired = 4,
		Terminated = 5,
		RetryForServiceSessionKey = 6
	};

	public enum RequestType
	{
		Data = 0,
		Update = 1, //not wait for response e.g. update or insert
		Mismatch = 2
	};

	public enum WorkItemType
	{
		RequestSoap = 0,
		RequestWsdl = 1,
		Response = 2,
		Update = 3,
		RequestMethodReference = 4
	};

	internal class WorkItem
	{
		private System.Threading.EventWaitHandle _eventWaitForResponseHandle;

		public string Identifier { get; set; }
		public string Method { get; set; }
		public string Input { get; set; }
		public string Output { get; set; }

		//to be used in case of update
		//update data that needs to be written on socket
		public int RowId { get; set; }
		public RequestStatus Status { get; set; }

		public Credentials Credentials { get; set; }

		public bool BlockWaitingForData { get; set; }
		public int BlockingTime { get; set; }

		//handle is used when caller wait for the response to the 
		//request item they posted.  In this case caller has to wait
		//for response
		public bool WaitForResponse { get; set; }

		/// <summary>
		/// Only the two-argument constructor sets this; the parameterless one leaves RequestSoap
		/// (0).
		/// </summary>
		public WorkItemType ItemType { get; private set; }

		//to be used in case of request.
		//in case request is watch (i.e. periodic update) then we can specify how long request needs to be cached
		//this is in seconds
		public int Timeout { get; set; }

        public bool IsError { get; set; }


        public string UserName { get; set; }
        public string CompanyName { get; set; }
        public SecureString SecurePassword { get; set; }

        public WorkItem()
		{
			BlockWaitingForData = false;
		}
		/// <summary>
		/// Without a waitHandle, SetEvent has no effect and nobody is signalled.
		/// </summary>
		public WorkItem(WorkItemType itemType, EventWaitHandle waitHandle = null)
		{
			BlockWaitingForData = false;
			ItemType = itemType;
			_eventWaitForResponseHandle = waitHandle;
		}


		/// <summary>
		/// Signals whoever waits on the handle given at construction, typically once the response
		/// is ready.
		/// </summary>
		public void SetEvent()
		{
			if (this._eventWaitForResponseHandle != null)
			{
				this._eventWaitForResponseHandle.Set();
			}
		}
	}
}
