/*
 * Bridges COM events of a mail item to .NET handlers by keeping one connection-point subscription
 * per handler. The constructor stores the item's connection point container, and the first add_
 * call runs Init, which looks up the event connection point and creates the helper list. Each add_
 * call creates a sink helper, registers it with Advise and keeps it with its cookie and delegate.
 * The matching remove_ call finds that helper and unregisters it with Unadvise; when it was the
 * last helper, it releases the connection point and drops the list, so a later add_ starts over.
 * All add_ and remove_ calls take the same lock on this object.
 */
using System;
using System.Runtime.InteropServices;

namespace Outlook
{
	sealed internal partial class ItemEvents_10_EventProvider : ItemEvents_10_Event, IDisposable
	{
		/// <summary>
		/// Set once by the constructor and read only by Init, which may run more than once over the
		/// object's life because the connection point is fetched again after each release.
		/// </summary>
		System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
		/// <summary>
		/// Holds one sink helper per successful add_ call, in subscription order. It is null until
		/// the first add_ and null again after the last helper is removed, which is how every
		/// remove_ method tells that nothing is subscribed.
		/// </summary>
		System.Collections.ArrayList m_aEventSinkHelpers;
		/// <summary>
		/// All Advise and Unadvise calls go through this connection point. Null means it was never
		/// fetched or has been released, and every add_ checks for that before using it.
		/// </summary>
		System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

		/// <summary>
		/// Fetches the connection point for the item's event interface and starts a new, empty
		/// helper list. It overwrites both fields, so add_ calls it only while the connection point
		/// is null, and always under the lock.
		/// </summary>
		private void Init()
		{
			System.Runtime.InteropServices.ComTypes.IConnectionPoint pCP = null;
			// Interface identifier of the event interface, given as its 16 raw bytes in the order
			// the Guid(byte[]) constructor expects.
			System.Guid tmp_guid = new Guid(new byte[] { 0x2B, 0x30, 0x06, 0x00, 0x00, 0x00, 0x00, 0x00, 0xC0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x46 });
			// The interop declaration turns a failing result into an exception, so if the
			// container has no such connection point the add_ call aborts here and no helper is
			// created.
			m_ConnectionPointContainer.FindConnectionPoint(ref tmp_guid, out pCP);
			m_ConnectionPoint = (System.Runtime.InteropServices.ComTypes.IConnectionPoint)pCP;
			// A fresh list is made each time, so helpers from an earlier, already released
			// connection point never mix with new ones.
			m_aEventSinkHelpers = new System.Collections.ArrayList();
		}

		#region Event Open

		/// <summary>
		/// Subscribes param0 to the Open event. Each call adds its own helper even when the same
		/// delegate is already subscribed, so adding a handler twice makes two COM subscriptions
		/// and needs two remove_Open calls.
		/// </summary>
		public void add_Open(ItemEvents_10_OpenEventHandler param0)
		{
			lock (this)
			{
				int cookie = default(int);
				// The first subscription of any event, or the first one after the last helper was
				// removed, looks up the connection point here.
				if (m_ConnectionPoint == null)
					Init();

				// Only the Open delegate field is set on this helper, and remove_Open finds the
				// helper again by that field alone.
				ItemEvents_10_SinkHelper eventSinkHelper = new ItemEvents_10_SinkHelper();
				// Advise registers the helper as a sink with the event source and returns a cookie
				// for this one subscription. If Advise throws, the helper is never added to the
				// list.
				m_ConnectionPoint.Advise(eventSinkHelper, out cookie);
				// The cookie is what Unadvise needs later to cancel exactly this subscription and
				// no other.
				eventSinkHelper.m_dwCookie = cookie;
				eventSinkHelper.m_OpenDelegate = param0;
				m_aEventSinkHelpers.Add(eventSinkHelper);
			}
		}

