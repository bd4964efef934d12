/*
 * Holds one incident's id, dates, name, cause, defect details, severity, transaction id, status,
 * defect count and assignee as plain fields with getters and setters. Unlike the other beans here,
 * it implements no glue serialization interface and has no equality or validation logic.
 */
using System;

namespace com.melsabex.apm.spec.tess.beans.bizevents
{

	public class Incident
	{

		private long id;

		/// <summary>
		/// Date fields hold DateTime.MinValue until set, since DateTime is a value type and can't
		/// hold null.
		/// </summary>
		private DateTime startDate;

		private DateTime triggerDate;

		private DateTime lastModified;

		private DateTime closeDate;

		private string name;

		private string cause;

		/// <summary>
		/// The defect type is a short and the defect name a string; they are set separately, and
		/// nothing keeps them in step.
		/// </summary>
		private short defectType;

		private string defectName;

		private string severity;

		/// <summary>
		/// Held as a plain long, with nothing here tying it to a BusinessTransaction object.
		/// </summary>
		private long transactionId;

		private int status;

		private long numberOfDefects;

		private string assignee;

		public virtual void setId(long id)
		{
			this.id = id;
		}

		public virtual long getId()
		{
			return id;
		}


		public virtual void setStartDate(ref DateTime startDate)
		{
			// The ref parameter is only read; its value is copied into the field, so later changes
			// to the caller's variable don't show here.
			this.startDate = startDate;
		}

		public virtual DateTime getStartDate()
		{
			return startDate;
		}

		public virtual void setTriggerDate(ref DateTime triggerDate)
		{
			this.triggerDate = triggerDate;
		}

		public virtual DateTime getTriggerDate()
		{
			return triggerDate;
		}

		public virtual void setLastModified(ref DateTime lastModified)
		{
			this.lastModified = lastModified;
		}

		public virtual DateTime getLastModified()
		{
			return lastModified;
		}

		public virtual void setCloseDate(ref DateTime closeDate)
		{
			this.closeDate = closeDate;
		}

		public virtual DateTime getCloseDate()
		{
			return closeDate;
		}

		public virtual void setName(string name)
		{
			this.name = name;
		}

		public virtual string getName()
		{
			return name;
		}

		public virtual void setCause(string cause)
		{
			this.cause = cause;
		}

		public virtual string getCause()
		{
			return cause;
		}

		public virtual void setDefectType(short defectType)
		{
			this.defectType = defectType;
		}

		public virtual short getDefectType()
		{
			return defectType;
		}

		public virtual void setDefectName(string defectName)
		{
			this.defectName = defectName;
		}

		public virtual string getDefectName()
		{
			return defectName;
		}

		public virtual void setSeverity(string severity)
		{
			this.severity = severity;
		}

		public virtual string getSeverity()
		{
			return severity;
		}

		public virtual void setTransactionId(long transactionId)
		{
			this.transactionId = transactionId;
		}

		public virtual long getTransactionId()
		{
			return transactionId;
		}

		public virtual void setStatus(int status)
		{
			this.status = status;
		}

		public virtual int getStatus()
		{
			return status;
		}

		public virtual void setNumberOfDefects(long numberOfDefects)
		{
			this.numberOfDefects = numberOfDefects;
		}

		public virtual long getNumberOfDefects()
		{
			return numberOfDefects;
		}

		public virtual void setAssignee(string assignee)
		{
			this.assignee = assignee;
		}

		public virtual string getAssignee()
		{
			return assignee;
		}
	}
}
