/*
 * Describes one bean instance by class name, instance name, container name, post office name and
 * opaque instance data, and can create the bean it describes. Names pass through not-null checking
 * setters, and the post office name starts as "main". Only those five values travel through
 * writeExternal and readExternal; the resolved Type and any live bean stay out of serialization,
 * so a deserialized descriptor loads its class again by name in createBean. The
 * getInitialBeanDescriptor overloads build the instance name either as the class full name or as
 * that name plus a slash and a relative part.
 */
namespace com.melsabex.isengard.container.beans
{
	using ICatalogService_Fields = com.melsabex.isengard.catalog.server.ICatalogService_Fields;
	using CheckParameter = com.melsabex.isengard.util.parameter.CheckParameter;
	using ClassLoaderGlue = com.melsabex.dotnetglue.java.lang.ClassLoaderGlue;
	using ClassGlue = com.melsabex.dotnetglue.java.lang.ClassGlue;
	using ObjectInputGlue = com.melsabex.dotnetglue.java.io.ObjectInputGlue;
	using ObjectOutputGlue = com.melsabex.dotnetglue.java.io.ObjectOutputGlue;
	using ExternalizableGlue = com.melsabex.dotnetglue.java.io.ExternalizableGlue;
	using SerializableGlue = com.melsabex.dotnetglue.java.io.SerializableGlue;
	using Assertion = com.melsabex.wilyassert.Assertion;

	public class IsengardBeanDescriptor : ExternalizableGlue, SerializableGlue
	{
		private const long serialVersionUID = 4550248712957364951L;
		/// <summary>
		/// Shared zero-length array used as the default message service list, so getMessageServices
		/// returns an empty array rather than null when none were set.
		/// </summary>
		private static readonly MessageServiceRegistration[] kEmptyMessageServiceRegistrationArray = new MessageServiceRegistration[0];

		/// <summary>
		/// With this constructor the names stay null until readExternal supplies them, and the bean
		/// type stays null until createBean resolves it.
		/// </summary>
		public IsengardBeanDescriptor()
		{
			InitBlock();
		}

		public IsengardBeanDescriptor(string containerName, System.Type beanClass) : this(containerName, beanClass.FullName, beanClass)
		{
		}

		public IsengardBeanDescriptor(string containerName, string instanceName, System.Type beanClass)
		{
			InitBlock();
			fBeanClass = beanClass;
			setContainerName(containerName);
			setInstanceName(instanceName);
			setBeanClassName(beanClass.FullName);
		}

		/// <summary>
		/// Wraps an already created bean: it goes into the controller container under its own class
		/// name, and createBean hands back this same object instead of making a new one.
		/// </summary>
		public IsengardBeanDescriptor(AIsengardBean localBean)
		{
			InitBlock();
			fInstance = localBean;
			fBeanClass = localBean.GetType();
			setContainerName(ICatalogService_Fields.kControllerContainerName);
			setInstanceName(fBeanClass.FullName);
			setBeanClassName(fBeanClass.FullName);
		}

		private void InitBlock()
		{
			fPostOfficeName = "main";
		}

		public virtual AIsengardBean getInstance()
		{
			return fInstance;
		}

		public virtual System.Type getBeanClass()
		{
			return fBeanClass;
		}

		public virtual string getContainerName()
		{
			return fContainerName;
		}

		public virtual string getPostOfficeName()
		{
			return fPostOfficeName;
		}

		public virtual void setPostOfficeName(string postOfficeName)
		{
			CheckParameter.notNull("Post Office Name", postOfficeName);

			// Both branches store an equal string; a value matching "main" is swapped for the
			// literal, so the stored value compares equal either way.
			if (postOfficeName.Equals("main"))
			{
				fPostOfficeName = "main";
			}
			else
			{
				fPostOfficeName = postOfficeName;
			}
		}
		public virtual string getBeanClassName()
		{
			return fBeanClassName;
		}

		public virtual string getInstanceName()
		{
			return fInstanceName;
		}

		public virtual object getInstanceData()
		{
			return fInstanceData;
		}

		public virtual void setInstanceData(object instanceData)
		{
			fInstanceData = instanceData;
		}

		public virtual MessageServiceRegistration[] getMessageServices()
		{
			return fMessageServices;
		}

		public virtual void setMessageServices(MessageServiceRegistration[] messageServices)
		{
			// A null list is replaced by the shared empty array, keeping the getter non-null.
			if (messageServices == null)
			{
				fMessageServices = kEmptyMessageServiceRegistrationArray;
			}
			else
			{
				fMessageServices = messageServices;
			}
		}

		/// <summary>
		/// Formats as instance name then class name in parentheses, for example "A.B/x (A.B)" for
		/// class A.B with relative name x.
		/// </summary>
		public override string ToString()
		{
			return getInstanceName() + " (" + getBeanClassName() + ")";
		}

