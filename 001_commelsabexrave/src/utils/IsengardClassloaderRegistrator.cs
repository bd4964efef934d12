using System;


using BooleanGlue = com.melsabex.dotnetglue.java.lang.BooleanGlue;
using ClassGlue = com.melsabex.dotnetglue.java.lang.ClassGlue;
using SystemGlue = com.melsabex.dotnetglue.java.lang.SystemGlue;
using PostOfficeHub = com.melsabex.isengard.postoffice.PostOfficeHub;

namespace com.melsabex.rave.utils
{
    /// <summary>
    /// Class is used to register the rave classloader with the agent hub and server hubs
    /// </summary>
    public class IsengardClassloaderRegistrator
    {
        //States for the classloader passing through
        //introscope.changeDetector.setClassLoader=true - the classloader is registered in isengard
        //introscope.changeDetector.setClassLoader=false (default) - the classloader is only registered if the caller of setClassloaderOnHub() disregards the system level setting

        private const string CHANGE_DETECTOR_SET_CLASSLOADER = "introscope.changeDetector.setClassLoader";
        /// <summary>
        /// Cached property value, null until it is first read. It is volatile so a value written by
        /// one thread is seen by others. Two threads may both read the property, which only repeats
        /// the same lookup.
        /// </summary>
        private static volatile BooleanGlue setClassLoader = null;

        /// <summary>Registers the classloader with the specified hub.
        /// 
        /// </summary>
        /// <param name="poHub">- for the hub that we need to regiseter ourselves in i.e. Agent or server
        /// </param>
        public static void setClassloaderOnHub(PostOfficeHub poHub)
        {
            // Defaults to honouring the system property.
            setClassloaderOnHub(poHub, BooleanGlue.kFalse);
        }

        /// <summary>Registers the classloader with the specified hub.
        /// 
        /// </summary>
        /// <param name="poHub">- for the hub that we need to regiseter ourselves in i.e. Agent or server 
        /// 
        /// </param>
        /// <param name="disregardSystemLevelSetting">- if false, only register hub if the system property
        /// tells us that we can set the classloader
        /// 
        /// </param>
        public static void setClassloaderOnHub(PostOfficeHub poHub, BooleanGlue disregardSystemLevelSetting)
        {
            //if the following boolean is provided, we look at our property files first for permission
            if (((Object)disregardSystemLevelSetting).Equals(BooleanGlue.kFalse))
            {
                // A local copy keeps the null test and the later comparison on the same value.
                BooleanGlue shouldSetClassloader = setClassLoader;
                if (shouldSetClassloader == null)
                {
                    // A missing property reads as false, so registration is off unless the
                    // property enables it.
                    shouldSetClassloader = BooleanGlue.valueOf(SystemGlue.getProperty(CHANGE_DETECTOR_SET_CLASSLOADER, BooleanGlue.kFalse.ToString()));
                    setClassLoader = shouldSetClassloader;
                }
                // When the property says false, nothing is registered. Only callers that pass a
                // value other than kFalse bypass this check.
                if (((Object)shouldSetClassloader).Equals(BooleanGlue.kFalse))
                    return; //we don't have the appropriate permissions, therefore won't register (or the additional class loader)
            }

            //the following lines removes the java class not found problem
            if (ClassGlue.getClassLoader(poHub.GetType()) != ClassGlue.getClassLoader(typeof(IsengardClassloaderRegistrator)) && ClassGlue.getClassLoader(typeof(IsengardClassloaderRegistrator)) != null) 
                poHub.registerClassLoader(ClassGlue.getClassLoader(typeof(IsengardClassloaderRegistrator)), "com.melsabex.rave.RaveClassloader");
        }
    }
}
