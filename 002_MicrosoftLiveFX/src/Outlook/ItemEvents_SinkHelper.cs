/*
 * Receives item-level event calls from COM through the ItemEvents interface and passes each one to
 * the single delegate stored for that event. An event whose delegate field is null is ignored, and
 * any Cancel flag then goes back to the caller unchanged. m_dwCookie holds the cookie from Advise
 * for this helper's connection.
 */
namespace Outlook
{
 using global::System;
 using global::System.Runtime.InteropServices;
 using global::System.Runtime.InteropServices.ComTypes;

 // Class that implements the COM interface that our events are exposed through that
 // forwards event notifications to the provider's corresponding handlers.
 [ClassInterface(ClassInterfaceType.None)]
 [TypeLibType(TypeLibTypeFlags.FHidden)]
 public sealed class ItemEvents_SinkHelper : Outlook.ItemEvents
 {
  /// <summary>
  /// There is one public delegate field per event, set by whoever advises this helper; null means
  /// the event is not handled.
  /// </summary>
  public Outlook.ItemEvents_OpenEventHandler m_OpenDelegate;

  /// <summary>
  /// Cancel is passed by reference, so a handler that sets it to true hands that value straight
  /// back to the COM caller.
  /// </summary>
  public void Open(ref bool Cancel)
  {
   if (m_OpenDelegate != null)
    m_OpenDelegate(ref Cancel);
  }
  public Outlook.ItemEvents_CustomActionEventHandler m_CustomActionDelegate;

  /// <summary>
  /// Action and Response reach the handler as untyped objects, with no checks or conversion here.
  /// </summary>
  public void CustomAction(object Action, object Response, ref bool Cancel)
  {
   if (m_CustomActionDelegate != null)
    m_CustomActionDelegate(Action, Response, ref Cancel);
  }
  public Outlook.ItemEvents_CustomPropertyChangeEventHandler m_CustomPropertyChangeDelegate;

  public void CustomPropertyChange(string Name)
  {
   if (m_CustomPropertyChangeDelegate != null)
    m_CustomPropertyChangeDelegate(Name);
  }
  public Outlook.ItemEvents_ForwardEventHandler m_ForwardDelegate;

  /// <summary>
  /// The forwarded object and Cancel reach the handler exactly as COM delivered them.
  /// </summary>
  public void Forward(object Forward, ref bool Cancel)
  {
   if (m_ForwardDelegate != null)
    m_ForwardDelegate(Forward, ref Cancel);
  }
  public Outlook.ItemEvents_CloseEventHandler m_CloseDelegate;

  public void Close(ref bool Cancel)
  {
   if (m_CloseDelegate != null)
    m_CloseDelegate(ref Cancel);
  }
  public Outlook.ItemEvents_PropertyChangeEventHandler m_PropertyChangeDelegate;

  public void PropertyChange(string Name)
  {
   if (m_PropertyChangeDelegate != null)
    m_PropertyChangeDelegate(Name);
  }
  public Outlook.ItemEvents_ReadEventHandler m_ReadDelegate;

  /// <summary>
  /// Read has no arguments and no Cancel, so there is nothing to pass back to the caller.
  /// </summary>
  public void Read()
  {
   if (m_ReadDelegate != null)
    m_ReadDelegate();
  }
  public Outlook.ItemEvents_ReplyEventHandler m_ReplyDelegate;

  public void Reply(object Response, ref bool Cancel)
  {
   if (m_ReplyDelegate != null)
    m_ReplyDelegate(Response, ref Cancel);
  }
  public Outlook.ItemEvents_ReplyAllEventHandler m_ReplyAllDelegate;

  public void ReplyAll(object Response, ref bool Cancel)
  {
   if (m_ReplyAllDelegate != null)
    m_ReplyAllDelegate(Response, ref Cancel);
  }
  public Outlook.ItemEvents_SendEventHandler m_SendDelegate;

  public void Send(ref bool Cancel)
  {
   if (m_SendDelegate != null)
    m_SendDelegate(ref Cancel);
  }
  public Outlook.ItemEvents_WriteEventHandler m_WriteDelegate;

  public void Write(ref bool Cancel)
  {
   if (m_WriteDelegate != null)
    m_WriteDelegate(ref Cancel);
  }
  public Outlook.ItemEvents_BeforeCheckNamesEventHandler m_BeforeCheckNamesDelegate;

  public void BeforeCheckNames(ref bool Cancel)
  {
   if (m_BeforeCheckNamesDelegate != null)
    m_BeforeCheckNamesDelegate(ref Cancel);
  }
  public Outlook.ItemEvents_AttachmentAddEventHandler m_AttachmentAddDelegate;

  /// <summary>
  /// AttachmentAdd and AttachmentRead pass only the attachment and have no Cancel, so their
  /// handlers cannot stop the action through this call.
  /// </summary>
  public void AttachmentAdd(Outlook.Attachment Attachment)
  {
   if (m_AttachmentAddDelegate != null)
    m_AttachmentAddDelegate(Attachment);
  }
  public Outlook.ItemEvents_AttachmentReadEventHandler m_AttachmentReadDelegate;

  public void AttachmentRead(Outlook.Attachment Attachment)
  {
   if (m_AttachmentReadDelegate != null)
    m_AttachmentReadDelegate(Attachment);
  }
  public Outlook.ItemEvents_BeforeAttachmentSaveEventHandler m_BeforeAttachmentSaveDelegate;

  /// <summary>
  /// Unlike the other attachment events, this one carries Cancel by reference, letting a handler
  /// answer before the save.
  /// </summary>
  public void BeforeAttachmentSave(Outlook.Attachment Attachment, ref bool Cancel)
  {
   if (m_BeforeAttachmentSaveDelegate != null)
    m_BeforeAttachmentSaveDelegate(Attachment, ref Cancel);
  }
  // The cookie returned when this sink was advised on its connection point.
  public Int32 m_dwCookie;

  /// <summary>
  /// Starts with cookie 0 and every delegate null, so events that arrive before a field is set are
  /// ignored. The constructor is internal, so only code in this assembly can create helpers.
  /// </summary>
  internal ItemEvents_SinkHelper()
  {
   m_dwCookie = 0;
   m_OpenDelegate = null;
   m_CustomActionDelegate = null;
   m_CustomPropertyChangeDelegate = null;
   m_ForwardDelegate = null;
   m_CloseDelegate = null;
   m_PropertyChangeDelegate = null;
   m_ReadDelegate = null;
   m_ReplyDelegate = null;
   m_ReplyAllDelegate = null;
   m_SendDelegate = null;
   m_WriteDelegate = null;
   m_BeforeCheckNamesDelegate = null;
   m_AttachmentAddDelegate = null;
   m_AttachmentReadDelegate = null;
   m_BeforeAttachmentSaveDelegate = null;
  }
 } // class ItemEvents_SinkHelper
} // Outlook
