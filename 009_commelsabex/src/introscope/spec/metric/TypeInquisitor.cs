/*
 * Decodes an int type cookie that packs several fields. The low four bits hold a value-type code
 * and bits 0x10 to 0x80 hold property and aggregation flags. Bits within 0x000FFF00 hold subtype
 * flags, whose meaning depends on whether the value type is numeric or String. Bits 0x00F00000
 * hold counter flags, and the top four bits hold the frontend, backend, business-transaction and
 * application flags. Static predicates mask the cookie and test bits, while an instance wraps one
 * cookie and forwards each query to them. Static helpers also write, compare, parse and format
 * values by value-type code, and map names to single cookie parts.
 */
using System;

namespace com.melsabex.introscope.spec.metric
{
	
	public sealed class TypeInquisitor:com.melsabex.introscope.spec.server.xml.KMetricTypeDTDConstants
	{
		// IMPORTANT!!
		// The integer values must directly agree with those used in ESEAgentMetric 
		
		
		

		internal const int kUnderlyingType_Integer = 1;
		/// <summary>
		/// The value-type codes are numbers, not separate bits: Float (3) equals Integer | Long. So
		/// they must be compared with == after masking, never tested bit by bit.
		/// </summary>
		internal const int kUnderlyingType_Long = 2;
		internal const int kUnderlyingType_Float = 3;
		internal const int kUnderlyingType_Double = 4;
		internal const int kUnderlyingType_String = 5;
		internal const int kUnderlyingType_Boolean = 6;
		internal const int kUnderlyingType_Unknown = 0xF;
		/// <summary>
		/// OR-ing 1 to 6 with 0xF gives 0xF, so this mask keeps exactly the low four bits.
		/// </summary>
		internal const int kUnderlyingTypeMask = kUnderlyingType_Integer
		                                         | kUnderlyingType_Long
		                                         | kUnderlyingType_Float
		                                         | kUnderlyingType_Double
		                                         | kUnderlyingType_String
		                                         | kUnderlyingType_Boolean
		                                         | kUnderlyingType_Unknown;
		
		/// <summary>
		/// A single flag bit. isConstant tests it without looking at the value type.
		/// </summary>
		internal const int kTypePropertyConstant = 0x10;
		/// <summary>
		/// Zero means that the constant bit is absent. A bit test against 0 always succeeds, so
		/// "changing" can only be recognised as "not constant".
		/// </summary>
		internal const int kTypePropertyChanging = 0;
		
		
		// DO NOT USE
		// for backward compatibility for 
		// for old agents that
		// were not migrated or recompiled yet
		internal const int kTypePropertyDoNotAggregate = 0x20;
		// then use BUFFERED aggregation
		internal const int kTreatZeroCountAsHole = 0x40;
		// use COUNTER aggregation
		internal const int kDoAdditiveAggregation = 0x80;
		
		/// <summary>
		/// One bit each, from 0x100 to 0x4000. The matching predicates also require a numeric value
		/// type, so these bits mean nothing on a String cookie.
		/// </summary>
		internal const int kNumericInfo_Counter = 0x100;
		internal const int kNumericInfo_Rate = 0x200;
		internal const int kNumericInfo_Duration = 0x400;
		internal const int kNumericInfo_Timestamp = 0x800;
		internal const int kNumericInfo_Percentage = 0x1000;
		internal const int kNumericInfo_IntervalCounter = 0x2000;
		internal const int kNumericInfo_Saturation = 0x4000;
		/// <summary>
		/// This mask and kStringInfoMask are the same range. For example, 0x100 is Counter on a
		/// numeric cookie and SystemLog on a String cookie.
		/// </summary>
		internal const int kNumericInfoMask = 0x000FFF00;
		
		/// <summary>
		/// The string flags reuse the numeric bit positions. 0x800 has no string meaning here.
		/// </summary>
		internal const int kStringInfo_SystemLog = 0x100;
		internal const int kStringInfo_ThrowException = 0x200;
		internal const int kStringInfo_CatchException = 0x400;
		internal const int kStringInfo_IndividualEvents = 0x1000;
		internal const int kStringInfo_Collating = 0x2000;
		internal const int kStringInfoMask = 0x000FFF00;
		