		/// <summary>
		/// Naming convention:
		/// Remote service:
		///  where remote service is actually located in another hub.
		///     <hub name>/<container name>/<bean class name>
		///     moutain/controller/com.melsabex.manager.MetricsManager
		/// 
		/// Factory service:
		/// Since the factory will tell the remote guy what the locally qualified
		/// is, we want to make it easy to detect that it is a factory
		///    <acts as hub>/<container name>/<bean class name>/instance name
		///    controller/com.melsabex.manager.MetricsManager/Approvals
		///    
		/// Singleton service:
		/// This really doesn't seem to ever be an issue.  Instead the bean can
		/// publish from its producer gateway with the same name as the inner.
		///    <name of the bean>
		///    
		/// 
		/// </summary>
		public static IsengardBeanDescriptor getInitialBeanDescriptor(string container, System.Type beanClass)
		{
			// Only this overload asserts the class is non-null; the others reach
			// beanClass.FullName directly.
			Assertion.melsabexAssert((beanClass != null));
			return new IsengardBeanDescriptor(container, beanClass);
		}

		public static IsengardBeanDescriptor getInitialBeanDescriptor(string container, System.Type beanClass, string postOfficeName)
		{
			IsengardBeanDescriptor temp = new IsengardBeanDescriptor(container, beanClass);
			temp.setPostOfficeName(postOfficeName);
			return temp;
		}

		public static IsengardBeanDescriptor getInitialBeanDescriptor(string container, string relativeInstanceName, System.Type beanClass)
		{
			// Builds the instance name from the class full name, a slash and the relative part, so
			// class A.B with relative name x gives A.B/x.
			return new IsengardBeanDescriptor(container, beanClass.FullName + "/" + relativeInstanceName, beanClass);
		}

		public static IsengardBeanDescriptor getInitialBeanDescriptor(string container, string relativeInstanceName, System.Type beanClass, string postOfficeName)
		{
			IsengardBeanDescriptor temp = new IsengardBeanDescriptor(container, beanClass.FullName + "/" + relativeInstanceName, beanClass);
			temp.setPostOfficeName(postOfficeName);
			return temp;
		}

		/// <summary>
		/// Reads the five values in exactly the order writeExternal writes them; changing one side
		/// alone misaligns every later value. The message service list is not read, so it keeps its
		/// empty default.
		/// </summary>
		public virtual void readExternal(ObjectInputGlue in_Renamed)
		{
			setBeanClassName((string) in_Renamed.readObject());
			setInstanceName((string) in_Renamed.readObject());
			setContainerName((string) in_Renamed.readObject());
			setPostOfficeName((string) in_Renamed.readObject());
			setInstanceData(in_Renamed.readObject());
		}

		public virtual void writeExternal(ObjectOutputGlue out_Renamed)
		{
			out_Renamed.writeObject(getBeanClassName());
			out_Renamed.writeObject(getInstanceName());
			out_Renamed.writeObject(getContainerName());
			out_Renamed.writeObject(getPostOfficeName());
			out_Renamed.writeObject(getInstanceData());
		}

		private void setContainerName(string containerName)
		{
			CheckParameter.notNull("Container Name", containerName);

			// Same pattern as the post office name: a value equal to the controller container
			// constant is stored as that constant.
			if (containerName.Equals(ICatalogService_Fields.kControllerContainerName))
			{
				fContainerName = ICatalogService_Fields.kControllerContainerName;
			}
			else
			{
				fContainerName = containerName;
			}
		}
		private void setInstanceName(string instanceName)
		{
			CheckParameter.notNull("Instance Name", instanceName);
			fInstanceName = instanceName;
		}

		private void setBeanClassName(string beanClassName)
		{
			CheckParameter.notNull("Bean Class Name", beanClassName);
			fBeanClassName = beanClassName;
		}

		/// <summary>
		/// Returns the wrapped bean if there is one; otherwise resolves the type by name through
		/// the given loader when it is not yet known, then builds a new instance through the type's
		/// parameterless constructor on each call without keeping it.
		/// </summary>
		public virtual object createBean(ClassLoaderGlue classLoader)
		{
			if (fInstance != null)
			{
				return fInstance;
			}
			if (fBeanClass == null)
			{
				fBeanClass = ClassGlue.forName(fBeanClassName, true, classLoader);
			}
			return System.Activator.CreateInstance(fBeanClass);
		}

		private string fBeanClassName;
		private string fInstanceName;
		private string fContainerName;
		private string fPostOfficeName;
		private object fInstanceData;
		/// <summary>
		/// Kept out of serialization along with fInstance; createBean recovers it from
		/// fBeanClassName.
		/// </summary>
		[System.NonSerialized]
		private System.Type fBeanClass;
		[System.NonSerialized]
		private AIsengardBean fInstance;
		private MessageServiceRegistration[] fMessageServices = kEmptyMessageServiceRegistrationArray;
	}
}
