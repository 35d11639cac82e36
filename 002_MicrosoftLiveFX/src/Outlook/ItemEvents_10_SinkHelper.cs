/*
 * Receives the mail client's item events through the ItemEvents_10 interface and hands each one to
 * a matching delegate field. Callers set the public fields for the events they want, and each
 * interface method checks its own field and, when it is set, calls it with the same arguments.
 * Events whose field is null are ignored. Flags passed by ref travel both ways, so a handler that
 * changes one hands that value back to whoever called the interface method.
 */
using System ;
using System.Runtime;
using System.Runtime.InteropServices ;


namespace Outlook
{
/// <summary>
/// ClassInterfaceType.None stops COM from seeing a generated class interface, so only the
/// implemented ItemEvents_10 methods are exposed, and FHidden hides the type from type library
/// browsers.
/// </summary>
[ ClassInterface ( ClassInterfaceType.None )]
[ TypeLibType ( TypeLibTypeFlags.FHidden )]
public sealed class   ItemEvents_10_SinkHelper : ItemEvents_10  
{
/// <summary>
/// There is one public field per event, and code that wants an event assigns its handler here;
/// plain assignment replaces any earlier delegate rather than adding to it.
/// </summary>
public ItemEvents_10_OpenEventHandler 
m_OpenDelegate ;
public ItemEvents_10_CustomActionEventHandler 
m_CustomActionDelegate ;
public ItemEvents_10_CustomPropertyChangeEventHandler 
m_CustomPropertyChangeDelegate ;
public ItemEvents_10_ForwardEventHandler 
m_ForwardDelegate ;
public ItemEvents_10_CloseEventHandler 
m_CloseDelegate ;
public ItemEvents_10_PropertyChangeEventHandler 
m_PropertyChangeDelegate ;
public ItemEvents_10_ReadEventHandler 
m_ReadDelegate ;
public ItemEvents_10_ReplyEventHandler 
m_ReplyDelegate ;
public ItemEvents_10_ReplyAllEventHandler 
m_ReplyAllDelegate ;
public ItemEvents_10_SendEventHandler 
m_SendDelegate ;
public ItemEvents_10_WriteEventHandler 
m_WriteDelegate ;
public ItemEvents_10_BeforeCheckNamesEventHandler 
m_BeforeCheckNamesDelegate ;
public ItemEvents_10_AttachmentAddEventHandler 
m_AttachmentAddDelegate ;
public ItemEvents_10_AttachmentReadEventHandler 
m_AttachmentReadDelegate ;
public ItemEvents_10_BeforeAttachmentSaveEventHandler 
m_BeforeAttachmentSaveDelegate ;
public ItemEvents_10_BeforeDeleteEventHandler 
m_BeforeDeleteDelegate ;

/// <summary>
/// The constructor sets this to 0, and nothing in this class reads or changes it afterwards.
/// </summary>
public int m_dwCookie ;

/// <remarks> 
/// Conforms to ItemEvents_10:Open
/// </remarks>

public  void Open ( ref bool param0)
{
// With no handler assigned the call does nothing, and param0 keeps the value the caller passed in.
if((m_OpenDelegate != null))
{
// Because param0 is passed by ref, the handler's change reaches the caller; for example, a handler
// that sets it to true makes the caller see true.
m_OpenDelegate( ref param0) ;
return ;
}

}



/// <remarks> 
/// Conforms to ItemEvents_10:CustomAction
/// </remarks>

public  void CustomAction (System.Object param0 , System.Object param1 , ref bool param2)
{
if((m_CustomActionDelegate != null))
{
// All three arguments pass through unchanged, and only param2 can come back altered.
m_CustomActionDelegate( param0, param1, ref param2) ;
return ;
}

}



/// <remarks> 
/// Conforms to ItemEvents_10:CustomPropertyChange
/// </remarks>

public  void CustomPropertyChange (string param0)
{
if((m_CustomPropertyChangeDelegate != null))
{
m_CustomPropertyChangeDelegate( param0) ;
return ;
}

}



/// <remarks> 
/// Conforms to ItemEvents_10:Forward
/// </remarks>

public  void Forward (System.Object param0 , ref bool param1)
{
if((m_ForwardDelegate != null))
{
m_ForwardDelegate( param0, ref param1) ;
return ;
}

}



/// <remarks> 
/// Conforms to ItemEvents_10:Close
/// </remarks>

public  void Close ( ref bool param0)
{
if((m_CloseDelegate != null))
{
m_CloseDelegate( ref param0) ;
return ;
}

}



/// <remarks> 
/// Conforms to ItemEvents_10:PropertyChange
/// </remarks>

public  void PropertyChange (string param0)
{
if((m_PropertyChangeDelegate != null))
{
m_PropertyChangeDelegate( param0) ;
return ;
}

}



/// <remarks> 
/// Conforms to ItemEvents_10:Read
/// </remarks>

public  void Read ()
{
// Read carries no arguments, so the handler gets nothing and cannot hand anything back.
if((m_ReadDelegate != null))
{
m_ReadDelegate() ;
return ;
}

}



/// <remarks> 
/// Conforms to ItemEvents_10:Reply
/// </remarks>

public  void Reply (System.Object param0 , ref bool param1)
{
if((m_ReplyDelegate != null))
{
m_ReplyDelegate( param0, ref param1) ;
return ;
}

}



/// <remarks> 
/// Conforms to ItemEvents_10:ReplyAll
/// </remarks>

public  void ReplyAll (System.Object param0 , ref bool param1)
{
if((m_ReplyAllDelegate != null))
{
m_ReplyAllDelegate( param0, ref param1) ;
return ;
}

}



/// <remarks> 
/// Conforms to ItemEvents_10:Send
/// </remarks>

public  void Send ( ref bool param0)
{
if((m_SendDelegate != null))
{
m_SendDelegate( ref param0) ;
return ;
}

}



/// <remarks> 
/// Conforms to ItemEvents_10:Write
/// </remarks>

public  void Write ( ref bool param0)
{
if((m_WriteDelegate != null))
{
m_WriteDelegate( ref param0) ;
return ;
}

}



/// <remarks> 
/// Conforms to ItemEvents_10:BeforeCheckNames
/// </remarks>

public  void BeforeCheckNames ( ref bool param0)
{
if((m_BeforeCheckNamesDelegate != null))
{
m_BeforeCheckNamesDelegate( ref param0) ;
return ;
}

}



/// <remarks> 
/// Conforms to ItemEvents_10:AttachmentAdd
/// </remarks>

public  void AttachmentAdd (Attachment param0)
{
if((m_AttachmentAddDelegate != null))
{
m_AttachmentAddDelegate( param0) ;
return ;
}

}



/// <remarks> 
/// Conforms to ItemEvents_10:AttachmentRead
/// </remarks>

public  void AttachmentRead (Attachment param0)
{
if((m_AttachmentReadDelegate != null))
{
m_AttachmentReadDelegate( param0) ;
return ;
}

}



/// <remarks> 
/// Conforms to ItemEvents_10:BeforeAttachmentSave
/// </remarks>

public  void BeforeAttachmentSave (Attachment param0 , ref bool param1)
{
// The Attachment is passed on as it is, and param1 returns whatever value the handler leaves in
// it.
if((m_BeforeAttachmentSaveDelegate != null))
{
m_BeforeAttachmentSaveDelegate( param0, ref param1) ;
return ;
}

}



/// <remarks> 
/// Conforms to ItemEvents_10:BeforeDelete
/// </remarks>

public  void BeforeDelete (System.Object param0 , ref bool param1)
{
if((m_BeforeDeleteDelegate != null))
{
m_BeforeDeleteDelegate( param0, ref param1) ;
return ;
}

}


/// <summary>
/// Only code in this assembly can create the helper; every delegate starts null and the cookie
/// starts at 0, so each event is ignored until its field is assigned.
/// </summary>
internal ItemEvents_10_SinkHelper (){
                                        m_dwCookie = 0;m_OpenDelegate = null;m_CustomActionDelegate = null;m_CustomPropertyChangeDelegate = null;m_ForwardDelegate = null;m_CloseDelegate = null;m_PropertyChangeDelegate = null;m_ReadDelegate = null;m_ReplyDelegate = null;m_ReplyAllDelegate = null;m_SendDelegate = null;m_WriteDelegate = null;m_BeforeCheckNamesDelegate = null;m_AttachmentAddDelegate = null;m_AttachmentReadDelegate = null;m_BeforeAttachmentSaveDelegate = null;m_BeforeDeleteDelegate = null;}
}
}