		/// <summary>
		/// Like kTypePropertyChanging, kCounterInfo_Fluctuating is 0 and so stands for the absence
		/// of this bit.
		/// </summary>
		internal const int kCounterInfo_MonotonicallyIncreasing = 0x100000;
		internal const int kCounterInfo_Fluctuating = 0x0;
		/// <summary>
		/// Every bit except kTreatZeroCountAsHole (0x40), so getNonTransientTypeCookie clears only
		/// that one flag.
		/// </summary>
		internal static readonly int kTransientFieldsMask = ~0x40;
		internal const int kCounterInfo_TimeAggregatingByMin = 0x200000;
		/// <summary>
		/// Covers 0x00100000 to 0x00800000, which holds the monotonic and minute-aggregation flags
		/// above.
		/// </summary>
		internal const int kCounterInfoMask = 0x00F00000;
		
		/*************************
		************************** AGENT AND BT TTYPES
		**************************/
		internal const int kMetricTypeInfoMask = ~ (0x0fffffff);
		/// <summary>
		/// Zero, which means none of the four flags is set. Every one of isFrontend, isBackend,
		/// isBusinessTransaction and isApplication then returns false.
		/// </summary>
		internal const int kMetricTypeInfo_Standard = 0x00000000;
		internal const int kMetricTypeInfo_Frontend = 0x10000000;
		internal const int kMetricTypeInfo_Backend = 0x20000000;
		internal const int kMetricTypeInfo_BusinessTransactions = 0x40000000;
		/// <summary>
		/// 0x80000000 is larger than int.MaxValue, so the literal is a uint. The unchecked cast
		/// turns it into int.MinValue, the sign bit.
		/// </summary>
		internal const int kMetricTypeInfo_Application = unchecked((int) 0x80000000);

		/// <summary>
		/// Set only in the constructors. Every instance query passes it to the static method of the
		/// same name.
		/// </summary>
		private int fType;

		public TypeInquisitor(int type)
		{
			fType = type;
		}
		
		
		/// <summary> This constructor is potentially a lot slower as it
		/// is using the ESEAgentMetric to translate and check
		/// the tyoe ->it should be used only by the AgentGetter to go back and forth
		/// between the ESEAgentMetric and the net.agent.Agent implementation.
		///
		/// </summary>
		/// <param name="attribute">
		/// </param>
		public TypeInquisitor(AgentMetric attribute)
		{
			// Copies the int once, so later changes to the attribute are not reflected here.
			fType = attribute.getAttributeType();
		}
		
		public int getTypeCookie()
		{
			return fType;
		}
		
		/// <summary>
		/// This wrapper and the ones that follow add no logic; they only apply the static check to
		/// fType.
		/// </summary>
		public bool isInteger()
		{
			return isInteger(fType);
		}
		
		public bool isLong()
		{
			return isLong(fType);
		}
		
		public bool isFloat()
		{
			return isFloat(fType);
		}
		
		public bool isDouble()
		{
			return isDouble(fType);
		}
		
		public bool isBoolean()
		{
			return isBoolean(fType);
		}
		
		public bool isString()
		{
			return isString(fType);
		}
		
		public bool isAdditiveAggregator()
		{
            return isAdditiveAggregator(fType);
		}
		public bool isIndividualEvents()
		{
			return isIndividualEvents(fType);
		}
		
		public bool isCollating()
		{
			return isCollating(fType);
		}
		
		public bool isException()
		{
			return isException(fType);
		}
		
		public bool isThrowException()
		{
			return isThrowException(fType);
		}
		
		public bool isCatchException()
		{
			return isCatchException(fType);
		}
		
		public bool isSystemLog()
		{
			return isSystemLog(fType);
		}
		
		public bool isNumeric()
		{
			return isNumeric(fType);
		}
		
		public bool isTimestamp()
		{
			return isTimestamp(fType);
		}
		
		public bool isConstant()
		{
			return isConstant(fType);
		}
		
