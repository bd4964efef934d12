/*
 * Describes one application as deployed on one agent: the agent name, the application name, the
 * root servlet context path, the web.xml text and a property map. The stream constructor rebuilds
 * an instance and writeExternal writes it back, and both must use the same field order. Equality
 * and hashing use only the agent and the application name. Two entries that differ only in path,
 * XML or properties therefore count as the same application.
 */
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.spec.metric;
using com.melsabex.util.io;
using System;

using ObjectInputGlue = com.melsabex.dotnetglue.java.io.ObjectInputGlue;
using ObjectOutputGlue = com.melsabex.dotnetglue.java.io.ObjectOutputGlue;

namespace com.melsabex.introscope.spec.server.beans.application
{
    public class AgentApplication : IConstructorExternalizable
	{
        private AgentName fAgent;
        private string fApplicationName;
        private string fRootServletContextPath;
        private string fWebXml;
        private HashMapGlue fProperties;

        /// <summary>
        /// Reads the fields in exactly the order writeExternal writes them: the agent object, then
        /// three UTF strings, then the property map.
        /// </summary>
        public AgentApplication(com.melsabex.dotnetglue.java.io.ObjectInputGlue in_Renamed)
        {
            fAgent = (AgentName)in_Renamed.readObject();
            fApplicationName = in_Renamed.readUTF();
            fRootServletContextPath = in_Renamed.readUTF();
            fWebXml = in_Renamed.readUTF();
            fProperties = (HashMapGlue)in_Renamed.readObject();
        }

        /// <summary>
        /// This constructor leaves fProperties null, so getProperties returns null for instances
        /// built this way.
        /// </summary>
        public AgentApplication(AgentName agent, string applicationName, string path, string xml)
        {
            fAgent = agent;
            fApplicationName = applicationName;
            fRootServletContextPath = path;
            fWebXml = xml;
        }

        /// <summary>
        /// Any object that is not an AgentApplication falls back to reference equality through
        /// base.Equals. A null fAgent or fApplicationName on this instance makes the comparison
        /// throw NullReferenceException.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is AgentApplication)
            {
                AgentApplication other = (AgentApplication)obj;
                return fAgent.Equals(other.fAgent) && fApplicationName.Equals(other.fApplicationName);
            }
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Hashes the plain concatenation of the two values. Agent text "A" with name "Bc" and
            // agent text "Ab" with name "c" both hash "ABc". That only causes a hash collision,
            // because Equals still compares the two parts separately.
            return (fAgent.ToString() + fApplicationName).GetHashCode();
        }

        public override string ToString()
        {
            return fAgent.getAgentName() + " - " + fApplicationName;
        }

        /*
         * Externalizable methods
         */

        public virtual void writeExternal(com.melsabex.dotnetglue.java.io.ObjectOutputGlue out_Renamed)
        {
            // This order is the wire format read by the stream constructor. Changing either side
            // means changing the other.
            out_Renamed.writeObject(fAgent);
            out_Renamed.writeUTF(fApplicationName);
            out_Renamed.writeUTF(fRootServletContextPath);
            out_Renamed.writeUTF(fWebXml);
            out_Renamed.writeObject(fProperties);
        }

        /*
         * Accessors
         */

        public virtual AgentName getAgent()
        {
            return fAgent;
        }

        public virtual string getApplicationName()
        {
            return fApplicationName;
        }

        public virtual HashMapGlue getProperties()
        {
            return fProperties;
        }

        public virtual string getRootServletContextPath()
        {
            return fRootServletContextPath;
        }

        public virtual string getWebXml()
        {
            return fWebXml;
        }
    }
}