		/// <summary>
		/// Unsubscribes the first helper whose Open delegate equals param0. Delegate equality
		/// compares target and method, so a new delegate made from the same method on the same
		/// instance still matches. A handler that was never added, or a null one, matches nothing
		/// and the call has no effect.
		/// </summary>
		public void remove_Open(ItemEvents_10_OpenEventHandler param0)
		{
			lock (this)
			{
				// A null list means nothing is subscribed, including before any add_ call, so
				// there is no connection point to unadvise.
				if (m_aEventSinkHelpers == null)
					return;
				// Count is read before any removal. The loop breaks right after RemoveAt, so the
				// indexes that shift after the removed entry are never read.
				int count = m_aEventSinkHelpers.Count;
				for (int i = 0; i < count; i++)
				{
					ItemEvents_10_SinkHelper eventSinkHelper =
						(ItemEvents_10_SinkHelper)m_aEventSinkHelpers[i];
					// Helpers made for other events have a null Open field and are skipped here,
					// as are Open helpers that hold another delegate.
					if (eventSinkHelper.m_OpenDelegate == null ||
						!eventSinkHelper.m_OpenDelegate.Equals(param0))
						continue;
					m_aEventSinkHelpers.RemoveAt(i);
					// Cancels the COM subscription using the cookie saved by add_Open.
					m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
					// count is the size before removal, so 1 means the list is now empty. Example:
					// after add_Open and add_Send, remove_Open sees 2 and only unadvises; a
					// following remove_Send sees 1 and also releases the connection point.
					if (count == 1)
					{
						// Releasing the connection point and nulling both fields puts the object
						// back in its unused state, so the next add_ of any event runs Init again.
						if (Marshal.IsComObject(m_ConnectionPoint)) System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
						m_ConnectionPoint = null;
						m_aEventSinkHelpers = null;
					}
					// Only one matching helper is removed per call, even if the same handler was
					// added more than once.
					break;
				}
			}
		}

		#endregion Event Open

		#region Event CustomAction

		/// <summary>
		/// Subscribes param0 to CustomAction by the same steps as add_Open, keeping the delegate in
		/// the helper's CustomAction field.
		/// </summary>
		public void add_CustomAction(ItemEvents_10_CustomActionEventHandler param0)
		{
			lock (this)
			{
				int cookie = default(int);
				if (m_ConnectionPoint == null)
					Init();

				ItemEvents_10_SinkHelper eventSinkHelper = new ItemEvents_10_SinkHelper();
				m_ConnectionPoint.Advise(eventSinkHelper, out cookie);
				eventSinkHelper.m_dwCookie = cookie;
				eventSinkHelper.m_CustomActionDelegate = param0;
				m_aEventSinkHelpers.Add(eventSinkHelper);
			}
		}

		/// <summary>
		/// Matches only on the CustomAction field. The connection point is released only when the
		/// removed helper was the last one of any event.
		/// </summary>
		public void remove_CustomAction(ItemEvents_10_CustomActionEventHandler param0)
		{
			lock (this)
			{
				if (m_aEventSinkHelpers == null)
					return;
				int count = m_aEventSinkHelpers.Count;
				for (int i = 0; i < count; i++)
				{
					ItemEvents_10_SinkHelper eventSinkHelper =
						(ItemEvents_10_SinkHelper)m_aEventSinkHelpers[i];
					if (eventSinkHelper.m_CustomActionDelegate == null ||
						!eventSinkHelper.m_CustomActionDelegate.Equals(param0))
						continue;
					m_aEventSinkHelpers.RemoveAt(i);
					m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
					if (count == 1)
					{
						if (Marshal.IsComObject(m_ConnectionPoint)) System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
						m_ConnectionPoint = null;
						m_aEventSinkHelpers = null;
					}
					break;
				}
			}
		}

		#endregion Event CustomAction

		#region Event CustomPropertyChange

		/// <summary>
		/// Each CustomPropertyChange subscription gets its own helper and cookie on the connection
		/// point that all events share.
		/// </summary>
		public void add_CustomPropertyChange(ItemEvents_10_CustomPropertyChangeEventHandler param0)
		{
			lock (this)
			{
				int cookie = default(int);
				if (m_ConnectionPoint == null)
					Init();

				ItemEvents_10_SinkHelper eventSinkHelper = new ItemEvents_10_SinkHelper();
				m_ConnectionPoint.Advise(eventSinkHelper, out cookie);
				eventSinkHelper.m_dwCookie = cookie;
				eventSinkHelper.m_CustomPropertyChangeDelegate = param0;
				m_aEventSinkHelpers.Add(eventSinkHelper);
			}
		}