		public bool isCounter()
		{
			return isCounter(fType);
		}
		
		public bool isMonotonicallyIncreasingCounter()
		{
			return isMonotonicallyIncreasingCounter(fType);
		}
		
		public bool isFluctuatingCounter()
		{
			return isFluctuatingCounter(fType);
		}
		
		public bool isRate()
		{
			return isRate(fType);
		}
		
		public bool isSaturation()
		{
			return isSaturation(fType);
		}
		
		public bool isDuration()
		{
			return isDuration(fType);
		}
		
		public bool isPercentage()
		{
			return isPercentage(fType);
		}
		
		public bool isIntervalCounter()
		{
			return isIntervalCounter(fType);
		}
		
		public string getName()
		{
			return getName(fType);
		}
		
		public bool isTimeAggregatingByMin()
		{
			return isTimeAggregatingByMin(fType);
		}
	
		private static int getUnderlyingType(int typeCookie)
		{
			// Example: 0x10000102 & 0xF = 2, the Long code, whatever flags the higher bits carry.
			return typeCookie & kUnderlyingTypeMask;
		}

        public static int getUnderlyingFrontendType(int typeCookie)
        {
            // Clears only bit 0x10000000 and keeps all other bits. Example: 0x10000101 becomes
            // 0x101.
            return typeCookie & (~kMetricTypeInfo_Frontend);
        }

        public static int switchFrontendType(int typeCookie)
        {
            // XOR flips the frontend bit, so calling this twice restores the input. Example: 0x101
            // becomes 0x10000101 and back again.
            return typeCookie ^ kMetricTypeInfo_Frontend;
        }

		private static int getStringSubType(int typeCookie)
		{
			// Keeps bits 0x100 to 0x80000. Callers use it only after isString has confirmed the
			// value type.
			return typeCookie & kStringInfoMask;
		}
		
		private static int getApplicationMetricType(int typeCookie)
		{
            // Keeps the top four bits, including the sign bit used by kMetricTypeInfo_Application.
            return typeCookie & kMetricTypeInfoMask;
		}
		
		public static bool isInteger(int typeCookie)
		{
			int ut = getUnderlyingType(typeCookie);
			// Example: 0x101 gives 1 and so returns true. 0x10F gives 0xF and so returns false.
			return (ut == kUnderlyingType_Integer);
		}
		
		public static bool isLong(int typeCookie)
		{
			int ut = getUnderlyingType(typeCookie);
			return (ut == kUnderlyingType_Long);
		}
		
		public static bool isFloat(int typeCookie)
		{
			int ut = getUnderlyingType(typeCookie);
			return (ut == kUnderlyingType_Float);
		}
		
		public static bool isTreatZeroCountAsHole(int typeCookie)
		{
			// This is a plain bit test with no value-type check. It is the one flag that
			// getNonTransientTypeCookie removes.
			return (typeCookie & kTreatZeroCountAsHole) == kTreatZeroCountAsHole;
		}
		
		public static bool isAdditiveAggregator(int typeCookie)
		{
			// Tests bit 0x80 on any value type, numeric or not.
			return (typeCookie & kDoAdditiveAggregation) == kDoAdditiveAggregation;
		}
		
		/// <summary> Get a type cookie masked of TRANSIENT (aggregation control)
		/// fields.
		///
		/// </summary>
		/// <param name="typeCookie">
		/// </param>
		/// <returns>
		/// </returns>
		public static int getNonTransientTypeCookie(int typeCookie)
		{
			// Example: 0x141 & ~0x40 = 0x101. A cookie without bit 0x40 comes back unchanged.
			return typeCookie & kTransientFieldsMask;
		}
		
		public static bool isDouble(int typeCookie)
		{
			int ut = getUnderlyingType(typeCookie);
			return (ut == kUnderlyingType_Double);
		}
		
		public static bool isString(int typeCookie)
		{
			int ut = getUnderlyingType(typeCookie);
			return (ut == kUnderlyingType_String);
		}
		
		public static bool isBoolean(int typeCookie)
		{
			int ut = getUnderlyingType(typeCookie);
			return (ut == kUnderlyingType_Boolean);
		}
		
