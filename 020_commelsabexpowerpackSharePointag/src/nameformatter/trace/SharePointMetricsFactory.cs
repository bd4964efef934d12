/*
 * Turns an intercepted SharePoint web part or page object into an array of name parts for metric
 * naming. Each method follows reflected members from the invoked object to an SPWeb instance and
 * passes it to SPWebInformationExtractor.ExtractInformation, which supplies the web application,
 * site collection, site and page entries. The web part path also adds the part's title and list
 * name. Reflection members are cached in static fields on first use, and both methods log failures
 * and return null instead of throwing.
 */
using System;
using System.Reflection;
using System.Collections;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.logger;
using com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.utils;


namespace com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.trace {
	/// <summary>
	/// This class creates/influences changes in final metric string to be reported to EM based on invocation data.
	/// </summary>
	internal sealed class SharePointMetricsFactory {

		//Cached reflection members
		private static PropertyInfo property_SP_WebPart_Web;
		/// <summary>
		/// Each cached member stays null until the first call that needs it, and is then looked up
		/// on the Type argument of that call and reused by every later call.
		/// </summary>
		private static PropertyInfo property_ASP_WebPart_WebPartManager;
		private static PropertyInfo property_ASP_WebPart_Title;
		private static PropertyInfo property_SP_WebPart_Title;
		private static FieldInfo field_ListViewWebPart_list;
		private static FieldInfo field_ListFormWebPart_list;
		private static PropertyInfo property_ListViewWebPart_List;
		private static PropertyInfo property_ListFormWebPart_ListTitle;
		private static PropertyInfo property_UnsecuredLayoutsPageBase_Context;
		private static PropertyInfo property_WebPartPage_Context;
		private static PropertyInfo property_Page_Context;
		private static PropertyInfo property_UnsecuredLayoutsPageBase_Web;
		private static PropertyInfo property_WebPartPage_SPWebPartManager;

