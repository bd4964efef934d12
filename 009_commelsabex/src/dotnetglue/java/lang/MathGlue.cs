/*
 * random creates one shared RandomGlue on first use and draws from it while holding a lock on the
 * MathGlue type. Concurrent callers therefore never create two generators, and their nextDouble
 * calls through random never overlap.
 */
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.dotnetglue.java.lang
{
    public class MathGlue
    {
        private static RandomGlue sRandomGenerator;

        private MathGlue()
        {
        }

        public static double random()
        {
            lock (typeof(MathGlue))
            {
                if (sRandomGenerator == null)
                {
                    sRandomGenerator = new RandomGlue();
                }

                return sRandomGenerator.nextDouble();
            }
        }
    }
}
