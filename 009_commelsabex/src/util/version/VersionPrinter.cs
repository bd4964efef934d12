using System;

namespace com.melsabex.util.version
{

	using SystemGlue = com.melsabex.dotnetglue.java.lang.SystemGlue;
	using DateFormat = com.melsabex.dotnetglue.java.text.DateFormatGlue;
	using ResourceBundle = com.melsabex.dotnetglue.java.util.ResourceBundleGlue;
	using CoreCompat = com.melsabex.dotnetglue.CoreCompat;
	using ClassLoaderGlue = com.melsabex.dotnetglue.java.lang.ClassLoaderGlue;
	
	/// <summary> Prints version (and potentially other) information to standard out.</summary>
	public sealed class VersionPrinter
	{		
		public const System.String kReleaseStringKey = "Release_String_Key";
		public const System.String kBuildNumberStringKey = "Build_Number_String_Key";
		
		/// <summary>
		/// Keys for banner patterns; the release-and-build, product-name and runtime patterns are
		/// passed to String.Format with two arguments.
		/// </summary>
		private const System.String kProductNameAndReleaseAndBuildString = "Version_Printer_Product_Name_And_Release_And_Build_String";
		private const System.String kReleaseAndBuildString = "Version_Printer_Release_And_Build_String";
		private const System.String kJavaVersionAndVendorString = "Version_Printer_Java_Version_And_Vendor_String";
		private const System.String kFullProductName = "Version_Printer_Full_Product_Name";
		private const System.String kLongCopyright = "Version_Printer_Long_Copyright";
		private const System.String kProductIsARegisteredTrademark = "Version_Printer_Product_Is_A_Registered_Trademark";
		
		/// <summary>
		/// Write the version information to the console.
		/// </summary>
		public static void  print(ClassLoaderGlue loader, System.String extraResourceKey, System.String fullNameKey)
		{
			VersionPrinter versionPrinter = new VersionPrinter(loader, extraResourceKey, fullNameKey);
			versionPrinter.printBanner();
		}
		
		private VersionPrinter(ClassLoaderGlue loader, System.String extraResourceKey, System.String fullNameKey)
		{
			
			// The format is built first because makeResourceBundles and localize may already log
			// errors, and every log line uses it.
			fTimeFormat = DateFormat.getDateTimeInstance((int) DateFormat.FormatStyle.SHORT, (int) DateFormat.FormatStyle.LONG);
			
			// Bundles must be loaded before localize runs on the next line.
			fResources = makeResourceBundles(loader, getResources(extraResourceKey));
			
			fLocalizedFullName = localize(fullNameKey);
		}
		
		private void  printBanner()
		{
			System.String releaseString = localize(VersionPrinter.kReleaseStringKey);
			System.String buildString = localize(VersionPrinter.kBuildNumberStringKey);
			System.String releaseAndBuildString = localize(kReleaseAndBuildString, releaseString, buildString);
			// The release-and-build text is nested into the product-name pattern as its second
			// argument.
			System.String productNameAndReleaseAndBuildString = localize(kProductNameAndReleaseAndBuildString, fLocalizedFullName, releaseAndBuildString);
			
			System.String vmVendor = SystemGlue.getProperty("java.vendor");
			// The runtime name and version are quoted together as one argument, and the vendor is
			// passed separately.
			System.String vmInfo = "\"" + SystemGlue.getProperty("java.vm.name") + " " + SystemGlue.getProperty("java.version") + "\"";
			System.String jreInfo = localize(kJavaVersionAndVendorString, vmInfo, vmVendor);
			
			logInfo(productNameAndReleaseAndBuildString);
			logInfo(jreInfo);
			logInfo(localize(kFullProductName));
			
			logInfo(localize(kLongCopyright));
			logInfo(localize(kProductIsARegisteredTrademark));
		}
		
		private System.String[] getResources(System.String extraResource)
		{
			System.String[] resources = 
			{
                "com.melsabex.properties.VersionPrinterStrings",
                extraResource
            };

			return resources;
		}
		
		private ResourceBundle[] makeResourceBundles(ClassLoaderGlue classLoaderToUse, System.String[] fullyQualifiedNames)
		{
			// A bundle that fails to load leaves a null slot, which localize skips, so the search
			// order of the names is kept.
			ResourceBundle[] bundles = new ResourceBundle[fullyQualifiedNames.Length];
			
			for (int i = 0; i < fullyQualifiedNames.Length; i++)
			{
				try
				{					
					bundles[i] = ResourceBundle.getBundle(fullyQualifiedNames[i], CoreCompat.CurrentCulture, classLoaderToUse);
				}
				catch (System.Resources.MissingManifestResourceException)
				{
					logError("Can't find localization resource: \"" + fullyQualifiedNames[i] + "\".");
				}
			}
			return bundles;
		}
		
		public System.String localize(System.String key)
		{
			int i;
			System.String Renamed_localizedString = null;
			// The first bundle that returns the key wins. A bundle lacking the key throws, and
			// continue moves on to the next one. break leaves i below the length, which marks
			// success.
			for (i = 0; i < fResources.Length; i++)
			{
				if (fResources[i] != null)
				{
					try
					{						
						Renamed_localizedString = fResources[i].getString(key);
					}
					catch (System.Resources.MissingManifestResourceException)
					{
						continue;
					}
					break;
				}
			}
			// Reaching the end means no bundle had the key, or all slots were null, so the key
			// text itself is returned.
			if (i == fResources.Length)
			{
				logError("Can't find localized string: \"" + key + "\".");
				return key;
			}
			return Renamed_localizedString;
		}
		
		public System.String localize(System.String key, System.String parameter1, System.String parameter2)
		{
			System.String pattern = localize(key);
			
			// A null pattern comes only from a bundle that returned null, and then the key is used
			// unformatted.
			if (pattern != null)
			{
				object[] parameters = {parameter1, parameter2};
				return String.Format(pattern, parameters);
			}
			else
			{
				return key;
			}
		}
		
		private void  logInfo(System.String message)
		{
			log("INFO", message);
		}
		
		private void  logError(System.String message)
		{
			log("ERROR", message);
		}
		
		/// <summary>
		/// Each line is the timestamp, the severity in brackets, then the message.
		/// </summary>
		private void  log(System.String severity, System.String message)
		{
			Console.Out.Write(fTimeFormat.format(System.DateTime.Now));
			Console.Out.Write(" [");
			Console.Out.Write(severity);
			Console.Out.Write("] ");
			Console.Out.WriteLine(message);
		}
		
		private ResourceBundle[] fResources;
		
		/// <summary> Name of the product localized using the system default locale. </summary>
		private System.String fLocalizedFullName;
		
		// Time format used in logging.
		private DateFormat fTimeFormat;
	}
}
