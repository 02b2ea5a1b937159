/*
 * Tracks request/response exchanges in two dictionaries, one keyed by request code and one by
 * response code, with both entries pointing to the same Conversation. Add registers a pair, and
 * ResponseReceived finds it by response code and marks it answered. When
 * CheckForwaitingConversations is on and nothing logged is still unanswered, ResponseReceived
 * raises OnNoWaitingConversations and then clears it. The listmanipulation flag makes Add and
 * WaitingConversations skip their work while DeleteFinishedConversations prunes answered pairs.
 */
using System.Collections.Generic;
using System.Linq;
using TelroZa.Core.Communication;

namespace TelroZa.Core.AppControl
{
    public class ConversationLog
    {
		private Dictionary<int, Conversation> RequestLog = new Dictionary<int, Conversation>();
		private Dictionary<int, Conversation> ResponseLog = new Dictionary<int, Conversation>();

        private bool listmanipulation;

        private bool checkForwaitingConversations;


		public Conversation Add(CommRequest requestCode, CommReceive responseCode)
		{
			int requestid = (int)requestCode;
			int responseid = (int)responseCode;
			Conversation convers = new Conversation(requestid, responseid);
			try
			{
				// A known request code is replaced in place. A new one is stored only while no
				// pruning runs; otherwise the conversation is returned without being stored.
				if(RequestLog.ContainsKey(requestid))
				{
					RequestLog[requestid] = convers;
					ResponseLog[responseid] = convers;
				}
				else if(!listmanipulation)
				{
					try
					{
						// Dictionary.Add throws on a key that is already present; the catch
						// swallows it, so Add still returns the conversation.
						RequestLog.Add(requestid, convers);
						ResponseLog.Add(responseid, convers);
					}
					catch
					{
						listmanipulation = false;
					}
				}
			}
			catch
			{
				listmanipulation = false;
			}
			return convers;
		}

        public bool CheckForwaitingConversations{
            get{ return checkForwaitingConversations; }
            set{ checkForwaitingConversations = value; }
        }

		public Conversation ResponseReceived(int responsecode)
		{
			if(ResponseLog.ContainsKey(responsecode))
			{
				Conversation convers = ResponseLog[responsecode];
				if(convers != null)
				{
					convers.ResponseReceived = true;
					// The non-short-circuit & always runs WaitingConversations, but the event
					// fires only when checking is on and nothing is waiting.
					if(CheckForwaitingConversations & !WaitingConversations())
					{
						DoOnNoWaitingConversations();
					}
				}
				return convers;

			}
			else
			{
				return null;
			}
		}

		public OnNoWaitingConversationsEvent OnNoWaitingConversations;

		protected virtual void DoOnNoWaitingConversations()
        {
            // Clearing the flag and the handler before invoking makes the handler fire once;
            // further notice needs a new handler and the flag set again.
            checkForwaitingConversations = false;
            if (OnNoWaitingConversations != null)
            {
                OnNoWaitingConversationsEvent handler = OnNoWaitingConversations;
                OnNoWaitingConversations = null;
                handler.Invoke();
            }
        }

		private void DeleteFinishedConversations()
		{
			if (!listmanipulation)
			{
				listmanipulation = true;
				// ToList takes a snapshot, so entries can be removed from the dictionaries during
				// the loop.
				foreach (Conversation convers in ResponseLog.Values.ToList())
				{
					if (convers.ResponseReceived)
					{
						ResponseLog.Remove(convers.ResponseCode);
						RequestLog.Remove(convers.RequestCode);
					}
				}
				listmanipulation = false;
			}
		}

		public bool WaitingConversations()
		{
			IList<Conversation> conversations = ResponseLog.Values.ToList();
			bool convWaiting = false;
			// While pruning is under way, this reports that no conversations are waiting.
			if (!listmanipulation)
			{
				for (int i = 0; i < conversations.Count; i++)
				{
					Conversation convers = conversations.ElementAt(i);
					if (convers != null)
					{
						if (!convers.ResponseReceived)
						{
							convWaiting = true;
						}
					}
				}
			}
			return convWaiting;
		}
	}
}
