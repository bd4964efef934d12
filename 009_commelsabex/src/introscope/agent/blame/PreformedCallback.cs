/*
 * Callback built with either one fixed name and value pair or a whole map, which it writes into
 * the caller's map on request.
 */
using com.melsabex.dotnetglue.java.util;
using System;

namespace com.melsabex.introscope.agent.blame
{
    public class PreformedCallback : IComponentParameterCallback
    {
        protected internal string fName1 = null;
        protected internal string fValue1 = null;
        protected internal HashMapGlue fParams = null;

        public PreformedCallback(String paramName, String paramValue)
        {
            fName1 = paramName;
            fValue1 = paramValue;
        }

        public PreformedCallback(HashMapGlue params_Renamed)
        {
            fParams = params_Renamed;
        }

        public virtual void IComponentParameterCallback_addParameters(MapGlue parameters)
        {
            // The single pair is written first, so a map entry with the same key, written
            // afterwards, replaces it. A null name means there is no single pair.
            if (fName1 != null)
            {
                parameters.put(fName1, fValue1);
            }
            if (fParams != null && fParams.size() > 0)
            {
                IteratorGlue iter = fParams.entrySet().iterator();
                while (iter.hasNext())
                {
                    MapEntryGlue entry = (MapEntryGlue)iter.next();
                    String key = (String)entry.getKey();
                    // Entries with a null key are skipped; null values are copied as they are.
                    if (key != null)
                    {
                        parameters.put(entry.getKey(), entry.getValue());
                    }
                }
            }
        }
    }
}
