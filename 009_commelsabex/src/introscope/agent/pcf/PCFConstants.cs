/*
 * Shared names for the Cloud Foundry support. They cover the environment variable names and VCAP
 * keys that PCFService reads, the trace parameter names it sets on transaction roots, metric names
 * under Host, and a few limits. Composite names are built by concatenating smaller parts, so
 * changing a part changes every name built from it.
 */
using System;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.introscope.agent.pcf
{
    public static class PCFConstants
    {
        public static readonly IntegerGlue fMaxTCDSearchCount = new IntegerGlue(5000);
        /// <summary>
        /// The product is 7,200,000 milliseconds.
        /// </summary>
        public static readonly long kDefaultATCReportTime             = 120 * 60 * 1000L;// Default 2 hrs
       
        
        public static readonly String ATC_APPLICATION_LAYER           = "ATC";
        public static readonly String ATC_INFRA_LAYER                 = "INFRASTRUCTURE";
        public static readonly String VERTEX_TYPE_CF_CONTAINER        = "CloudFoundry_Container";
        public static readonly String ATTRIBUTE_CF_CELL_INDEX         = "CloudFoundry_Cell_Index";
        public static readonly String ATTRIBUTE_CF_CONTAINER_INDEX    = "cf_container_index";
        public static readonly String ATTRIBUTE_CF_APPLICATION_ID     = "cf_applicationId";
        
        /// <summary>
        /// Joins application ID, application name and container index into PCFService's container
        /// ID, for example app:name:0.
        /// </summary>
        public static readonly String ATTR_SEPARATOR                   = ":";
        
        public static readonly String TCD_ATTRIBUTE_PREFIX            = "ATTR_";
        public static readonly String CF_INSTANCE_INDEX               = "CF_INSTANCE_INDEX";
        /// <summary>
        /// Resolves to ATTR_cf_container_index.
        /// </summary>
        public static readonly String TCD_ATTRIBUTE_CF_CONTAINER_INDEX = TCD_ATTRIBUTE_PREFIX + ATTRIBUTE_CF_CONTAINER_INDEX;
        
        /// <summary>
        /// Keys searched for as plain text in the VCAP_APPLICATION value by
        /// PCFService.getCFEnvironmentVariable.
        /// </summary>
        public static readonly String CF_APPLICATION_ID               = "application_id";
        public static readonly String CF_APPLICATION_NAME             = "application_name";
        public static readonly String CF_VCAP                         = "VCAP_APPLICATION";

        public static readonly String TCD_ATTRIBUTE_CF_APPLICATION_ID = TCD_ATTRIBUTE_PREFIX + ATTRIBUTE_CF_APPLICATION_ID;

        
        public static readonly String kRootMetrics                    = "Host";
        /// <summary>
        /// Resolves to Host:Container Index; kContainerIdMetricName likewise resolves to
        /// Host:Container ID.
        /// </summary>
        public static readonly String kContainerIndexMetricName       = kRootMetrics + ":Container Index" ;
        public static readonly String kContainerIdMetricName          = kRootMetrics + ":Container ID";
        public static readonly String ATTRIBUTE_DOCKER_CONTAINER_ID   = "docker_container_id";
        public static readonly String TCD_ATTRIBUTE_DOCKER_CONTAINER_ID = TCD_ATTRIBUTE_PREFIX + ATTRIBUTE_DOCKER_CONTAINER_ID;
        
        public static readonly String ATTRIBUTE_NAME_PART_COR                = "cor";
		public static readonly String ATTRIBUTE_NAME_PART_SEP                = ".";
		public static readonly String ATTRIBUTE_NAME_PART_SEMANTIC_CONTAINS  = "contains";
		public static readonly String ATTRIBUTE_NAME_PART_TO                 = "to";
		public static readonly String ATTRIBUTE_TT_PLUGIN                    = "TTPlugin.globalAttribute";

		/// <summary>
		/// Resolves to TTPlugin.globalAttribute.cf_container_index.
		/// </summary>
		public static readonly String CF_PARAM_TTPLUGIN_CONTAINER_INDEX      = ATTRIBUTE_TT_PLUGIN + ATTRIBUTE_NAME_PART_SEP + ATTRIBUTE_CF_CONTAINER_INDEX;
		/// <summary>
		/// Resolves to TTPlugin.globalAttribute.cor.cf_container_index.contains.to, with every part
		/// joined by the dot separator.
		/// </summary>
		public static readonly String CF_PARAM_INDEX_CONTAINS_TO             = ATTRIBUTE_TT_PLUGIN + ATTRIBUTE_NAME_PART_SEP + ATTRIBUTE_NAME_PART_COR
			                                                                     + ATTRIBUTE_NAME_PART_SEP + ATTRIBUTE_CF_CONTAINER_INDEX + ATTRIBUTE_NAME_PART_SEP
			                                                                     + ATTRIBUTE_NAME_PART_SEMANTIC_CONTAINS + ATTRIBUTE_NAME_PART_SEP
			                                                                     + ATTRIBUTE_NAME_PART_TO;
				                                                                             
    }

}
