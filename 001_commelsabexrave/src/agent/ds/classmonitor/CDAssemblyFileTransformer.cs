/*
 * Finds assemblies from two sources, the load callback transform and a rescan of the current
 * AppDomain on every getNextClass call, and queues their paths. When no class descriptions are
 * pending, getNextClass takes the next path that no exclude pattern matches, loads that assembly
 * and queues one ClassInfoContainer per type. The container's bytes are the ASCII text of a
 * reflection summary of the type's flags, base type, interfaces, constructors, methods,
 * properties, fields and attributes. Callers drain one assembly's types before the next assembly
 * is expanded. disable stops intake and empties both queues. The feedback channel must be set
 * first, because the logging calls don't check it for null.
 */
using System;
using System.Reflection;
using System.Text;
using com.melsabex.introscope.agent.transformer;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.security;
using com.melsabex.rave.agent.ds.classmonitor;
using com.melsabex.rave.utils;
using com.melsabex.util.feedback;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.EDU.oswego.cs.dl.util.concurrent;
using com.melsabex.util;


namespace com.melsabex.rave.agent.ds.classmonitor
{
	/// <summary> 
	/// Collects the loaded assemblies and queues a description of each of their classes.
	/// </summary>
	public sealed class CDAssemblyFileTransformer
	{

        /// <summary>
        /// Created eagerly behind a private constructor, so every caller, the wrapper included,
        /// shares one set of queues.
        /// </summary>
        private static readonly CDAssemblyFileTransformer transformerInternal = new CDAssemblyFileTransformer();
		
        /// <summary>
        /// An entry whose fields are all null and not compressed; the static constructor assigns it
        /// once.
        /// </summary>
        internal static readonly ClassInfoContainer BOGUS_CLASS_INFO;
		
		/// <summary>
		/// Paths already queued by the AppDomain scan, so that the scan queues each path only once.
		/// Paths from transform are not added here, and nothing clears this set, not even disable.
		/// </summary>
		private SetGlue assemblyMasterList = new HashSetGlue();
        /// <summary>
        /// Assembly paths waiting to be expanded; transform and the scan offer to it, and
        /// getNextClass polls it.
        /// </summary>
        private LinkedQueue assemblyPathList = new LinkedQueue();
		/// <summary>
		/// Descriptions of the current assembly's types, waiting for getNextClass.
		/// </summary>
		private LinkedQueue classesList = new LinkedQueue();
		
		/// <summary> Exclude any assemblies matching these patterns.</summary>
		private ExcludePattern[] assemblyExcludePatterns;
		
		/// <summary>
		/// Debug log sink; transform, getNextClass and getClassesFromAssembly call it without a
		/// null check.
		/// </summary>
		private IModuleFeedbackChannel feedback;
        /// <summary>
        /// Volatile so that a disable on one thread is seen by transform and getNextClass on other
        /// threads. Only disable assigns it, so once it is false it stays false.
        /// </summary>
        private volatile bool enabled = true;
        
		private CDAssemblyFileTransformer()
		{
		}
		
		/// <summary> Returns the transformer singleton. </summary>
		public static CDAssemblyFileTransformer getTransformer()
		{
			return transformerInternal;
		}
		
		/// <summary> Set the exclude list. If an assembly path matches a pattern in this list, its classes are skipped.
		/// 
		/// </summary>
		/// <param name="assemblyExcludePatterns">the patterns for assembly paths
		/// to exclude.
		/// </param>
		public void setAssemblyExcludePatterns(ExcludePattern[] assemblyExcludePatterns)
		{
            // An empty array is stored as null, so matchAssemblyExcludeList can skip matching with
            // a single null test.
            this.assemblyExcludePatterns = (assemblyExcludePatterns == null || assemblyExcludePatterns.Length == 0) ? null : assemblyExcludePatterns;
		}
		
		public void setFeedbackChannel(IModuleFeedbackChannel feedbackChannel)
		{
			feedback = feedbackChannel;
		}

