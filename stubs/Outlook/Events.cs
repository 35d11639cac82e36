/*
 * Stands in for the mail client's type-library event types that the event bridge (src/Outlook)
 * implements or hands on: the source interfaces its sink helpers implement (with the interface IDs
 * the providers ask the connection point container for), the event interfaces its providers
 * implement (their add_/remove_ members are the providers' own) and the handler delegates.
 */
using System.Runtime.InteropServices;

namespace Outlook
{
    public interface Attachment { }

    public interface View { }

    public interface _ViewsEvents
    {
        void ViewAdd(View View);
        void ViewRemove(View View);
    }

    public delegate void _ViewsEvents_ViewAddEventHandler(View View);
    public delegate void _ViewsEvents_ViewRemoveEventHandler(View View);

    [Guid("0006303A-0000-0000-C000-000000000046")]
    public interface ItemEvents
    {
        void Open(ref bool Cancel);
        void CustomAction(object Action, object Response, ref bool Cancel);
        void CustomPropertyChange(string Name);
        void Forward(object Forward, ref bool Cancel);
        void Close(ref bool Cancel);
        void PropertyChange(string Name);
        void Read();
        void Reply(object Response, ref bool Cancel);
        void ReplyAll(object Response, ref bool Cancel);
        void Send(ref bool Cancel);
        void Write(ref bool Cancel);
        void BeforeCheckNames(ref bool Cancel);
        void AttachmentAdd(Attachment Attachment);
        void AttachmentRead(Attachment Attachment);
        void BeforeAttachmentSave(Attachment Attachment, ref bool Cancel);
    }

    public interface ItemEvents_Event { }

    public delegate void ItemEvents_OpenEventHandler(ref bool Cancel);
    public delegate void ItemEvents_CustomActionEventHandler(object Action, object Response, ref bool Cancel);
    public delegate void ItemEvents_CustomPropertyChangeEventHandler(string Name);
    public delegate void ItemEvents_ForwardEventHandler(object Forward, ref bool Cancel);
    public delegate void ItemEvents_CloseEventHandler(ref bool Cancel);
    public delegate void ItemEvents_PropertyChangeEventHandler(string Name);
    public delegate void ItemEvents_ReadEventHandler();
    public delegate void ItemEvents_ReplyEventHandler(object Response, ref bool Cancel);
    public delegate void ItemEvents_ReplyAllEventHandler(object Response, ref bool Cancel);
    public delegate void ItemEvents_SendEventHandler(ref bool Cancel);
    public delegate void ItemEvents_WriteEventHandler(ref bool Cancel);
    public delegate void ItemEvents_BeforeCheckNamesEventHandler(ref bool Cancel);
    public delegate void ItemEvents_AttachmentAddEventHandler(Attachment Attachment);
    public delegate void ItemEvents_AttachmentReadEventHandler(Attachment Attachment);
    public delegate void ItemEvents_BeforeAttachmentSaveEventHandler(Attachment Attachment, ref bool Cancel);

    [Guid("0006302B-0000-0000-C000-000000000046")]
    public interface ItemEvents_10
    {
        void Open(ref bool Cancel);
        void CustomAction(object Action, object Response, ref bool Cancel);
        void CustomPropertyChange(string Name);
        void Forward(object Forward, ref bool Cancel);
        void Close(ref bool Cancel);
        void PropertyChange(string Name);
        void Read();
        void Reply(object Response, ref bool Cancel);
        void ReplyAll(object Response, ref bool Cancel);
        void Send(ref bool Cancel);
        void Write(ref bool Cancel);
        void BeforeCheckNames(ref bool Cancel);
        void AttachmentAdd(Attachment Attachment);
        void AttachmentRead(Attachment Attachment);
        void BeforeAttachmentSave(Attachment Attachment, ref bool Cancel);
        void BeforeDelete(object Item, ref bool Cancel);
    }

    public interface ItemEvents_10_Event { }

    public delegate void ItemEvents_10_OpenEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_CustomActionEventHandler(object Action, object Response, ref bool Cancel);
    public delegate void ItemEvents_10_CustomPropertyChangeEventHandler(string Name);
    public delegate void ItemEvents_10_ForwardEventHandler(object Forward, ref bool Cancel);
    public delegate void ItemEvents_10_CloseEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_PropertyChangeEventHandler(string Name);
    public delegate void ItemEvents_10_ReadEventHandler();
    public delegate void ItemEvents_10_ReplyEventHandler(object Response, ref bool Cancel);
    public delegate void ItemEvents_10_ReplyAllEventHandler(object Response, ref bool Cancel);
    public delegate void ItemEvents_10_SendEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_WriteEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_BeforeCheckNamesEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_AttachmentAddEventHandler(Attachment Attachment);
    public delegate void ItemEvents_10_AttachmentReadEventHandler(Attachment Attachment);
    public delegate void ItemEvents_10_BeforeAttachmentSaveEventHandler(Attachment Attachment, ref bool Cancel);
    public delegate void ItemEvents_10_BeforeDeleteEventHandler(object Item, ref bool Cancel);

    [Guid("0006300E-0000-0000-C000-000000000046")]
    public interface ApplicationEvents_10
    {
        void ItemSend(object Item, ref bool Cancel);
        void NewMail();
        void Reminder(object Item);
        void OptionsPagesAdd(object Pages);
        void Startup();
        void Quit();
        void AdvancedSearchComplete(object SearchObject);
        void AdvancedSearchStopped(object SearchObject);
        void MAPILogonComplete();
    }

    public interface ApplicationEvents_10_Event { }

    public delegate void ApplicationEvents_10_ItemSendEventHandler(object Item, ref bool Cancel);
    public delegate void ApplicationEvents_10_NewMailEventHandler();
    public delegate void ApplicationEvents_10_ReminderEventHandler(object Item);
    public delegate void ApplicationEvents_10_OptionsPagesAddEventHandler(object Pages);
    public delegate void ApplicationEvents_10_StartupEventHandler();
    public delegate void ApplicationEvents_10_QuitEventHandler();
    public delegate void ApplicationEvents_10_AdvancedSearchCompleteEventHandler(object SearchObject);
    public delegate void ApplicationEvents_10_AdvancedSearchStoppedEventHandler(object SearchObject);
    public delegate void ApplicationEvents_10_MAPILogonCompleteEventHandler();
}
