/*
 * Lets managed code subscribe to the mail application's application-level events by turning add_
 * and remove_ calls into COM connection-point Advise and Unadvise calls. The constructor keeps the
 * source's IConnectionPointContainer, and the first add_ call runs Init to find the connection
 * point and start the helper list. Each add_ call advises a new ApplicationEvents_10_SinkHelper
 * that holds one handler, so every subscription is its own COM connection with its own cookie.
 * Each remove_ call unadvises the first helper with an equal delegate. Once no helpers remain, it
 * releases the connection point so the next add_ call starts over at Init. All of these calls lock
 * on this instance.
 */
namespace Outlook
{
 using global::System;
 using global::System.Collections;
 using global::System.Collections.Generic;
 using global::System.ComponentModel;
 using global::System.Runtime.InteropServices;
 using global::System.Runtime.InteropServices.ComTypes;

 // Class that manages sinking of ApplicationEvents_10_Event events.
 internal sealed partial class ApplicationEvents_10_EventProvider : Outlook.ApplicationEvents_10_Event, IDisposable
 {
  /// <summary>
  /// Set once by the constructor and never cleared by any remove_ method, so Init can look the
  /// connection point up again after a full unsubscribe.
  /// </summary>
  private IConnectionPointContainer m_ConnectionPointContainer;
  /// <summary>
  /// Null before the first subscription and again after the last one is removed; every add_ method
  /// treats that null as the signal to call Init.
  /// </summary>
  private IConnectionPoint m_ConnectionPoint;
  // The objects interested in receiving the events. Typically, there is only one object,
  // but we allow multiple sinks for one source, just like the native multi-cast scheme.
  private ArrayList m_aEventSinkHelpers;

  /// <summary>
  /// Precondition: the constructor has already set m_ConnectionPointContainer. Init finds the
  /// connection point for iid on it and starts an empty helper list.
  /// </summary>
  private void Init()
  {
   IConnectionPoint pConnectionPoint = null;
   // The interface identifier whose connection point is requested; Advise connects a sink only if
   // it implements that interface, so this must match what the sink helpers implement.
   Guid iid = Guid.Parse("0006300e-0000-0000-c000-000000000046");
   m_ConnectionPointContainer.FindConnectionPoint(ref iid, out pConnectionPoint);
   m_ConnectionPoint = pConnectionPoint as IConnectionPoint;
   // Reached only while m_ConnectionPoint is null, which is at first use or after the last removal
   // set the list to null, so no live helpers are dropped here.
   m_aEventSinkHelpers = new ArrayList();
  }

  /// <summary>
  /// Subscribes one ItemSend handler with its own helper and COM connection, even if an equal
  /// delegate is already registered; adding it twice therefore needs two remove_ItemSend calls to
  /// undo.
  /// </summary>
  public void add_ItemSend(Outlook.ApplicationEvents_10_ItemSendEventHandler param0)
  {
   try
   {
    // Locks this instance so concurrent add_ and remove_ calls cannot interleave their changes to
    // m_ConnectionPoint and m_aEventSinkHelpers.
    System.Threading.Monitor.Enter(this);
    // A null connection point means no handler of any event is currently registered, so setup runs
    // again here.
    if (m_ConnectionPoint == null)
     Init();
    ApplicationEvents_10_SinkHelper oApplicationEvents_10_SinkHelper = new ApplicationEvents_10_SinkHelper();
    Int32 cookie;
    // Connects the helper to the event source and returns the cookie that remove_ItemSend later
    // hands to Unadvise.
    m_ConnectionPoint.Advise(oApplicationEvents_10_SinkHelper, out cookie);
    oApplicationEvents_10_SinkHelper.m_dwCookie = cookie;
    // Only the ItemSend field is filled on this helper, which is how remove_ItemSend later tells
    // it apart from helpers made for other events.
    oApplicationEvents_10_SinkHelper.m_ItemSendDelegate = param0;
    m_aEventSinkHelpers.Add(oApplicationEvents_10_SinkHelper);
   }
   finally
   {
    System.Threading.Monitor.Exit(this);
   }
  }