		/// <summary>
		/// Get the metric break up from the appName based on invocationData.
		/// </summary>
		public static String[] getWebpartMetricValues(Type typeOfWebPartClass, Type typeOfListClass, InvocationData IData) {
			// Gets the object from the invocationData
			Object invObj = IData.getInvocationObject();
			//Check for object null
			if (invObj == null) {
				// A null invocation object gives a null result before any array is built, so
				// callers must treat null as "no metric parts".
				return null;
			}
			//Generic Objects
			Object tmpObj = null;
			Object listObj = null;
			String tmpName = null;
			// Set to true only on the ASP.NET WebPart branch below, and later used to choose which
			// cached Title property is read.
			Boolean isASPWebPart = Kconstants_Feilds.kFALSE;
			//Holds the final WebPartMetric fields
			String[] WPMetricArray = new String[Kconstants_Feilds.INDEX_COUNT_WEBPART];
			for (int i = 0; i < WPMetricArray.Length; i++) {
				WPMetricArray[i] = String.Empty;
			}

			try {
				//If SPWebPart get the Web Object from corresponding property
				if (typeOfWebPartClass.FullName.Equals(Kconstants_Feilds.kSPWebPartClass)) {
					isASPWebPart = Kconstants_Feilds.kFALSE;
					if (property_SP_WebPart_Web == null) {
						property_SP_WebPart_Web = typeOfWebPartClass.GetProperty(Kconstants_Feilds.kSPWebProperty, (BindingFlags.Instance | BindingFlags.NonPublic));
					}
					tmpObj = property_SP_WebPart_Web.GetValue(invObj, null);
				}
				//If ASPWebPart get the Web Object from WebPartManager and SPWebPartManager
				else if (typeOfWebPartClass.FullName.Equals(Kconstants_Feilds.kASPWebPartClass)) {
					isASPWebPart = Kconstants_Feilds.kTRUE;
					if (property_ASP_WebPart_WebPartManager == null) {
						property_ASP_WebPart_WebPartManager = typeOfWebPartClass.GetProperty(Kconstants_Feilds.kWebPartManagerProperty, (BindingFlags.Instance | BindingFlags.NonPublic));
					}
					object tmpWebPartManager = property_ASP_WebPart_WebPartManager.GetValue(invObj, null);
					// The Web property is read only when the manager's runtime type is exactly
					// SPWebPartManager. Any other manager leaves tmpObj null, which produces a
					// null result.
					if (tmpWebPartManager != null && tmpWebPartManager.GetType().FullName.Equals(Kconstants_Feilds.kSPWebPartManagerClass)) {
						tmpObj = SPPUtils.getPropertyValue(tmpWebPartManager, Kconstants_Feilds.kSPWebProperty, Kconstants_Feilds.kFALSE);
					}
				}

				//If web is not null get the WebPartMetric form SPWebInformationExtractor
				if (tmpObj != null) {
					// Only the first four entries of the extractor's array, indexed by the INDEX_*
					// constants, are copied. The web part and list slots are filled further down.
					String[] tmpWPMetricArray = SPWebInformationExtractor.ExtractInformation(tmpObj);
					// The page entry goes through SPPUtils.trimQueryString before it is copied, so
					// slot 3 holds the trimmed form.
					tmpWPMetricArray[Kconstants_Feilds.INDEX_PAGE] = SPPUtils.trimQueryString(tmpWPMetricArray[Kconstants_Feilds.INDEX_PAGE]);
					WPMetricArray[Kconstants_Feilds.INDEX_WEBAPPLICATION] = tmpWPMetricArray[Kconstants_Feilds.INDEX_WEBAPPLICATION];
					WPMetricArray[Kconstants_Feilds.INDEX_SITECOLLECTION] = tmpWPMetricArray[Kconstants_Feilds.INDEX_SITECOLLECTION];
					WPMetricArray[Kconstants_Feilds.INDEX_SITE] = tmpWPMetricArray[Kconstants_Feilds.INDEX_SITE];
					WPMetricArray[Kconstants_Feilds.INDEX_PAGE] = tmpWPMetricArray[Kconstants_Feilds.INDEX_PAGE];


					//Extract the Webpart Title property
					if (isASPWebPart) {
						if (property_ASP_WebPart_Title == null) {
							property_ASP_WebPart_Title = typeOfWebPartClass.GetProperty(Kconstants_Feilds.kWebPartTitleProperty,
								(BindingFlags.Instance | BindingFlags.Public));
						}
						tmpName = (String)property_ASP_WebPart_Title.GetValue(invObj, null);
					} else {
						//SPWebPart gets the webpart title from its Title property,..
						if (property_SP_WebPart_Title == null) {
							property_SP_WebPart_Title = typeOfWebPartClass.GetProperty(Kconstants_Feilds.kWebPartTitleProperty,
								(BindingFlags.Instance | BindingFlags.Public));
						}
						tmpName = (String)property_SP_WebPart_Title.GetValue(invObj, null);
					}

					//If title is null or empty set it to the class name of the web part;
					if (String.IsNullOrEmpty(tmpName)) {
						// An untitled part falls back to the short name of its runtime class. For
						// example, an empty Title on an instance of class FooPart gives "FooPart".
						tmpName = invObj.GetType().Name;
					}
					WPMetricArray[Kconstants_Feilds.INDEX_WEBPART] = tmpName;

					//Get the list from the webpart and set the List and ListName properties
					if (typeOfListClass != null) {
						Boolean isListViewWebPartClass = Kconstants_Feilds.kFALSE;
						// Any FullName other than ListViewWebPart is handled as a ListFormWebPart.
						if (typeOfListClass.FullName.Equals(Kconstants_Feilds.kListViewWebPartClass)) {
							isListViewWebPartClass = Kconstants_Feilds.kTRUE;
						} else {
							isListViewWebPartClass = Kconstants_Feilds.kFALSE;
						}
						if (isListViewWebPartClass) {
							if (field_ListViewWebPart_list == null) {
								field_ListViewWebPart_list = typeOfListClass.GetField(Kconstants_Feilds.kListField,
									(BindingFlags.Instance | BindingFlags.NonPublic));
							}
							// The non-public "list" field is tried first. The properties below are
							// used only if this field holds null.
							listObj = field_ListViewWebPart_list.GetValue(invObj);
						} else {
							if (field_ListFormWebPart_list == null) {
								field_ListFormWebPart_list = typeOfListClass.GetField(Kconstants_Feilds.kListField,
									(BindingFlags.Instance | BindingFlags.NonPublic));
							}
							listObj = field_ListFormWebPart_list.GetValue(invObj);
						}
						//Check if the List field is null, try the List property
						if (listObj == null) {
							if (isListViewWebPartClass) {
								if (property_ListViewWebPart_List == null) {
									property_ListViewWebPart_List = typeOfListClass.GetProperty(Kconstants_Feilds.kListProperty,
										(BindingFlags.Instance | BindingFlags.NonPublic));
								}
								listObj = property_ListViewWebPart_List.GetValue(invObj, null);
							} else {
								if (property_ListFormWebPart_ListTitle == null) {
									property_ListFormWebPart_ListTitle = typeOfListClass.GetProperty(Kconstants_Feilds.kWebPartListTitleProperty,
										(BindingFlags.Instance | BindingFlags.Public));
								}
								WPMetricArray[Kconstants_Feilds.INDEX_LIST] = (String)property_ListFormWebPart_ListTitle.GetValue(invObj, null);

								//If List title is null or empty then set it to the Web part title
								if (String.IsNullOrEmpty(WPMetricArray[Kconstants_Feilds.INDEX_LIST])) {
									// For example, if ListTitle is empty and the part is titled
									// "Orders", the list slot becomes "Orders".
									WPMetricArray[Kconstants_Feilds.INDEX_LIST] = tmpName;
								}
								// Returns the Webpart Metric Info,. as this is a special case
								return WPMetricArray;
							}
						}
						// The list name comes from the Title property of the list object found
						// through the field or the List property.
						String TmpList = (string)SPPUtils.getPropertyValue(listObj, Kconstants_Feilds.kListTitleProperty, Kconstants_Feilds.kTRUE);
						// The web part name replaces an empty list title only when that name is
						// itself non-empty.
						if (String.IsNullOrEmpty(TmpList) && !String.IsNullOrEmpty(tmpName)) {
							TmpList = tmpName;
						}
						WPMetricArray[Kconstants_Feilds.INDEX_LIST] = TmpList;
					}
				} else {
					// If no SPWeb could be reached, the whole result is null, even though the
					// array was already prepared.
					WPMetricArray = null;
				}
				//Release Memory
				listObj = null;
				tmpObj = null;
			} catch (NullReferenceException e1) {
				SPLogger.Logger.warn(SPLogger.Module, "SharePointMetricsFactory - getWebpartMetricValues(): Failed Gathering WebPart Information");
				if (SPLogger.Logger.isDebugEnabled()) {
					SPLogger.Logger.debug(SPLogger.Module, "SharePointMetricsFactory - getWebpartMetricValues(): Exception at " + e1.StackTrace);
				}
				WPMetricArray = null;
			} catch (Exception e) {
				SPLogger.Logger.error(SPLogger.Module, "SharePointMetricsFactory - getWebpartMetricValues(): Exception is " + e.Message, e);
				if (SPLogger.Logger.isDebugEnabled()) {
					SPLogger.Logger.debug(SPLogger.Module, "SharePointMetricsFactory - getWebpartMetricValues(): Exception at " + e.StackTrace);
				}
				WPMetricArray = null;
			}
			return WPMetricArray;
		}