        /// <summary>
        /// Stops intake for good, since nothing sets enabled back to true, and empties both pending
        /// queues; assemblyMasterList keeps its paths.
        /// </summary>
        public void disable()
        {
            enabled = false;

            // empty queue if filled.
            Object obj;
            // poll with a zero timeout returns null as soon as the queue is empty, which ends each
            // drain loop.
            while ((obj = assemblyPathList.poll(0)) != null)
            {
            }
            while ((obj = classesList.poll(0)) != null)
            {
            }
        }
		/// <summary> The assembly load callback.</summary>
		
        public void transform(int assemblyID, string assemblyPath)
        {
            // Null paths, paths of at most one character, and any call made after disable are
            // ignored.
            if (assemblyPath != null && assemblyPath.Length > 1 && enabled)
            {
                feedback.debug("ChangeDetetector: Assembly Loaded :" + assemblyPath);
                // Only the path is queued here; loading and reflection happen later, on the thread
                // that calls getNextClass.
                assemblyPathList.offer(assemblyPath, 0);
            }
		}
		
		
		
		/// <summary> this function does the following work:
		/// 
		/// 1. Describes the classes packed in the assembly.
		/// 2. Queues the description of each class. 
		/// 
        /// </summary>
        /// <param name="assemblyPath"></param>
        /// 
        private void getClassesFromAssembly(string assemblyPath)
		{
            feedback.debug("Fetching classes from :" + assemblyPath);
            // An exception here, such as for a missing file, reaches the caller of getNextClass.
            // The path was already dequeued, so that assembly is not retried.
            Assembly assem = Assembly.LoadFrom(assemblyPath);
            String version = assem.GetName().Version.ToString();
            Type[] allClasses;
            try
            {
                allClasses = assem.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // When some types fail to load, the exception still carries the loadable ones in
                // Types, with null in place of each failure; the null check below skips those.
                allClasses = e.Types;
            }
            foreach (Type aClass in allClasses)
            {
                if (aClass == null)
                {
                    continue;
                }
                String className = aClass.FullName;
                
                // The text begins with the assembly path, so the same type loaded from another
                // path gives different text and therefore a different digest later.
                StringBuilder sb = new StringBuilder();
                sb.Append(assemblyPath);
                sb.Append(getClassPropertiesAsString(aClass));
                //constructors
                ConstructorInfo[] allConstructors = aClass
                        .GetConstructors(
                        
                          BindingFlags.Instance 
                        | BindingFlags.Static
                        | BindingFlags.Public
                        | BindingFlags.NonPublic
                         );

                // Constructors, the static one included, use the same flag and parameter format as
                // methods; constructors are not inherited, so DeclaredOnly isn't needed here.
                foreach (MethodBase constructorMethod in allConstructors)
                {
                    sb.Append(getMethodAsString(constructorMethod));
                }
                // the methods.
                MethodInfo[] allMethods = aClass
                        .GetMethods(
                          BindingFlags.DeclaredOnly
                        | BindingFlags.Instance 
                        | BindingFlags.Static
                        | BindingFlags.Public
                        | BindingFlags.NonPublic
                        );
                
                // Only methods declared on this type are listed, each as its return type name
                // followed by its flags, name and parameters.
                foreach (MethodInfo aMethod in allMethods)
                {
                    //return type
                    sb.Append(aMethod.ReturnType.FullName);
                    sb.Append(getMethodAsString(aMethod));
                   
                }
                //the properties.
                PropertyInfo[] allProps = aClass
                    .GetProperties(
                    BindingFlags.DeclaredOnly
                  | BindingFlags.Instance
                  | BindingFlags.Static
                  | BindingFlags.Public
                  | BindingFlags.NonPublic
                   );

                // Booleans append as True or False, so a get-only public property Count of type
                // Int32 contributes TrueFalseFalseCountSystem.Int32.
                foreach (PropertyInfo aProp in allProps)
                {
                    sb.Append(aProp.CanRead);
                    sb.Append(aProp.CanWrite);
                    sb.Append(aProp.IsSpecialName);
                    sb.Append(aProp.Name);
                    sb.Append(aProp.PropertyType.FullName);

                }

                //the fields.
                FieldInfo[] allFields = aClass
                       .GetFields(BindingFlags.Instance 
                        | BindingFlags.Static
                        | BindingFlags.Public
                        | BindingFlags.NonPublic
                        );


                // This GetFields call lacks DeclaredOnly, so inherited non-private instance fields
                // are listed too; adding a protected field to a base class changes this type's
                // text.
                foreach (FieldInfo aField in allFields)
                {
                    sb.Append(aField.IsAssembly);
                    sb.Append(aField.IsFamily);
                    sb.Append(aField.IsFamilyAndAssembly);
                    sb.Append(aField.IsFamilyOrAssembly);
                    sb.Append(aField.IsPublic);
                    sb.Append(aField.IsPrivate);
                    sb.Append(aField.IsStatic);
                    sb.Append(aField.IsInitOnly);
                    sb.Append(aField.IsLiteral);
                    sb.Append(aField.IsNotSerialized);
                    sb.Append(aField.FieldType.FullName);
                    sb.Append(aField.Name);
                }




                // GetMembers with no flags returns public members, inherited ones included. Each
                // attribute is appended through its ToString, which by default gives the
                // attribute's type name.
                MemberInfo[] memberInfo = aClass.GetMembers();
                foreach (MemberInfo aMemeber in memberInfo)
                {
                    Object[] AttributeList = aMemeber.GetCustomAttributes(false);
                    if (AttributeList.Length > 0)
                    {
                        for (int i = 0; i < AttributeList.Length; i++)
                        {
                            sb.Append(AttributeList[i]);
                        }

                    }
                }
                String byteStr = sb.ToString();
                System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
                // ASCII encoding turns any non-ASCII character, for example one in the path, into
                // '?'.
                byte[] bytes = encoding.GetBytes(byteStr);
                // The encoded text becomes the container's class bytes, stored with the assembly
                // version, no class loader and the compressed flag off.
                classesList.offer(new ClassInfoContainer(assemblyPath, version, null, className, SupportClass.ToSByteArray(bytes), false), 0);
            }
            
		}

