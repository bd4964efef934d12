/*
 * Represents an application as an app-map owner known only by its name: getInstance maps a null
 * name to one shared placeholder named "Null", equality and hashing use the name alone, and every
 * instance reports id 0 and is never delayed.
 */
using System;
using com.melsabex.introscope.spec.server.appmap;
using com.melsabex.util;

namespace com.melsabex.introscope.appmap.agent
{
    public class AppDef : IAppMapOwner
    {
        private string fAppName;

        private AppDef(string appName)
        {
            fAppName = appName;
        }

        public virtual long getId()
        {
            return 0;
        }

        public virtual string getName()
        {
            return fAppName;
        }

        public static AppDef getInstance(string appName)
        {
            if (appName == null)
                return kNullAppDef;
            return new AppDef(appName);
        }

        public static IAppMapOwner getNullInstance()
        {
            return kNullAppDef;
        }

        public override string ToString()
        {
            return "Owner: " + fAppName + "; type Application";
        }

        public virtual bool isNullInstance()
        {
            // Equality is by name, so an AppDef built with the name "Null" also counts as the null
            // instance.
            return this == kNullAppDef || Equals(kNullAppDef);
        }

        public override bool Equals(object b)
        {
            if (b == null)
            {
                return false;
            }

            if (!(b is AppDef))
            {
                return false;
            }

            AppDef a = (AppDef) b;

            return fAppName.Equals(a.fAppName);
        }

        public override int GetHashCode()
        {
            int hoo = 17;
            // Hashes the name only, which keeps equal instances on equal hash codes as Equals
            // requires.
            hoo = HashCodeUtils.accumulateHashCode(hoo, fAppName);
            return hoo;
        }

        public bool isDelayedInstance()
        {
            return false;
        }

        private static readonly AppDef kNullAppDef = new AppDef("Null");
    }
}
