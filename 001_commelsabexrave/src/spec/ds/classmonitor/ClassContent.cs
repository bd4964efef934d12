using System;
using com.melsabex.util.persistence.perst;

namespace com.melsabex.rave.spec.ds.classmonitor
{
	using HashCodeUtils = com.melsabex.rave.utils.HashCodeUtils;
	using Externalizable = com.melsabex.dotnetglue.java.io.ExternalizableGlue;
	using ObjectInput = com.melsabex.dotnetglue.java.io.ObjectInputGlue;
	using ObjectOutput = com.melsabex.dotnetglue.java.io.ObjectOutputGlue;
	using IContent = com.melsabex.rave.spec.IContent;
	using IContentChange = com.melsabex.rave.spec.IContentChange;
	using IContentMetadataItem = com.melsabex.rave.spec.IContentMetadataItem;
	using IContentSummary = com.melsabex.rave.spec.IContentSummary;
	using IContentValue = com.melsabex.rave.spec.IContentValue;
	using IDataSourceInstance = com.melsabex.rave.spec.IDataSourceInstance;
	using InvalidContent = com.melsabex.rave.spec.InvalidContent;
	
	/// <summary> ClassContent is the design-spec of the content for our SWAT App is data consisting
	/// of one java class (or interface)
	/// 
	/// </summary>
    public class ClassContent : IContent, IAutoPersist, Externalizable
	{
		private const long serialVersionUID = 1L;
		
		// Rest of the fields are Perst objects, with associated classes ClassContentSummary and ClassContentValue classes
		
		private ClassContentSummary summary;
		
		/// <summary>
		/// May be null when the constructor that takes no value is used; getResourceValue then
		/// returns null.
		/// </summary>
		private ClassContentValue value_Renamed;
		
		/// <summary>This is called by the externalization software. </summary>
		public ClassContent()
		{
		}
		
		/// <summary> Java Content Item with a DataSourceInstance.</summary>
		public ClassContent(System.String className, long size, sbyte[] digest, IDataSourceInstance dsInstance)
		{
			// Name, size, digest and data source all live in the summary, which holds the identity
			// of the content.
			summary = new ClassContentSummary(className, size, digest, dsInstance);
		}
		
		/// <summary> Java Content Item. Takes also a value and a DataSourceInstance.</summary>
		public ClassContent(System.String className, ClassContentValue value_Renamed, long size, sbyte[] digest, IDataSourceInstance dsInstance):this(className, size, digest, dsInstance)
		{
			this.value_Renamed = value_Renamed;
		}
		
		/// <summary> DOTNET Content Item with a DataSourceInstance.</summary>
		public ClassContent(System.String assemblyPath, System.String version, System.String className, long size, sbyte[] digest, IDataSourceInstance dsInstance)
		{
			// .NET content uses a summary subclass that also carries the assembly path and
			// version.
			summary = new DotnetClassContentSummary(assemblyPath, version, className, size, digest, dsInstance);
		}
		
		/// <summary> Dotnet Content Item with a DataSourceInstance.</summary>
		public ClassContent(System.String assemblyPath, System.String version, System.String className, ClassContentValue value_Renamed, long size, sbyte[] digest, IDataSourceInstance dsInstance):this(assemblyPath, version, className, size, digest, dsInstance)
		{
			this.value_Renamed = value_Renamed;
		}
		
		// From IContent
		public virtual System.String getResourceName()
		{
			return summary.getResourceName();
		}
		
		// From IContent
		public virtual System.String getResourceOwner()
		{
			return summary.getResourceOwner();
		}
		
		// From IContent
		public virtual bool hasMetadata()
		{
			return summary.hasMetadata();
		}
		
		// From IContent
		public virtual IContentMetadataItem[] getMetadata()
		{
			return summary.getMetadata();
		}
		
		// From IContent
		public virtual IDataSourceInstance getDataSourceInstance()
		{
			return summary.getDataSourceInstance();
		}
		
		// From IContent
		public virtual IContentValue getResourceValue()
		{
			return value_Renamed;
		}
		
		public virtual System.String getAssemblyPath()
		{
			return summary.getAssemblyPath();
		}
		
		public virtual System.String getAssemblyVersion()
		{
			return summary.getAssemblyVersion();
		}
		
		// From IContent
		public virtual IContentSummary getContentSummary()
		{
			return summary;
		}
		
		// From IContent
		public virtual IContentChange getChange(long changeDetectionTime, IContent priorContent)
		{
			// A null prior content throws while its type is read for the message.
			if (!(priorContent is ClassContent))
				throw new InvalidContent("Not same type content! This: " + typeof(ClassContent).FullName + "; prior content: " + priorContent.GetType().FullName);
			
			ClassContent prior = (ClassContent) priorContent;
			// The argument order differs from PropertyContentChange: here this content comes
			// first, then the prior one, then the time.
			return new ClassContentChange(this, prior, changeDetectionTime);
		}
		
		// From java.io.Externalizable
		public virtual void  writeExternal(ObjectOutput out_Renamed)
		{
			// The summary is written first and the value second; readExternal must read them in
			// that same order.
			out_Renamed.writeObject(summary);
			out_Renamed.writeObject(value_Renamed);
		}
		
		// From java.io.Externalizable
		public virtual void  readExternal(ObjectInput in_Renamed)
		{
			summary = (ClassContentSummary) in_Renamed.readObject();
			value_Renamed = (ClassContentValue) in_Renamed.readObject();
		}
		
		/// <summary>
		/// Identity comes only from the summary; two contents with different values but equal
		/// summaries count as equal.
		/// </summary>
		public override int GetHashCode()
		{
			return summary.GetHashCode();
		}
		
		public override bool Equals(System.Object other)
		{
			// A content is equal to itself
			if (this == other)
				return true;
			if (other is ClassContent)
			{
				ClassContent otherClassContent = (ClassContent) other;
				return summary.Equals(otherClassContent.summary);
			}
			return false;
		}
	}
}