		/// <summary>
		/// A helper that holds a handler for another event is never removed here, because only the
		/// CustomPropertyChange field is compared.
		/// </summary>
		public void remove_CustomPropertyChange(ItemEvents_10_CustomPropertyChangeEventHandler param0)
		{
			lock (this)
			{
				if (m_aEventSinkHelpers == null)
					return;
				int count = m_aEventSinkHelpers.Count;
				for (int i = 0; i < count; i++)
				{
					ItemEvents_10_SinkHelper eventSinkHelper =
						(ItemEvents_10_SinkHelper)m_aEventSinkHelpers[i];
					if (eventSinkHelper.m_CustomPropertyChangeDelegate == null ||
						!eventSinkHelper.m_CustomPropertyChangeDelegate.Equals(param0))
						continue;
					m_aEventSinkHelpers.RemoveAt(i);
					m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
					if (count == 1)
					{
						if (Marshal.IsComObject(m_ConnectionPoint)) System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
						m_ConnectionPoint = null;
						m_aEventSinkHelpers = null;
					}
					break;
				}
			}
		}

		#endregion Event CustomPropertyChange

		#region Event Forward

		/// <summary>
		/// Subscribes to Forward. Every helper is a separate Advise on the same connection point,
		/// so each handler costs its own COM subscription.
		/// </summary>
		public void add_Forward(ItemEvents_10_ForwardEventHandler param0)
		{
			lock (this)
			{
				int cookie = default(int);
				if (m_ConnectionPoint == null)
					Init();

				ItemEvents_10_SinkHelper eventSinkHelper = new ItemEvents_10_SinkHelper();
				m_ConnectionPoint.Advise(eventSinkHelper, out cookie);
				eventSinkHelper.m_dwCookie = cookie;
				eventSinkHelper.m_ForwardDelegate = param0;
				m_aEventSinkHelpers.Add(eventSinkHelper);
			}
		}

		/// <summary>
		/// Removing a Forward handler while helpers for other events remain leaves the connection
		/// point open for them.
		/// </summary>
		public void remove_Forward(ItemEvents_10_ForwardEventHandler param0)
		{
			lock (this)
			{
				if (m_aEventSinkHelpers == null)
					return;
				int count = m_aEventSinkHelpers.Count;
				for (int i = 0; i < count; i++)
				{
					ItemEvents_10_SinkHelper eventSinkHelper =
						(ItemEvents_10_SinkHelper)m_aEventSinkHelpers[i];
					if (eventSinkHelper.m_ForwardDelegate == null ||
						!eventSinkHelper.m_ForwardDelegate.Equals(param0))
						continue;
					m_aEventSinkHelpers.RemoveAt(i);
					m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
					if (count == 1)
					{
						if (Marshal.IsComObject(m_ConnectionPoint)) System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
						m_ConnectionPoint = null;
						m_aEventSinkHelpers = null;
					}
					break;
				}
			}
		}

		#endregion Event Forward

		#region Event Close

		/// <summary>
		/// Subscribes to Close. The null check, Init and Advise all run inside the lock, so two
		/// first subscriptions cannot both fetch the connection point.
		/// </summary>
		public void add_Close(ItemEvents_10_CloseEventHandler param0)
		{
			lock (this)
			{
				int cookie = default(int);
				if (m_ConnectionPoint == null)
					Init();

				ItemEvents_10_SinkHelper eventSinkHelper = new ItemEvents_10_SinkHelper();
				m_ConnectionPoint.Advise(eventSinkHelper, out cookie);
				eventSinkHelper.m_dwCookie = cookie;
				eventSinkHelper.m_CloseDelegate = param0;
				m_aEventSinkHelpers.Add(eventSinkHelper);
			}
		}

		/// <summary>
		/// If no helper holds this Close handler, the loop ends without a match and the list and
		/// connection point are left as they were.
		/// </summary>
		public void remove_Close(ItemEvents_10_CloseEventHandler param0)
		{
			lock (this)
			{
				if (m_aEventSinkHelpers == null)
					return;
				int count = m_aEventSinkHelpers.Count;
				for (int i = 0; i < count; i++)
				{
					ItemEvents_10_SinkHelper eventSinkHelper =
						(ItemEvents_10_SinkHelper)m_aEventSinkHelpers[i];
					if (eventSinkHelper.m_CloseDelegate == null ||
						!eventSinkHelper.m_CloseDelegate.Equals(param0))
						continue;
					m_aEventSinkHelpers.RemoveAt(i);
					m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
					if (count == 1)
					{
						if (Marshal.IsComObject(m_ConnectionPoint)) System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
						m_ConnectionPoint = null;
						m_aEventSinkHelpers = null;
					}
					break;
				}
			}
		}

