using System;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.diagnos.cmp.classfile;

namespace com.melsabex.diagnos.cmp
{
    /// <summary>
    ///  This exception reports an error during the enhancement of a
    // file. It gives options for the next step to be taken.
    public class DGCompilationFailedException : DGClassException
    {
        // SERIAL VERSION UID
        new private const long serialVersionUID = -1015919444436321622L;

        // OPTION CONSTANTS
        public const int UNKNOWN = 0;
        /// <summary>
        /// These option codes are the only values setOption accepts. localOptionString and
        /// localizableOptionStringKey must map each of them, or the message falls back to the
        /// unknown text.
        /// </summary>
        public const int COPY = 10;
        public const int SKIP = 11;
        public const int STOP = 12;

        // CONSTANTS
        private const String kCompilationFailedMessagePrefix = "Compilation failed.  ";
        private const String kCopyOptionString = "Copying failed element.";
        private const String kSkipOptionString = "Skipping failed element.";
        private const String kStopOptionString = "Stopping compilation.";
        private const String kUnknownOptionString = "";

        // INSTANCE FIELDS
        private int fOption;

        /// <summary>
        /// The plain message and the localizable message are built from the same option, so both
        /// describe the same next step. An option outside the four constants yields the unknown
        /// text and key, and getOption then returns UNKNOWN.
        /// </summary>
        public DGCompilationFailedException(int option)
            : base(kCompilationFailedMessagePrefix + localOptionString(option),
                   new FormattedLocalizableMessage("Diagnos_Exception_Compilation_Failed", localizableOptionStringKey(option), true))
        {
            setOption(option);
        }

        /// <summary>
        /// This is static because it runs inside the base constructor call, before this instance's
        /// fields exist.
        /// </summary>
        private static String localOptionString(int option)
        {
            switch (option)
            {
                case COPY:
                    return kCopyOptionString;
                case SKIP:
                    return kSkipOptionString;
                case STOP:
                    return kStopOptionString;
                default:
                    return kUnknownOptionString;
            }
        }

        /// <summary>
        /// Keep this switch in step with localOptionString, so the localized text matches the plain
        /// message.
        /// </summary>
        private static String localizableOptionStringKey(int option)
        {
            switch (option)
            {
                case COPY:
                    return "Diagnos_Exception_Compilation_Failed_Copy_Option";
                case SKIP:
                    return "Diagnos_Exception_Compilation_Failed_Skip_Option";
                case STOP:
                    return "Diagnos_Exception_Compilation_Failed_Stop_Option";
                default:
                    return "Diagnos_Exception_Compilation_Failed_Unknown_Option";
            }
        }

        /// <summary>
        /// Sets the selected option.
        /// </summary>
        /// <param name="option"> The selected option. </param>
        /// <seealso cref= #setOption(int) setOption(int) </seealso>
        /// <seealso cref= #getOption() getOption() </seealso>
        /// <seealso cref= #COPY COPY </seealso>
        /// <seealso cref= #SKIP SKIP </seealso>
        /// <seealso cref= #STOP STOP </seealso>
        public virtual void setOption(int option)
        {
            // Values other than the four constants are ignored and the previous option stays. A
            // new exception given such a value keeps the field default of zero, which is UNKNOWN.
            switch (option)
            {
                case UNKNOWN:
                case COPY:
                case SKIP:
                case STOP:
                    fOption = option;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Gets the selected option.
        /// </summary>
        /// <returns> The selected option. </returns>
        /// <seealso cref= #setOption(int) setOption(int) </seealso>
        /// <seealso cref= #getOption() getOption() </seealso>
        /// <seealso cref= #COPY COPY </seealso>
        /// <seealso cref= #SKIP SKIP </seealso>
        /// <seealso cref= #STOP STOP </seealso>
        public virtual int getOption()
        {
            return fOption;
        }
    }
}
