using System;
using com.melsabex.introscope.agent;
namespace com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.trace {
	/// <summary>
	/// Defines constant fields
	/// </summary>
	public struct Kconstants_Feilds {

		//Define Place holder String constant Variable (their values are made to be interned while defining)
		public static readonly String kNameFormatterModule;
		public static readonly String kWebApplicationPlaceholder;
		public static readonly String kSiteCollectionPlaceholder;
		public static readonly String kSiteNamePlaceholder;
		public static readonly String kPageNamePlaceholder;
		public static readonly String kWebPartNamePlaceholder;
		public static readonly String kListNamePlaceholder;
		public static readonly String kClassNamePlaceholder;
		public static readonly String kMethodNamePlaceholder;

		//Define Constant String Variables (their values are made to be interned while defining)
		public static readonly String kLayoutPages;
		public static readonly String kSystemObject;
		public static readonly String kASPWebControlObject;
		public static readonly String kASPPageClass;
		public static readonly String kSPWebPartPageClass;
		public static readonly String kUnsecuredLayoutsPageClass;
		public static readonly String kLayoutsPageClass;
		public static readonly String kASPWebPartClass;
		public static readonly String kSPWebPartClass;
		public static readonly String kListViewWebPartClass;
		public static readonly String kListFormWebPartClass;
		public static readonly String kSPWebPartManagerClass;
		public static readonly String kSPWebClass;
		public static readonly String kSPSiteClass;

		//Define Constant String Variables (their values are made to be interned while defining). Constants are used For naming components in Metric
		public static readonly String kSiteCollectionName;
		public static readonly String kSiteName;
		public static readonly String kPageName;
		public static readonly String kWebPartClassName;
		public static readonly String kWebPartName;
		public static readonly String kListName;

		//Define Constant Variables for SPTracers...
		public static readonly int INDEX_WEBAPPLICATION;
		public static readonly int INDEX_SITECOLLECTION;
		public static readonly int INDEX_SITE;
		public static readonly int INDEX_PAGE;
		public static readonly int INDEX_WEBPART;
		public static readonly int INDEX_LIST;
		public static readonly int INDEX_COUNT_PAGE;
		public static readonly int INDEX_COUNT_WEBPART;

		//Define InvocationData Constant variables. Used for holding various data referred by invocationDataMap (like site, web information)
		public static readonly String kWebPartsPathCheck;
		public static readonly String kListsConstant;
		public static readonly String kLayoutsCheck;

		//Defines string constant for SharePoint object class Names & Method Names...Strings are interned.
		public static readonly String kSPWebPartManagerProperty;
		public static readonly String kSPWebProperty;
		public static readonly String kHTTPContextProperty;
		public static readonly String kHTTPContextItemsProperty;
		public static readonly String kHTTPContextItemSPWeb;
		public static readonly String kWebPartManagerProperty;
		public static readonly String kListProperty;
		public static readonly String kWebPartListTitleProperty;
		public static readonly String kListTitleProperty;
		public static readonly String kWebPartTitleProperty;
		public static readonly String kListField;
		public static readonly String kSPSiteProperty;
		public static readonly String kSPSiteServerUrlProperty;
		public static readonly String kSPWebServerRelativeUrlProperty;
		public static readonly String kSPSiteServerRelativeUrlField;
		public static readonly String kSPWebServerRelativeUrlField;
		public static readonly String kSPWebDefaultUrlField;

		//Common string defines.  Strings are interned.
		public static readonly String kOnInit;
		public static readonly String kPipe;
		public static readonly String kDoublePipe;
		public static readonly String kFOpenBrace;
		public static readonly String kQuestion;
		public static readonly String kColon;
		public static readonly String kPipeColon;
		public static readonly String kUnderScore;
		public static readonly String kEmptyString;
		public static readonly String kForwardSlash;
		public static readonly String kDefaultString;
		public static readonly bool kTRUE;
		public static readonly bool kFALSE;

		public static readonly String kResponseTimeAttr;
		public static readonly String kPerIntervalAttr;

		//Define string constant for Metric properties. They are also used For naming components in Metric. Strings are interned.
		public static readonly String kTracerInvalidFlag;
		public static readonly String kSiteCollectionNameKey;
		public static readonly String kSiteNameKey;
		public static readonly String kPageNameKey;
		public static readonly String kWebPartClassNameKey;
		public static readonly String kWebPartNameKey;
		public static readonly String kListNameKey;