  /// <summary>
  /// Unsubscribes the first helper whose ItemSend delegate equals param0. It does nothing if no
  /// handler was ever added, all were already removed, or nothing matches.
  /// </summary>
  public void remove_ItemSend(Outlook.ApplicationEvents_10_ItemSendEventHandler param0)
  {
   try
   {
    System.Threading.Monitor.Enter(this);
    // Null when nothing has been added yet or after the last helper was removed.
    if (m_aEventSinkHelpers != null )
    {
     // Captured before the loop; the break right after RemoveAt means this stale count is never
     // used to index the shortened list.
     Int32 count = m_aEventSinkHelpers.Count;
     for (Int32 index = 0; index < count; ++index)
     {
      ApplicationEvents_10_SinkHelper oApplicationEvents_10_SinkHelper = (ApplicationEvents_10_SinkHelper)m_aEventSinkHelpers[index];
      // Helpers made for other events have a null ItemSend field and are skipped. Delegate Equals
      // compares target and method, so a separately created delegate for the same method and
      // object also matches.
      if (oApplicationEvents_10_SinkHelper.m_ItemSendDelegate != null && oApplicationEvents_10_SinkHelper.m_ItemSendDelegate.Equals((param0)))
      {
       m_aEventSinkHelpers.RemoveAt(index);
       // Uses the cookie stored at add time to disconnect only this helper's connection; other
       // helpers stay advised.
       m_ConnectionPoint.Unadvise(oApplicationEvents_10_SinkHelper.m_dwCookie);
       // count is the size before removal, so 1 means the list is now empty. Example: add an
       // ItemSend handler A and a NewMail handler B (count 2). Removing A keeps the connection.
       // Removing B then sees count 1 and releases it.
       if (count == 1)
       {
        // Drops the runtime wrapper's reference to the connection point; nulling both fields
        // afterwards makes the next add_ call re-run Init.
        if (Marshal.IsComObject(m_ConnectionPoint)) Marshal.ReleaseComObject(m_ConnectionPoint);
        m_ConnectionPoint = null;
        m_aEventSinkHelpers = null;
       }
       break;
      }
     }
    }
   }
   finally
   {
    System.Threading.Monitor.Exit(this);
   }
  }

  /// <summary>
  /// Same sequence as add_ItemSend, but the handler goes into m_NewMailDelegate; helpers for all
  /// events share this one list and connection point.
  /// </summary>
  public void add_NewMail(Outlook.ApplicationEvents_10_NewMailEventHandler param0)
  {
   try
   {
    System.Threading.Monitor.Enter(this);
    if (m_ConnectionPoint == null)
     Init();
    ApplicationEvents_10_SinkHelper oApplicationEvents_10_SinkHelper = new ApplicationEvents_10_SinkHelper();
    Int32 cookie;
    m_ConnectionPoint.Advise(oApplicationEvents_10_SinkHelper, out cookie);
    oApplicationEvents_10_SinkHelper.m_dwCookie = cookie;
    oApplicationEvents_10_SinkHelper.m_NewMailDelegate = param0;
    m_aEventSinkHelpers.Add(oApplicationEvents_10_SinkHelper);
   }
   finally
   {
    System.Threading.Monitor.Exit(this);
   }
  }

  /// <summary>
  /// Searches the shared list but matches only on m_NewMailDelegate, so helpers made for other
  /// events are left advised.
  /// </summary>
  public void remove_NewMail(Outlook.ApplicationEvents_10_NewMailEventHandler param0)
  {
   try
   {
    System.Threading.Monitor.Enter(this);
    if (m_aEventSinkHelpers != null )
    {
     Int32 count = m_aEventSinkHelpers.Count;
     for (Int32 index = 0; index < count; ++index)
     {
      ApplicationEvents_10_SinkHelper oApplicationEvents_10_SinkHelper = (ApplicationEvents_10_SinkHelper)m_aEventSinkHelpers[index];
      if (oApplicationEvents_10_SinkHelper.m_NewMailDelegate != null && oApplicationEvents_10_SinkHelper.m_NewMailDelegate.Equals((param0)))
      {
       m_aEventSinkHelpers.RemoveAt(index);
       m_ConnectionPoint.Unadvise(oApplicationEvents_10_SinkHelper.m_dwCookie);
       // Releasing the connection point ends delivery for every event type, which is why it
       // happens only when this removal emptied the list.
       if (count == 1)
       {
        if (Marshal.IsComObject(m_ConnectionPoint)) Marshal.ReleaseComObject(m_ConnectionPoint);
        m_ConnectionPoint = null;
        m_aEventSinkHelpers = null;
       }
       break;
      }
     }
    }
   }
   finally
   {
    System.Threading.Monitor.Exit(this);
   }
  }

