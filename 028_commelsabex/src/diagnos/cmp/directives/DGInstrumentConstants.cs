/*
 * Numeric codes plus two parallel arrays of entry-point names and JVM-style method descriptors for
 * exception-tracing instrumentation.
 */
using System;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.isengard.messageprimitives;
using com.melsabex.isengard;
using com.melsabex.introscope.agent;
using com.melsabex.isengard.postoffice;


namespace com.melsabex.diagnos.cmp.directives
{
	public abstract class DGInstrumentConstants
	{
		public const int ins_throwException = 0x00000000;
		public const int ins_catchException = 0x00000001;
		public const int ins_agentInitialization = 0x00000002;

        /// <summary>
        /// Names and signatures pair by position; both descriptors take a Throwable and two Strings
        /// and return void. Only two entries exist, none for the third code.
        /// </summary>
        public static readonly String[] ins_methodNames = {"ProbeBuilderEntryPoint_traceThrownException", "ProbeBuilderEntryPoint_traceCaughtException"};
        public static readonly String[] ins_methodSignatures = { "(Ljava/lang/Throwable;Ljava/lang/String;Ljava/lang/String;)V", "(Ljava/lang/Throwable;Ljava/lang/String;Ljava/lang/String;)V" };	
	}
}
