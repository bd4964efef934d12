/*
 * Mutable record for one custom trace, filled through setters and read by the directive collection
 * and the directive constructors. The six string fields plus the calling class and method share
 * one eight-slot array, each setter writing a fixed slot and each getter reading it back, while
 * line number, flags and directive type sit in their own fields.
 */
using System;
using com.melsabex.diagnos.cmp.directives;

namespace com.melsabex.introscope.agent.mem.directives
{
    /// <summary>
    /// Data structure to store a CustomTrace
    /// </summary>
    public class MemCachedDirectiveInfo
    {
        /// <summary>
        /// Defaults to 0 until setLineNumber is called; copied into the directive as its reported
        /// line.
        /// </summary>
        private int lineNumber;
        /// <summary>
        /// Read by the collection when only permanent records are wanted, and copied into each
        /// tracer directive.
        /// </summary>
        private bool fIsPermanent;
        /// <summary>
        /// Copied into the tracer builder beside the permanent flag; both default to false.
        /// </summary>
        private bool fIsTemporary;
        private bool fIsActive;
        private bool fIsStaticActive;
        /// <summary>
        /// Defaults to 0; the collection compares it with the implementation type constants to
        /// choose which directive to build and which records to skip.
        /// </summary>
        private int fDirectiveType;
        /// <summary>
        /// Set to true by the collection for inherit-type records, which makes the directive match
        /// subtypes too.
        /// </summary>
        private bool fIsInterface;
        /// <summary>
        /// Slots: 0 class, 1 method, 2 resource, 3 tracer type, 4 group, 5 label, 6 calling class,
        /// 7 calling method; any slot not set reads as null.
        /// </summary>
        private String[] bufferValues = new String[8];

        public MemCachedDirectiveInfo()
        {
        }

        public virtual void setLineNumber(int line)
        {
            this.lineNumber = line;
        }

        public virtual void setClassName(String string_Renamed)
        {
            this.bufferValues[0] = string_Renamed;
        }

        public virtual void setMethodName(String string_Renamed)
        {
            this.bufferValues[1] = string_Renamed;
        }

        public virtual void setResourceName(String string_Renamed)
        {
            this.bufferValues[2] = string_Renamed;
        }

        public virtual void setTracerType(String string_Renamed)
        {
            this.bufferValues[3] = string_Renamed;
        }

        public virtual void setGroupName(String string_Renamed)
        {
            this.bufferValues[4] = string_Renamed;
        }

        public virtual void setLabel(String string_Renamed)
        {
            this.bufferValues[5] = string_Renamed;
        }


        public virtual int getLineNumber()
        {
            return this.lineNumber;
        }

        public virtual String getClassName()
        {
            return this.bufferValues[0];
        }

        public virtual String getMethodName()
        {
            return this.bufferValues[1];
        }

        public virtual String getResourceName()
        {
            return this.bufferValues[2];
        }

        public virtual String getTracerType()
        {
            return this.bufferValues[3];
        }

        public virtual String getGroupName()
        {
            return this.bufferValues[4];
        }

        public virtual String getLabel()
        {
            return this.bufferValues[5];
        }

        public virtual bool isPermanent()
        {
            return this.fIsPermanent;
        }

        public virtual void setPermanent(bool permanent)
        {
            this.fIsPermanent = permanent;
        }

        public virtual bool isTemporary()
        {
            return this.fIsTemporary;
        }

        public virtual void setTemporary(bool value)
        {
            this.fIsTemporary = value;
        }


        public virtual void setDirectiveType(int directiveType)
        {
            this.fDirectiveType = directiveType;
        }

        public virtual int getDirectiveType()
        {
            return this.fDirectiveType;
        }

        public virtual void setActive(bool isActive)
        {
            this.fIsActive = isActive;
        }

        public virtual bool isActive()
        {
            return this.fIsActive;
        }

        public virtual void setStaticActive(bool isStaticActive)
        {
            this.fIsStaticActive = isStaticActive;
        }

        public virtual bool isStaticActive()
        {
            return fIsStaticActive;
        }

        /// <summary>
        /// Also called by the collection during construction, so this flag can change on a record
        /// after it is handed over.
        /// </summary>
        public virtual void setInterface(bool isInterface)
        {
            this.fIsInterface = isInterface;
        }

        public virtual bool isInterface()
        {
            return fIsInterface;
        }


        public virtual String getCallingClassName()
        {
            return this.bufferValues[6];
        }

        public virtual String getCallingMethodName()
        {
            return this.bufferValues[7];
        }

        public virtual void setCallingClassName(String string_Renamed)
        {
            this.bufferValues[6] = string_Renamed;
        }

        public virtual void setCallingMethodName(String string_Renamed)
        {
            this.bufferValues[7] = string_Renamed;
        }
    }
}
