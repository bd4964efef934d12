using System;
using System.Collections.Generic;

namespace com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.utils {
	/// <summary>
	/// A simple data class to store the components of a broken down metric
	/// </summary>
	internal sealed class ComponentizedMetric {
		// Holds the componentized metric
		private List<String> components = new List<String>();
		// Holds the indexes of the componets of that metric
		private Dictionary<String, int> componentPlacesHoldersIndex = new Dictionary<String, int>();
		private static readonly char OPENCURLYBRACE = '{';
		private static readonly char CLOSECURLYBRACE = '}';

		/// <summary>
		/// Constructor for a ComponentizedMetric
		/// </summary>
		public ComponentizedMetric(String metricTemplateStr) {
			Init(metricTemplateStr);
		}

		/// <summary>
		/// Checks whether the component is part of the metric
		/// </summary>
		public Boolean Contains(String componentName) {
			return components.Contains(componentName);
		}

		/// <summary>
		/// Gets the index of desired component place holder
		/// </summary>
		public int GetComponentPlaceHolderIndex(String componentName) {
			// Returns -1 for a null, empty or unknown name.
			if (!string.IsNullOrEmpty(componentName) && componentPlacesHoldersIndex.ContainsKey(componentName)) {
				return componentPlacesHoldersIndex[componentName];
			}
			return -1;
		}

		/// <summary>
		/// Get the Componentized Metric as an array
		/// </summary>
		public String[] GetComponentizedMetricArray() {
			return components.ToArray();
		}

		/// <summary>
		/// Private method to initialize the Componentized Metric
		/// Everything stored is interned
		/// Assumption: The Metric is composed of discrete substrings and no arbitrary string data
		/// </summary>
		private void Init(String metricTemplateStr) {
			char[] MetricAsChars = metricTemplateStr.ToCharArray();
			int metricLen = MetricAsChars.Length;
			int compStart = 0;
			int compEnd = 0;

			for (int i = 0; i < metricLen;) {
				if (MetricAsChars[i] == OPENCURLYBRACE) {
					// compEnd counts the characters read since compStart, so this takes the
					// literal text before the brace.
					String compString = metricTemplateStr.Substring(compStart, compEnd);
					String internedStr = String.Intern(compString);
					components.Add(internedStr);
					compEnd = 0;
					Console.WriteLine(internedStr);

					//Get the new substring that includes the place holder
					int placeHolderStartPos = i;
					int placeHldrEndPos = 0;

					//Loop through till you reach end of place holder
					for (; i < metricLen; i++) {
						if (MetricAsChars[i] == CLOSECURLYBRACE) {
							compStart = i + 1;
							// The length is the brace distance plus one, so both braces are kept
							// in the placeholder text.
							String placeHldrStr = metricTemplateStr.Substring(placeHolderStartPos, placeHldrEndPos + 1);
							String placeHldrInterned = String.Intern(placeHldrStr);
							components.Add(placeHldrInterned);
							// A repeated placeholder keeps the index of its first place.
							int idx = components.IndexOf(placeHldrInterned);
							componentPlacesHoldersIndex[placeHldrInterned] = idx;
							// Steps past the '}' so the outer loop examines the next character
							// and compEnd stays 0.
							i++;
							break;
						}
						placeHldrEndPos++;
					}
					continue;
				}
				i++;
				compEnd++;
			}

			//Add last component if it exists and is not a place holder
			if (compEnd > 0) {
				String compString = metricTemplateStr.Substring(compStart, compEnd);
				String internedStr = String.Intern(compString);
				components.Add(internedStr);
			}

			//Try and save some space
			components.TrimExcess();
		}
	}
}