		public static bool isTimestamp(int typeCookie)
		{
			// A String cookie with bit 0x800 set still returns false here, because the numeric
			// check comes first.
			return isNumeric(typeCookie) && (typeCookie & kNumericInfo_Timestamp) == kNumericInfo_Timestamp;
		}

		
		public static bool isConstant(int typeCookie)
		{
			return (typeCookie & kTypePropertyConstant) == kTypePropertyConstant;
		}
		
		public static bool isCounter(int typeCookie)
		{
			// Example: 0x101 (an Integer with bit 0x100) returns true, while 0x105 returns false,
			// because there that bit means SystemLog.
			return isNumeric(typeCookie) && (typeCookie & kNumericInfo_Counter) == kNumericInfo_Counter;
		}
		
		public static bool isMonotonicallyIncreasingCounter(int typeCookie)
		{
			// Example: 0x100102 is a Long counter with the monotonic bit, so it returns true.
			// 0x100002 returns false because it is not a counter.
			return isCounter(typeCookie) && (typeCookie & kCounterInfo_MonotonicallyIncreasing) == kCounterInfo_MonotonicallyIncreasing;
		}
		
		public static bool isFluctuatingCounter(int typeCookie)
		{
			// True for a counter without bit 0x100000. Example: 0x102 returns true.
			return isCounter(typeCookie) && !isMonotonicallyIncreasingCounter(typeCookie);
		}
		
		public static bool isTimeAggregatingByMin(int typeCookie)
		{
            // Tests bit 0x200000 without checking that the cookie is numeric or a counter.
            return (typeCookie & kCounterInfo_TimeAggregatingByMin) == kCounterInfo_TimeAggregatingByMin;
		}
		
		public static bool isRate(int typeCookie)
		{
			return isNumeric(typeCookie) && (typeCookie & kNumericInfo_Rate) == kNumericInfo_Rate;
		}
		
		public static bool isSaturation(int typeCookie)
		{
			return isNumeric(typeCookie) && (typeCookie & kNumericInfo_Saturation) == kNumericInfo_Saturation;
		}
		
		public static bool isDuration(int typeCookie)
		{
			return isNumeric(typeCookie) && (typeCookie & kNumericInfo_Duration) == kNumericInfo_Duration;
		}
		
		public static bool isPercentage(int typeCookie)
		{
			return isNumeric(typeCookie) && (typeCookie & kNumericInfo_Percentage) == kNumericInfo_Percentage;
		}
		
		public static bool isIntervalCounter(int typeCookie)
		{
			return isNumeric(typeCookie) && (typeCookie & kNumericInfo_IntervalCounter) == kNumericInfo_IntervalCounter;
		}
		
		public static bool isNumeric(int typeCookie)
		{
			int ut = getUnderlyingType(typeCookie);
			// Boolean (6), String (5), Unknown (0xF) and the unused codes 0 and 7 to 14 all count
			// as not numeric.
			return ut == kUnderlyingType_Integer || ut == kUnderlyingType_Long ||
			ut == kUnderlyingType_Float || ut == kUnderlyingType_Double;
		}
		
		public static bool isIndividualEvents(int typeCookie)
		{
			// Without this check, a numeric counter cookie such as 0x101 would read as a system
			// log entry, because both flags share bit 0x100.
			if (isString(typeCookie))
			{
				int st = getStringSubType(typeCookie);
				return (st & kStringInfo_IndividualEvents) == kStringInfo_IndividualEvents;
			}
			return false;
		}
		
		public static bool isCollating(int typeCookie)
		{
			if (isString(typeCookie))
			{
				int st = getStringSubType(typeCookie);
				return (st & kStringInfo_Collating) == kStringInfo_Collating;
			}
			return false;
		}

		public static bool isDoNotAggregate(int typeCookie)
		{
            // Tests bit 0x20 on any value type.
            return (typeCookie & kTypePropertyDoNotAggregate) == kTypePropertyDoNotAggregate;
		}
		