  /// <summary>
  /// Same pattern for Reminder; the helper keeps the handler in m_ReminderDelegate and gets its own
  /// cookie.
  /// </summary>
  public void add_Reminder(Outlook.ApplicationEvents_10_ReminderEventHandler param0)
  {
   try
   {
    System.Threading.Monitor.Enter(this);
    if (m_ConnectionPoint == null)
     Init();
    ApplicationEvents_10_SinkHelper oApplicationEvents_10_SinkHelper = new ApplicationEvents_10_SinkHelper();
    Int32 cookie;
    m_ConnectionPoint.Advise(oApplicationEvents_10_SinkHelper, out cookie);
    oApplicationEvents_10_SinkHelper.m_dwCookie = cookie;
    oApplicationEvents_10_SinkHelper.m_ReminderDelegate = param0;
    m_aEventSinkHelpers.Add(oApplicationEvents_10_SinkHelper);
   }
   finally
   {
    System.Threading.Monitor.Exit(this);
   }
  }

  public void remove_Reminder(Outlook.ApplicationEvents_10_ReminderEventHandler param0)
  {
   try
   {
    System.Threading.Monitor.Enter(this);
    if (m_aEventSinkHelpers != null )
    {
     Int32 count = m_aEventSinkHelpers.Count;
     for (Int32 index = 0; index < count; ++index)
     {
      ApplicationEvents_10_SinkHelper oApplicationEvents_10_SinkHelper = (ApplicationEvents_10_SinkHelper)m_aEventSinkHelpers[index];
      // A helper created by another add_ method has a null m_ReminderDelegate, so the null test
      // skips it before Equals is called.
      if (oApplicationEvents_10_SinkHelper.m_ReminderDelegate != null && oApplicationEvents_10_SinkHelper.m_ReminderDelegate.Equals((param0)))
      {
       m_aEventSinkHelpers.RemoveAt(index);
       m_ConnectionPoint.Unadvise(oApplicationEvents_10_SinkHelper.m_dwCookie);
       if (count == 1)
       {
        if (Marshal.IsComObject(m_ConnectionPoint)) Marshal.ReleaseComObject(m_ConnectionPoint);
        m_ConnectionPoint = null;
        m_aEventSinkHelpers = null;
       }
       break;
      }
     }
    }
   }
   finally
   {
    System.Threading.Monitor.Exit(this);
   }
  }

  /// <summary>
  /// Same pattern for OptionsPagesAdd; each call adds one more helper to the shared list.
  /// </summary>
  public void add_OptionsPagesAdd(Outlook.ApplicationEvents_10_OptionsPagesAddEventHandler param0)
  {
   try
   {
    System.Threading.Monitor.Enter(this);
    if (m_ConnectionPoint == null)
     Init();
    ApplicationEvents_10_SinkHelper oApplicationEvents_10_SinkHelper = new ApplicationEvents_10_SinkHelper();
    Int32 cookie;
    m_ConnectionPoint.Advise(oApplicationEvents_10_SinkHelper, out cookie);
    oApplicationEvents_10_SinkHelper.m_dwCookie = cookie;
    oApplicationEvents_10_SinkHelper.m_OptionsPagesAddDelegate = param0;
    m_aEventSinkHelpers.Add(oApplicationEvents_10_SinkHelper);
   }
   finally
   {
    System.Threading.Monitor.Exit(this);
   }
  }

  public void remove_OptionsPagesAdd(Outlook.ApplicationEvents_10_OptionsPagesAddEventHandler param0)
  {
   try
   {
    System.Threading.Monitor.Enter(this);
    if (m_aEventSinkHelpers != null )
    {
     Int32 count = m_aEventSinkHelpers.Count;
     for (Int32 index = 0; index < count; ++index)
     {
      ApplicationEvents_10_SinkHelper oApplicationEvents_10_SinkHelper = (ApplicationEvents_10_SinkHelper)m_aEventSinkHelpers[index];
      if (oApplicationEvents_10_SinkHelper.m_OptionsPagesAddDelegate != null && oApplicationEvents_10_SinkHelper.m_OptionsPagesAddDelegate.Equals((param0)))
      {
       m_aEventSinkHelpers.RemoveAt(index);
       m_ConnectionPoint.Unadvise(oApplicationEvents_10_SinkHelper.m_dwCookie);
       // Example: if a single OptionsPagesAdd handler is the only registration, count is 1 here
       // and the connection point is released. A later add_ call for any event reconnects through
       // Init.
       if (count == 1)
       {
        if (Marshal.IsComObject(m_ConnectionPoint)) Marshal.ReleaseComObject(m_ConnectionPoint);
        m_ConnectionPoint = null;
        m_aEventSinkHelpers = null;
       }
       break;
      }
     }
    }
   }
   finally
   {
    System.Threading.Monitor.Exit(this);
   }
  }