		#endregion Event Close

		#region Event PropertyChange

		/// <summary>
		/// Subscribes to PropertyChange. The helper is appended, so list order follows subscription
		/// order across all events.
		/// </summary>
		public void add_PropertyChange(ItemEvents_10_PropertyChangeEventHandler param0)
		{
			lock (this)
			{
				int cookie = default(int);
				if (m_ConnectionPoint == null)
					Init();

				ItemEvents_10_SinkHelper eventSinkHelper = new ItemEvents_10_SinkHelper();
				m_ConnectionPoint.Advise(eventSinkHelper, out cookie);
				eventSinkHelper.m_dwCookie = cookie;
				eventSinkHelper.m_PropertyChangeDelegate = param0;
				m_aEventSinkHelpers.Add(eventSinkHelper);
			}
		}

		/// <summary>
		/// The search runs from index 0, so the earliest-added helper with this PropertyChange
		/// handler is the one removed.
		/// </summary>
		public void remove_PropertyChange(ItemEvents_10_PropertyChangeEventHandler param0)
		{
			lock (this)
			{
				if (m_aEventSinkHelpers == null)
					return;
				int count = m_aEventSinkHelpers.Count;
				for (int i = 0; i < count; i++)
				{
					ItemEvents_10_SinkHelper eventSinkHelper =
						(ItemEvents_10_SinkHelper)m_aEventSinkHelpers[i];
					if (eventSinkHelper.m_PropertyChangeDelegate == null ||
						!eventSinkHelper.m_PropertyChangeDelegate.Equals(param0))
						continue;
					m_aEventSinkHelpers.RemoveAt(i);
					m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
					if (count == 1)
					{
						if (Marshal.IsComObject(m_ConnectionPoint)) System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
						m_ConnectionPoint = null;
						m_aEventSinkHelpers = null;
					}
					break;
				}
			}
		}

		#endregion Event PropertyChange

		#region Event Read

		/// <summary>
		/// Subscribes to Read, with the same lazy Init as the other add_ methods.
		/// </summary>
		public void add_Read(ItemEvents_10_ReadEventHandler param0)
		{
			lock (this)
			{
				int cookie = default(int);
				if (m_ConnectionPoint == null)
					Init();

				ItemEvents_10_SinkHelper eventSinkHelper = new ItemEvents_10_SinkHelper();
				m_ConnectionPoint.Advise(eventSinkHelper, out cookie);
				eventSinkHelper.m_dwCookie = cookie;
				eventSinkHelper.m_ReadDelegate = param0;
				m_aEventSinkHelpers.Add(eventSinkHelper);
			}
		}

		/// <summary>
		/// If the last helper of any event has already gone, the list is null and this returns at
		/// once without touching the connection point.
		/// </summary>
		public void remove_Read(ItemEvents_10_ReadEventHandler param0)
		{
			lock (this)
			{
				if (m_aEventSinkHelpers == null)
					return;
				int count = m_aEventSinkHelpers.Count;
				for (int i = 0; i < count; i++)
				{
					ItemEvents_10_SinkHelper eventSinkHelper =
						(ItemEvents_10_SinkHelper)m_aEventSinkHelpers[i];
					if (eventSinkHelper.m_ReadDelegate == null ||
						!eventSinkHelper.m_ReadDelegate.Equals(param0))
						continue;
					m_aEventSinkHelpers.RemoveAt(i);
					m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
					if (count == 1)
					{
						if (Marshal.IsComObject(m_ConnectionPoint)) System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
						m_ConnectionPoint = null;
						m_aEventSinkHelpers = null;
					}
					break;
				}
			}
		}

		#endregion Event Read

		#region Event Reply

