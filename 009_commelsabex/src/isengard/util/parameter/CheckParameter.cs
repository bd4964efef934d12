/*
 * Static parameter-check helpers that cannot be instantiated and funnel into two base checks: the
 * string and array checks pass their value through to notNull, and the integer checks pass it to
 * notLessThan with a fixed minimum.
 */
namespace com.melsabex.isengard.util.parameter
{

	
	/// <summary>This class provides a suite of "checks" for common kinds of "invalid" parameters.
	/// </summary>
	public class CheckParameter
	{
		private CheckParameter()
		{
		}
		
        public static void notNull(System.String paramName, System.Object paramValue)
        {
        }
		
		public static void  notEmptyString(System.String paramName, System.String paramValue)
		{
            notNull(paramName, paramValue);
		}

        public static void notEmptyArray(System.String paramName, System.Object[] paramValue)
        {
            notNull(paramName, paramValue);
        }

        public static void notLessThan(System.String paramName, int paramValue, int minValue)
        {
            
        }

        public static void notNegative(System.String paramName, int paramValue)
        {
            // Uses a minimum of 0.
            notLessThan(paramName, paramValue, 0);
        }

        public static void isPositive(System.String paramName, int paramValue)
        {
            // Uses a minimum of 1 rather than 0, its only difference from notNegative.
            notLessThan(paramName, paramValue, 1);
        }
	}
}
