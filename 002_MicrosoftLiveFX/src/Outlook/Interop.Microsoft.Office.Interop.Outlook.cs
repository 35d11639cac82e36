/*
 * Bridges COM connection-point events from the mail client to .NET delegates.
 * _ViewsEvents_SinkHelper is a COM-visible sink whose ViewAdd and ViewRemove calls forward to
 * whichever delegate has been set on it. ItemEvents_EventProvider wraps a source object's
 * IConnectionPointContainer. The first handler attached to any of its item events looks up one
 * connection point, and every attached handler then gets its own ItemEvents_SinkHelper advised on
 * that point, with the returned cookie kept for a later Unadvise. Sinks for all item events share
 * one list guarded by a lock on the provider, and once the last sink is removed the connection
 * point is released, so the next attach starts over with a fresh lookup.
 */
namespace Outlook {
    using global::System.Runtime.InteropServices;
    
    
    /// <summary>
    /// SinkHelper implementation.
    /// </summary>
    [global::System.Runtime.InteropServices.ClassInterfaceAttribute(global::System.Runtime.InteropServices.ClassInterfaceType.None)]
    [global::System.Runtime.InteropServices.TypeLibTypeAttribute(global::System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
    public sealed class _ViewsEvents_SinkHelper : _ViewsEvents {
        
        /// <summary>
        /// Target for ViewAdd. It is null until assigned, and while it is null an incoming ViewAdd
        /// call is accepted and ignored.
        /// </summary>
        public _ViewsEvents_ViewAddEventHandler m_ViewAddDelegate;
        
        /// <summary>
        /// Called by ViewRemove with the removed view. A sink holds one delegate per event, so
        /// several listeners need either a multicast delegate here or several sinks.
        /// </summary>
        public _ViewsEvents_ViewRemoveEventHandler m_ViewRemoveDelegate;
        
        /// <summary>
        /// Connection cookie for this sink. The constructor sets it to 0, and whoever advises the
        /// sink stores the returned value here so that the same advisement can later be ended with
        /// Unadvise.
        /// </summary>
        public int m_dwCookie;
        
        /// <summary>
        /// Invoked through the _ViewsEvents interface when a view is added. It passes the view
        /// straight to m_ViewAddDelegate on the calling thread and returns without doing anything
        /// when no delegate is set.
        /// </summary>
        public void ViewAdd(global::Outlook.View param0) {
            if ((this.m_ViewAddDelegate != null)) {
                this.m_ViewAddDelegate(param0);
                return;
            }
        }
        
        /// <summary>
        /// Same dispatch as ViewAdd, but for a removed view. Any exception thrown by the delegate
        /// propagates out of this method back to the caller.
        /// </summary>
        public void ViewRemove(global::Outlook.View param0) {
            if ((this.m_ViewRemoveDelegate != null)) {
                this.m_ViewRemoveDelegate(param0);
                return;
            }
        }
        
        /// <summary>
        /// Internal, so only code in this assembly can create sinks. A new sink has no delegates
        /// and a zero cookie, meaning it has not been advised yet.
        /// </summary>
        internal _ViewsEvents_SinkHelper() {
            this.m_dwCookie = 0;
            this.m_ViewAddDelegate = null;
            this.m_ViewRemoveDelegate = null;
        }
    }

    /// <summary>
    /// EventProvider implementation.
    /// </summary>
    internal sealed partial class ItemEvents_EventProvider : global::Outlook.ItemEvents_Event, global::System.IDisposable {
        
        /// <summary>
        /// Source object passed to the constructor, viewed as a connection point container. It is
        /// kept for the provider's whole life so that Init can look up the connection point again
        /// after a full release.
        /// </summary>
        private global::System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;

        /// <summary>
        /// One entry per attached handler across all fifteen events, each an ItemEvents_SinkHelper
        /// holding one delegate and its cookie. It is null before the first attach and again after
        /// the last sink is removed, and only Init creates it.
        /// </summary>
        private global::System.Collections.ArrayList m_aEventSinkHelpers;

        /// <summary>
        /// Connection point on which every sink is advised. Null means not connected, and every add
        /// checks it to decide whether Init must run first.
        /// </summary>
        private global::System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Looks up the connection point for a fixed interface ID and starts an empty sink list. It
        /// is called only from the add accessors while they hold the lock, and only when
        /// m_ConnectionPoint is null, so it runs once per connect cycle. If the lookup throws,
        /// neither field is assigned and the calling add fails without advising anything.
        /// </summary>
        private void Init() {
            global::System.Runtime.InteropServices.ComTypes.IConnectionPoint pConnectionPoint = null;
            // Interface identifier built from a fixed byte array. The Guid(byte[]) constructor
            // requires exactly 16 bytes, so the array must keep its length and order.
            System.Guid tmpGuid = new System.Guid(new byte[] {
                        58,
                        48,
                        6,
                        0,
                        0,
                        0,
                        0,
                        0,
                        192,
                        0,
                        0,
                        0,
                        0,
                        0,
                        0,
                        70});
            // Asks the container for its connection point for that interface ID. The ComTypes
            // declaration turns a failing result into an exception, so a missing connection point
            // surfaces as an exception and not as a null out value.
            this.m_ConnectionPointContainer.FindConnectionPoint(ref tmpGuid, out pConnectionPoint);
            this.m_ConnectionPoint = ((global::System.Runtime.InteropServices.ComTypes.IConnectionPoint)(pConnectionPoint));
            // The list is created here and not in the constructor, so a provider that never gets a
            // handler holds no list, and reconnecting after a full removal starts from an empty
            // list.
            this.m_aEventSinkHelpers = new global::System.Collections.ArrayList();
        }

        /// <summary>
        /// Attaching a handler creates a dedicated sink with its own COM advisement, so two
        /// handlers mean two sinks. Removing a handler finds its sink by delegate equality and
        /// unadvises it.
        /// </summary>
        public event global::Outlook.ItemEvents_OpenEventHandler Open {
            add {
                int dwCookie;
                global::Outlook.ItemEvents_SinkHelper EventSinkHelper;
                // Locks on the provider instance so that concurrent add and remove calls on any
                // event see a consistent connection point and list. The finally block always
                // releases the lock, even when Init or Advise throws.
                global::System.Threading.Monitor.Enter(this);
                try {
                    // Lazy connect. Only the first add after construction, or after the last
                    // removal, pays for the lookup.
                    if ((this.m_ConnectionPoint == null)) {
                        this.Init();
                    }
                    EventSinkHelper = new global::Outlook.ItemEvents_SinkHelper();
                    dwCookie = 0;
                    // Advise registers the sink with the source and returns its cookie. If Advise
                    // throws, the sink is never stored, so the list holds only sinks that were
                    // actually advised.
                    this.m_ConnectionPoint.Advise(EventSinkHelper, out dwCookie);
                    // Cookie and delegate are stored on the sink so that remove can match by
                    // delegate and end that exact advisement with the cookie.
                    EventSinkHelper.m_dwCookie = dwCookie;
                    EventSinkHelper.m_OpenDelegate = value;
                    // Example: attaching Open and then Read on a fresh provider runs Init once and
                    // leaves two sinks in the list with two different cookies.
                    this.m_aEventSinkHelpers.Add(EventSinkHelper);
                }
                finally {
                    global::System.Threading.Monitor.Exit(this);
                }
            }
            remove {
                global::System.Threading.Monitor.Enter(this);
                try {
                    // A null list means nothing is connected, so removing a handler before any
                    // add, or after everything was removed, does nothing.
                    if ((this.m_aEventSinkHelpers != null)) {
                        // Count is read once. The loop always breaks right after a removal, so the
                        // shrinking list never shifts an index the loop still visits.
                        int cnt = this.m_aEventSinkHelpers.Count;
                        for (int i = 0; (i < cnt); i = (i + 1)) {
                            global::Outlook.ItemEvents_SinkHelper EventSinkHelper = ((global::Outlook.ItemEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                            // A sink matches only by its Open delegate, so sinks of other events
                            // in the shared list are skipped. Delegate.Equals compares target and
                            // method, so an equal but separately created delegate also matches. A
                            // null value never matches, because the stored delegate must be
                            // non-null.
                            if ((((EventSinkHelper.m_OpenDelegate != null) 
                                        && EventSinkHelper.m_OpenDelegate.Equals(value)) 
                                        == true)) {
                                // Only the first matching sink is removed, so a handler attached
                                // twice must be removed twice, each removal ending one advisement.
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                // Unadvise with the sink's own cookie stops the source from
                                // calling this sink only. Every other sink stays advised.
                                this.m_ConnectionPoint.Unadvise(EventSinkHelper.m_dwCookie);
                                // cnt is the count before removal, so cnt greater than 1 means
                                // sinks of some event remain and the connection is kept.
                                if ((cnt > 1)) {
                                    break;
                                }
                                // The last sink is gone, so the connection point reference is
                                // released and both fields are reset, and the next add of any
                                // event calls Init again. Example: with a single Open handler, cnt
                                // is 1, so removing it reaches this line.
                                if (Marshal.IsComObject(m_ConnectionPoint)) global::System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
                finally {
                    global::System.Threading.Monitor.Exit(this);
                }
            }
        }
        
        /// <summary>
        /// Same per-handler scheme as Open, storing the handler in m_CustomActionDelegate. Its
        /// sinks share the list and connection point with every other event, so attaching here
        /// after any other event does not run Init again.
        /// </summary>
        public event global::Outlook.ItemEvents_CustomActionEventHandler CustomAction {
            add {
                int dwCookie;
                global::Outlook.ItemEvents_SinkHelper EventSinkHelper;
                global::System.Threading.Monitor.Enter(this);
                try {
                    if ((this.m_ConnectionPoint == null)) {
                        this.Init();
                    }
                    EventSinkHelper = new global::Outlook.ItemEvents_SinkHelper();
                    dwCookie = 0;
                    this.m_ConnectionPoint.Advise(EventSinkHelper, out dwCookie);
                    EventSinkHelper.m_dwCookie = dwCookie;
                    // Only this delegate field is assigned on the new sink, which is why remove
                    // for this event inspects m_CustomActionDelegate alone.
                    EventSinkHelper.m_CustomActionDelegate = value;
                    this.m_aEventSinkHelpers.Add(EventSinkHelper);
                }
                finally {
                    global::System.Threading.Monitor.Exit(this);
                }
            }
            remove {
                global::System.Threading.Monitor.Enter(this);
                try {
                    if ((this.m_aEventSinkHelpers != null)) {
                        int cnt = this.m_aEventSinkHelpers.Count;
                        for (int i = 0; (i < cnt); i = (i + 1)) {
                            global::Outlook.ItemEvents_SinkHelper EventSinkHelper = ((global::Outlook.ItemEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                            if ((((EventSinkHelper.m_CustomActionDelegate != null) 
                                        && EventSinkHelper.m_CustomActionDelegate.Equals(value)) 
                                        == true)) {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(EventSinkHelper.m_dwCookie);
                                // Example: with one CustomAction handler and one Open handler
                                // attached, cnt is 2, so removing the CustomAction handler stops
                                // here and the Open sink keeps the connection alive.
                                if ((cnt > 1)) {
                                    break;
                                }
                                if (Marshal.IsComObject(m_ConnectionPoint)) global::System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
                finally {
                    global::System.Threading.Monitor.Exit(this);
                }
            }
        }
        
        /// <summary>
        /// Handlers for custom property changes. Each add advises one more sink on the shared
        /// connection point and never reuses a sink already advised for another event.
        /// </summary>
        public event global::Outlook.ItemEvents_CustomPropertyChangeEventHandler CustomPropertyChange {
            add {
                int dwCookie;
                global::Outlook.ItemEvents_SinkHelper EventSinkHelper;
                global::System.Threading.Monitor.Enter(this);
                try {
                    if ((this.m_ConnectionPoint == null)) {
                        this.Init();
                    }
                    EventSinkHelper = new global::Outlook.ItemEvents_SinkHelper();
                    dwCookie = 0;
                    this.m_ConnectionPoint.Advise(EventSinkHelper, out dwCookie);
                    EventSinkHelper.m_dwCookie = dwCookie;
                    EventSinkHelper.m_CustomPropertyChangeDelegate = value;
                    this.m_aEventSinkHelpers.Add(EventSinkHelper);
                }
                finally {
                    global::System.Threading.Monitor.Exit(this);
                }
            }
            remove {
                global::System.Threading.Monitor.Enter(this);
                try {
                    if ((this.m_aEventSinkHelpers != null)) {
                        int cnt = this.m_aEventSinkHelpers.Count;
                        for (int i = 0; (i < cnt); i = (i + 1)) {
                            global::Outlook.ItemEvents_SinkHelper EventSinkHelper = ((global::Outlook.ItemEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                            // Matching scans from index 0 upward, so among several equal handlers
                            // the earliest attached one is removed.
                            if ((((EventSinkHelper.m_CustomPropertyChangeDelegate != null) 
                                        && EventSinkHelper.m_CustomPropertyChangeDelegate.Equals(value)) 
                                        == true)) {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(EventSinkHelper.m_dwCookie);
                                if ((cnt > 1)) {
                                    break;
                                }
                                // The release happens inside the lock, so an add on another thread
                                // waits and then finds a null connection point, which makes it
                                // reconnect through Init.
                                if (Marshal.IsComObject(m_ConnectionPoint)) global::System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
                finally {
                    global::System.Threading.Monitor.Exit(this);
                }
            }
        }
        
        /// <summary>
        /// Forward handlers are kept in m_ForwardDelegate. Add and remove follow the same lock,
        /// lazy Init, Advise and cookie steps as the other events.
        /// </summary>
        public event global::Outlook.ItemEvents_ForwardEventHandler Forward {
            add {
                int dwCookie;
                global::Outlook.ItemEvents_SinkHelper EventSinkHelper;
                global::System.Threading.Monitor.Enter(this);
                try {
                    if ((this.m_ConnectionPoint == null)) {
                        this.Init();
                    }
                    EventSinkHelper = new global::Outlook.ItemEvents_SinkHelper();
                    // The out cookie starts at 0, and the value Advise returns replaces it before
                    // being copied to the sink.
                    dwCookie = 0;
                    this.m_ConnectionPoint.Advise(EventSinkHelper, out dwCookie);
                    EventSinkHelper.m_dwCookie = dwCookie;
                    EventSinkHelper.m_ForwardDelegate = value;
                    this.m_aEventSinkHelpers.Add(EventSinkHelper);
                }
                finally {
                    global::System.Threading.Monitor.Exit(this);
                }
            }
            remove {
                global::System.Threading.Monitor.Enter(this);
                try {
                    // Example: after a full removal has set the list to null, removing a Forward
                    // handler again skips the loop entirely instead of failing on a null list.
                    if ((this.m_aEventSinkHelpers != null)) {
                        int cnt = this.m_aEventSinkHelpers.Count;
                        for (int i = 0; (i < cnt); i = (i + 1)) {
                            global::Outlook.ItemEvents_SinkHelper EventSinkHelper = ((global::Outlook.ItemEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                            if ((((EventSinkHelper.m_ForwardDelegate != null) 
                                        && EventSinkHelper.m_ForwardDelegate.Equals(value)) 
                                        == true)) {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(EventSinkHelper.m_dwCookie);
                                if ((cnt > 1)) {
                                    break;
                                }
                                if (Marshal.IsComObject(m_ConnectionPoint)) global::System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
                finally {
                    global::System.Threading.Monitor.Exit(this);
                }
            }
        }
        
        /// <summary>
        /// Close handlers are kept in m_CloseDelegate. Removing the last Close handler ends the
        /// whole connection only when no sink of any other event is left.
        /// </summary>
        public event global::Outlook.ItemEvents_CloseEventHandler Close {
            add {
                int dwCookie;
                global::Outlook.ItemEvents_SinkHelper EventSinkHelper;
                global::System.Threading.Monitor.Enter(this);
                try {
                    if ((this.m_ConnectionPoint == null)) {
                        this.Init();
                    }
                    EventSinkHelper = new global::Outlook.ItemEvents_SinkHelper();
                    dwCookie = 0;
                    this.m_ConnectionPoint.Advise(EventSinkHelper, out dwCookie);
                    EventSinkHelper.m_dwCookie = dwCookie;
                    EventSinkHelper.m_CloseDelegate = value;
                    this.m_aEventSinkHelpers.Add(EventSinkHelper);
                }
                finally {
                    global::System.Threading.Monitor.Exit(this);
                }
            }
            remove {
                global::System.Threading.Monitor.Enter(this);
                try {
                    if ((this.m_aEventSinkHelpers != null)) {
                        int cnt = this.m_aEventSinkHelpers.Count;
                        for (int i = 0; (i < cnt); i = (i + 1)) {
                            global::Outlook.ItemEvents_SinkHelper EventSinkHelper = ((global::Outlook.ItemEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                            if ((((EventSinkHelper.m_CloseDelegate != null) 
                                        && EventSinkHelper.m_CloseDelegate.Equals(value)) 
                                        == true)) {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(EventSinkHelper.m_dwCookie);
                                // Whether the connection survives depends on how many sinks of all
                                // events remain, not on how many Close handlers remain.
                                if ((cnt > 1)) {
                                    break;
                                }
                                if (Marshal.IsComObject(m_ConnectionPoint)) global::System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
                finally {
                    global::System.Threading.Monitor.Exit(this);
                }
            }
        }
        
        /// <summary>
        /// Built-in property changes go to the m_PropertyChangeDelegate of each sink attached here.
        /// Attaching the same method twice gives two sinks with two cookies.
        /// </summary>
        public event global::Outlook.ItemEvents_PropertyChangeEventHandler PropertyChange {
            add {
                int dwCookie;
                global::Outlook.ItemEvents_SinkHelper EventSinkHelper;
                global::System.Threading.Monitor.Enter(this);
                try {
                    if ((this.m_ConnectionPoint == null)) {
                        this.Init();
                    }
                    EventSinkHelper = new global::Outlook.ItemEvents_SinkHelper();
                    dwCookie = 0;
                    this.m_ConnectionPoint.Advise(EventSinkHelper, out dwCookie);
                    EventSinkHelper.m_dwCookie = dwCookie;
                    EventSinkHelper.m_PropertyChangeDelegate = value;
                    this.m_aEventSinkHelpers.Add(EventSinkHelper);
                }
                finally {
                    global::System.Threading.Monitor.Exit(this);
                }
            }
            remove {
                global::System.Threading.Monitor.Enter(this);
                try {
                    if ((this.m_aEventSinkHelpers != null)) {
                        int cnt = this.m_aEventSinkHelpers.Count;
                        for (int i = 0; (i < cnt); i = (i + 1)) {
                            global::Outlook.ItemEvents_SinkHelper EventSinkHelper = ((global::Outlook.ItemEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                            // The null check guards the Equals call, because each add accessor
                            // assigns only the field for its own event.
                            if ((((EventSinkHelper.m_PropertyChangeDelegate != null) 
                                        && EventSinkHelper.m_PropertyChangeDelegate.Equals(value)) 
                                        == true)) {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(EventSinkHelper.m_dwCookie);
                                if ((cnt > 1)) {
                                    break;
                                }
                                if (Marshal.IsComObject(m_ConnectionPoint)) global::System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
                finally {
                    global::System.Threading.Monitor.Exit(this);
                }
            }
        }
        
        /// <summary>
        /// Read handlers. As with every event here, the add path holds the lock across Init and
        /// Advise, so two threads attaching at once cannot both run Init.
        /// </summary>
        public event global::Outlook.ItemEvents_ReadEventHandler Read {
            add {
                int dwCookie;
                global::Outlook.ItemEvents_SinkHelper EventSinkHelper;
                global::System.Threading.Monitor.Enter(this);
                try {
                    if ((this.m_ConnectionPoint == null)) {
                        this.Init();
                    }
                    EventSinkHelper = new global::Outlook.ItemEvents_SinkHelper();
                    dwCookie = 0;
                    this.m_ConnectionPoint.Advise(EventSinkHelper, out dwCookie);
                    EventSinkHelper.m_dwCookie = dwCookie;
                    EventSinkHelper.m_ReadDelegate = value;
                    this.m_aEventSinkHelpers.Add(EventSinkHelper);
                }
                finally {
                    global::System.Threading.Monitor.Exit(this);
                }
            }
            remove {
                global::System.Threading.Monitor.Enter(this);
                try {
                    if ((this.m_aEventSinkHelpers != null)) {
                        int cnt = this.m_aEventSinkHelpers.Count;
                        for (int i = 0; (i < cnt); i = (i + 1)) {
                            global::Outlook.ItemEvents_SinkHelper EventSinkHelper = ((global::Outlook.ItemEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                            if ((((EventSinkHelper.m_ReadDelegate != null) 
                                        && EventSinkHelper.m_ReadDelegate.Equals(value)) 
                                        == true)) {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                // The cookie passed here must be the one Advise returned for this
                                // sink, which is why it is saved on the sink and not on the
                                // provider.
                                this.m_ConnectionPoint.Unadvise(EventSinkHelper.m_dwCookie);
                                if ((cnt > 1)) {
                                    break;
                                }
                                if (Marshal.IsComObject(m_ConnectionPoint)) global::System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
                finally {
                    global::System.Threading.Monitor.Exit(this);
                }
            }
        }
        
        /// <summary>
        /// Reply handlers are kept in m_ReplyDelegate and share the same list and connection point.
        /// </summary>
        public event global::Outlook.ItemEvents_ReplyEventHandler Reply {
            add {
                int dwCookie;
                global::Outlook.ItemEvents_SinkHelper EventSinkHelper;
                global::System.Threading.Monitor.Enter(this);
                try {
                    if ((this.m_ConnectionPoint == null)) {
                        this.Init();
                    }
                    EventSinkHelper = new global::Outlook.ItemEvents_SinkHelper();
                    dwCookie = 0;
                    this.m_ConnectionPoint.Advise(EventSinkHelper, out dwCookie);
                    EventSinkHelper.m_dwCookie = dwCookie;
                    EventSinkHelper.m_ReplyDelegate = value;
                    this.m_aEventSinkHelpers.Add(EventSinkHelper);
                }
                finally {
                    global::System.Threading.Monitor.Exit(this);
                }
            }
            remove {
                global::System.Threading.Monitor.Enter(this);
                try {
                    if ((this.m_aEventSinkHelpers != null)) {
                        int cnt = this.m_aEventSinkHelpers.Count;
                        for (int i = 0; (i < cnt); i = (i + 1)) {
                            global::Outlook.ItemEvents_SinkHelper EventSinkHelper = ((global::Outlook.ItemEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                            if ((((EventSinkHelper.m_ReplyDelegate != null) 
                                        && EventSinkHelper.m_ReplyDelegate.Equals(value)) 
                                        == true)) {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(EventSinkHelper.m_dwCookie);
                                // Example: the list holds three sinks (Reply, Send, Write) and cnt
                                // is 3. Removing the Reply handler at index 0 unadvises it and
                                // breaks, leaving two sinks and the connection in place.
                                if ((cnt > 1)) {
                                    break;
                                }
                                if (Marshal.IsComObject(m_ConnectionPoint)) global::System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
                finally {
                    global::System.Threading.Monitor.Exit(this);
                }
            }
        }
        
        /// <summary>
        /// ReplyAll handlers are stored in m_ReplyAllDelegate, a field separate from Reply's, so
        /// removing a Reply handler never removes a ReplyAll handler.
        /// </summary>
        public event global::Outlook.ItemEvents_ReplyAllEventHandler ReplyAll {
            add {
                int dwCookie;
                global::Outlook.ItemEvents_SinkHelper EventSinkHelper;
                global::System.Threading.Monitor.Enter(this);
                try {
                    if ((this.m_ConnectionPoint == null)) {
                        this.Init();
                    }
                    EventSinkHelper = new global::Outlook.ItemEvents_SinkHelper();
                    dwCookie = 0;
                    this.m_ConnectionPoint.Advise(EventSinkHelper, out dwCookie);
                    EventSinkHelper.m_dwCookie = dwCookie;
                    EventSinkHelper.m_ReplyAllDelegate = value;
                    this.m_aEventSinkHelpers.Add(EventSinkHelper);
                }
                finally {
                    global::System.Threading.Monitor.Exit(this);
                }
            }
            remove {
                global::System.Threading.Monitor.Enter(this);
                try {
                    if ((this.m_aEventSinkHelpers != null)) {
                        int cnt = this.m_aEventSinkHelpers.Count;
                        for (int i = 0; (i < cnt); i = (i + 1)) {
                            global::Outlook.ItemEvents_SinkHelper EventSinkHelper = ((global::Outlook.ItemEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                            if ((((EventSinkHelper.m_ReplyAllDelegate != null) 
                                        && EventSinkHelper.m_ReplyAllDelegate.Equals(value)) 
                                        == true)) {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(EventSinkHelper.m_dwCookie);
                                if ((cnt > 1)) {
                                    break;
                                }
                                // ReleaseComObject drops the runtime wrapper's reference count on
                                // the connection point. The field is cleared immediately after, so
                                // no later call can reach the released wrapper.
                                if (Marshal.IsComObject(m_ConnectionPoint)) global::System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
                finally {
                    global::System.Threading.Monitor.Exit(this);
                }
            }
        }
        
        /// <summary>
        /// Send handlers. The add path is the same as for the other events apart from storing
        /// m_SendDelegate.
        /// </summary>
        public event global::Outlook.ItemEvents_SendEventHandler Send {
            add {
                int dwCookie;
                global::Outlook.ItemEvents_SinkHelper EventSinkHelper;
                global::System.Threading.Monitor.Enter(this);
                try {
                    if ((this.m_ConnectionPoint == null)) {
                        this.Init();
                    }
                    EventSinkHelper = new global::Outlook.ItemEvents_SinkHelper();
                    dwCookie = 0;
                    this.m_ConnectionPoint.Advise(EventSinkHelper, out dwCookie);
                    EventSinkHelper.m_dwCookie = dwCookie;
                    EventSinkHelper.m_SendDelegate = value;
                    this.m_aEventSinkHelpers.Add(EventSinkHelper);
                }
                finally {
                    global::System.Threading.Monitor.Exit(this);
                }
            }
            remove {
                global::System.Threading.Monitor.Enter(this);
                try {
                    if ((this.m_aEventSinkHelpers != null)) {
                        int cnt = this.m_aEventSinkHelpers.Count;
                        for (int i = 0; (i < cnt); i = (i + 1)) {
                            global::Outlook.ItemEvents_SinkHelper EventSinkHelper = ((global::Outlook.ItemEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                            if ((((EventSinkHelper.m_SendDelegate != null) 
                                        && EventSinkHelper.m_SendDelegate.Equals(value)) 
                                        == true)) {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(EventSinkHelper.m_dwCookie);
                                if ((cnt > 1)) {
                                    break;
                                }
                                // Reached only when the Send sink being removed was the single
                                // sink in the list, with cnt equal to 1.
                                if (Marshal.IsComObject(m_ConnectionPoint)) global::System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
                finally {
                    global::System.Threading.Monitor.Exit(this);
                }
            }
        }
        
        /// <summary>
        /// Write handlers are kept in m_WriteDelegate. Each attach costs one Advise call and one
        /// list entry until the matching remove.
        /// </summary>
        public event global::Outlook.ItemEvents_WriteEventHandler Write {
            add {
                int dwCookie;
                global::Outlook.ItemEvents_SinkHelper EventSinkHelper;
                global::System.Threading.Monitor.Enter(this);
                try {
                    if ((this.m_ConnectionPoint == null)) {
                        this.Init();
                    }
                    EventSinkHelper = new global::Outlook.ItemEvents_SinkHelper();
                    dwCookie = 0;
                    this.m_ConnectionPoint.Advise(EventSinkHelper, out dwCookie);
                    EventSinkHelper.m_dwCookie = dwCookie;
                    EventSinkHelper.m_WriteDelegate = value;
                    this.m_aEventSinkHelpers.Add(EventSinkHelper);
                }
                finally {
                    global::System.Threading.Monitor.Exit(this);
                }
            }
            remove {
                global::System.Threading.Monitor.Enter(this);
                try {
                    if ((this.m_aEventSinkHelpers != null)) {
                        int cnt = this.m_aEventSinkHelpers.Count;
                        for (int i = 0; (i < cnt); i = (i + 1)) {
                            global::Outlook.ItemEvents_SinkHelper EventSinkHelper = ((global::Outlook.ItemEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                            if ((((EventSinkHelper.m_WriteDelegate != null) 
                                        && EventSinkHelper.m_WriteDelegate.Equals(value)) 
                                        == true)) {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                // If Unadvise throws, the sink is already out of the list and the
                                // exception leaves the accessor through the finally block, which
                                // releases the lock.
                                this.m_ConnectionPoint.Unadvise(EventSinkHelper.m_dwCookie);
                                if ((cnt > 1)) {
                                    break;
                                }
                                if (Marshal.IsComObject(m_ConnectionPoint)) global::System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
                finally {
                    global::System.Threading.Monitor.Exit(this);
                }
            }
        }
        
        /// <summary>
        /// BeforeCheckNames handlers are kept in m_BeforeCheckNamesDelegate. Attaching one on a
        /// provider whose connection was fully released runs Init again before advising.
        /// </summary>
        public event global::Outlook.ItemEvents_BeforeCheckNamesEventHandler BeforeCheckNames {
            add {
                int dwCookie;
                global::Outlook.ItemEvents_SinkHelper EventSinkHelper;
                global::System.Threading.Monitor.Enter(this);
                try {
                    if ((this.m_ConnectionPoint == null)) {
                        this.Init();
                    }
                    EventSinkHelper = new global::Outlook.ItemEvents_SinkHelper();
                    dwCookie = 0;
                    this.m_ConnectionPoint.Advise(EventSinkHelper, out dwCookie);
                    EventSinkHelper.m_dwCookie = dwCookie;
                    EventSinkHelper.m_BeforeCheckNamesDelegate = value;
                    this.m_aEventSinkHelpers.Add(EventSinkHelper);
                }
                finally {
                    global::System.Threading.Monitor.Exit(this);
                }
            }
            remove {
                global::System.Threading.Monitor.Enter(this);
                try {
                    if ((this.m_aEventSinkHelpers != null)) {
                        int cnt = this.m_aEventSinkHelpers.Count;
                        for (int i = 0; (i < cnt); i = (i + 1)) {
                            global::Outlook.ItemEvents_SinkHelper EventSinkHelper = ((global::Outlook.ItemEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                            if ((((EventSinkHelper.m_BeforeCheckNamesDelegate != null) 
                                        && EventSinkHelper.m_BeforeCheckNamesDelegate.Equals(value)) 
                                        == true)) {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(EventSinkHelper.m_dwCookie);
                                if ((cnt > 1)) {
                                    break;
                                }
                                // After this reset the provider is back to its just-constructed
                                // state, except that it still holds the container for the next
                                // Init.
                                if (Marshal.IsComObject(m_ConnectionPoint)) global::System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
                finally {
                    global::System.Threading.Monitor.Exit(this);
                }
            }
        }
        
        /// <summary>
        /// AttachmentAdd handlers are kept in m_AttachmentAddDelegate, with the same add and remove
        /// steps as the other events.
        /// </summary>
        public event global::Outlook.ItemEvents_AttachmentAddEventHandler AttachmentAdd {
            add {
                int dwCookie;
                global::Outlook.ItemEvents_SinkHelper EventSinkHelper;
                global::System.Threading.Monitor.Enter(this);
                try {
                    if ((this.m_ConnectionPoint == null)) {
                        this.Init();
                    }
                    EventSinkHelper = new global::Outlook.ItemEvents_SinkHelper();
                    dwCookie = 0;
                    this.m_ConnectionPoint.Advise(EventSinkHelper, out dwCookie);
                    EventSinkHelper.m_dwCookie = dwCookie;
                    EventSinkHelper.m_AttachmentAddDelegate = value;
                    this.m_aEventSinkHelpers.Add(EventSinkHelper);
                }
                finally {
                    global::System.Threading.Monitor.Exit(this);
                }
            }
            remove {
                global::System.Threading.Monitor.Enter(this);
                try {
                    if ((this.m_aEventSinkHelpers != null)) {
                        int cnt = this.m_aEventSinkHelpers.Count;
                        for (int i = 0; (i < cnt); i = (i + 1)) {
                            global::Outlook.ItemEvents_SinkHelper EventSinkHelper = ((global::Outlook.ItemEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                            // A handler never attached here matches no sink, so removing it leaves
                            // the list and every advisement untouched.
                            if ((((EventSinkHelper.m_AttachmentAddDelegate != null) 
                                        && EventSinkHelper.m_AttachmentAddDelegate.Equals(value)) 
                                        == true)) {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(EventSinkHelper.m_dwCookie);
                                if ((cnt > 1)) {
                                    break;
                                }
                                if (Marshal.IsComObject(m_ConnectionPoint)) global::System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
                finally {
                    global::System.Threading.Monitor.Exit(this);
                }
            }
        }
        
        /// <summary>
        /// AttachmentRead handlers are kept in m_AttachmentReadDelegate. Each one is matched and
        /// unadvised independently of the other attachment events.
        /// </summary>
        public event global::Outlook.ItemEvents_AttachmentReadEventHandler AttachmentRead {
            add {
                int dwCookie;
                global::Outlook.ItemEvents_SinkHelper EventSinkHelper;
                global::System.Threading.Monitor.Enter(this);
                try {
                    if ((this.m_ConnectionPoint == null)) {
                        this.Init();
                    }
                    EventSinkHelper = new global::Outlook.ItemEvents_SinkHelper();
                    dwCookie = 0;
                    this.m_ConnectionPoint.Advise(EventSinkHelper, out dwCookie);
                    EventSinkHelper.m_dwCookie = dwCookie;
                    EventSinkHelper.m_AttachmentReadDelegate = value;
                    this.m_aEventSinkHelpers.Add(EventSinkHelper);
                }
                finally {
                    global::System.Threading.Monitor.Exit(this);
                }
            }
            remove {
                global::System.Threading.Monitor.Enter(this);
                try {
                    if ((this.m_aEventSinkHelpers != null)) {
                        int cnt = this.m_aEventSinkHelpers.Count;
                        for (int i = 0; (i < cnt); i = (i + 1)) {
                            global::Outlook.ItemEvents_SinkHelper EventSinkHelper = ((global::Outlook.ItemEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                            if ((((EventSinkHelper.m_AttachmentReadDelegate != null) 
                                        && EventSinkHelper.m_AttachmentReadDelegate.Equals(value)) 
                                        == true)) {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(EventSinkHelper.m_dwCookie);
                                if ((cnt > 1)) {
                                    // Example: with AttachmentRead and AttachmentAdd handlers
                                    // attached, cnt is 2, so removing the AttachmentRead handler
                                    // keeps the connection for AttachmentAdd.
                                    break;
                                }
                                if (Marshal.IsComObject(m_ConnectionPoint)) global::System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
                finally {
                    global::System.Threading.Monitor.Exit(this);
                }
            }
        }
        
        /// <summary>
        /// BeforeAttachmentSave handlers are kept in m_BeforeAttachmentSaveDelegate. Like the
        /// others, they hold no lock while the source calls into them, because the lock is held
        /// only during add and remove.
        /// </summary>
        public event global::Outlook.ItemEvents_BeforeAttachmentSaveEventHandler BeforeAttachmentSave {
            add {
                int dwCookie;
                global::Outlook.ItemEvents_SinkHelper EventSinkHelper;
                global::System.Threading.Monitor.Enter(this);
                try {
                    if ((this.m_ConnectionPoint == null)) {
                        this.Init();
                    }
                    EventSinkHelper = new global::Outlook.ItemEvents_SinkHelper();
                    dwCookie = 0;
                    this.m_ConnectionPoint.Advise(EventSinkHelper, out dwCookie);
                    EventSinkHelper.m_dwCookie = dwCookie;
                    EventSinkHelper.m_BeforeAttachmentSaveDelegate = value;
                    this.m_aEventSinkHelpers.Add(EventSinkHelper);
                }
                finally {
                    global::System.Threading.Monitor.Exit(this);
                }
            }
            remove {
                global::System.Threading.Monitor.Enter(this);
                try {
                    if ((this.m_aEventSinkHelpers != null)) {
                        int cnt = this.m_aEventSinkHelpers.Count;
                        for (int i = 0; (i < cnt); i = (i + 1)) {
                            global::Outlook.ItemEvents_SinkHelper EventSinkHelper = ((global::Outlook.ItemEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                            if ((((EventSinkHelper.m_BeforeAttachmentSaveDelegate != null) 
                                        && EventSinkHelper.m_BeforeAttachmentSaveDelegate.Equals(value)) 
                                        == true)) {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(EventSinkHelper.m_dwCookie);
                                if ((cnt > 1)) {
                                    break;
                                }
                                // Example: if this is the only sink left, cnt is 1, so the shared
                                // connection point is released and every event must reconnect on
                                // its next attach.
                                if (Marshal.IsComObject(m_ConnectionPoint)) global::System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
                finally {
                    global::System.Threading.Monitor.Exit(this);
                }
            }
        }
        
        /// <summary>
        /// Keeps the source as a connection point container without connecting. A COM source that
        /// does not expose the interface fails here with an InvalidCastException, while a null
        /// source is accepted and fails only at the first add, when Init calls through the null
        /// container.
        /// </summary>
        public ItemEvents_EventProvider(object param0) {
            this.m_ConnectionPointContainer = ((global::System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(param0));
        }
        
        /// <summary>
        /// Calls the non-public Finalize method found by reflection, then tells the garbage
        /// collector not to finalize this object again, so that teardown runs once, at Dispose
        /// time. Dispose does not take the provider lock.
        /// </summary>
        public void Dispose() {
            typeof(ItemEvents_EventProvider).GetMethod("Finalize", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic).Invoke(this, null);
            System.GC.SuppressFinalize(this);
        }
    }
}