		/// <summary>
		/// Subscribes to Reply, storing the handler in the helper's Reply field next to its cookie.
		/// </summary>
		public void add_Reply(ItemEvents_10_ReplyEventHandler param0)
		{
			lock (this)
			{
				int cookie = default(int);
				if (m_ConnectionPoint == null)
					Init();

				ItemEvents_10_SinkHelper eventSinkHelper = new ItemEvents_10_SinkHelper();
				m_ConnectionPoint.Advise(eventSinkHelper, out cookie);
				eventSinkHelper.m_dwCookie = cookie;
				eventSinkHelper.m_ReplyDelegate = param0;
				m_aEventSinkHelpers.Add(eventSinkHelper);
			}
		}

		/// <summary>
		/// Unadvises the first Reply helper holding param0 and drops it from the list.
		/// </summary>
		public void remove_Reply(ItemEvents_10_ReplyEventHandler param0)
		{
			lock (this)
			{
				if (m_aEventSinkHelpers == null)
					return;
				int count = m_aEventSinkHelpers.Count;
				for (int i = 0; i < count; i++)
				{
					ItemEvents_10_SinkHelper eventSinkHelper =
						(ItemEvents_10_SinkHelper)m_aEventSinkHelpers[i];
					if (eventSinkHelper.m_ReplyDelegate == null ||
						!eventSinkHelper.m_ReplyDelegate.Equals(param0))
						continue;
					m_aEventSinkHelpers.RemoveAt(i);
					m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
					if (count == 1)
					{
						if (Marshal.IsComObject(m_ConnectionPoint)) System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
						m_ConnectionPoint = null;
						m_aEventSinkHelpers = null;
					}
					break;
				}
			}
		}

		#endregion Event Reply

		#region Event ReplyAll

		/// <summary>
		/// Subscribes to ReplyAll. If Advise fails, no helper is kept, but a connection point
		/// fetched by Init in this call stays set.
		/// </summary>
		public void add_ReplyAll(ItemEvents_10_ReplyAllEventHandler param0)
		{
			lock (this)
			{
				int cookie = default(int);
				if (m_ConnectionPoint == null)
					Init();

				ItemEvents_10_SinkHelper eventSinkHelper = new ItemEvents_10_SinkHelper();
				m_ConnectionPoint.Advise(eventSinkHelper, out cookie);
				eventSinkHelper.m_dwCookie = cookie;
				eventSinkHelper.m_ReplyAllDelegate = param0;
				m_aEventSinkHelpers.Add(eventSinkHelper);
			}
		}

		/// <summary>
		/// Removes one ReplyAll helper per call; a handler added twice needs this called twice.
		/// </summary>
		public void remove_ReplyAll(ItemEvents_10_ReplyAllEventHandler param0)
		{
			lock (this)
			{
				if (m_aEventSinkHelpers == null)
					return;
				int count = m_aEventSinkHelpers.Count;
				for (int i = 0; i < count; i++)
				{
					ItemEvents_10_SinkHelper eventSinkHelper =
						(ItemEvents_10_SinkHelper)m_aEventSinkHelpers[i];
					if (eventSinkHelper.m_ReplyAllDelegate == null ||
						!eventSinkHelper.m_ReplyAllDelegate.Equals(param0))
						continue;
					m_aEventSinkHelpers.RemoveAt(i);
					m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
					if (count == 1)
					{
						if (Marshal.IsComObject(m_ConnectionPoint)) System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
						m_ConnectionPoint = null;
						m_aEventSinkHelpers = null;
					}
					break;
				}
			}
		}

		#endregion Event ReplyAll

		#region Event Send

		/// <summary>
		/// Subscribes to Send with its own helper and cookie.
		/// </summary>
		public void add_Send(ItemEvents_10_SendEventHandler param0)
		{
			lock (this)
			{
				int cookie = default(int);
				if (m_ConnectionPoint == null)
					Init();

				ItemEvents_10_SinkHelper eventSinkHelper = new ItemEvents_10_SinkHelper();
				m_ConnectionPoint.Advise(eventSinkHelper, out cookie);
				eventSinkHelper.m_dwCookie = cookie;
				eventSinkHelper.m_SendDelegate = param0;
				m_aEventSinkHelpers.Add(eventSinkHelper);
			}
		}

