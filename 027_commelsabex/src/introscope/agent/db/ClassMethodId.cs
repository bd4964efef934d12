/*
 * Holds a class id, a method id and a class skip status for one class, each starting at -1 until
 * set. The constructor sets only the class id, and hasNoClass and hasNoMethod treat any negative
 * id as unset.
 */
namespace com.melsabex.introscope.agent.db
{
	public class ClassMethodId
	{

		private int classId = - 1;
		private int methodId = - 1;
		private int classSkipStatus = - 1;

		public ClassMethodId(int id)
		{
			setClassId(id);
		}

		internal virtual void setClassId(int classId)
		{
			this.classId = classId;
		}

		internal virtual int getClassId()
		{
			return classId;
		}

		internal virtual void setMethodId(int methodId)
		{
			this.methodId = methodId;
		}

		internal virtual int getMethodId()
		{
			return methodId;
		}

		internal virtual void setClassSkipStatus(int classSkipStatus)
		{
			this.classSkipStatus = classSkipStatus;
		}

		internal virtual int getClassSkipStatus()
		{
			return classSkipStatus;
		}

		public virtual bool hasNoMethod()
		{
			return getMethodId() <0;
		}

		public virtual bool hasNoClass()
		{
			return getClassId() <0;
		}

	}
}