        public static bool isException(int typeCookie)
		{
			if (isString(typeCookie))
			{
				int st = getStringSubType(typeCookie);
				// True when either the throw bit 0x200 or the catch bit 0x400 is set.
				return ((st & kStringInfo_ThrowException) == kStringInfo_ThrowException
				        || (st & kStringInfo_CatchException) == kStringInfo_CatchException);
			}
			return false;
		}
		
		public static bool isThrowException(int typeCookie)
		{
			if (isString(typeCookie))
			{
				int st = getStringSubType(typeCookie);
				return (st & kStringInfo_ThrowException) == kStringInfo_ThrowException;
			}
			return false;
		}
		
		public static bool isCatchException(int typeCookie)
		{
			if (isString(typeCookie))
			{
				int st = getStringSubType(typeCookie);
				return (st & kStringInfo_CatchException) == kStringInfo_CatchException;
			}
			return false;
		}
		
		public static bool isSystemLog(int typeCookie)
		{
			if (isString(typeCookie))
			{
				int st = getStringSubType(typeCookie);
				return (st & kStringInfo_SystemLog) == kStringInfo_SystemLog;
			}
			return false;
		}
		
		public static bool isFrontend(int typeCookie)
		{
			// The category flags are independent, so a cookie can be frontend and backend at once.
			// Each test checks only its own bit.
			int at = getApplicationMetricType(typeCookie);
            return (at & kMetricTypeInfo_Frontend) == kMetricTypeInfo_Frontend;
		}
		
		public static bool isBackend(int typeCookie)
		{
			int at = getApplicationMetricType(typeCookie);
			return (at & kMetricTypeInfo_Backend) == kMetricTypeInfo_Backend;
		}
		
		public static bool isBusinessTransaction(int typeCookie)
		{
			int at = getApplicationMetricType(typeCookie);
			return (at & kMetricTypeInfo_BusinessTransactions) == kMetricTypeInfo_BusinessTransactions;
		}
		
		public static bool isApplication(int typeCookie)
		{
			int at = getApplicationMetricType(typeCookie);
			// Works even though the result is negative: 0x80000000 & 0x80000000 is again
			// int.MinValue, which equals the constant.
			return (at & kMetricTypeInfo_Application) == kMetricTypeInfo_Application;
		}

        public static bool isSameType(int existingType, int metricType)
        {
            bool isSame = false;
            if (existingType == metricType) 
            {
                isSame = true;
            }
            else if ((existingType & 0x0fffffff) == (metricType & 0x0fffffff))
            {
                isSame = true;
            }
            return isSame;
        }

		/// <summary> This operations returns only the types and not the properties.</summary>
        public static string getName(int typeCookie)
        {
            // Only the value-type code counts. Example: 0x10000102 gives "kUnderlyingType_Long",
            // 0xF gives "kType_unknown", and 0 or any code from 7 to 14 gives the default.
            int ut = getUnderlyingType(typeCookie);
            string name = "<unexpected type>";
            switch (ut)
            {
                case kUnderlyingType_Integer: name = "kUnderlyingType_Integer"; break;
                case kUnderlyingType_Long: name = "kUnderlyingType_Long"; break;
                case kUnderlyingType_Float: name = "kUnderlyingType_Float"; break;
                case kUnderlyingType_Double: name = "kUnderlyingType_Double"; break;
                case kUnderlyingType_String: name = "kUnderlyingType_String"; break;
                case kUnderlyingType_Boolean: name = "kUnderlyingType_Boolean"; break;
                case kUnderlyingType_Unknown: name = "kType_unknown"; break;
                default: break;
            }
            return name;
        }
		
		
        public static void write(int typeCookie, Object objectToInterpret, com.melsabex.dotnetglue.java.io.DataOutputStreamGlue outputStream)
		{
			// The object must be the box that matches the value-type code, and a plain String for
			// code 5. A mismatch raises an InvalidCastException, which is rethrown as an
			// IllegalTypeConversionException.
			int ut = getUnderlyingType(typeCookie);
			try
			{
				switch (ut)
				{
					
					case TypeInquisitor.kUnderlyingType_Integer: 
						outputStream.writeInt(((com.melsabex.dotnetglue.java.lang.IntegerGlue) objectToInterpret).intValue());
						break;
					
					case TypeInquisitor.kUnderlyingType_Long: 
						outputStream.writeLong(((com.melsabex.dotnetglue.java.lang.LongGlue) objectToInterpret).longValue());
						break;
					
					case TypeInquisitor.kUnderlyingType_Float: 
						outputStream.writeFloat(((com.melsabex.dotnetglue.java.lang.FloatGlue) objectToInterpret).floatValue());
						break;
					
					case TypeInquisitor.kUnderlyingType_Double: 
						outputStream.writeDouble(((com.melsabex.dotnetglue.java.lang.DoubleGlue) objectToInterpret).doubleValue());
						break;

					case TypeInquisitor.kUnderlyingType_Boolean: 
						outputStream.writeBoolean(((com.melsabex.dotnetglue.java.lang.BooleanGlue) objectToInterpret).booleanValue());
						break;
					
					case TypeInquisitor.kUnderlyingType_String: 
						outputStream.writeUTF((String) objectToInterpret);
						break;
					
					default: 
						// Covers 0xF and every unused code. This exception is not caught by the
						// handler below, so it reaches the caller unchanged.
						throw new IllegalTypeException("ESEType: Tried to write unknown type: " + typeCookie);
					
				}
			}
			catch (System.InvalidCastException e)
			{
				throw new IllegalTypeConversionException(e.Message);
			}
		}
		