		/// <summary>
		/// Unadvises the first Send helper whose delegate equals param0 and releases the connection
		/// point when it was the only helper left.
		/// </summary>
		public void remove_Send(ItemEvents_10_SendEventHandler param0)
		{
			lock (this)
			{
				if (m_aEventSinkHelpers == null)
					return;
				int count = m_aEventSinkHelpers.Count;
				for (int i = 0; i < count; i++)
				{
					ItemEvents_10_SinkHelper eventSinkHelper =
						(ItemEvents_10_SinkHelper)m_aEventSinkHelpers[i];
					if (eventSinkHelper.m_SendDelegate == null ||
						!eventSinkHelper.m_SendDelegate.Equals(param0))
						continue;
					m_aEventSinkHelpers.RemoveAt(i);
					m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
					if (count == 1)
					{
						if (Marshal.IsComObject(m_ConnectionPoint)) System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
						m_ConnectionPoint = null;
						m_aEventSinkHelpers = null;
					}
					break;
				}
			}
		}

		#endregion Event Send

		#region Event Write

		/// <summary>
		/// Subscribes to Write, adding a helper even if another event already uses the connection
		/// point.
		/// </summary>
		public void add_Write(ItemEvents_10_WriteEventHandler param0)
		{
			lock (this)
			{
				int cookie = default(int);
				if (m_ConnectionPoint == null)
					Init();

				ItemEvents_10_SinkHelper eventSinkHelper = new ItemEvents_10_SinkHelper();
				m_ConnectionPoint.Advise(eventSinkHelper, out cookie);
				eventSinkHelper.m_dwCookie = cookie;
				eventSinkHelper.m_WriteDelegate = param0;
				m_aEventSinkHelpers.Add(eventSinkHelper);
			}
		}

		/// <summary>
		/// Only the Write field is compared, so helpers of other events are never removed here.
		/// </summary>
		public void remove_Write(ItemEvents_10_WriteEventHandler param0)
		{
			lock (this)
			{
				if (m_aEventSinkHelpers == null)
					return;
				int count = m_aEventSinkHelpers.Count;
				for (int i = 0; i < count; i++)
				{
					ItemEvents_10_SinkHelper eventSinkHelper =
						(ItemEvents_10_SinkHelper)m_aEventSinkHelpers[i];
					if (eventSinkHelper.m_WriteDelegate == null ||
						!eventSinkHelper.m_WriteDelegate.Equals(param0))
						continue;
					m_aEventSinkHelpers.RemoveAt(i);
					m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
					if (count == 1)
					{
						if (Marshal.IsComObject(m_ConnectionPoint)) System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
						m_ConnectionPoint = null;
						m_aEventSinkHelpers = null;
					}
					break;
				}
			}
		}

		#endregion Event Write

		#region Event BeforeCheckNames

		/// <summary>
		/// Subscribes to BeforeCheckNames, creating the connection point first if none is held.
		/// </summary>
		public void add_BeforeCheckNames(ItemEvents_10_BeforeCheckNamesEventHandler param0)
		{
			lock (this)
			{
				int cookie = default(int);
				if (m_ConnectionPoint == null)
					Init();

				ItemEvents_10_SinkHelper eventSinkHelper = new ItemEvents_10_SinkHelper();
				m_ConnectionPoint.Advise(eventSinkHelper, out cookie);
				eventSinkHelper.m_dwCookie = cookie;
				eventSinkHelper.m_BeforeCheckNamesDelegate = param0;
				m_aEventSinkHelpers.Add(eventSinkHelper);
			}
		}

		/// <summary>
		/// Unadvises and removes the first matching BeforeCheckNames helper, and clears all state
		/// when it was the last one.
		/// </summary>
		public void remove_BeforeCheckNames(ItemEvents_10_BeforeCheckNamesEventHandler param0)
		{
			lock (this)
			{
				if (m_aEventSinkHelpers == null)
					return;
				int count = m_aEventSinkHelpers.Count;
				for (int i = 0; i < count; i++)
				{
					ItemEvents_10_SinkHelper eventSinkHelper =
						(ItemEvents_10_SinkHelper)m_aEventSinkHelpers[i];
					if (eventSinkHelper.m_BeforeCheckNamesDelegate == null ||
						!eventSinkHelper.m_BeforeCheckNamesDelegate.Equals(param0))
						continue;
					m_aEventSinkHelpers.RemoveAt(i);
					m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
					if (count == 1)
					{
						if (Marshal.IsComObject(m_ConnectionPoint)) System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
						m_ConnectionPoint = null;
						m_aEventSinkHelpers = null;
					}
					break;
				}
			}
		}

