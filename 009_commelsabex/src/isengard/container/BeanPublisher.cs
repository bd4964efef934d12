/*
 * Keeps one RegisteredMessageStreamPublisher per stream name for a bean. Publishers are created,
 * looked up, regrouped and closed by name, and deactivate closes all of them when the bean is
 * passivated.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.isengard.messageprimitives.stream;
using com.melsabex.isengard.postoffice;

namespace com.melsabex.isengard.container
{
	public class BeanPublisher
	{
		private PostOffice fPostOffice;
		private MapGlue fStreams = new HashMapGlue();
		internal BeanPublisher(PostOffice po)
		{
			fPostOffice = po;
		}
		
		/// <summary>
		/// Has no body; BeanActivator calls it after a successful start.
		/// </summary>
		internal virtual void activate()
		{
		}
		
		internal virtual void deactivate()
		{
			IteratorGlue it = fStreams.values().iterator();
			while (it.hasNext())
			{
				RegisteredMessageStreamPublisher rmsp = (RegisteredMessageStreamPublisher) it.next();
				rmsp.close();
			}
			fStreams.clear();
		}
		
		/// <summary>
		/// An unknown name is ignored.
		/// </summary>
		internal virtual void removeStream(string stream)
		{
			RegisteredMessageStreamPublisher p = (RegisteredMessageStreamPublisher) fStreams.remove(stream);
			if (p != null)
			{
				p.close();
			}
		}
		
		/// <summary>
		/// An unknown name is ignored; null groups opens the stream to all groups.
		/// </summary>
		internal virtual void setStreamGroups(string name, string[] groups)
		{
			RegisteredMessageStreamPublisher t = (RegisteredMessageStreamPublisher) fStreams.getValue(name);
			if (t != null)
			{
				if (groups == null)
				{
					t.allowAllGroupsToAccess();
				}
				else
				{
					t.setGroupAccess(groups);
				}
			}
		}
		
		internal virtual void createStream(string name, System.Type clazz)
		{
			// Uses an empty property map.
			createStream(name, clazz, new HashMapGlue());
		}
		
		/// <summary>
		/// The publisher is stored under the name so that later lookups, regrouping and removal can
		/// reach it.
		/// </summary>
		internal virtual void createStream(string name, System.Type clazz, MapGlue properties)
		{
			RegisteredMessageStreamPublisher publisher = new RegisteredMessageStreamPublisher(fPostOffice, name, clazz, properties, null);
			fStreams.put(name, publisher);
		}
		
		/// <summary>
		/// Returns a publisher only when exactly one stream exists. With zero streams, or two or
		/// more, it returns null, so a bean with several streams must use the named overload.
		/// </summary>
		internal virtual System.Object getPublisher()
		{
			if (fStreams.size() == 1)
			{
				IteratorGlue it = fStreams.values().iterator();
				object o = it.next();
				RegisteredMessageStreamPublisher p = (RegisteredMessageStreamPublisher) o;
				if (p != null)
				{
					return p.getPublisher();
				}
			}
			
			return null;
		}
		
		internal virtual System.Object getPublisher(string name)
		{
			RegisteredMessageStreamPublisher t = (RegisteredMessageStreamPublisher) fStreams.getValue(name);
			if (t != null)
			{
				return t.getPublisher();
			}
			
			return null;
		}
		
		/// <summary>
		/// Counts the streams created so far.
		/// </summary>
		public virtual int getSubscriptionCount()
		{
			return fStreams.size();
		}
	}
}
