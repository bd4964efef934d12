using System;
using System.Reflection;

using com.melsabex.introscope.agent.event_Renamed;
using com.melsabex.util;
using com.melsabex.util.classfile;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.leakhunter {
    /// <summary>
    /// Common functionality between the event noticing subclasses for LeakHunter's functionality, which handles common
    /// attributes of all these noticers such as determining if tracking should occur via filters and creating new
    /// ATrackedLeakReferences.
    /// </summary>
    public abstract class ALeakHunterEventNoticer : IEventNoticer, ITrackedLeakReferenceCreator {
        private static bool sInitialized = false;
        private readonly LeakHunterController fController;
        private BadCollectionFilter fFilter;
        private IAgent fAgent;
        private readonly IModuleFeedbackChannel fFeedback;
        private static IConfigurationListener sConfigListener;

        /// <summary>
        /// This copy of the filter list is compared against later configuration changes to decide
        /// whether to rebuild the filter.
        /// </summary>
        private string[] fIgnoreCollectionArray = new string[0];
        /// <summary>
        /// Creates the new instance.
        /// </summary>
        public ALeakHunterEventNoticer(IAgent agent) {
            fAgent = agent;
            fController = LeakHunterController.getController(agent);
            fFilter = new BadCollectionFilter(agent.IAgent_getIndexedProperties().getAndCondenseAllTrimmedIndexedProperties(LeakHunterSettings.kBadCollectionGlobListKeyPrefix));
            fFeedback = agent.IAgent_getModuleFeedback();

            fIgnoreCollectionArray = agent.IAgent_getIndexedProperties().getAndCondenseAllTrimmedIndexedProperties(LeakHunterSettings.kBadCollectionGlobListKeyPrefix);
            if (fIgnoreCollectionArray == null) {
                fIgnoreCollectionArray = new string[0];
            }
            // Only the first noticer constructed in the process registers the listener, so later
            // instances are not updated by configuration changes.
            lock (GetType()) {
                if (!sInitialized) {
                    sInitialized = true;
                    sConfigListener = new LeakHunterConfigListener(this);
                    fAgent.addConfigurationListener(sConfigListener);
                }
            }
        }

        public abstract void IEventNoticer_noticeEvent(string probeClassName, string probeMethodName, string probeMethodDescriptor, string eventType, object eventSpecificReference, string eventSpecificData, string eventSpecificData2);

        /// <summary>
        /// Simply delegates to <see cref="LeakHunterController.shouldTrackNewReferences()"/>.
        /// </summary>
        /// <returns> Whether we should start searching for new allocations, which will happen after all static places
        /// holding LH-worthy data have been loaded. </returns>
        protected internal virtual bool shouldTrackNewReferences() {
            return fController.shouldTrackNewReferences();
        }

        /// <summary>
        /// If we are running LeakHunter, returns a new <see cref="ATrackedLeakReference"/> if none was found or an existing one if
        /// one was. If LeakHunter is disabled, always returns null.
        /// </summary>
        protected internal virtual ITrackedLeakReference findLeakReference(object objectReference) {
            if (fController.isEnabled()) {
                PotentialLeakTracker tree = fController.getPotentialLeakTracker();
                return tree.createIfNecessary(objectReference, this);
            }

            return null;
        }

        /// <summary>
        /// Does not allocate a new tracker if one is not found for the specified reference in the tracking tree.
        /// </summary>
        protected internal virtual ITrackedLeakReference findExistingLeakReference(object objectReference) {
            if (fController.isEnabled()) {
                PotentialLeakTracker tree = fController.getPotentialLeakTracker();
                return tree.findLeakReference(objectReference);
            }
            return null;
        }
        
        /// <summary>
        /// Implements the relevant parts of <see cref="ITrackedLeakReferenceCreator"/>.
        /// </summary>
        public ITrackedLeakReference createReference(object trackedObject) {
            // Both the assembly-qualified and the simple class name must pass, so a glob in either
            // form excludes the type.
            if (!fFilter.isOK(NameUtilities.getClassNameWithAssembly(trackedObject))) {
                return null;
            }

            if (!fFilter.isOK(NameUtilities.getSimpleClassName(trackedObject))) {
                return null;
            }

            // Only types with an int Count property are tracked, since size checks read that
            // property.
            if (hasCountProperty(trackedObject)) {
                return new TrackedCollectionReference();
            }

            return null;
        }

        /// <summary>
        /// Helper function that checks to see if the given object's type has an integer Count property.
        /// A debug message is emitted if the check itself fails.
        /// </summary>
        private bool hasCountProperty(object trackedObject) {
            try {
                // GetProperty can throw when several Count properties match; that is treated as no
                // Count property.
                PropertyInfo countMethod = trackedObject.GetType().GetProperty("Count", typeof(int));
                return (countMethod != null);
            } catch (Exception t) {
                fFeedback.debug("A problem occurred while checking for the Count property", t);
            }
            return false;
        }

        private class LeakHunterConfigListener : IConfigurationListener {
            internal ALeakHunterEventNoticer parent;

            public LeakHunterConfigListener(ALeakHunterEventNoticer parent) {
                this.parent = parent;
            }

            public virtual void onChange(IndexedProperties props) {
                string[] ignoreCollections = props.getAndCondenseAllTrimmedIndexedProperties(LeakHunterSettings.kBadCollectionGlobListKeyPrefix);
                if (ignoreCollections == null) {
                    ignoreCollections = new string[0];
                }
                string[] currentValues = parent.fIgnoreCollectionArray;
                // The filter is replaced only when the list really changed, which keeps the
                // existing cache otherwise.
                if (!System.Linq.Enumerable.SequenceEqual(currentValues, ignoreCollections)) {
                    // A new filter starts with an empty cache, so every class is matched against
                    // the new globs again.
                    parent.fFilter = new BadCollectionFilter(ignoreCollections);
                    parent.fAgent.IAgent_getModuleFeedback().info("Leakhunter ignore collection list has been updated");
                    parent.fIgnoreCollectionArray = ignoreCollections;
                }
            }
        }
    }
}