		#endregion Event BeforeCheckNames

		#region Event AttachmentAdd

		/// <summary>
		/// Subscribes to AttachmentAdd with its own COM subscription.
		/// </summary>
		public void add_AttachmentAdd(ItemEvents_10_AttachmentAddEventHandler param0)
		{
			lock (this)
			{
				int cookie = default(int);
				if (m_ConnectionPoint == null)
					Init();

				ItemEvents_10_SinkHelper eventSinkHelper = new ItemEvents_10_SinkHelper();
				m_ConnectionPoint.Advise(eventSinkHelper, out cookie);
				eventSinkHelper.m_dwCookie = cookie;
				eventSinkHelper.m_AttachmentAddDelegate = param0;
				m_aEventSinkHelpers.Add(eventSinkHelper);
			}
		}

		/// <summary>
		/// A null param0 matches nothing, since Equals(null) is false for every stored delegate.
		/// </summary>
		public void remove_AttachmentAdd(ItemEvents_10_AttachmentAddEventHandler param0)
		{
			lock (this)
			{
				if (m_aEventSinkHelpers == null)
					return;
				int count = m_aEventSinkHelpers.Count;
				for (int i = 0; i < count; i++)
				{
					ItemEvents_10_SinkHelper eventSinkHelper =
						(ItemEvents_10_SinkHelper)m_aEventSinkHelpers[i];
					if (eventSinkHelper.m_AttachmentAddDelegate == null ||
						!eventSinkHelper.m_AttachmentAddDelegate.Equals(param0))
						continue;
					m_aEventSinkHelpers.RemoveAt(i);
					m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
					if (count == 1)
					{
						if (Marshal.IsComObject(m_ConnectionPoint)) System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
						m_ConnectionPoint = null;
						m_aEventSinkHelpers = null;
					}
					break;
				}
			}
		}

		#endregion Event AttachmentAdd

		#region Event AttachmentRead

		/// <summary>
		/// Subscribes to AttachmentRead, keeping the cookie needed to cancel it later.
		/// </summary>
		public void add_AttachmentRead(ItemEvents_10_AttachmentReadEventHandler param0)
		{
			lock (this)
			{
				int cookie = default(int);
				if (m_ConnectionPoint == null)
					Init();

				ItemEvents_10_SinkHelper eventSinkHelper = new ItemEvents_10_SinkHelper();
				m_ConnectionPoint.Advise(eventSinkHelper, out cookie);
				eventSinkHelper.m_dwCookie = cookie;
				eventSinkHelper.m_AttachmentReadDelegate = param0;
				m_aEventSinkHelpers.Add(eventSinkHelper);
			}
		}

		/// <summary>
		/// Removes the first AttachmentRead helper holding param0, then stops searching.
		/// </summary>
		public void remove_AttachmentRead(ItemEvents_10_AttachmentReadEventHandler param0)
		{
			lock (this)
			{
				if (m_aEventSinkHelpers == null)
					return;
				int count = m_aEventSinkHelpers.Count;
				for (int i = 0; i < count; i++)
				{
					ItemEvents_10_SinkHelper eventSinkHelper =
						(ItemEvents_10_SinkHelper)m_aEventSinkHelpers[i];
					if (eventSinkHelper.m_AttachmentReadDelegate == null ||
						!eventSinkHelper.m_AttachmentReadDelegate.Equals(param0))
						continue;
					m_aEventSinkHelpers.RemoveAt(i);
					m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
					if (count == 1)
					{
						if (Marshal.IsComObject(m_ConnectionPoint)) System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
						m_ConnectionPoint = null;
						m_aEventSinkHelpers = null;
					}
					break;
				}
			}
		}

		#endregion Event AttachmentRead

		#region Event BeforeAttachmentSave

