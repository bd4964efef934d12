/*
 * Expands brace placeholders in metric name templates with details of the probed class and method,
 * taken from a ProbeIdentification. Each placeholder is tested and replaced in a fixed order, and
 * a null name is returned unchanged. The InvocationData overload extracts the probe identification
 * and invocation object and passes them to the probe-based overload, which does not use the traced
 * object. Missing or empty package, namespace or assembly names are replaced by readable fallback
 * labels.
 */
using System;
using com.melsabex.util;

namespace com.melsabex.introscope.agent.trace
{

	public sealed class DefaultNameFormatter : ICachedNameFormatter, INameFormatter
	{
		//-----------------------------------------Public
		public const string kFormatSubstitutionPrefix = "{";

		public const string kMethodPlaceHolder = "{method}";
		public const string kClassNamePlaceHolder = "{classname}";
		public const string kPackageNamePlaceHolder = "{packagename}";
		public const string kNamespaceNamePlaceHolder = "{namespacename}";
		public const string kPackageAndClassNamePlaceHolder = "{packageandclassname}";
		public const string kNamespaceAndClassNamePlaceHolder = "{namespaceandclassname}";
		public const string kAssemblyNamePlaceHolder = "{assemblyname}";
		public const string kFullClassNamePlaceHolder = "{fullclassname}";

		public DefaultNameFormatter()
		{
		}

		public DefaultNameFormatter(IAgent agent)
		{
		} //DefaultNameFormatter.DefaultNameFormatter

		/// <summary>
		/// Formats a name using the data from a probe information.
		/// </summary>
		public string INameFormatter_format(string name, InvocationData data)
		{
			// The invocation object is forwarded but ignored by the overload that does the work.
			return ICachedNameFormatter_format(name, data.getProbeInformation().getProbeIdentification(), data.getInvocationObject());
		} //DefaultNameFormatter.format

		public string ICachedNameFormatter_format(string name, ProbeIdentification probe, object sampleTracedObject)
		{
			if (name != null)
			{
				// For example, "{classname}|{method}" on a class Foo with method bar becomes
				// "Foo|bar"; because of the closing braces, "{packagename}" never matches inside
				// "{packageandclassname}".
				if (name.IndexOf(kClassNamePlaceHolder, 0) >= 0)
				{
					name = StringUtils.replace(name, kClassNamePlaceHolder, probe.getRuntimeSimpleClassName());
				}
				if (name.IndexOf(kPackageNamePlaceHolder, 0) >= 0)
				{
					// Unlike the class and method placeholders, package, namespace and assembly go
					// through helpers that substitute a label when the value is empty.
					name = StringUtils.replace(name, kPackageNamePlaceHolder, getRuntimePackageNameForFormatting(probe));
				}
				if (name.IndexOf(kNamespaceNamePlaceHolder, 0) >= 0)
				{
					name = StringUtils.replace(name, kNamespaceNamePlaceHolder, getRuntimeNamespaceNameForFormatting(probe));
				}
				if (name.IndexOf(kPackageAndClassNamePlaceHolder, 0) >= 0)
				{
					name = StringUtils.replace(name, kPackageAndClassNamePlaceHolder, probe.getRuntimePackageAndClassName());
				}
				if(name.IndexOf(kNamespaceAndClassNamePlaceHolder, 0) >= 0)
				{
					// Uses the same package-and-class value as {packageandclassname}, so the two
					// placeholders produce identical text.
					name = StringUtils.replace(name, kNamespaceAndClassNamePlaceHolder, probe.getRuntimePackageAndClassName());
				}
				if (name.IndexOf(kMethodPlaceHolder, 0) >= 0)
				{
					name = StringUtils.replace(name, kMethodPlaceHolder, probe.getProbeMethodName());
				}
				if (name.IndexOf(kAssemblyNamePlaceHolder, 0) >= 0)
				{
					name = StringUtils.replace(name, kAssemblyNamePlaceHolder, getRuntimeContainerNameForFormatting(probe));
				}
				if(name.IndexOf(kFullClassNamePlaceHolder, 0) >= 0)
				{
					name = StringUtils.replace(name, kFullClassNamePlaceHolder, probe.getRuntimeFullClassName());
				}
			}
			// Placeholders with no matching check, and unmatched braces, are left in the result as
			// written.
			return name;
		} //ICachedNameFormatter_format

		private static string getRuntimePackageNameForFormatting(ProbeIdentification probe)
		{
			string name = probe.getRuntimePackageName();

			// Both null and empty give "<Unnamed Package>", so the template never ends up with a
			// blank segment.
			if (name == null || name.Length == 0)
			{
				return "<Unnamed Package>";
			}
			else
			{
				return name;
			}
		} //getRuntimePackageNameForFormatting

		private static string getRuntimeNamespaceNameForFormatting(ProbeIdentification probe)
		{
			// Reads the same package name as the package helper; only the fallback label differs.
			string name = probe.getRuntimePackageName();

			if (name == null || name.Length == 0)
			{
				return "<Unnamed Namespace>";
			}
			else
			{
				return name;
			}
		} //getRuntimeNamespaceNameForFormatting

		private static string getRuntimeContainerNameForFormatting(ProbeIdentification probe)
		{
			// The assembly placeholder comes from the container name and falls back to "<Unknown
			// Assembly>" when it is null or empty.
			string name = probe.getRuntimeContainerName();

			if (name == null || name.Length == 0)
			{
				return "<Unknown Assembly>";
			}
			else
			{
				return name;
			}
		} //getRuntimeContainerNameForFormatting
	} //DefaultNameFormatter
} //DefaultNameFormatter