  /// <summary>
  /// Same pattern for Startup, storing the handler in m_StartupDelegate.
  /// </summary>
  public void add_Startup(Outlook.ApplicationEvents_10_StartupEventHandler param0)
  {
   try
   {
    System.Threading.Monitor.Enter(this);
    if (m_ConnectionPoint == null)
     Init();
    ApplicationEvents_10_SinkHelper oApplicationEvents_10_SinkHelper = new ApplicationEvents_10_SinkHelper();
    Int32 cookie;
    m_ConnectionPoint.Advise(oApplicationEvents_10_SinkHelper, out cookie);
    oApplicationEvents_10_SinkHelper.m_dwCookie = cookie;
    oApplicationEvents_10_SinkHelper.m_StartupDelegate = param0;
    m_aEventSinkHelpers.Add(oApplicationEvents_10_SinkHelper);
   }
   finally
   {
    System.Threading.Monitor.Exit(this);
   }
  }

  public void remove_Startup(Outlook.ApplicationEvents_10_StartupEventHandler param0)
  {
   try
   {
    System.Threading.Monitor.Enter(this);
    if (m_aEventSinkHelpers != null )
    {
     Int32 count = m_aEventSinkHelpers.Count;
     for (Int32 index = 0; index < count; ++index)
     {
      ApplicationEvents_10_SinkHelper oApplicationEvents_10_SinkHelper = (ApplicationEvents_10_SinkHelper)m_aEventSinkHelpers[index];
      // Removes at most one helper per call even if several hold an equal Startup delegate,
      // because of the break below.
      if (oApplicationEvents_10_SinkHelper.m_StartupDelegate != null && oApplicationEvents_10_SinkHelper.m_StartupDelegate.Equals((param0)))
      {
       m_aEventSinkHelpers.RemoveAt(index);
       m_ConnectionPoint.Unadvise(oApplicationEvents_10_SinkHelper.m_dwCookie);
       if (count == 1)
       {
        if (Marshal.IsComObject(m_ConnectionPoint)) Marshal.ReleaseComObject(m_ConnectionPoint);
        m_ConnectionPoint = null;
        m_aEventSinkHelpers = null;
       }
       break;
      }
     }
    }
   }
   finally
   {
    System.Threading.Monitor.Exit(this);
   }
  }

  /// <summary>
  /// Same pattern for Quit, storing the handler in m_QuitDelegate.
  /// </summary>
  public void add_Quit(Outlook.ApplicationEvents_10_QuitEventHandler param0)
  {
   try
   {
    System.Threading.Monitor.Enter(this);
    if (m_ConnectionPoint == null)
     Init();
    ApplicationEvents_10_SinkHelper oApplicationEvents_10_SinkHelper = new ApplicationEvents_10_SinkHelper();
    Int32 cookie;
    m_ConnectionPoint.Advise(oApplicationEvents_10_SinkHelper, out cookie);
    oApplicationEvents_10_SinkHelper.m_dwCookie = cookie;
    oApplicationEvents_10_SinkHelper.m_QuitDelegate = param0;
    m_aEventSinkHelpers.Add(oApplicationEvents_10_SinkHelper);
   }
   finally
   {
    System.Threading.Monitor.Exit(this);
   }
  }

  public void remove_Quit(Outlook.ApplicationEvents_10_QuitEventHandler param0)
  {
   try
   {
    System.Threading.Monitor.Enter(this);
    if (m_aEventSinkHelpers != null )
    {
     Int32 count = m_aEventSinkHelpers.Count;
     for (Int32 index = 0; index < count; ++index)
     {
      ApplicationEvents_10_SinkHelper oApplicationEvents_10_SinkHelper = (ApplicationEvents_10_SinkHelper)m_aEventSinkHelpers[index];
      if (oApplicationEvents_10_SinkHelper.m_QuitDelegate != null && oApplicationEvents_10_SinkHelper.m_QuitDelegate.Equals((param0)))
      {
       m_aEventSinkHelpers.RemoveAt(index);
       // Unadvise runs before the release below because the cookie is only meaningful on the
       // connection point that issued it.
       m_ConnectionPoint.Unadvise(oApplicationEvents_10_SinkHelper.m_dwCookie);
       if (count == 1)
       {
        if (Marshal.IsComObject(m_ConnectionPoint)) Marshal.ReleaseComObject(m_ConnectionPoint);
        m_ConnectionPoint = null;
        m_aEventSinkHelpers = null;
       }
       break;
      }
     }
    }
   }
   finally
   {
    System.Threading.Monitor.Exit(this);
   }
  }

