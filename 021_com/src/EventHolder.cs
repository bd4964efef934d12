/*
 * Pairs a server name with the WMI event that arrived from it, so both can sit in one queue entry.
 */
using System.Management;

class EventHolder
{
		private string m_server = string.Empty;
		private EventArrivedEventArgs m_event = null;
		
		public string Server
		{
			get
			{
				return m_server;
			}
			set
			{
				m_server = value;
			}
		}
		
		public EventArrivedEventArgs Event
		{
			get
			{
				return m_event;
			}
			set
			{
				m_event = value;
			}
		}
}