		public static int numberCompare(int typeCookie, com.melsabex.dotnetglue.java.lang.NumberGlue objectToInterpret1, com.melsabex.dotnetglue.java.lang.NumberGlue objectToInterpret2)
		{
			// Returns -1, 0 or 1. Boolean, String and unknown codes reach the default branch and
			// throw.
			int returnVal = 0;
			int ut = getUnderlyingType(typeCookie);
			try
			{
				switch (ut)
				{
					case TypeInquisitor.kUnderlyingType_Integer: 
						{
							int int1 = objectToInterpret1.intValue();
							long int2 = objectToInterpret2.longValue();
							if (int1 < int2)
							{
								returnVal = - 1;
							}
							else if (int1 > int2)
							{
								returnVal = 1;
							}
							else
							{
								returnVal = 0;
							}
							break;
						}
					
					
					case TypeInquisitor.kUnderlyingType_Long: 
						{
							long long1 = objectToInterpret1.longValue();
							long long2 = objectToInterpret2.longValue();
							if (long1 < long2)
							{
								returnVal = - 1;
							}
							else if (long1 > long2)
							{
								returnVal = 1;
							}
							else
							{
								returnVal = 0;
							}

							break;
						}
					
					
					case TypeInquisitor.kUnderlyingType_Float: 
						{
							// If either value is NaN, both < and > are false, so the result is 0.
							float float1 = objectToInterpret1.floatValue();
							float float2 = objectToInterpret2.floatValue();
							if (float1 < float2)
							{
								returnVal = - 1;
							}
							else if (float1 > float2)
							{
								returnVal = 1;
							}
							else
							{
								returnVal = 0;
							}

							break;
						}

					case TypeInquisitor.kUnderlyingType_Double: 
						{
							double double1 = objectToInterpret1.doubleValue();
							double double2 = objectToInterpret2.doubleValue();
							if (double1 < double2)
							{
								returnVal = - 1;
							}
							else if (double1 > double2)
							{
								returnVal = 1;
							}
							else
							{
								returnVal = 0;
							}
							
							break;
						}
					
					default: 
						throw new IllegalTypeException("Bad ESEType: " + typeCookie);
					
				}
			}
			catch (System.InvalidCastException e)
			{
				throw new IllegalTypeConversionException(e.Message);
			}
			return returnVal;
		}
		
