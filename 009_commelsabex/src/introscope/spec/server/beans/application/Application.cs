/*
 * Groups the per-agent deployments of one named application in a HashMapGlue keyed by AgentName.
 * addAgentApplication stores each AgentApplication under the key from its getAgent, and the
 * removal and lookup methods use that same kind of key. getAgentApplications copies the values out
 * into a typed array. writeExternal writes the name and then the map, and the stream constructor
 * reads them back in that order. Equality and hashing depend on the name alone.
 */
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.spec.metric;
using com.melsabex.util.io;
using System;
using System.IO;

using ObjectInputGlue = com.melsabex.dotnetglue.java.io.ObjectInputGlue;
using ObjectOutputGlue = com.melsabex.dotnetglue.java.io.ObjectOutputGlue;

namespace com.melsabex.introscope.spec.server.beans.application
{
    public class Application : IConstructorExternalizable
    {
        private string fApplicationName;
        public const string kAppsCategory = "Frontends|Apps";
        private HashMapGlue fAgentApplications = new HashMapGlue();

        /// <summary>
        /// The read order must match writeExternal: the UTF name first, then the map object. A
        /// TypeLoadException while reading the map is rethrown as an IOException that carries its
        /// text.
        /// </summary>
        public Application(com.melsabex.dotnetglue.java.io.ObjectInputGlue in_Renamed)
        {
            fApplicationName = in_Renamed.readUTF();
            try
            {
                fAgentApplications = (HashMapGlue)in_Renamed.readObject();
            }
            catch (TypeLoadException e)
            {
                throw new IOException(e.ToString());
            }
        }

        public Application(string appName)
        {
            fApplicationName = appName;
        }

        /*
         * Accessors
         */

        public virtual string getApplicationName()
        {
            return fApplicationName;
        }

        public virtual void addAgentApplication(AgentApplication agentApp)
        {
            // The key is taken from the entry itself. Adding a second entry for the same agent
            // replaces the first, so each agent appears at most once.
            fAgentApplications.put(agentApp.getAgent(), agentApp);
        }

        public virtual AgentApplication removeAgentApplication(AgentName process)
        {
            // The key must be an AgentName equal to the one returned by getAgent when the entry
            // was added.
            return (AgentApplication)fAgentApplications.remove(process);
        }

        /// <summary>
        /// The string is the agent's full name (its process URL); entries are stored under
        /// AgentName keys.
        /// </summary>
        public virtual AgentApplication getAgentApplication(string agentName)
        {
            return (AgentApplication)fAgentApplications.getValue(AgentName.getAgentName(agentName));
        }

        public virtual AgentApplication[] getAgentApplications()
        {
            CollectionGlue values = fAgentApplications.values();
            // The empty typed array tells toArray which element type to produce, which lets the
            // result be cast to AgentApplication[]. An empty map yields an empty array.
            object[] dummyArray = new AgentApplication[0];
            return (AgentApplication[]) values.toArray(dummyArray);
        }

        /*
         * Performs an equality test on the names of the Applications * @param obj @return
         */
        public override bool Equals(object obj)
        {
            if (obj is Application)
            {
                Application other = (Application)obj;
                // Equality compares names only. GetHashCode below also uses only the name.
                return fApplicationName.Equals(other.fApplicationName);
            }
            return base.Equals(obj);
        }

        public override string ToString()
        {
            return fApplicationName;
        }

        public virtual void writeExternal(com.melsabex.dotnetglue.java.io.ObjectOutputGlue out_Renamed)
        {
            out_Renamed.writeUTF(fApplicationName);
            out_Renamed.writeObject(fAgentApplications);
        }

        public override int GetHashCode()
        {
            // A null name hashes to 0, whereas Equals called on an instance with a null name would
            // throw.
            return fApplicationName == null ? 0 : fApplicationName.GetHashCode();
        }
    }

}
