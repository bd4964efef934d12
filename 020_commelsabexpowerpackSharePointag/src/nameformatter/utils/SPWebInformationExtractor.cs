using System;
using com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.trace;
using com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.logger;

namespace com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.utils {

    /// <summary>
    /// Splits a web object's URLs into web application, site collection, site and page. The
    /// Substring calls assume each URL begins with the prefix before it.
    /// </summary>
    public class SPWebInformationExtractor {
    //ExtractInformation() is used to get the information about the sSPWebObj
    //It will return WebApplication, SiteCollection details and Site Details in array
        public static String[] ExtractInformation(Object SPWebObj) {
            String strURL = Kconstants_Feilds.kEmptyString;
            String relWeb = Kconstants_Feilds.kEmptyString;
            String[] webInfo = new String[Kconstants_Feilds.INDEX_COUNT_PAGE];
            String[] SPSiteInfo =  null;       
        //to give value for web appliction and site collection from SPSite
            SPSiteInfo = SPSiteInformationExtractor.ExtractInformation(SPWebObj);
            // A non-public field is tried first, and the public property is used only when the
            // field gives null or empty.
            relWeb = (String)SPPUtils.getFieldValue(SPWebObj, Kconstants_Feilds.kSPWebServerRelativeUrlField, Kconstants_Feilds.kFALSE);
            if (String.IsNullOrEmpty(relWeb)){            
                relWeb = (String)SPPUtils.getPropertyValue(SPWebObj, Kconstants_Feilds.kSPWebServerRelativeUrlProperty, Kconstants_Feilds.kTRUE);                    
            }
            webInfo[Kconstants_Feilds.INDEX_WEBAPPLICATION] = SPPUtils.checkInvalidChars(SPSiteInfo[Kconstants_Feilds.INDEX_WEBAPPLICATION]);
            webInfo[Kconstants_Feilds.INDEX_SITECOLLECTION] = SPPUtils.checkInvalidChars(SPSiteInfo[Kconstants_Feilds.INDEX_SITECOLLECTION]);
            strURL = (String)SPPUtils.getFieldValue(SPWebObj, Kconstants_Feilds.kSPWebDefaultUrlField, Kconstants_Feilds.kFALSE);
        //to give value for page name setting from SPWeb
            webInfo[Kconstants_Feilds.INDEX_PAGE] = SPPUtils.checkInvalidChars(strURL.Substring((webInfo[Kconstants_Feilds.INDEX_WEBAPPLICATION] + relWeb).Length));
        //to give value for site name from relative url
            webInfo[Kconstants_Feilds.INDEX_SITE] = relWeb.Substring(webInfo[Kconstants_Feilds.INDEX_SITECOLLECTION].Length).Trim();
            // The root web of a collection gives an empty site, so the default name fills that
            // slot.
            if (String.IsNullOrEmpty(webInfo[Kconstants_Feilds.INDEX_SITE])) {
                webInfo[Kconstants_Feilds.INDEX_SITE] = Kconstants_Feilds.kDefaultString;
            } else {
                webInfo[Kconstants_Feilds.INDEX_SITE] = SPPUtils.checkInvalidChars(webInfo[Kconstants_Feilds.INDEX_SITE]);
            }
            return webInfo;
        }
    }    
}
