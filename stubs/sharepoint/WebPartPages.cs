// Stand-in for the page and web-part classes of Microsoft.SharePoint.WebPartPages and
// Microsoft.SharePoint.WebControls that the SharePoint tracers (part 020) recognise by full type
// name and read by reflection: WebPartPage.SPWebPartManager, SPWebPartManager.Web, WebPart.Web,
// the private field "list" of the list web parts, ListViewWebPart.List, ListFormWebPart.ListTitle
// and UnsecuredLayoutsPageBase.Web.
using System.Web.UI;

namespace Microsoft.SharePoint.WebPartPages
{
	/// <summary>The manager of a page's web parts; it knows the site the page belongs to.</summary>
	public class SPWebPartManager : Control
	{
		private SPWeb fWeb;

		public SPWebPartManager(SPWeb web)
		{
			fWeb = web;
		}

		internal SPWeb Web
		{
			get { return fWeb; }
		}
	}

	/// <summary>A page made of web parts.</summary>
	public class WebPartPage : Page
	{
		private SPWebPartManager fManager;

		public WebPartPage(SPWebPartManager manager)
		{
			fManager = manager;
		}

		internal SPWebPartManager SPWebPartManager
		{
			get { return fManager; }
		}
	}

	/// <summary>A web part placed on a page of a site.</summary>
	public class WebPart : System.Web.UI.WebControls.WebParts.WebPart
	{
		private SPWeb fWeb;

		public WebPart(SPWeb web, string title)
		{
			fWeb = web;
			Title = title;
		}

		internal SPWeb Web
		{
			get { return fWeb; }
		}
	}

	/// <summary>A web part that shows a list.</summary>
	public class ListViewWebPart : WebPart
	{
		private SPList list;

		public ListViewWebPart(SPWeb web, string title, SPList shownList) : base(web, title)
		{
			list = shownList;
		}

		internal SPList List
		{
			get { return list; }
		}
	}

	/// <summary>A web part that shows a form of a list item; it may know only the list's title.</summary>
	public class ListFormWebPart : WebPart
	{
		private SPList list;
		private string fListTitle;

		public ListFormWebPart(SPWeb web, string title, SPList shownList, string listTitle) : base(web, title)
		{
			list = shownList;
			fListTitle = listTitle;
		}

		public string ListTitle
		{
			get { return fListTitle; }
		}
	}
}

namespace Microsoft.SharePoint.WebControls
{
	/// <summary>An application page (under _layouts/) that may be served without sign-in.</summary>
	public class UnsecuredLayoutsPageBase : Page
	{
		private SPWeb fWeb;

		public UnsecuredLayoutsPageBase(SPWeb web)
		{
			fWeb = web;
		}

		public SPWeb Web
		{
			get { return fWeb; }
		}
	}

	/// <summary>An application page (under _layouts/).</summary>
	public class LayoutsPageBase : UnsecuredLayoutsPageBase
	{
		public LayoutsPageBase(SPWeb web) : base(web)
		{
		}
	}
}
