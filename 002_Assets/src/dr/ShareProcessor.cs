/*
 * Tracks share and Facebook post requests as status objects and turns the finished ones into
 * queued Events. Each ManuaUpdate call polls every status, enqueues one Event per finished status
 * and drops it from its list. Unfinished statuses stay in the list for the next call. A separate
 * list of Actions is stepped one at a time from its head. The caller must call ManuaUpdate
 * regularly and drain results with PopEvent.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace dr
{
	/// <summary>
	/// Processes share and facebook post requests.
	/// Turns their results into events.
	/// </summary>
	public class ShareProcessor
	{
		public enum ShareType
		{
			None,
			Facebook,
			IOSShare
		};

		public enum State
		{
			None,
			PostDone,
			PostFailed,
			Canceled,
			Timeout,
			NoInternetConnection
		}

		public class Event
		{
			public State state;
			public string message = string.Empty;
			public object param;
			public ShareType shareType;

			public Event(State s, string m, object p, ShareType st) { state = s; message = m; param = p; shareType = st; }
		}

		/// <summary>
		/// A queued step: postAction runs once when the step is fired. postHandler runs when the
		/// step reaches Complete, and timeoutHandler runs if it stays fired too long.
		/// </summary>
		class Action
		{
			public System.Action postAction;
			public object postParam;
			public System.Action postHandler;
			public System.Action timeoutHandler;
			public enum State
			{
				Created,
				Fired,
				Complete
			}
			public State state;
			/// <summary>
			/// Wait time added up on each update while the step is in the Fired state.
			/// </summary>
			public float time;
		}

		private List<Facebook.ActionStatus> m_facebookPosts = new List<Facebook.ActionStatus>();
		
		private List<Share.ShareStatus> m_shares = new List<Share.ShareStatus>();
		
		List<Action> m_actions = new List<Action>(4);
		Queue<Event> m_events = new Queue<Event>(4);

		/// <summary>
		/// Returns the oldest event, or null when the queue is empty, so callers can loop until
		/// null.
		/// </summary>
		public Event PopEvent()
		{
			return (m_events.Count > 0 ? m_events.Dequeue() : null);
		}

		/// <summary>
		/// Always returns true; the real outcome arrives later as an Event.
		/// </summary>
		public bool FacebookShare(string text, Texture2D image)
		{
			Facebook.ActionStatus status = Facebook.PostPicture(image, text);
			m_facebookPosts.Add(status);
			return true;
		}

		public bool ShareMessage(string message)
		{
			Share.ShareStatus status = Share.ShareMessage(message);
			m_shares.Add(status);
			return true;
		}

		public bool ShareImage(string message, byte[] image, string url)
		{
			Share.ShareStatus status = Share.ShareImage(message, image, url);
			m_shares.Add(status);
			return true;
		}

		public void ManuaUpdate()
		{
			if (m_actions.Count > 0)
			{
				// Only the head action advances, so later actions wait until it is removed.
				Action action = m_actions[0];
				switch (action.state)
				{
				case Action.State.Created:
					action.postAction();
					action.state = Action.State.Fired;
					break;
					
				case Action.State.Fired:
					// The wait grows by App.waitDeltaTime per call; once it reaches
					// Constants.waitPostTime, the timeout handler runs and the action is dropped.
					action.time += App.waitDeltaTime;
					if (action.time >= Constants.waitPostTime)
					{
						if (action.timeoutHandler != null)
							action.timeoutHandler();
						m_actions.RemoveAt(0);
					}
					break;
					
				case Action.State.Complete:
					if (action.postHandler != null)
						action.postHandler();
					m_actions.RemoveAt(0);
					break;
				}
			}

			// Iterating backwards lets RemoveAt(i) leave unvisited entries in place. It also means
			// shares finishing in the same call are queued newest first.
			for (int i = m_shares.Count - 1; i >= 0; --i)
			{
				Share.ShareStatus status = m_shares[i];
				switch (status.status)
				{
				case Share.ShareStatus.Status.Shared:
					// Every entry in m_shares is tagged IOSShare, whichever platform path produced
					// it.
					m_events.Enqueue(new Event(State.PostDone, string.Empty, null, ShareType.IOSShare));
					break;
				case Share.ShareStatus.Status.Cancelled:
					m_events.Enqueue(new Event(State.Canceled, string.Empty, null, ShareType.IOSShare));
					break;
				case Share.ShareStatus.Status.Error:
					m_events.Enqueue(new Event(State.PostFailed, status.errorMessage, null, ShareType.IOSShare));
					break;
				// A status still Sharing skips removal and is checked again on the next call.
				default:
					continue;
				}
				m_shares.RemoveAt(i);
			}

			for (int i = m_facebookPosts.Count - 1; i >= 0; --i)
			{
				Facebook.ActionStatus status = m_facebookPosts[i];
				switch (status.status)
				{
				case Facebook.ActionStatus.Status.Done:
					m_events.Enqueue(new Event(State.PostDone, "Posted", null, ShareType.Facebook));
					break;
				case Facebook.ActionStatus.Status.Cancelled:
					m_events.Enqueue(new Event(State.Canceled, string.Empty, null, ShareType.Facebook));
					break;
				case Facebook.ActionStatus.Status.Error:
					// Facebook errors get this fixed text rather than a message taken from the
					// status.
					m_events.Enqueue(new Event(State.PostFailed, "An error occurred during posting", null, ShareType.Facebook));
					break;
				default:
					continue;
				}
				m_facebookPosts.RemoveAt(i);
			}
		}
	}
}
