/*
 * Turns a list of strings into a comma-separated, ascending list of the distinct non-negative
 * integers found after each string's last dot, joined by buildConnectionOrderString.
 */
using System;
using System.Collections.Generic;
using com.melsabex.util;

namespace com.melsabex.introscope.agent.util
{

	internal class AgentConnectionOrderParser
	{
		private static string listSeparator = ",";

		/// <summary>
		/// Returns null for an empty list, and also when no entry yields a number. Example:
		/// "host.2", "x.0", "y.2", "z" gives "0,2".
		/// </summary>
		public static string buildConnectionOrder(List<string> urls)
		{
			int size = urls.Count;
			if (size > 0)
			{
				try
				{
					List<int> connectionOrder = new List<int>(size);
					for (int i = 0; i < size; i++)
					{
						try
						{
							string url = urls[i];
							int lastDotPosition = url.LastIndexOf(".");
							// Entries with no dot, or a dot as the last character, are skipped.
							// Text after the dot that int.Parse rejects is dropped by the
							// FormatException catch.
							if ((lastDotPosition != -1) && (lastDotPosition < (url.Length - 1)))
							{
								string orderString = url.Substring(lastDotPosition + 1).Trim();
								int order = int.Parse(orderString);
								// negative values and duplicates are not allowed
								if ((order >= 0) && (!(connectionOrder.Contains(order))))
								{
									connectionOrder.Add(order);
								}
							}
						}
						catch (FormatException)
						{
						}
						catch (IndexOutOfRangeException)
						{
						}
					}
					// A single entry needs no sorting.
					if (size > 1)
					{
						connectionOrder.Sort();
					}
					return buildConnectionOrderString(connectionOrder);
				}
				catch (IndexOutOfRangeException e)
				{
					throw e;
				}
				catch (Exception e)
				{
					throw e;
				}
			}
			else
			{
				return null;
			}
		}

		private static string buildConnectionOrderString(List<int> connectionOrder)
		{
			MelsabexStringBuilder sb = new MelsabexStringBuilder();
			for (int i = 0; i < connectionOrder.Count; i++)
			{
				string orderString = connectionOrder[i].ToString();
				if (orderString != null && orderString.Length > 0)
				{
					sb.append(orderString);
					if (i < connectionOrder.Count - 1)
					{
						sb.append(listSeparator);
					}
				}
			}

			if (sb.length() > 0)
			{
				return sb.ToString();
			}
			else
			{
				return null;
			}
		}
	}
}
