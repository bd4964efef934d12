// Stand-in for Microsoft.SharePoint.SPSite, SPWeb and SPList: the members the SharePoint tracers
// (part 020, nameformatter/utils) read by reflection, under the same names and visibility
// (private fields m_strServerRelativeUrl and m_strDefaultUrl, the non-public ServerUrl property).
namespace Microsoft.SharePoint
{
	/// <summary>A site collection: the server it is served from and its path there.</summary>
	public class SPSite
	{
		private string m_strServerUrl;
		private string m_strServerRelativeUrl;

		/// <param name="serverUrl">scheme, host and port of the web application, e.g. http://127.0.0.1:8080</param>
		/// <param name="serverRelativeUrl">path of the site collection, e.g. /sites/team</param>
		public SPSite(string serverUrl, string serverRelativeUrl)
		{
			m_strServerUrl = serverUrl;
			m_strServerRelativeUrl = serverRelativeUrl;
		}

		internal string ServerUrl
		{
			get { return m_strServerUrl; }
		}
	}

	/// <summary>A site (web) of a site collection, with the URL of the page it serves.</summary>
	public class SPWeb
	{
		private SPSite m_site;
		private string m_strServerRelativeUrl;
		private string m_strDefaultUrl;

		/// <param name="serverRelativeUrl">path of the site, e.g. /sites/team/projects</param>
		/// <param name="defaultUrl">full URL of the requested page, e.g. http://127.0.0.1:8080/sites/team/projects/default.aspx</param>
		public SPWeb(SPSite site, string serverRelativeUrl, string defaultUrl)
		{
			m_site = site;
			m_strServerRelativeUrl = serverRelativeUrl;
			m_strDefaultUrl = defaultUrl;
		}

		public SPSite Site
		{
			get { return m_site; }
		}

		public string ServerRelativeUrl
		{
			get { return m_strServerRelativeUrl; }
		}
	}

	/// <summary>A list of a site.</summary>
	public class SPList
	{
		private string fTitle;

		public SPList(string title)
		{
			fTitle = title;
		}

		public string Title
		{
			get { return fTitle; }
		}
	}
}
