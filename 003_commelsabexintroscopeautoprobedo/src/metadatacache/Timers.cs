/*
 * Holds process-wide FineGrainElapsedTimer instances for phases of the AutoProbe bridge, plus one
 * aggregate timer built from four of them.
 */
using com.melsabex.debug;
using com.melsabex.dotnetglue.java.io;

namespace com.melsabex.introscope.autoprobe.dotnet.metadatacache {

    internal class Timers {
        public static readonly FineGrainElapsedTimer sAutoProbeBridgeFirsttime = new FineGrainElapsedTimer ("AutoProbeBridge first time");
        public static readonly FineGrainElapsedTimer sAutoProbeBridgePreflight = new FineGrainElapsedTimer ("AutoProbeBridge preflight");
        public static readonly FineGrainElapsedTimer sAutoProbeBridgeWork = new FineGrainElapsedTimer ("AutoProbeBridge work");
        public static readonly FineGrainElapsedTimer sAutoProbeBridgePostflight = new FineGrainElapsedTimer ("AutoProbeBridge postflight");
        public static readonly FineGrainElapsedTimer sAutoProbeBridgePreflightPartOne = new FineGrainElapsedTimer ("AutoProbeBridge preflight 1");
        public static readonly FineGrainElapsedTimer sAutoProbeBridgePreflightPartTwo = new FineGrainElapsedTimer ("AutoProbeBridge preflight 2");
        /// <summary>
        /// Static fields initialize in textual order, so the four timers listed here must stay
        /// declared above this line, or the array would hold nulls. The two preflight part timers
        /// are not in the array.
        /// </summary>
        public static readonly FineGrainElapsedTimer sAllOfAutoProbe = new FineGrainElapsedTimer ("all of AutoProbe", new FineGrainElapsedTimer[] { sAutoProbeBridgeFirsttime, sAutoProbeBridgePreflight, sAutoProbeBridgeWork, sAutoProbeBridgePostflight });

        public static void logAllTimers (EmergencyLog log) {
        }
    }
}