        /// <summary>
        /// Concatenates the type's name, flags, namespace, member type, base type and interfaces
        /// with no separators. A public sealed class N.Foo begins N.FooTrueFalseFalseFalse, from
        /// IsClass, IsInterface, IsAbstract and IsEnum.
        /// </summary>
        private String getClassPropertiesAsString(Type aType)
        {
            StringBuilder value = new StringBuilder();
            value.Append(aType.FullName);
            value.Append(aType.IsClass);
            value.Append(aType.IsInterface);
            value.Append(aType.IsAbstract);
            value.Append(aType.IsEnum);
            value.Append(aType.IsNestedAssembly);
            value.Append(aType.IsNestedFamANDAssem);
            value.Append(aType.IsNestedFamily);
            value.Append(aType.IsNestedFamORAssem);
            value.Append(aType.IsNestedPrivate);
            value.Append(aType.IsNestedPublic);
            value.Append(aType.IsNotPublic);
            value.Append(aType.IsPublic);
            value.Append(aType.IsSealed);
            value.Append(aType.IsSerializable);
            value.Append(aType.IsSpecialName);
            value.Append(aType.IsPrimitive);
            value.Append(aType.Namespace);
            value.Append(aType.MemberType);
            // BaseType is null for interfaces and System.Object, so their base is left out; the
            // cast to object keeps the test a plain reference check.
            if ((System.Object)aType.BaseType != null)
            {
                value.Append(aType.BaseType.FullName);
            }
            Type[] interfaces = aType.GetInterfaces();
            for (int i = 0; i < interfaces.Length; i++)
            {
                value.Append(interfaces[i].FullName);
            }
            return value.ToString();
        }