  /// <summary>
  /// Same pattern for AdvancedSearchComplete, storing the handler in
  /// m_AdvancedSearchCompleteDelegate.
  /// </summary>
  public void add_AdvancedSearchComplete(Outlook.ApplicationEvents_10_AdvancedSearchCompleteEventHandler param0)
  {
   try
   {
    System.Threading.Monitor.Enter(this);
    if (m_ConnectionPoint == null)
     Init();
    ApplicationEvents_10_SinkHelper oApplicationEvents_10_SinkHelper = new ApplicationEvents_10_SinkHelper();
    Int32 cookie;
    m_ConnectionPoint.Advise(oApplicationEvents_10_SinkHelper, out cookie);
    oApplicationEvents_10_SinkHelper.m_dwCookie = cookie;
    oApplicationEvents_10_SinkHelper.m_AdvancedSearchCompleteDelegate = param0;
    m_aEventSinkHelpers.Add(oApplicationEvents_10_SinkHelper);
   }
   finally
   {
    System.Threading.Monitor.Exit(this);
   }
  }

  public void remove_AdvancedSearchComplete(Outlook.ApplicationEvents_10_AdvancedSearchCompleteEventHandler param0)
  {
   try
   {
    System.Threading.Monitor.Enter(this);
    if (m_aEventSinkHelpers != null )
    {
     Int32 count = m_aEventSinkHelpers.Count;
     for (Int32 index = 0; index < count; ++index)
     {
      ApplicationEvents_10_SinkHelper oApplicationEvents_10_SinkHelper = (ApplicationEvents_10_SinkHelper)m_aEventSinkHelpers[index];
      // Matches only on m_AdvancedSearchCompleteDelegate; a handler registered for
      // AdvancedSearchStopped stays in place.
      if (oApplicationEvents_10_SinkHelper.m_AdvancedSearchCompleteDelegate != null && oApplicationEvents_10_SinkHelper.m_AdvancedSearchCompleteDelegate.Equals((param0)))
      {
       m_aEventSinkHelpers.RemoveAt(index);
       m_ConnectionPoint.Unadvise(oApplicationEvents_10_SinkHelper.m_dwCookie);
       if (count == 1)
       {
        if (Marshal.IsComObject(m_ConnectionPoint)) Marshal.ReleaseComObject(m_ConnectionPoint);
        m_ConnectionPoint = null;
        m_aEventSinkHelpers = null;
       }
       break;
      }
     }
    }
   }
   finally
   {
    System.Threading.Monitor.Exit(this);
   }
  }

  /// <summary>
  /// Same pattern for AdvancedSearchStopped, storing the handler in
  /// m_AdvancedSearchStoppedDelegate.
  /// </summary>
  public void add_AdvancedSearchStopped(Outlook.ApplicationEvents_10_AdvancedSearchStoppedEventHandler param0)
  {
   try
   {
    System.Threading.Monitor.Enter(this);
    if (m_ConnectionPoint == null)
     Init();
    ApplicationEvents_10_SinkHelper oApplicationEvents_10_SinkHelper = new ApplicationEvents_10_SinkHelper();
    Int32 cookie;
    m_ConnectionPoint.Advise(oApplicationEvents_10_SinkHelper, out cookie);
    oApplicationEvents_10_SinkHelper.m_dwCookie = cookie;
    oApplicationEvents_10_SinkHelper.m_AdvancedSearchStoppedDelegate = param0;
    m_aEventSinkHelpers.Add(oApplicationEvents_10_SinkHelper);
   }
   finally
   {
    System.Threading.Monitor.Exit(this);
   }
  }

