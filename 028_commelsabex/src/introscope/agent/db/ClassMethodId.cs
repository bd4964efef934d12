/*
 * Holds a class id, a method id and a class skip status, each starting at -1 until set. The
 * constructor records only the class id, and the two checks treat any negative id as absent.
 */
namespace com.melsabex.introscope.agent.db
{

    public class ClassMethodId
    {
        private int classId = -1;
        private int methodId = -1;
        /// <summary>
        /// Starts at -1 and is changed only through setClassSkipStatus; neither check in this class
        /// reads it.
        /// </summary>
        private int classSkipStatus = -1;

        public ClassMethodId(int id)
        {
            setClassId(id);
        }


        virtual internal void setClassId(int classId)
        {
            this.classId = classId;
        }


        virtual internal int getClassId()
        {
            return classId;
        }


        virtual internal void setMethodId(int methodId)
        {
            this.methodId = methodId;
        }


        virtual internal int getMethodId()
        {
            return methodId;
        }


        virtual internal void setClassSkipStatus(int classSkipStatus)
        {
            this.classSkipStatus = classSkipStatus;
        }


        virtual internal int getClassSkipStatus()
        {
            return classSkipStatus;
        }


        public virtual bool hasNoMethod()
        {
            return getMethodId() < 0;
        }


        public virtual bool hasNoClass()
        {
            return getClassId() < 0;
        }
    }
}
