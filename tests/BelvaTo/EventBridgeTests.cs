/*
 * Checks the generated event providers against a fake connection point. Adding a handler must look
 * up the connection point by the event interface's GUID and advise one sink per handler. Calls on
 * that sink must reach only the matching handler. Removing a handler must unadvise only the sink
 * whose delegate equals it. Source records the GUID it was asked for and keeps sinks by cookie, so
 * each test reads the provider's effect straight from Sinks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using Outlook;
using Xunit;

namespace Tests.BelvaTo
{
    public class EventBridgeTests
    {
        /// <summary>Test double of an event source: one connection point that keeps its advised sinks by cookie.</summary>
        sealed class Source : IConnectionPointContainer, IConnectionPoint
        {
            public Guid Asked;
            public readonly Dictionary<int, object> Sinks = new Dictionary<int, object>();
            /// <summary>
            /// Last cookie handed out; Advise pre-increments it, so cookies run 1, 2, 3 and none is
            /// 0.
            /// </summary>
            int next;

            public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP) { Asked = riid; ppCP = this; }
            public void Advise(object pUnkSink, out int pdwCookie) { Sinks.Add(pdwCookie = ++next, pUnkSink); }
            /// <summary>
            /// Fails the test if the provider unadvises a cookie it was never given, or the same
            /// cookie twice.
            /// </summary>
            public void Unadvise(int dwCookie) { Assert.True(Sinks.Remove(dwCookie)); }
            public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum) { throw new NotImplementedException(); }
            public void GetConnectionInterface(out Guid pIID) { throw new NotImplementedException(); }
            public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) { throw new NotImplementedException(); }
            public void EnumConnections(out IEnumConnections ppEnum) { throw new NotImplementedException(); }
        }

        [Fact]
        public void HandlerIsAdvisedReceivesItsEventsAndIsUnadvisedOnRemoval()
        {
            var source = new Source();
            var provider = new ApplicationEvents_10_EventProvider(source);
            var got = new List<object>();
            ApplicationEvents_10_ReminderEventHandler handler = got.Add;
            provider.add_Reminder(handler);
            Assert.Equal(typeof(ApplicationEvents_10).GUID, source.Asked);
            // Single fails unless adding the handler advised exactly one sink; the sink is then
            // called through the event interface, as a real event source would call it.
            var sink = (ApplicationEvents_10)source.Sinks.Values.Single();
            sink.Reminder("item");
            // No NewMail handler was added, so this call must leave got unchanged.
            sink.NewMail();
            Assert.Equal(new object[] { "item" }, got);
            provider.remove_Reminder(handler);
            Assert.Empty(source.Sinks);
            // Adding again after the removal must advise a new sink.
            provider.add_Reminder(handler);
            Assert.Single(source.Sinks);
        }

        [Fact]
        public void EachHandlerHasItsOwnConnectionAndOnlyAnEqualOneIsRemoved()
        {
            var source = new Source();
            var provider = new ItemEvents_10_EventProvider(source);
            var got = new List<string>();
            ItemEvents_10_PropertyChangeEventHandler changed = got.Add;
            ItemEvents_10_CustomPropertyChangeEventHandler custom = name => got.Add("custom " + name);
            provider.add_PropertyChange(changed);
            provider.add_CustomPropertyChange(custom);
            Assert.Equal(typeof(ItemEvents_10).GUID, source.Asked);
            // This lambda compiles to its own method, so it is not equal to changed and no sink
            // may be unadvised; only the removal of custom below drops one.
            provider.remove_PropertyChange(name => got.Add(name));
            provider.remove_CustomPropertyChange(custom);
            Assert.Single(source.Sinks);
            // The remaining sink belongs to changed, so only its PropertyChange reaches got and
            // the custom event is ignored.
            foreach (ItemEvents_10 sink in source.Sinks.Values) { sink.PropertyChange("Subject"); sink.CustomPropertyChange("Tag"); }
            Assert.Equal(new[] { "Subject" }, got);
            // A new delegate over the same target and method is equal to changed, so this removes
            // the last sink.
            provider.remove_PropertyChange(got.Add);
            Assert.Empty(source.Sinks);
            // Plain += on the non-versioned provider must ask for the ItemEvents GUID rather than
            // ItemEvents_10's.
            new ItemEvents_EventProvider(source).Read += delegate { };
            Assert.Equal(typeof(ItemEvents).GUID, source.Asked);
        }
    }
}