		/// <summary>
		/// Get the page metric break up based on invocationData.
		/// </summary>
		public static String[] getPageMetricValues(Type typeOfPageClass, InvocationData IData) {
			Object invObj = IData.getInvocationObject();
			// A page needs only INDEX_COUNT_PAGE (4) slots: web application, site collection, site
			// and page.
			String[] MetricArray = new String[Kconstants_Feilds.INDEX_COUNT_PAGE]; // Page Name...
			int i;
			for (i = 0; i < MetricArray.Length; i++) {
				MetricArray[i] = String.Empty;
			}
			Object tmpWeb = null;

			Boolean isUnsecuredLayoutsPageBase = Kconstants_Feilds.kFALSE;
			Boolean isASPPage = Kconstants_Feilds.kFALSE;
			Boolean isSPWebPartPage = Kconstants_Feilds.kFALSE;

			//Find out the page type
			if (typeOfPageClass.FullName.Equals(Kconstants_Feilds.kUnsecuredLayoutsPageClass)) {
				isUnsecuredLayoutsPageBase = Kconstants_Feilds.kTRUE;
			} else if (typeOfPageClass.FullName.Equals(Kconstants_Feilds.kSPWebPartPageClass)) {
				isSPWebPartPage = Kconstants_Feilds.kTRUE;
			} else if (typeOfPageClass.FullName.Equals(Kconstants_Feilds.kASPPageClass)) {
				isASPPage = Kconstants_Feilds.kTRUE;
			}

			try {
				//Get Context from the page, get SPWeb from Context..
				Object context = null;
				if (isUnsecuredLayoutsPageBase) {
					if (property_UnsecuredLayoutsPageBase_Context == null) {
						property_UnsecuredLayoutsPageBase_Context = typeOfPageClass.GetProperty(Kconstants_Feilds.kHTTPContextProperty,
							(BindingFlags.Instance | BindingFlags.NonPublic));
					}
					context = property_UnsecuredLayoutsPageBase_Context.GetValue(invObj, null);
				} else if (isSPWebPartPage) {
					if (property_WebPartPage_Context == null) {
						property_WebPartPage_Context = typeOfPageClass.GetProperty(Kconstants_Feilds.kHTTPContextProperty,
							(BindingFlags.Instance | BindingFlags.NonPublic));
					}
					context = property_WebPartPage_Context.GetValue(invObj, null);
				} else if (isASPPage) {
					if (property_Page_Context == null) {
						property_Page_Context = typeOfPageClass.GetProperty(Kconstants_Feilds.kHTTPContextProperty,
							(BindingFlags.Instance | BindingFlags.NonPublic));
					}
					context = property_Page_Context.GetValue(invObj, null);
				}

				// The SPWeb is looked for first under the "HttpHandlerSPWeb" key of the context's
				// Items dictionary. If the Items lookup yields null, indexing it throws a
				// NullReferenceException, which the first catch turns into a null result.
				IDictionary tmpDic = (IDictionary)SPPUtils.getPropertyValue(context, Kconstants_Feilds.kHTTPContextItemsProperty, Kconstants_Feilds.kTRUE);
				tmpWeb = tmpDic[Kconstants_Feilds.kHTTPContextItemSPWeb];

				//If it is null then,..
				if (tmpWeb == null) {
					if (isUnsecuredLayoutsPageBase) {
						if (property_UnsecuredLayoutsPageBase_Web == null) {
							property_UnsecuredLayoutsPageBase_Web = typeOfPageClass.GetProperty(Kconstants_Feilds.kSPWebProperty,
								(BindingFlags.Instance | BindingFlags.Public));
						}
						tmpWeb = property_UnsecuredLayoutsPageBase_Web.GetValue(invObj, null);
					} else if (isSPWebPartPage) {
						if (property_WebPartPage_SPWebPartManager == null) {
							property_WebPartPage_SPWebPartManager = typeOfPageClass.GetProperty(Kconstants_Feilds.kSPWebPartManagerProperty,
								(BindingFlags.Instance | BindingFlags.NonPublic));
						}
						Object tmpWebPartMngr = property_WebPartPage_SPWebPartManager.GetValue(invObj, null);
						tmpWeb = SPPUtils.getPropertyValue(tmpWebPartMngr, Kconstants_Feilds.kSPWebProperty, Kconstants_Feilds.kFALSE);
					} else if (isASPPage) {
						if (property_Page_Context == null) {
							property_Page_Context = typeOfPageClass.GetProperty(Kconstants_Feilds.kHTTPContextProperty,
								(BindingFlags.Instance | BindingFlags.NonPublic));
						}
						Object tmpContext = property_Page_Context.GetValue(invObj, null);
						IDictionary tmpDic1 = (IDictionary)SPPUtils.getPropertyValue(tmpContext, Kconstants_Feilds.kHTTPContextItemsProperty, Kconstants_Feilds.kTRUE);
						tmpWeb = tmpDic1[Kconstants_Feilds.kHTTPContextItemSPWeb];
					}
				}

				//So SPWeb is done either way,.
				if (tmpWeb != null) {
					// The extractor's array replaces the prepared one, so the length returned here
					// is whatever the extractor produces. Only the page entry is then trimmed.
					MetricArray = SPWebInformationExtractor.ExtractInformation(tmpWeb);
					MetricArray[Kconstants_Feilds.INDEX_PAGE] = SPPUtils.trimQueryString(MetricArray[Kconstants_Feilds.INDEX_PAGE]);
				} else {
					// Without an SPWeb the result is null, and this is logged only at debug level.
					MetricArray = null;
					if (SPLogger.Logger.isDebugEnabled()) {
						SPLogger.Logger.debug(SPLogger.Module, "SharePointMetricsFactory - getPageMetricValues(): Failed Gathering Page Information.");
					}
				}
			} catch (NullReferenceException e1) {
				SPLogger.Logger.warn(SPLogger.Module, "SharePointMetricsFactory - getPageMetricValues(): Failed Gathering Page Information");
				if (SPLogger.Logger.isDebugEnabled()) {
					SPLogger.Logger.debug(SPLogger.Module, "SharePointMetricsFactory - getPageMetricValues(): Exception at " + e1.StackTrace);
				}
				MetricArray = null;
			} catch (Exception e) {
				SPLogger.Logger.error(SPLogger.Module, "SharePointMetricsFactory - getPageMetricValues(): Exception is " + e.Message, e);
				if (SPLogger.Logger.isDebugEnabled()) {
					SPLogger.Logger.debug(SPLogger.Module, "SharePointMetricsFactory - getPageMetricValues(): Exception at " + e.StackTrace);
				}
				MetricArray = null;
			}
			tmpWeb = null;
			return MetricArray;
		}
	}

}
