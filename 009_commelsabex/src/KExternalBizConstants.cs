/*
 * Defines short string keys for business-transaction attributes, plus a Module built from
 * kBrtmModuleName. When the type loads, the static constructor fills propertykeys, mapping eight
 * of these keys to names beginning with "x-apm-bt.". Several keys, such as kOSVersionKey,
 * kBusinessServiceNameKey and kCorrelationIDKey, get no entry in that map.
 */
using System;

using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.feedback;

public class KExternalBizConstants
{
    public static string kTenantKey = "t";
    public static string kDeviceKey = "d";
    public static string kSDKVersionKey = "v";
    // SDK version
    public static string kWireleseProviderCarrierKey = "n";
    public static string kWireleseConnectionTypeKey = "l";
    public static string kOSKey = "p";
    public static string kOSVersionKey = "pv";
    public static string kLocationKey = "g";
    public static string kBusinessServiceNameKey = "bs";
    public static string kBusinessTransactionNameKey = "bt";
    public static string kAppnameKey = "a";
    public static string kMetricHeaderKey = "bt-name";
    public static string kSegmentSeparator = "$";
    /// <summary>
    /// Filled only by the static constructor below. A lookup for any key it does not put, such as
    /// kBusinessTransactionNameKey, finds no entry.
    /// </summary>
    public static MapGlue propertykeys = new com.melsabex.dotnetglue.java.util.HashMapGlue();
    public static string kCorrelationIDKey = "c";
    public static string kMelsabexBrtmBTNameKey = "w";
    public static string kBrtmModuleName = "BrtmTrxDef";
    public static string kBrtmNode = "Browser";
    public static string kBrtmTrxTraceStartTimeKey = "startTime";
    public static string kBrtmTrxTraceDurationKey = "duration";
    public static string POST_PARAMETER_COUNT_KEY = "bCount";
    public static string POST_PARAMETER_KEY_STARTS_WITH = "b";
    /// <summary>
    /// Static field initializers run in textual order, so kBrtmModuleName is already set when this
    /// Module is built. If this line moved above it, the Module would receive null.
    /// </summary>
    public static Module kBrtmModule = new Module(kBrtmModuleName);
    /// <summary>
    /// Runs after every static field initializer, so propertykeys already holds its HashMapGlue
    /// when these puts execute.
    /// </summary>
    static KExternalBizConstants()
    {
        propertykeys.put(kWireleseProviderCarrierKey, "x-apm-bt.Carrier");
        propertykeys.put(kLocationKey, "x-apm-bt.Location");
        propertykeys.put(kDeviceKey, "x-apm-bt.Device");
        propertykeys.put(kOSKey, "x-apm-bt.OS Version");
        propertykeys.put(kWireleseConnectionTypeKey, "x-apm-bt.Connection");
        propertykeys.put(kSDKVersionKey, "x-apm-bt.Identifier Version");
        propertykeys.put(kTenantKey, "x-apm-bt.Tenant");
        propertykeys.put(kAppnameKey, "x-apm-bt.Application Name");
    } // static initializer

}