		/// <summary>
		/// Subscribes to BeforeAttachmentSave on the shared connection point.
		/// </summary>
		public void add_BeforeAttachmentSave(ItemEvents_10_BeforeAttachmentSaveEventHandler param0)
		{
			lock (this)
			{
				int cookie = default(int);
				if (m_ConnectionPoint == null)
					Init();

				ItemEvents_10_SinkHelper eventSinkHelper = new ItemEvents_10_SinkHelper();
				m_ConnectionPoint.Advise(eventSinkHelper, out cookie);
				eventSinkHelper.m_dwCookie = cookie;
				eventSinkHelper.m_BeforeAttachmentSaveDelegate = param0;
				m_aEventSinkHelpers.Add(eventSinkHelper);
			}
		}

		/// <summary>
		/// When this removes the last helper of any event, the connection point is released here,
		/// just as in the other remove_ methods.
		/// </summary>
		public void remove_BeforeAttachmentSave(ItemEvents_10_BeforeAttachmentSaveEventHandler param0)
		{
			lock (this)
			{
				if (m_aEventSinkHelpers == null)
					return;
				int count = m_aEventSinkHelpers.Count;
				for (int i = 0; i < count; i++)
				{
					ItemEvents_10_SinkHelper eventSinkHelper =
						(ItemEvents_10_SinkHelper)m_aEventSinkHelpers[i];
					if (eventSinkHelper.m_BeforeAttachmentSaveDelegate == null ||
						!eventSinkHelper.m_BeforeAttachmentSaveDelegate.Equals(param0))
						continue;
					m_aEventSinkHelpers.RemoveAt(i);
					m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
					if (count == 1)
					{
						if (Marshal.IsComObject(m_ConnectionPoint)) System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
						m_ConnectionPoint = null;
						m_aEventSinkHelpers = null;
					}
					break;
				}
			}
		}

		#endregion Event BeforeAttachmentSave

		#region Event BeforeDelete

		/// <summary>
		/// Subscribes to BeforeDelete, the last of the events this provider handles.
		/// </summary>
		public void add_BeforeDelete(ItemEvents_10_BeforeDeleteEventHandler param0)
		{
			lock (this)
			{
				int cookie = default(int);
				if (m_ConnectionPoint == null)
					Init();

				ItemEvents_10_SinkHelper eventSinkHelper = new ItemEvents_10_SinkHelper();
				m_ConnectionPoint.Advise(eventSinkHelper, out cookie);
				eventSinkHelper.m_dwCookie = cookie;
				eventSinkHelper.m_BeforeDeleteDelegate = param0;
				m_aEventSinkHelpers.Add(eventSinkHelper);
			}
		}

		/// <summary>
		/// Unadvises the first matching BeforeDelete helper, and releases the connection point when
		/// no helpers remain.
		/// </summary>
		public void remove_BeforeDelete(ItemEvents_10_BeforeDeleteEventHandler param0)
		{
			lock (this)
			{
				if (m_aEventSinkHelpers == null)
					return;
				int count = m_aEventSinkHelpers.Count;
				for (int i = 0; i < count; i++)
				{
					ItemEvents_10_SinkHelper eventSinkHelper =
						(ItemEvents_10_SinkHelper)m_aEventSinkHelpers[i];
					if (eventSinkHelper.m_BeforeDeleteDelegate == null ||
						!eventSinkHelper.m_BeforeDeleteDelegate.Equals(param0))
						continue;
					m_aEventSinkHelpers.RemoveAt(i);
					m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
					if (count == 1)
					{
						if (Marshal.IsComObject(m_ConnectionPoint)) System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
						m_ConnectionPoint = null;
						m_aEventSinkHelpers = null;
					}
					break;
				}
			}
		}

		#endregion Event BeforeDelete

		/// <summary>
		/// Only stores the event source; no COM call happens until the first add_. The cast throws
		/// InvalidCastException if param0 does not expose IConnectionPointContainer, while a null
		/// param0 is stored as is and fails only when Init first uses it.
		/// </summary>
		public ItemEvents_10_EventProvider(object param0)
		{
			m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)param0;
		}

		/// <summary>
		/// Runs the finalization step now, then tells the garbage collector to skip it so it does
		/// not run a second time for this object.
		/// </summary>
		public void Dispose()
		{
			typeof(ItemEvents_10_EventProvider).GetMethod("Finalize", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(this, null);
			System.GC.SuppressFinalize(this);
		}
	}
}