  public void remove_AdvancedSearchStopped(Outlook.ApplicationEvents_10_AdvancedSearchStoppedEventHandler param0)
  {
   try
   {
    System.Threading.Monitor.Enter(this);
    if (m_aEventSinkHelpers != null )
    {
     Int32 count = m_aEventSinkHelpers.Count;
     for (Int32 index = 0; index < count; ++index)
     {
      ApplicationEvents_10_SinkHelper oApplicationEvents_10_SinkHelper = (ApplicationEvents_10_SinkHelper)m_aEventSinkHelpers[index];
      if (oApplicationEvents_10_SinkHelper.m_AdvancedSearchStoppedDelegate != null && oApplicationEvents_10_SinkHelper.m_AdvancedSearchStoppedDelegate.Equals((param0)))
      {
       m_aEventSinkHelpers.RemoveAt(index);
       m_ConnectionPoint.Unadvise(oApplicationEvents_10_SinkHelper.m_dwCookie);
       if (count == 1)
       {
        if (Marshal.IsComObject(m_ConnectionPoint)) Marshal.ReleaseComObject(m_ConnectionPoint);
        m_ConnectionPoint = null;
        m_aEventSinkHelpers = null;
       }
       break;
      }
     }
    }
   }
   finally
   {
    System.Threading.Monitor.Exit(this);
   }
  }

  /// <summary>
  /// Same pattern for MAPILogonComplete, storing the handler in m_MAPILogonCompleteDelegate.
  /// </summary>
  public void add_MAPILogonComplete(Outlook.ApplicationEvents_10_MAPILogonCompleteEventHandler param0)
  {
   try
   {
    System.Threading.Monitor.Enter(this);
    if (m_ConnectionPoint == null)
     Init();
    ApplicationEvents_10_SinkHelper oApplicationEvents_10_SinkHelper = new ApplicationEvents_10_SinkHelper();
    Int32 cookie;
    m_ConnectionPoint.Advise(oApplicationEvents_10_SinkHelper, out cookie);
    oApplicationEvents_10_SinkHelper.m_dwCookie = cookie;
    oApplicationEvents_10_SinkHelper.m_MAPILogonCompleteDelegate = param0;
    m_aEventSinkHelpers.Add(oApplicationEvents_10_SinkHelper);
   }
   finally
   {
    System.Threading.Monitor.Exit(this);
   }
  }

  public void remove_MAPILogonComplete(Outlook.ApplicationEvents_10_MAPILogonCompleteEventHandler param0)
  {
   try
   {
    System.Threading.Monitor.Enter(this);
    if (m_aEventSinkHelpers != null )
    {
     Int32 count = m_aEventSinkHelpers.Count;
     for (Int32 index = 0; index < count; ++index)
     {
      ApplicationEvents_10_SinkHelper oApplicationEvents_10_SinkHelper = (ApplicationEvents_10_SinkHelper)m_aEventSinkHelpers[index];
      // Like the other remove_ methods, this leaves the list untouched when no helper matches.
      if (oApplicationEvents_10_SinkHelper.m_MAPILogonCompleteDelegate != null && oApplicationEvents_10_SinkHelper.m_MAPILogonCompleteDelegate.Equals((param0)))
      {
       m_aEventSinkHelpers.RemoveAt(index);
       m_ConnectionPoint.Unadvise(oApplicationEvents_10_SinkHelper.m_dwCookie);
       if (count == 1)
       {
        if (Marshal.IsComObject(m_ConnectionPoint)) Marshal.ReleaseComObject(m_ConnectionPoint);
        m_ConnectionPoint = null;
        m_aEventSinkHelpers = null;
       }
       break;
      }
     }
    }
   }
   finally
   {
    System.Threading.Monitor.Exit(this);
   }
  }

  /// <summary>
  /// The cast throws InvalidCastException if obj is not a connection-point container. No COM
  /// connection is made until the first add_ call.
  /// </summary>
  public ApplicationEvents_10_EventProvider(object obj)
  {
   m_ConnectionPointContainer = (IConnectionPointContainer)obj;
  }
  /// <summary>
  /// Implemented by this class so that callers can explicitly release resources used by it to
  /// sink events.
  /// </summary>
  public void Dispose()
  {
   // Runs the class's finalization cleanup directly, then SuppressFinalize stops the garbage
   // collector from running it a second time.
   typeof(ApplicationEvents_10_EventProvider).GetMethod("Finalize", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(this, null);
   GC.SuppressFinalize(this);
  }
 } // class ApplicationEvents_10_EventProvider
} // Outlook
