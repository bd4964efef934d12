using System;
using com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.trace;
using com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.logger;

namespace com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.utils {

    /// <summary>
    /// Builds a two-slot array holding the web application slot and the site collection slot for a
    /// site object or a web object.
    /// </summary>
    public class SPSiteInformationExtractor {
    
        public static int INDEX_COUNT = 2;
    //ExtractInformation() is used to get the information about the sSPWebObj
    //It will return WebApplication, SiteCollection detailsAll information in array
        public static String[] ExtractInformation(Object obj) {
            object objSite = obj;
            Object mySite = null;
    //For this server Url
            String serverUrl = Kconstants_Feilds.kEmptyString;
    //For the value of SPSiteServerRelativeUrl property       
            String serverRelativeUrl = Kconstants_Feilds.kEmptyString;         
            String[] SPSiteInfo = new String[INDEX_COUNT];
            // A web object is turned into its site through a public property. Any other type
            // leaves mySite null, and the later server URL lookup then returns null, so the
            // Replace call throws.
            if (objSite.GetType().FullName.Equals(Kconstants_Feilds.kSPWebClass)) {            
                mySite = SPPUtils.getPropertyValue(objSite, Kconstants_Feilds.kSPSiteProperty, Kconstants_Feilds.kTRUE);
            } else if (objSite.GetType().FullName.Equals(Kconstants_Feilds.kSPSiteClass)) {
                mySite = objSite;            
            }

            // Both locals start empty, so these branches always run.
            if (String.IsNullOrEmpty(serverUrl)){            
                serverUrl = (String)SPPUtils.getPropertyValue(mySite, Kconstants_Feilds.kSPSiteServerUrlProperty, Kconstants_Feilds.kFALSE);
                // Colons are replaced so the server URL can be used in a name without adding a
                // colon separator.
                serverUrl = serverUrl.Replace(Kconstants_Feilds.kColon, Kconstants_Feilds.kUnderScore);                    
            }
        //to give value for web appliction from server url      
            SPSiteInfo[Kconstants_Feilds.INDEX_WEBAPPLICATION] = serverUrl;          
            if (String.IsNullOrEmpty(serverRelativeUrl)){            
                serverRelativeUrl = (String)SPPUtils.getFieldValue(mySite, Kconstants_Feilds.kSPSiteServerRelativeUrlField, Kconstants_Feilds.kFALSE);
            }
        //to give value for site collection from SPS          
            SPSiteInfo[Kconstants_Feilds.INDEX_SITECOLLECTION] = serverRelativeUrl;         
            return SPSiteInfo;                           
        }    
    }	
}
