/*
 * Represents .NET array type names as a base class name plus a bracketed suffix, such as "[]",
 * "[,]", "[3]" or "[2...5]". Names arrive in one of two forms. As text, parseArrayTypeSuffix
 * splits off the last bracket group and parseArrayDescriptor turns it into a dimension count and
 * per-dimension lower bounds and sizes. As numbers, buildNameSuffix renders the suffix text. The
 * resolved base name and the suffix go to the ModifiedClassName base constructor, and the three
 * parsed values are kept alongside. Malformed input ends in InvalidClassNameException.
 */
using System;
using System.Collections;

namespace com.melsabex.util.classfile.dotnet
{
	public class ArrayClassName : ModifiedClassName
	{
		/// <summary>
		/// Only the trailing ']' is checked here; whether the brackets are well formed is checked
		/// later by parseArrayTypeSuffix and parseArrayDescriptor.
		/// </summary>
		public static bool isArrayType(string className)
		{
			return className.EndsWith("]");
		}
		private static void parseArrayTypeSuffix(string className, out string baseName, out string arrayTypeDescription)
		{
			if (!className.EndsWith("]"))
			{
				throw new InvalidClassNameException(className);
			}
			// The last '[' is used so that nested arrays peel off one level at a time: "Foo[][,]"
			// gives base "Foo[]" and suffix "[,]", and that base is then resolved again as a class
			// name. An index of 0 means there is no base name, so "[]" alone is rejected.
			int bracketIndex = className.LastIndexOf("[");
			if (bracketIndex <= 0)
			{
				throw new InvalidClassNameException(className);
			}
			baseName = className.Substring(0, bracketIndex);
			arrayTypeDescription = className.Substring(bracketIndex);
		}
		public static IClassName getArrayClassName(string className)
		{
			string baseName;
			string arrayTypeDescription;
			ArrayClassName.parseArrayTypeSuffix(className, out baseName, out arrayTypeDescription);
			// This goes through the single-argument lookup, which checks keyword aliases, so
			// "int[]" gets the shared System Int32 name as its base.
			IClassName baseClassName = ClassName.getClassName(baseName);
			return new ArrayClassName(baseClassName, arrayTypeDescription);
		}
		public static IClassName getArrayClassName(IContainerName assemblyName, string className)
		{
			string baseName;
			string arrayTypeDescription;
			ArrayClassName.parseArrayTypeSuffix(className, out baseName, out arrayTypeDescription);
			IClassName baseClassName = ClassName.getClassName(assemblyName, baseName);
			return new ArrayClassName(baseClassName, arrayTypeDescription);
		}
		public static IClassName getArrayClassName(IClassName baseName, uint numDimensions, int[] lowerBounds, int[] sizes)
		{
			// Null bound arrays mean no bounds were given; they become the shared empty array so
			// that the length check and buildNameSuffix can index them without null tests. The
			// dimension count is not compared with the array lengths, so dims 2 with no bounds
			// yields "[,]".
			if (lowerBounds == null)
			{
				lowerBounds = ArrayClassName.kZeroLengthIntArray;
			}
			if (sizes == null)
			{
				sizes = ArrayClassName.kZeroLengthIntArray;
			}
			if (lowerBounds.Length != sizes.Length)
			{
				throw new InvalidClassNameException(baseName.getContainerAndPackageAndNameString() + "[dims=" + numDimensions.ToString() + ", numLowerBounds=" + lowerBounds.Length.ToString() + ", numSizes=" + sizes.Length.ToString() + "]");
			}
			return new ArrayClassName(baseName, numDimensions, lowerBounds, sizes);
		}
		private static string buildNameSuffix(uint numDimensions, int[] lowerBounds, int[] sizes)
		{
			MelsabexStringBuilder suffixBuilder = new MelsabexStringBuilder("[");
			// Each dimension gets a slot, with a comma between slots, but bounds are written only
			// for the first lowerBounds.Length dimensions. Worked example: dims 2, lowerBounds [0,
			// 2] and sizes [3, 4] give "[3,2...5]". A zero lower bound prints just the size, and a
			// nonzero one prints lower...lower+size-1.
			for (int i = 0; i < numDimensions; i++)
			{
				if (i < lowerBounds.Length)
				{
					if (lowerBounds[i] == 0)
					{
						suffixBuilder.append(sizes[i]);
					}
					else
					{
						suffixBuilder.append(lowerBounds[i]);
						suffixBuilder.append("...");
						suffixBuilder.append(lowerBounds[i] + sizes[i] - 1);
					}
				}
				if (i < numDimensions - 1u)
				{
					suffixBuilder.append(",");
				}
			}
			suffixBuilder.append("]");
			return suffixBuilder.ToString();
		}
		/// <summary>
		/// The suffix has to exist before the base constructor runs, so it is built from the
		/// arguments alone by a static method.
		/// </summary>
		private ArrayClassName(IClassName baseName, uint numDimensions, int[] lowerBounds, int[] sizes) : base(baseName, ArrayClassName.buildNameSuffix(numDimensions, lowerBounds, sizes))
		{
			this.fNumDimensions = numDimensions;
			this.fLowerBounds = lowerBounds;
			this.fSizes = sizes;
		}
		private ArrayClassName(IClassName baseName, string arrayTypeDescriptor) : base(baseName, arrayTypeDescriptor)
		{
			uint dimensions;
			int[] bounds;
			int[] sizeValues;
			// Parsing runs after the base constructor so that the exception messages can use this
			// object's full name.
			this.parseArrayDescriptor(arrayTypeDescriptor, out dimensions, out bounds, out sizeValues);
			this.fNumDimensions = dimensions;
			this.fLowerBounds = bounds;
			this.fSizes = sizeValues;
		}
		private void parseArrayDescriptor(string descriptor, out uint numDimensions, out int[] lowerBounds, out int[] sizes)
		{
			if (!descriptor.StartsWith("["))
			{
				throw new InvalidClassNameException(this.getContainerAndPackageAndNameString());
			}
			if (!descriptor.EndsWith("]"))
			{
				throw new InvalidClassNameException(this.getContainerAndPackageAndNameString());
			}
			numDimensions = 0u;
			global::System.Collections.IList boundsList = new global::System.Collections.ArrayList();
			global::System.Collections.IList sizeList = new global::System.Collections.ArrayList();
			bool foundEmptyDimension = false;
			// Strip the outer brackets and split on commas; each trimmed piece is one dimension.
			// So "[3, 2...5]" yields the pieces "3" and "2...5" and numDimensions 2, while "[]"
			// gives one empty piece and one dimension.
			string dimensionsText = descriptor.Substring("[".Length, descriptor.Length - "[".Length - "]".Length);
			int start = 0;
			int comma = dimensionsText.IndexOf(",", start);
			while (comma >= 0)
			{
				string bounds = dimensionsText.Substring(start, comma - start).Trim();
				// The empty-dimension flag is passed through every call, so once a dimension has
				// no bounds, any later bounded dimension is rejected: "[3,]" is accepted but
				// "[,3]" throws.
				foundEmptyDimension = this.parseBounds(bounds, foundEmptyDimension, boundsList, sizeList);
				numDimensions += 1u;
				start = comma + 1;
				comma = dimensionsText.IndexOf(",", start);
			}
			foundEmptyDimension = this.parseBounds(dimensionsText.Substring(start), foundEmptyDimension, boundsList, sizeList);
			numDimensions += 1u;
			// Only bounded dimensions add entries, so these arrays can be shorter than
			// numDimensions; for example, "[3,]" gives arrays of length 1 with dims 2.
			lowerBounds = new int[boundsList.Count];
			boundsList.CopyTo(lowerBounds, 0);
			sizes = new int[sizeList.Count];
			sizeList.CopyTo(sizes, 0);
		}
		private bool parseBounds(string bounds, bool foundEmptyDimension, global::System.Collections.IList boundsList, global::System.Collections.IList sizeList)
		{
			int lowerBound = -1;
			int upperBound = -1;
			if (bounds == null || bounds.Length == 0)
			{
				foundEmptyDimension = true;
			}
			else
			{
				if (foundEmptyDimension)
				{
					throw new InvalidClassNameException(this.getContainerAndPackageAndNameString());
				}
				int rangeIndex = bounds.IndexOf("...");
				// A range needs text before "...". In "...5" the separator sits at index 0, so it
				// falls to the single-value branch, where parsing the whole piece fails.
				if (rangeIndex > 0)
				{
					string lowerText = bounds.Substring(0, rangeIndex).Trim();
					string upperText = bounds.Substring(rangeIndex + "...".Length).Trim();
					lowerBound = this.safeParseBound(lowerText);
					upperBound = this.safeParseBound(upperText);
				}
				else
				{
					// A single number is a size with an implied lower bound of 0, so "5" records
					// lower bound 0 and size 5.
					lowerBound = 0;
					upperBound = this.safeParseBound(bounds);
				}
				// For a range the size is stored as upper minus lower, so "2...6" records lower
				// bound 2 and size 4. Equal bounds give size 0, and a reversed range throws.
				if (upperBound < lowerBound)
				{
					throw new InvalidClassNameException(this.getContainerAndPackageAndNameString());
				}
			}
			if (!foundEmptyDimension)
			{
				boundsList.Add(lowerBound);
				sizeList.Add(upperBound - lowerBound);
			}
			return foundEmptyDimension;
		}
		private int safeParseBound(string bound)
		{
			int result;
			try
			{
				// Any parse failure, whether null, bad format or overflow, is turned into
				// InvalidClassNameException naming this array type, so callers only see that one
				// exception type.
				result = int.Parse(bound);
			}
			catch (global::System.Exception)
			{
				throw new InvalidClassNameException(this.getContainerAndPackageAndNameString());
			}
			return result;
		}
		private readonly uint fNumDimensions;
		private readonly int[] fLowerBounds;
		private readonly int[] fSizes;
		/// <summary>
		/// Shared empty array used in place of absent bounds; nothing writes into it.
		/// </summary>
		private static readonly int[] kZeroLengthIntArray = new int[0];
	}
}
