/*
 * Receives the mail application's application-level events through the ApplicationEvents_10
 * interface and passes each one to the single delegate stored for that event by
 * ApplicationEvents_10_EventProvider; an event whose delegate is null is ignored. m_dwCookie holds
 * the cookie from Advise for this helper's connection.
 */
namespace Outlook
{
 public sealed class ApplicationEvents_10_SinkHelper : ApplicationEvents_10
 {
  public ApplicationEvents_10_ItemSendEventHandler m_ItemSendDelegate;
  public ApplicationEvents_10_NewMailEventHandler m_NewMailDelegate;
  public ApplicationEvents_10_ReminderEventHandler m_ReminderDelegate;
  public ApplicationEvents_10_OptionsPagesAddEventHandler m_OptionsPagesAddDelegate;
  public ApplicationEvents_10_StartupEventHandler m_StartupDelegate;
  public ApplicationEvents_10_QuitEventHandler m_QuitDelegate;
  public ApplicationEvents_10_AdvancedSearchCompleteEventHandler m_AdvancedSearchCompleteDelegate;
  public ApplicationEvents_10_AdvancedSearchStoppedEventHandler m_AdvancedSearchStoppedDelegate;
  public ApplicationEvents_10_MAPILogonCompleteEventHandler m_MAPILogonCompleteDelegate;
  public int m_dwCookie;

  public void ItemSend(object Item, ref bool Cancel) { m_ItemSendDelegate?.Invoke(Item, ref Cancel); }
  public void NewMail() { m_NewMailDelegate?.Invoke(); }
  public void Reminder(object Item) { m_ReminderDelegate?.Invoke(Item); }
  public void OptionsPagesAdd(object Pages) { m_OptionsPagesAddDelegate?.Invoke(Pages); }
  public void Startup() { m_StartupDelegate?.Invoke(); }
  public void Quit() { m_QuitDelegate?.Invoke(); }
  public void AdvancedSearchComplete(object SearchObject) { m_AdvancedSearchCompleteDelegate?.Invoke(SearchObject); }
  public void AdvancedSearchStopped(object SearchObject) { m_AdvancedSearchStoppedDelegate?.Invoke(SearchObject); }
  public void MAPILogonComplete() { m_MAPILogonCompleteDelegate?.Invoke(); }
 }
}
