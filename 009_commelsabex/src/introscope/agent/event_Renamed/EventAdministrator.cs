/*
 * Sends instrumented events to event noticers chosen by name. Noticer instances are built on first
 * use through the loader and then cached per name in a shared map, so later events for the same
 * name reuse one instance. registerEventNoticer adds classes the loader can build on top of the
 * plugins it finds by itself.
 */
using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.util.text;

namespace com.melsabex.introscope.agent.event_Renamed
{
    public sealed class EventAdministrator
    {
        private IAgent fAgent;

        private MapGlue fEventNoticers;

        private EventNoticerLoader fEventNoticerLoader;

        public EventAdministrator(IAgent agent)
        {
            fAgent = agent;
            fEventNoticers = new HashMapGlue();
            fEventNoticerLoader = new EventNoticerLoader(agent);
        }

        private IAgent getAgent()
        {
            return fAgent;
        }

        private IModuleFeedbackChannel getModuleFeedback()
        {
            return getAgent().IAgent_getModuleFeedback();
        }

        private IStringLocalizer getStringLocalizer()
        {
            return getAgent().IAgent_getStringLocalizer();
        }

        public void registerEventNoticer(string eventNoticerName, Type eventNoticerClass, IStringLocalizer eventNoticerLocalizer)
        {
            fEventNoticerLoader.register(eventNoticerName, eventNoticerClass, eventNoticerLocalizer);
        }

        /// <summary>
        /// Any failure, whether in loading the noticer or inside the noticer, is logged as a
        /// localized error naming eventNoticingClass, with the details at verbose level, so the
        /// instrumented caller never sees an exception.
        /// </summary>
        public void noticeEvent(string probeClassName, string probeMethodName, string probeMethodDescriptor, string eventNoticingClass, string eventType, object eventSpecificReference, string eventSpecificData, string eventSpecificData2)
        {
            try
            {
                IEventNoticer eventNoticer = loadEventNoticer(eventNoticingClass);
                // A null noticer means the name could not be loaded, and the event is then dropped
                // here without a message.
                if (eventNoticer != null)
                {
                    eventNoticer.IEventNoticer_noticeEvent(probeClassName, probeMethodName, probeMethodDescriptor, eventType, eventSpecificReference, eventSpecificData, eventSpecificData2);
                }
            }
            catch (Exception ex)
            {
                IModuleFeedbackChannel moduleFeedback = getModuleFeedback();
                IStringLocalizer stringLocalizer = getStringLocalizer();
                moduleFeedback.error(stringLocalizer.IStringLocalizer_getFormattedLocalizedString("Agent_Event_Noticer_Running_Error_Message", eventNoticingClass));
                moduleFeedback.verbose(ex);
            }
        }

        private IEventNoticer loadEventNoticer(string eventNoticingClass)
        {
            // The first lookup runs without the lock so the cached path stays cheap. The second
            // lookup, inside the lock, stops two threads that both missed from building two
            // instances for one name.
            IEventNoticer eventNoticer = (IEventNoticer) fEventNoticers.getValue(eventNoticingClass);
            if (eventNoticer == null)
            {
                lock (fEventNoticers)
                {
                    eventNoticer = (IEventNoticer) fEventNoticers.getValue(eventNoticingClass);
                    if (eventNoticer == null)
                    {
                        eventNoticer = fEventNoticerLoader.loadEventNoticer(eventNoticingClass);
                        // Failed loads are not cached, so a name that cannot be loaded is tried
                        // again on every event.
                        if (eventNoticer != null)
                        {
                            fEventNoticers.put(eventNoticingClass, eventNoticer);
                        }
                    }
                }
            }
            return eventNoticer;
        }
    }
}