		// Initialize the values of the different fields defined
		static Kconstants_Feilds() {

			// Module name passed to the logger and agent; unlike most strings below it is not
			// passed through string.Intern.
			kNameFormatterModule = "SharePointAgent";

			// Initialize placeholders...
			kWebApplicationPlaceholder = string.Intern("{webapplication}");
			kSiteCollectionPlaceholder = string.Intern("{sitecollection}");
			kSiteNamePlaceholder = string.Intern("{sitename}");
			kPageNamePlaceholder = string.Intern("{pagename}");
			kWebPartNamePlaceholder = string.Intern("{webpartname}");
			kListNamePlaceholder = string.Intern("{listname}");
			kClassNamePlaceholder = string.Intern("{webpartclassname}");
			kMethodNamePlaceholder = string.Intern("{componentmethodname}");

			// Initialize Publishing Collection Constants,..
			kWebPartsPathCheck = string.Intern("|Web Parts|");
			kListsConstant = string.Intern("|Lists|");
			kLayoutsCheck = "_layouts/";
			kLayoutPages = "Application _layout Pages";
			// Full type names compared against Type.FullName, so namespace and spelling must match
			// the runtime type exactly.
			kSystemObject = "System.Object";
			kASPWebControlObject = "System.Web.UI.WebControls.WebControl";
			kASPPageClass = "System.Web.UI.Page";
			kSPWebPartPageClass = "Microsoft.SharePoint.WebPartPages.WebPartPage";
			kUnsecuredLayoutsPageClass = "Microsoft.SharePoint.WebControls.UnsecuredLayoutsPageBase";
			kLayoutsPageClass = "Microsoft.SharePoint.WebControls.LayoutsPageBase";
			kASPWebPartClass = "System.Web.UI.WebControls.WebParts.WebPart";
			kSPWebPartClass = "Microsoft.SharePoint.WebPartPages.WebPart";
			kListViewWebPartClass = "Microsoft.SharePoint.WebPartPages.ListViewWebPart";
			kListFormWebPartClass = "Microsoft.SharePoint.WebPartPages.ListFormWebPart";
			kSPWebPartManagerClass = "Microsoft.SharePoint.WebPartPages.SPWebPartManager";
			kSPWebClass = "Microsoft.SharePoint.SPWeb";
			kSPSiteClass = "Microsoft.SharePoint.SPSite";

			// Initialize constants that are used For naming the components in Metric,..
			kTracerInvalidFlag = "com.melsabex.SharePointPP.invalidFlag";
			kSiteCollectionNameKey = "com.melsabex.SharePointPP.SiteCollectionName";
			kSiteNameKey = "com.melsabex.SharePointPP.SiteName";
			kPageNameKey = "com.melsabex.SharePointPP.PageName";
			kWebPartClassNameKey = "com.melsabex.SharePointPP.WebPartClassName";
			kWebPartNameKey = "com.melsabex.SharePointPP.WebPartName";
			kListNameKey = "com.melsabex.SharePointPP.ListName";
			kSiteCollectionName = "SiteCollection Name";
			kSiteName = "Site Name";
			kPageName = "Page Name";
			kWebPartClassName = "WebPartClass Name";
			kWebPartName = "WebPart Name";
			kListName = "List Name";
			// Positions in the arrays built by SharePointMetricsFactory; web application, site
			// collection, site and page must keep the order used by
			// SPWebInformationExtractor.ExtractInformation, because those slots are copied index
			// for index.
			INDEX_WEBAPPLICATION = 0;
			INDEX_SITECOLLECTION = 1;
			INDEX_SITE = 2;
			INDEX_PAGE = 3;
			INDEX_WEBPART = 4;
			INDEX_LIST = 5;
			// Page arrays hold indices 0 to 3, so INDEX_COUNT_PAGE equals INDEX_WEBPART: the web
			// part and list slots fall just past the end.
			INDEX_COUNT_PAGE = 4;  //Page values required(4): Webapplication, Site Collection, Site and Page
			// Web-part arrays cover 0 to 5, so this must stay INDEX_LIST + 1.
			INDEX_COUNT_WEBPART = 6;  //Web-Part values required(6): Webapplication, Site Collec., Site, Page, Web-Part and List

			//Define constants for defining names For SharePoint object class Names & Method Names ...
			kSPWebPartManagerProperty = "SPWebPartManager";
			kSPWebProperty = "Web";
			kHTTPContextProperty = "Context";
			kHTTPContextItemsProperty = "Items";
			kHTTPContextItemSPWeb = "HttpHandlerSPWeb";
			kWebPartManagerProperty = "WebPartManager";
			kListProperty = "List";
			kWebPartListTitleProperty = "ListTitle";
			kListTitleProperty = "Title";
			kWebPartTitleProperty = "Title";
			kListField = "list";
			kSPSiteProperty = "Site";
			kSPSiteServerUrlProperty = "ServerUrl";
			kSPWebServerRelativeUrlProperty = "ServerRelativeUrl";
			// The site and web fields share one name because each is looked up on its own type.
			kSPSiteServerRelativeUrlField = "m_strServerRelativeUrl";
			kSPWebServerRelativeUrlField = "m_strServerRelativeUrl";
			kSPWebDefaultUrlField = "m_strDefaultUrl";


			// Common string defines,..
			kOnInit = "OnInit";
			kPipe = "|";
			kDoublePipe = "||";
			kFOpenBrace = "{";
			kQuestion = "?";
			kColon = ":";
			kPipeColon = "|:";
			kUnderScore = "_";
			kEmptyString = "";
			kForwardSlash = "/";
			// Same text as kForwardSlash but a separate field, so either can change without the
			// other.
			kDefaultString = "/";
			kTRUE = true;
			kFALSE = false;

			// Extra metric info that we will add...
			kResponseTimeAttr = "Average Response Time (ms)";
			kPerIntervalAttr = "Responses Per Interval";
		}
	}
}