        /// <summary>
        /// Shared by constructors and methods. It appends the calling convention, the access and
        /// modifier flags and the name, then each parameter's type name, name and zero-based
        /// position, so Foo(int a) ends in FooSystem.Int32a0.
        /// </summary>
        private String getMethodAsString(MethodBase mb)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(mb.CallingConvention);
            builder.Append(mb.IsAbstract);
            builder.Append(mb.IsAssembly);
            builder.Append(mb.IsFamily);
            builder.Append(mb.IsFamilyAndAssembly);
            builder.Append(mb.IsFamilyOrAssembly);
            builder.Append(mb.IsFinal);
            builder.Append(mb.IsPrivate);
            builder.Append(mb.IsPublic);
            builder.Append(mb.IsSpecialName);
            builder.Append(mb.IsStatic);
            builder.Append(mb.IsVirtual);
            builder.Append(mb.Name);

            //add the parameters
            ParameterInfo[] temp = mb.GetParameters();
            foreach (ParameterInfo pi in temp)
            {
                builder.Append(pi.ParameterType.FullName);
                builder.Append(pi.Name);
                builder.Append(pi.Position);

            }

            return builder.ToString();
        }

        /// <summary>
        /// Reading Location throws for dynamic assemblies and gives an empty string for assemblies
        /// loaded from bytes; the catch and the length test skip both.
        /// </summary>
        private void getLoadedAssemblies()
        {
            AppDomain d = AppDomain.CurrentDomain;
            Assembly[] ass = d.GetAssemblies();
            for (int i = 0; i < ass.Length; i++)
            {
                try
                {
                    String assPath = ass[i].Location;
                    if (assPath != null && assPath.Length > 1 && !assemblyMasterList.contains(assPath))
                    {
                        feedback.debug("Assembly Monitor -Assembly loaded :" + assPath);
                        assemblyMasterList.add(assPath);
                        assemblyPathList.offer(assPath, 0);
                    }

                }
                catch (Exception)
                {
                }
            }
        }
		/// <summary>
		/// Returns null once disabled. Each call rescans the AppDomain, but a new assembly is
		/// expanded only when no descriptions are pending. With keep set, the next entry is peeked
		/// instead of removed.
		/// </summary>
		public ClassInfoContainer getNextClass(bool keep)
		{
			if (! enabled)
			{
				return null;
			}
            getLoadedAssemblies();

            // Expanding only when the class queue is empty keeps one assembly's descriptions
            // together and limits the queue to a single assembly's types.
            if (!assemblyPathList.isEmpty() && classesList.isEmpty())
            {
                String pathToResolve = (String)assemblyPathList.poll(0);
                // Excluded paths are dropped for good during this search. If every remaining path
                // is excluded, pathToResolve ends as null and nothing is expanded.
                while (pathToResolve != null && matchAssemblyExcludeList(pathToResolve))
                {
                    feedback.debug("Assembly Monitor -Excluded :" + pathToResolve);
                    pathToResolve = (String)assemblyPathList.poll(0);

                }
                feedback.debug("Assembly Monitor -Included :" + pathToResolve);
                if (pathToResolve != null)
                {
                    getClassesFromAssembly(pathToResolve);
                }
            }

            // If the assembly just expanded has no types, this call yields null even when more
            // paths are waiting; the next call moves on to the next path.
            if (keep)
            {
                return (ClassInfoContainer)(classesList.peek());
            }
            else
            {
                return (ClassInfoContainer)(classesList.poll(0));
            }

		}
		
      
		
		
		/// <summary> Returns <code>true</code> if the supplied assembly path is in the exclude list.
		/// 
		/// </summary>
		/// <param name="assemblyPath">the path of the assembly
		/// </param>
		private bool matchAssemblyExcludeList(String assemblyPath)
		{
            // False when no patterns are set; otherwise follows ExcludePattern.matches over the
            // whole list.
            if (assemblyExcludePatterns == null
                    || ! com.melsabex.util.ExcludePattern.matches(assemblyExcludePatterns, assemblyPath))
            {
                return false;
            }
            else
            {
                return true;
            }
		}
		static CDAssemblyFileTransformer()
		{
            BOGUS_CLASS_INFO = new ClassInfoContainer((String) null, (String) null, (ClassLoaderGlue) null, (String) null, (sbyte[]) null, false);
		}
	}
}