		public static Object parseFromString(int typeCookie, String sourceString)
		{
			// Returns before the value-type code is checked, so a null string gives null even for
			// an unknown code.
			if (sourceString == null)
			{
				return null;
			}
			Object objectToInterpret = null;
			int ut = getUnderlyingType(typeCookie);
			try
			{

				switch (ut)
				{
					
					case TypeInquisitor.kUnderlyingType_Integer: 
						objectToInterpret = com.melsabex.dotnetglue.java.lang.IntegerGlue.valueOf(sourceString);
						break;
					
					case TypeInquisitor.kUnderlyingType_Long: 
						objectToInterpret = com.melsabex.dotnetglue.java.lang.LongGlue.valueOf(sourceString);
						break;
					
					case TypeInquisitor.kUnderlyingType_Float: 
						objectToInterpret = com.melsabex.dotnetglue.java.lang.FloatGlue.valueOf(sourceString);
						break;
					
					case TypeInquisitor.kUnderlyingType_Double: 
						objectToInterpret = com.melsabex.dotnetglue.java.lang.DoubleGlue.valueOf(sourceString);
						break;
					
					case TypeInquisitor.kUnderlyingType_Boolean: 
						objectToInterpret = com.melsabex.dotnetglue.java.lang.BooleanGlue.valueOf(sourceString);
						break;

					case TypeInquisitor.kUnderlyingType_String: 
						// A String type returns the input itself, without parsing it.
						objectToInterpret = sourceString;
						break;
					
					default: 
						throw new IllegalTypeException("ESEType: Tried to write unknown type: " + typeCookie);
					
				}
			}
			catch (System.InvalidCastException e)
			{
				throw new IllegalTypeConversionException(e.Message);
			}
			return objectToInterpret;
		}
		
		public static String convertToString(int typeCookie, Object value_Renamed)
		{
			if (value_Renamed == null)
			{
				return null;
			}
			// All six known codes share the same branch. Any other code throws
			// IllegalTypeException, even when value_Renamed has a usable ToString.
			String stringToReturn = null;
			int ut = getUnderlyingType(typeCookie);
			try
			{
				switch (ut)
				{
					case TypeInquisitor.kUnderlyingType_Integer:
					case TypeInquisitor.kUnderlyingType_Long:
					case TypeInquisitor.kUnderlyingType_Float:
					case TypeInquisitor.kUnderlyingType_Double:
					case TypeInquisitor.kUnderlyingType_Boolean:
					case TypeInquisitor.kUnderlyingType_String:
						stringToReturn = value_Renamed.ToString();
						break;
					
					default: 
						throw new IllegalTypeException("ESEType: Tried to convertToString unknown type: " + typeCookie);
					
				}
			}
			catch (System.InvalidCastException e)
			{
				throw new IllegalTypeConversionException(e.Message);
			}
			return stringToReturn;
		}
		
		/// <param name="type">    the type as LOWERCASE string, e.g. "integer".
		/// </param>
		/// <returns> the pseudo-type matching the string; an unknown string
		/// raises a <code>TypeException</code>.
		/// </returns>
		public static int getValueFromString(String type)
		{
			// The match is an exact, case-sensitive Equals on the constant, so a null type matches
			// nothing and ends at the TypeException. Each name yields one part of a cookie, such
			// as a value-type code or a single flag, not a full cookie.
			if (com.melsabex.introscope.spec.server.xml.KMetricTypeDTDConstants_Fields.kUnderlyingIntegerType.Equals(type))
			{
				return kUnderlyingType_Integer;
			}
			else if (com.melsabex.introscope.spec.server.xml.KMetricTypeDTDConstants_Fields.kUnderlyingLongType.Equals(type))
			{
				return kUnderlyingType_Long;
			}
			else if (com.melsabex.introscope.spec.server.xml.KMetricTypeDTDConstants_Fields.kUnderlyingStringType.Equals(type))
			{
				return kUnderlyingType_String;
			}
			else if (com.melsabex.introscope.spec.server.xml.KMetricTypeDTDConstants_Fields.kCounterElement.Equals(type))
			{
				return kNumericInfo_Counter;
			}
			else if (com.melsabex.introscope.spec.server.xml.KMetricTypeDTDConstants_Fields.kFluctuatingCounterElement.Equals(type))
			{
				// Returns 0, so the result cannot be told apart from the one for
				// kConstantPropertyChangingValue.
				return kCounterInfo_Fluctuating;
			}
			else if (com.melsabex.introscope.spec.server.xml.KMetricTypeDTDConstants_Fields.kMonotonicallyIncreasingCounterElement.Equals(type))
			{
				return kCounterInfo_MonotonicallyIncreasing;
			}
			else if (com.melsabex.introscope.spec.server.xml.KMetricTypeDTDConstants_Fields.kRateElement.Equals(type))
			{
				return kNumericInfo_Rate;
			}
			else if (com.melsabex.introscope.spec.server.xml.KMetricTypeDTDConstants_Fields.kSaturationElement.Equals(type))
			{
				return kNumericInfo_Saturation;
			}
			else if (com.melsabex.introscope.spec.server.xml.KMetricTypeDTDConstants_Fields.kDurationElement.Equals(type))
			{
				return kNumericInfo_Duration;
			}
			else if (com.melsabex.introscope.spec.server.xml.KMetricTypeDTDConstants_Fields.kTimestampElement.Equals(type))
			{
				return kNumericInfo_Timestamp;
			}
			else if (com.melsabex.introscope.spec.server.xml.KMetricTypeDTDConstants_Fields.kPercentageElement.Equals(type))
			{
				return kNumericInfo_Percentage;
			}
			else if (com.melsabex.introscope.spec.server.xml.KMetricTypeDTDConstants_Fields.kIntervalCounterElement.Equals(type))
			{
				return kNumericInfo_IntervalCounter;
			}
			else if (com.melsabex.introscope.spec.server.xml.KMetricTypeDTDConstants_Fields.kCollatingElement.Equals(type))
			{
				return kStringInfo_Collating;
			}
			else if (com.melsabex.introscope.spec.server.xml.KMetricTypeDTDConstants_Fields.kCollatingSystemLogElement.Equals(type))
			{
				return kStringInfo_SystemLog;
			}
			else if (com.melsabex.introscope.spec.server.xml.KMetricTypeDTDConstants_Fields.kIndividualEventsElement.Equals(type))
			{
				return kStringInfo_IndividualEvents;
			}
			else if (com.melsabex.introscope.spec.server.xml.KMetricTypeDTDConstants_Fields.kThrowExceptionIndividualEventsElement.Equals(type))
			{
				return kStringInfo_ThrowException;
			}
			else if (com.melsabex.introscope.spec.server.xml.KMetricTypeDTDConstants_Fields.kCatchExceptionIndividualEventsElement.Equals(type))
			{
				return kStringInfo_CatchException;
			}
			else if (com.melsabex.introscope.spec.server.xml.KMetricTypeDTDConstants_Fields.kConstantPropertyConstantValue.Equals(type))
			{
				return kTypePropertyConstant;
			}
			else if (com.melsabex.introscope.spec.server.xml.KMetricTypeDTDConstants_Fields.kConstantPropertyChangingValue.Equals(type))
			{
				// 0 here too, because a changing type is the absence of kTypePropertyConstant.
				return kTypePropertyChanging;
			}
			else if (com.melsabex.introscope.spec.server.xml.KMetricTypeDTDConstants_Fields.kConstantPropertyAggregationValue.Equals(type))
			{
				// then use COUNTER aggregation
				return kDoAdditiveAggregation;
			}
			else if (com.melsabex.introscope.spec.server.xml.KMetricTypeDTDConstants_Fields.kConstantPropertyZeroCountAsHoleValue.Equals(type))
			{
				return kTreatZeroCountAsHole;
			}
			else if (com.melsabex.introscope.spec.server.xml.KMetricTypeDTDConstants_Fields.kPropertyDoNotAggregateValue.Equals(type))
			{
				// keep for backward capatibility
				return kTypePropertyDoNotAggregate;
			}
			else
			{
				// The localizable message carries the key "Unknown_Type_Identifier" along with the
				// string that did not match.
				throw new TypeException(new com.melsabex.util.text.FormattedLocalizableMessage("Unknown_Type_Identifier", type));
			}
		}
	}
}
