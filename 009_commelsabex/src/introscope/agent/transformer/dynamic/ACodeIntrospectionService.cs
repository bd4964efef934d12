/*
 * Answers dynamic-instrumentation queries about loaded .NET types by searching the class list that
 * the transformer's repository returns. It finds classes, packages and methods by name, resolves a
 * class name and signature string to a MethodInfo, and for each class-method pair works out
 * whether the filter lets it be redefined, whether tracers are already present and whether its
 * class is an interface. Methods are matched by comparing the name-and-signature strings that the
 * nested SimpleModeledMethod builds from each MethodInfo. Lookups scan declared methods and, where
 * needed, walk the base type chain. The repository is fetched from the transformer again on each
 * public call, and no result is kept from one call to the next.
 */
using com.melsabex.introscope.autoprobe.dotnet;
using com.melsabex.introscope.autoprobe.dotnet.metadata;
using com.melsabex.dotnetglue;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.lang.reflect;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.util.classfile;
using com.melsabex.util.classfile.dotnet;
using com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation;
using com.melsabex.util.feedback;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Collections.Generic;

namespace com.melsabex.introscope.agent.transformer.dynamic
{
	/// <summary>
	/// Holds the transformer, filter and feedback channel given at construction. Every query reads
	/// the repository through the transformer, so its results follow whatever classes that
	/// repository lists when the query runs.
	/// </summary>
	public class ACodeIntrospectionService : com.melsabex.introscope.agent.transformer.dynamic.ICodeIntrospectionService
	{
		public ACodeIntrospectionService(IDynamicInstrumentationTransformer transformer, IDynamicInstrumentationFilter filter, com.melsabex.introscope.agent.IAgent agent, IModuleFeedbackChannel feedback)
		{
			this.fAgent = agent;
			this.fFeedback = feedback;
			this.fTransformer = transformer;
			this.fFilter = filter;
		}

		public virtual System.String findClassWithMethod(System.String classPattern, System.String methodPattern)
		{
			// Traces the incoming pattern before the search starts. When the repository is null,
			// the method returns null without narrowing anything.
			fFeedback.trace(kModule, "input class = " + classPattern);

			IRedefinedClassRepository rep = fTransformer.getClasses();

			if (rep != null)
			{
				ListGlue methodClassPairs = new com.melsabex.dotnetglue.java.util.ArrayListGlue();
				// Passing true means pairs for inherited methods carry the name of the base type
				// that declares them, not the queried class. A match can therefore name a base
				// class.
				getMethodsForClass(classPattern, true, rep, methodClassPairs);

				IteratorGlue it = methodClassPairs.iterator();

				while (it.hasNext())
				{
					DynamicInstrumentationResult.ClassMethodPair pair = (DynamicInstrumentationResult.ClassMethodPair)it.next();
					string methodPattern2 = methodPattern;
					// Before the comparison, a ';' is inserted ahead of the first '[' so the text
					// lines up with the signature strings on the pairs. For example, "m[x" becomes
					// "m;[x". A '[' at index 0 is left as it is because iLoc must be greater than
					// 0.
					int iLoc = methodPattern.IndexOf('[');

					if (iLoc > 0)
					{
						methodPattern2 = methodPattern.Substring(0, iLoc) + ";" + methodPattern.Substring(iLoc);
					}

					// A pair wins only if its signature matches exactly and its method resolves
					// through getMethodInfo and already carries PBD instrumentation. The loop
					// returns the first such pair in the order getMethodsForClass produced them.
					if (pair.getMethodSignature().Equals(methodPattern2))
					{
						IClassName className = ClassName.getClassName(pair.getClassName());
						IMethodName methodName = MethodName.getMethodName(pair.getMethodSignature());
						System.Reflection.MethodInfo methodInfo = getMethodInfo(className, methodName);

						if (methodInfo != null && DynamicPreAgentShim.hasPBDInstrumentation(methodInfo))
						{
							fFeedback.debug("output class = " + pair.getClassName());
							// Converts the matching pair's class name to dot form, turning "a/b/C"
							// into "a.b.C".
							return convertToDotNotation(pair.getClassName());
						}
					} //if
				}
				fFeedback.trace("output class = " + classPattern);
				// When no pair qualifies, the caller gets back the same pattern it passed in.
				return classPattern; // cannot narrow down further
			}
			return null;
		}

		/// <summary>
		/// Looks for the method only among the declared methods of the exactly named loaded type,
		/// including static, instance, public and non-public ones. Inherited methods are not
		/// searched, unlike getMethod. The ClassMethodName built here stays local, so on a bad
		/// class name or a missing method the caller sees only a null result. Exceptions of other
		/// types propagate to the caller.
		/// </summary>
		public virtual MethodInfo getMethodInfo(IClassName className, IMethodName methodName)
		{
			IRedefinedClassRepository rep = fTransformer.getClasses();
			ClassMethodName cmn = new ClassMethodName();
			// A null class name or method name returns null before any lookup, so no
			// ClassMethodName state is used.
			if (className == null || methodName == null)
			{
				return null;
			}

			try
			{
				cmn.setClassName(className);
				cmn.setMethodName(methodName);

				System.Type cls = getLoadedClass(rep, cmn.getClassName());


				if (cls == null)
				{
					throw new InvalidClassNameException(className.getNameString());
				}

				cmn.setInterface(CoreCompat.IsInterface(cls));

				// One wrapper is reused for every method. setMethod replaces its name and
				// MethodInfo each time, so the name read on the next line belongs to methods[i].
				ACodeIntrospectionService.SimpleModeledMethod smm = new ACodeIntrospectionService.SimpleModeledMethod(null);
				System.Reflection.MethodInfo[] methods = cls.GetMethods(BindingFlags.DeclaredOnly
					| BindingFlags.Instance
					| BindingFlags.NonPublic
					| BindingFlags.Public
					| BindingFlags.Static);
				for(int i = 0; i < methods.Length; i++)
				{
					smm.setMethod(methods[i]);
					DynamicInstrumentationResult.ClassMethodPair pair = new DynamicInstrumentationResult.ClassMethodPair(className.getReflectionFriendlyQualifiedNameString(), smm.getMethodName().getNameAndSignatureString());
					pair.setAbstractMethod(smm.isAbstract());
					// The comparison uses name-and-signature strings, so overloads are told apart
					// by signature text.
					if (pair.getMethodSignature().Equals(cmn.getMethodName().getNameAndSignatureString()))
					{
						cmn.setAbstractMethod(pair.isAbstractMethod());
						return methods[i];
					}
				}

				// Reaching this line means no declared method matched. The catch below turns it
				// into a null result.
				throw new MissingMethodException(className + "." + methodName);
			}
			catch (InvalidClassNameException icne)
			{
				cmn.setException(icne);
				cmn.setVerbose(INVALID_CLASS_NAME_IN_DYNAMIC_INTRUMENTATION_REQUEST + className);
			}
			catch (InvalidMethodDescriptorException imde)
			{
				cmn.setException(imde);
				cmn.setVerbose(INVALID_METHOD_NAME_IN_DYNAMIC_INTRUMENTATION_REQUEST + methodName);
			}
			catch (InvalidMethodNameException imne)
			{
				cmn.setException(imne);
				cmn.setVerbose(INVALID_METHOD_NAME_IN_DYNAMIC_INTRUMENTATION_REQUEST + methodName);
			}
			catch (MissingMethodException mme)
			{
				cmn.setException(mme);
				cmn.setVerbose(INVALID_METHOD_NAME_IN_DYNAMIC_INTRUMENTATION_REQUEST + methodName);
			}

			return null;
		}

		/// <summary> More direct and more efficient interface if you have a Type 
		/// already. 
		/// </summary>
		public virtual MethodInfo getMethodInfoFromClass(System.Type clazz, IMethodName methodName)
		{
			// Converts the Type to a name and then follows the same name-based path as
			// getMethodInfo. The Type is found again by its full name in the repository, so a type
			// the repository does not list yields null.
			IClassName className = ReflectedModeledClass.getClassName(clazz);
			MethodInfo result = getMethodInfo(className, methodName);
			return result;
		}


		/// <summary>
		/// Fills in the flags on every pair in place. The class name may first be moved to a type
		/// nearer the requester. Then instrumentable, instrumented and interface are each set from
		/// a fresh getRedefinableMethod lookup. A single cache map is created per call and shared
		/// by all pairs.
		/// </summary>
		public virtual void  filterMethodCallsForInstrumentation(System.String requesterClass, CollectionGlue classMethodPairs)
		{
			MapGlue cache = new HashMapGlue();
			IRedefinedClassRepository rep = fTransformer.getClasses();

			IteratorGlue it = classMethodPairs.iterator();

			while (it.hasNext())
			{
				DynamicInstrumentationResult.ClassMethodPair pair = (DynamicInstrumentationResult.ClassMethodPair)it.next();

				// This must run before the three queries below, because they look the method up by
				// the class name that this step may rewrite.
				upgradeByRequesterClass(rep, requesterClass, pair);

				if (shouldSkip(rep, cache, pair))
				{
					pair.setInstrumentable(false);
				}
				else
				{
					pair.setInstrumentable(true);
				}

				//set whether the pair's method is already instrumented
				pair.setInstrumented(hasTracers(rep, cache, pair));
				pair.setInterface(isInterface(rep, cache, pair));
			}
		}

		/// <summary>
		/// Scans the repository for the first class whose container, package and name string equals
		/// className. It collects that class's declared methods and then its inherited ones, and
		/// stops at the first match. If nothing matches, the target collection is left unchanged.
		/// </summary>
		private void  getMethodsForClass(System.String className, bool actualImplementingClassAsResult, IRedefinedClassRepository rep, CollectionGlue targetMethodClassPairCollection)
		{
			SetGlue methods = new HashSetGlue();
			ACodeIntrospectionService.SimpleModeledMethod smm = new ACodeIntrospectionService.SimpleModeledMethod(null);

			// getAllClassInVM is called again on every pass, so the loop follows the array the
			// repository returns each time.
			for (int i = 0; i < rep.getAllClassInVM().Length; i++)
			{
				System.Type clazz = rep.getAllClassInVM()[i];

				try
				{
					IClassName name = ReflectedModeledClass.getClassName(clazz);

					if (name.getContainerAndPackageAndNameString().Equals(className))
					{
						try
						{
							getDeclaredMethods(methods, smm, clazz, name, targetMethodClassPairCollection);
						}
						catch (SystemException)
						{
							// If reading the declared methods throws, this class is skipped and
							// the scan moves on to the next one. Pairs already added stay in the
							// target collection.
							continue;
						}
						if (actualImplementingClassAsResult)
						{
							// A null base name makes every inherited pair carry the name of the
							// base type that declares it. Passing the queried name instead labels
							// every pair with that name.
							addInheritedMethods(null, clazz, methods, targetMethodClassPairCollection, smm);
						}
						else
						{
							addInheritedMethods(name, clazz, methods, targetMethodClassPairCollection, smm);
						}
						break;
					}
				}
				catch (InvalidClassNameException icne)
				{
					fFeedback.trace(kModule, "Class name " + clazz.FullName + " returned from repository is not valid");
				}

				// Empties the set of available methods before the next class is examined.
				methods.clear();
			}
		}

		/// <summary>
		/// Adds one pair for each method the class declares, including static and non-public ones.
		/// Each pair is labelled with the reflection-friendly name and flagged abstract where that
		/// applies. It then records the class's public methods, inherited ones included, in the
		/// methods set.
		/// </summary>
		private void  getDeclaredMethods(SetGlue methods, ACodeIntrospectionService.SimpleModeledMethod smm, System.Type clazz, IClassName name, CollectionGlue methodClassPairs)
		{
			System.Reflection.MethodInfo[] methodList = clazz.GetMethods(BindingFlags.DeclaredOnly
				| BindingFlags.Instance
				| BindingFlags.NonPublic
				| BindingFlags.Public
				| BindingFlags.Static);
			for (int j = 0; j < methodList.Length; j++)
			{
				smm.setMethod(methodList[j]);
				DynamicInstrumentationResult.ClassMethodPair pair = new DynamicInstrumentationResult.ClassMethodPair(name.getReflectionFriendlyQualifiedNameString(), smm.getMethodName().getNameAndSignatureString());

				pair.setAbstractMethod(smm.isAbstract());
				methodClassPairs.add(pair);
			}

           System.Reflection.MethodInfo[] md = clazz.GetMethods();
           if (md.Length != 0)
			{
				// The methods set is later handed to addInheritedMethods as its set of available
				// methods.
				methods.addAll(ArraysGlue.asList(md));
			}
		}


		/// <summary>
		/// Recursively walks the base type chain until GetBaseType returns null. At each level it
		/// adds pairs for the instance methods that level declares; static methods are not
		/// requested here. The recursion keeps passing originalBaseName unchanged, so the labelling
		/// rule is the same at every level.
		/// </summary>
		private void  addInheritedMethods(IClassName originalBaseName, System.Type clazz, SetGlue availableMethods, CollectionGlue result, ACodeIntrospectionService.SimpleModeledMethod smm)
		{
			System.Type c = CoreCompat.GetBaseType(clazz);

			if (c != null)
			{
				// Gives the default label for this level: the base type's own name, parsed from
				// its FullName.
				IClassName originalTmp = ClassName.getClassName(c.FullName);

                System.Reflection.MethodInfo[] methods = c.GetMethods(
                    BindingFlags.DeclaredOnly
                    | BindingFlags.Instance
                    | BindingFlags.NonPublic
                    | BindingFlags.Public);


				for (int i = 0; i < methods.Length; i++)
				{
					// Non-private methods are always taken. A private one is taken only if it is
					// also in the available set.
					if ( ! methods[i].IsPrivate || availableMethods.contains(methods[i]))
					{
						smm.setMethod(methods[i]);
						IClassName origName = originalTmp;
						if (originalBaseName != null)
						{
							origName = originalBaseName;
						}
						DynamicInstrumentationResult.ClassMethodPair pair = new DynamicInstrumentationResult.ClassMethodPair(origName.getReflectionFriendlyQualifiedNameString(), smm.getMethodName().getNameAndSignatureString());
						pair.setAbstractMethod(smm.isAbstract());
						result.add(pair);
					} //if
				} //for

				addInheritedMethods(originalBaseName, c, availableMethods, result, smm);
			}
		}

		/// <summary> If the requester class derives from the pair's class, point the pair at the class that
		/// declares the requester's matching method.
		/// </summary>
		private void  upgradeByRequesterClass(IRedefinedClassRepository rep, System.String requesterClassName, DynamicInstrumentationResult.ClassMethodPair pair)
		{
			System.Type requester = getLoadedClass(rep, convertToDotNotation(requesterClassName));
			System.Type currentClass = getLoadedClass(rep, convertToDotNotation(pair.getClassName()));

			if (currentClass != null)
			{
				//if the requester is an instance of the currentClass
				if (currentClass.IsAssignableFrom(requester))
				{
					// getMethod searches the requester and then its base types, so the method
					// found is the one declared closest to the requester.
					MethodInfo foundMethod = (MethodInfo) getMethod(requester, pair.getMethodSignature());

					if (foundMethod != null)
					{
						System.Type foundMethodClass = ((System.Reflection.MemberInfo) foundMethod).DeclaringType;

						if (!foundMethodClass.FullName.Equals(pair.getClassName()))
						{
							pair.setClassName(((System.Reflection.MemberInfo) foundMethod).DeclaringType.FullName);
						}
					}
				}
			}
		}

		/// <summary> Check to see if we should skip this method for dynamic instrumentation.</summary>
		/// <param name="cache">A cache of classes. The map is FoundClass -> HashMap mapping className -> System.Type and
		/// then methodSignature -> methodInfo or null.
		/// </param>
		/// <returns> True if we should not dynamically instrument the method.
		/// </returns>
		private bool  shouldSkip(IRedefinedClassRepository rep, MapGlue cache, DynamicInstrumentationResult.ClassMethodPair pair)
		{
			// No redefinable method counts as a skip, which covers agent classes and methods that
			// cannot be found. Otherwise the decision is the filter's canRedefine answer,
			// inverted.
			ACodeIntrospectionService.SimpleModeledMethod method = getRedefinableMethod(rep, cache, pair.getClassName(), pair.getMethodSignature());
			if (method != null)
			{
				ACodeIntrospectionService.SimpleModeledClass clazz = (ACodeIntrospectionService.SimpleModeledClass) ACodeIntrospectionService.SimpleModeledClass.getInstance(method.getUnderlyingClass());
				return !fFilter.canRedefine((IModeledClass) clazz, (IModeledMethod) method);
			}
			return true;
		}

		private bool  hasTracers(IRedefinedClassRepository rep, MapGlue cache, DynamicInstrumentationResult.ClassMethodPair pair)
		{
			// Returns false when no redefinable method is found. Otherwise the filter decides,
			// using the class that declares the method rather than the class named in the pair.
			ACodeIntrospectionService.SimpleModeledMethod method = getRedefinableMethod(rep, cache, pair.getClassName(), pair.getMethodSignature());
			if (method != null)
			{
				ACodeIntrospectionService.SimpleModeledClass clazz = ACodeIntrospectionService.SimpleModeledClass.getInstance(method.getUnderlyingClass());
				return fFilter.hasTracers(clazz, method);
			}
			return false;
		}

		private bool  isInterface(IRedefinedClassRepository rep, MapGlue cache, DynamicInstrumentationResult.ClassMethodPair pair)
		{
			// Reports on the type that declares the method. When the pair names a derived class
			// but the method is inherited, that is the base type.
			ACodeIntrospectionService.SimpleModeledMethod method = getRedefinableMethod(rep, cache, pair.getClassName(), pair.getMethodSignature());
			if (method != null)
			{
				ACodeIntrospectionService.SimpleModeledClass clazz = ACodeIntrospectionService.SimpleModeledClass.getInstance(method.getUnderlyingClass());
				return clazz.isInterface();
			}
			return false;
		}

		/// <summary>
		/// Parses the IL body of m and adds one pair for each called method, holding the callee's
		/// declaring type FullName and its name-and-signature string. A body with no calls still
		/// returns true. Any exception returns false, and pairs added before the failure stay in
		/// the list.
		/// </summary>
		public bool  getMethodCallsFromMethod(ListGlue list, System.Reflection.MethodInfo m)
		{
			bool result = true;

			try
			{
				// Opcode tables are loaded before the parser is constructed, because the parser
				// reads them when it decodes the body.
				Globals.LoadOpCodes();
				
				MethodBodyParser globalBodyParser = new MethodBodyParser(m);
				List<MethodInfo> methodCallsList = globalBodyParser.GetMethodCalls();

				if(methodCallsList.Count > 0 )
				{
					foreach (MethodInfo thisObj in methodCallsList)
					{
						ACodeIntrospectionService.SimpleModeledMethod tmp = new ACodeIntrospectionService.SimpleModeledMethod(null);
						tmp.setMethod(thisObj);

						System.String className = ((System.Reflection.MemberInfo) thisObj).DeclaringType.FullName;
						System.String methodSignature = tmp.getMethodName().getNameAndSignatureString();

						DynamicInstrumentationResult.ClassMethodPair pair = new DynamicInstrumentationResult.ClassMethodPair(className, methodSignature);

						((CollectionGlue) list).add(pair);
					} //for
				} //if
			}
			catch (System.Exception e)
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Finds a method by its name-and-signature string, first among the owner's declared
		/// methods (static included) and then recursively up the base chain. It returns null when
		/// the chain runs out or the owner is null. Among methods whose strings are equal, the
		/// first one in GetMethods order wins.
		/// </summary>
		public System.Object getMethod(System.Type ownerClass, System.String methodSignature)
		{
            if (ownerClass == null)
            {
                return null;
            }
			ACodeIntrospectionService.SimpleModeledMethod probe = new ACodeIntrospectionService.SimpleModeledMethod(null);
            System.Reflection.MethodInfo[] methods = ownerClass.GetMethods(
                BindingFlags.DeclaredOnly
                | BindingFlags.Instance
                | BindingFlags.NonPublic
                | BindingFlags.Public
                | BindingFlags.Static);

			for (int i = 0; i < methods.Length; i++)
			{
				probe.setMethod(methods[i]);

				if (probe.getMethodName().getNameAndSignatureString().Equals(methodSignature))
				{
					return methods[i];
				}
			}

			//Search in the super class chain
			return getMethod(CoreCompat.GetBaseType(ownerClass), methodSignature);
		}


		/// <summary>
		/// Delegates to getMethodsForClass with true, so inherited pairs name the base type that
		/// declares them.
		/// </summary>
		public virtual void  getMethods(System.String classPattern, CollectionGlue methodClassPairs)
		{
			IRedefinedClassRepository rep = fTransformer.getClasses();
			getMethodsForClass(classPattern, true, rep, methodClassPairs);
		}

		/// <summary> Retrieve all classes in the given package</summary>
		public virtual void  getClasses(System.String packagePattern, CollectionGlue result)
		{
			IRedefinedClassRepository rep = fTransformer.getClasses();
			for (int i = 0; i < rep.getAllClassInVM().Length; i++)
			{
				System.Type clazz = rep.getAllClassInVM()[i];

				try
				{
					IClassName className = ClassName.getClassName(clazz.FullName);
					System.String originalName = className.getPackageName().getNameString();
					System.String nameString = convertToDotNotation(originalName);
					if (nameString.Equals(packagePattern))
					{
						result.add(className.getReflectionFriendlyQualifiedNameString());
					}
					else if (originalName.Equals(packagePattern))
					{
						result.add(className.getReflectionFriendlyQualifiedNameString());
					}
				}
				catch (InvalidClassNameException e)
				{
					fFeedback.trace(kModule, "Class name " + clazz.FullName + " returned from repository is not valid");
				}
			}
		}

		/// <summary> Retrieve all packages in the system.</summary>
		/// <param name="result">- the result
		/// </param>
		public virtual void  getPackagesOrAssemblies(CollectionGlue result)
		{
			IRedefinedClassRepository rep = fTransformer.getClasses();
			for (int i = 0; i < rep.getAllClassInVM().Length; i++)
			{
				System.Type clazz = rep.getAllClassInVM()[i];

				try
				{
					IClassName className = ClassName.getClassName(clazz.FullName);
					System.String originalName = className.getPackageName().getNameString();
					System.String packageName = convertToDotNotation(originalName);
					result.add(packageName);
				}
				catch (InvalidClassNameException e)
				{
					fFeedback.trace(kModule, "Class name " + clazz.FullName + " returned from repository is not valid");
				}
			}
		}

		/// <summary>
		/// Unlike getMethodInfo, this returns the ClassMethodName itself. On failure that object
		/// carries the exception and a verbose message. A null class or method name returns a new,
		/// empty ClassMethodName.
		/// </summary>
		public virtual ClassMethodName getClassMethodName(IRedefinedClassRepository rep, System.String className, System.String methodName)
		{
			ClassMethodName cmn = new ClassMethodName();
			if (className == null || methodName == null)
			{
				return cmn;
			}

			try
			{
				cmn.setClassName(ClassName.getClassName(className));

				System.String methodName2 = methodName;
				// Inserts a ';' ahead of the first '[' unless one is already there. For example,
				// "m[x" becomes "m;[x", while "m;[x" is left as it is.
				int iLoc = methodName.IndexOf("[");
				if (iLoc != - 1)
				{
					if (!(';'.Equals(methodName[iLoc - 1])))
					{
						methodName2 = methodName.Substring(0, iLoc);
						methodName2 = methodName2 + ";";
						methodName2 = methodName2 + methodName.Substring(iLoc);
					}
				}

				MethodName tempMn = MethodName.getMethodName(methodName2);
				cmn.setMethodName(tempMn);

				System.Type cls = getLoadedClass(rep, cmn.getClassName());

				if (cls == null)
				{
					throw new InvalidClassNameException(className);
				}

				cmn.setInterface(CoreCompat.IsInterface(cls));

				// Declared-method pairs are collected into a sorted set, and the first pair whose
				// class and signature both match is returned.
				SortedSetGlue sortedMethods = new com.melsabex.dotnetglue.java.util.TreeSetGlue();
				getDeclaredMethods(new com.melsabex.dotnetglue.java.util.HashSetGlue(), new ACodeIntrospectionService.SimpleModeledMethod(null), cls, cmn.getClassName(), sortedMethods);
				{
					IteratorGlue methodIter = sortedMethods.iterator();
					while (methodIter.hasNext())
					{
						DynamicInstrumentationResult.ClassMethodPair candidatePair = (DynamicInstrumentationResult.ClassMethodPair) methodIter.next();

						// The class part must equal cls.FullName. Candidate pairs are labelled
						// with the reflection-friendly form of the parsed name, so the two strings
						// have to agree for a match.
						if (candidatePair.getClassName().Equals(cls.FullName) && candidatePair.getMethodSignature().Equals(cmn.getMethodName().getNameAndSignatureString()))
						{
							cmn.setAbstractMethod(candidatePair.isAbstractMethod());
							return cmn;
						}
					} //while methodIter.hasNext()


					throw new MissingMethodException(className + "." + methodName);
				}
			}
			catch (InvalidClassNameException icne)
			{
				cmn.setException(icne);
				cmn.setVerbose(INVALID_CLASS_NAME_IN_DYNAMIC_INTRUMENTATION_REQUEST + className);
			}
			catch (InvalidMethodDescriptorException imde)
			{
				cmn.setException(imde);
				cmn.setVerbose(INVALID_METHOD_NAME_IN_DYNAMIC_INTRUMENTATION_REQUEST + methodName);
			}
			catch (InvalidMethodNameException imne)
			{
				cmn.setException(imne);
				cmn.setVerbose(INVALID_METHOD_NAME_IN_DYNAMIC_INTRUMENTATION_REQUEST + methodName);
			}
			catch (MissingMethodException mme)
			{
				cmn.setException(mme);
				cmn.setVerbose(INVALID_METHOD_NAME_IN_DYNAMIC_INTRUMENTATION_REQUEST + methodName);
			}

			return cmn;
		}


		/// <summary>
		/// Matches purely on the "com.melsabex.introscope" prefix of the name.
		/// </summary>
		private bool  IsIntroscopeAgentClass(System.String className)
		{
			return className.StartsWith("com.melsabex.introscope");
		}

		/// <summary> Return a modeled method that is guaruanteed to for certian to be redefinable in the current system (e.g. if classes
		/// are loaded they'll be so loaded that methods can actually be redefined).
		/// </summary>
		/// <param name="rep">The class repository
		/// </param>
		/// <param name="className">The class name to probe
		/// </param>
		/// <param name="methodSignature">The method inside the class to probe.
		/// </param>
		/// <returns> A modeled method that can be redefined.
		/// </returns>
		private ACodeIntrospectionService.SimpleModeledMethod getRedefinableMethod(IRedefinedClassRepository rep, MapGlue foundClassMethods, System.String className, System.String methodSignature)
		{
			// Methods of classes under the agent's own namespace never count as redefinable, so
			// shouldSkip reports them as skipped and hasTracers reports them as false.
			if (IsIntroscopeAgentClass(className))
			{
				//Never consider the agent's own methods - they're all built in.
				return null;
			}

			System.Type foundClass = null;
			System.Object methodCache = foundClassMethods.getValue(className);

			if (methodCache == null)
			{
				methodCache = new HashMapGlue();
				foundClass = getLoadedClass(rep, convertToDotNotation(className));
				((MapGlue) methodCache).put(className, foundClass);
			}

			System.Object methodInfoTmp = null;
			if (foundClass != null)
			{
				methodInfoTmp = ((MapGlue) methodCache).getValue(methodSignature);

				if (methodInfoTmp == null)
				{
					// getMethod walks the base chain, so the method found may be declared on an
					// ancestor of foundClass.
					methodInfoTmp = getMethod(foundClass, methodSignature);
					if (methodInfoTmp != null)
					{
						//Remember the found method and the defining class as well.
						System.Type cls2 = ((System.Reflection.MemberInfo) ((MethodInfo) methodInfoTmp)).DeclaringType;
						if (!cls2.Equals(foundClass))
						{
							methodCache = foundClassMethods.getValue(cls2.FullName);
							if (methodCache == null)
							{
								methodCache = new HashMapGlue();
								((MapGlue) methodCache).put(cls2.FullName, cls2);
							}
						}
						((MapGlue) methodCache).put(methodSignature, methodInfoTmp);
					}
				}
			}

			if (methodInfoTmp != null)
			{
				// The wrapper returned here holds the MethodInfo that was found. Its declaring
				// type is the class that shouldSkip, hasTracers and isInterface go on to test.
				return ACodeIntrospectionService.SimpleModeledMethod.getInstance((MethodInfo) methodInfoTmp);
			}
			return null;
		}

		/// <summary> Lookup a type that is currently available in the repository.  Don't look for classes that aren't already loaded.
		/// </summary>
		private System.Type getLoadedClass(IRedefinedClassRepository rep, IClassName className)
		{
			// Compares on the reflection-friendly form of the name.
			System.String fullname = className.getReflectionFriendlyQualifiedNameString();
			return getLoadedClass(rep, fullname);
		}

		/// <summary> Lookup a type that is currently available in the repository.  Don't look for classes that aren't already loaded.
		/// </summary>
		private System.Type getLoadedClass(IRedefinedClassRepository rep, System.String className)
		{

			// Only types the repository already lists are found, by an exact, case-sensitive match
			// on FullName. Nothing is loaded, and a null repository gives null.
			if (rep != null)
			{
				for (int i = 0; i < rep.getAllClassInVM().Length; i++)
				{
					System.Type foundClass = rep.getAllClassInVM()[i];
					if (className.Equals(foundClass.FullName))
					{
						return foundClass;
					}
				}
			}
			return null;
		}

		//----------------------------------------------------------------------
		//
		//  Private static methods
		//
		//----------------------------------------------------------------------
		private static System.String convertToDotNotation(System.String input)
		{
			// A null input becomes an empty string, so callers can compare or look up the result
			// without a null check.
			if (input != null)
			{
				return input.Replace('/', '.');
			}
			return "";
		}

		//----------------------------------------------------------------------
		//
		//  Private static data
		//
		//----------------------------------------------------------------------
		private static readonly com.melsabex.util.feedback.Module kModule = new com.melsabex.util.feedback.Module("CodeIntrospectionService");

		//----------------------------------------------------------------------
		//
		//  Public static classes
		//
		//----------------------------------------------------------------------
		internal class SimpleModeledClass : IModeledClass
		{
			internal System.Type cls;

			public virtual bool containsAnnotation(IClassName annotationName)
			{
				return false;
			}

			public virtual IteratorGlue getAllDeclaredMethods()
			{
				return null;
			}

			public virtual IClassName getClassName()
			{
				// A name that fails to parse prints a stack trace and returns null instead of
				// throwing.
				try
				{
					return ReflectedModeledClass.getClassName(cls);
				}
				catch (InvalidClassNameException e)
				{
					System.Console.Error.WriteLine(e.StackTrace);
				}
				return null;
			}

			public virtual IClassName getSuperClassName()
			{
				if (CoreCompat.GetBaseType(cls) == null)
				{
					return null;
				}

				try
				{
					return ReflectedModeledClass.getClassName(CoreCompat.GetBaseType(cls));
				}
				catch (InvalidClassNameException e)
				{
					SupportClass.WriteStackTrace(e, System.Console.Error);
				}
				return null;
			}

			public virtual bool hasSuperClass()
			{
				return !(CoreCompat.GetBaseType(cls) == null);
			}

			public virtual bool inheritsDirectlyFromInterface(IClassName interfaceName)
			{
				return false;
			}

			public virtual bool isInterface()
			{
				return CoreCompat.IsInterface(cls);
			}

			public virtual bool isValueType()
			{
				// Answers with IsPrimitive, so this reports true only for primitive types, not for
				// every value type.
				return CoreCompat.IsPrimitive(cls);
			}

			public virtual bool referencesClass(IClassName referencedName)
			{
				return false;
			}

			public static SimpleModeledClass getInstance(System.Type c)
			{
				SimpleModeledClass cls = new SimpleModeledClass();
				cls.cls = c;
				return cls;
			}

			public virtual bool isInstanceOf(IClassName interfaceName)
			{
				// Resolves the named type through ClassGlue relative to the wrapped class's
				// loader. If that load fails with a TypeLoadException, the class is reported as
				// not being an instance.
				try
				{
					System.Type intf = ClassGlue.forName(interfaceName.getReflectionFriendlyQualifiedNameString(), false, ClassGlue.getClassLoader(cls));
					return intf.IsAssignableFrom(cls);
				}
				catch (TypeLoadException e)
				{
					return false;
				}
			}

            public void debugDump(PrintWriterGlue log)
			{
			}
		}

		//----------------------------------------------------------------------
		//
		//  Public static classes
		//
		//----------------------------------------------------------------------
		internal class SimpleModeledMethod : IModeledMethod
		{
			/// <summary> The method name</summary>
			internal IMethodName methodName;

			/// <summary> The underlying method</summary>
			internal System.Reflection.MethodInfo method;

			public virtual void  setMethod(System.Reflection.MethodInfo m)
			{
				getMethodNameFromMethod(m);
			}

			public SimpleModeledMethod(System.Reflection.MethodInfo m)
			{
				getMethodNameFromMethod(m);
			}

			private void  getMethodNameFromMethod(System.Reflection.MethodInfo m)
			{
				// A null argument, or a name that fails to parse, leaves both fields unchanged and
				// prints a stack trace for the parse failure. A probe built with null therefore
				// has no method until setMethod succeeds.
				if (m == null)
				{
					return ;
				}
				try
				{
					methodName = ReflectedModeledMethod.getMethodName(m);
					method = m;
				}
				catch (InvalidMethodDescriptorException imde)
				{
					System.Console.Error.WriteLine(imde.StackTrace);
				}
				catch (InvalidMethodNameException imne)
				{
					System.Console.Error.WriteLine(imne.StackTrace);
				}
			}

			public virtual bool containsAnnotation(IClassName annotationName)
			{
				IModeledMethod tmp = ReflectedModeledMethod.getModeledMethod(method);
				return tmp.containsAnnotation(annotationName);
			}

			public virtual IMethodName getMethodName()
			{
				return methodName;
			}

			public virtual IModeledClass getModeledClass()
			{
				IModeledMethod tmp = ReflectedModeledMethod.getModeledMethod(method);
				return tmp.getModeledClass();
			}

			public virtual System.Type getUnderlyingClass()
			{
				return ((System.Reflection.MemberInfo) method).DeclaringType;
			}

			public virtual IMethodSignature getSignature()
			{
				if (methodName != null)
				{
					return methodName.getSignature();
				}
				// Getters that rely on the method or its parsed name throw NotSupportedException
				// when that field has not been set.
				throw new System.NotSupportedException(NOT_IMPLEMENTED);
			}

			public virtual bool hasBytecode()
			{
				if (method != null)
				{
					// A method counts as having bytecode exactly when it is not abstract.
					return ! isAbstract();
				}
				throw new System.NotSupportedException(NOT_IMPLEMENTED);
			}

			public virtual bool isClassConstructor()
			{
				if (method != null)
				{
					// Checks the method name against "<clinit>"; the instance-constructor check
					// below compares against "<init>".
					return ((System.Reflection.MemberInfo) method).Name.Equals("<clinit>");
				}
				throw new System.NotSupportedException(NOT_IMPLEMENTED);
			}

			public virtual bool isComplex()
			{
				return true;
			}

			public virtual bool isComplex(bool includeRestricted)
			{
				return true;
			}

			public virtual bool isEntryPoint()
			{
				if (method != null)
				{
					return ((System.Reflection.MemberInfo) method).Name.Equals("main");
				}
				throw new System.NotSupportedException(NOT_IMPLEMENTED);
			}

			public virtual bool isInstanceConstructor()
			{
				if (method != null)
				{
					return ((System.Reflection.MemberInfo) method).Name.Equals("<init>");
				}
				throw new System.NotSupportedException(NOT_IMPLEMENTED);
			}

			public virtual bool isRemote()
			{
				if (method != null)
				{
					try
					{
						// Reports remote only if the method's declared exception types include the
						// type loaded under this name. Any failure, including a failed load,
						// answers false.
						System.Type remote = ClassGlue.forName("java.rmi.RemoteException");
                        object[] exceptions = MethodGlue.getExceptionTypes(method);
						return ArraysGlue.asList(exceptions).contains(remote);
					}
					catch (System.Exception e)
					{
						return false;
					}
				}
				throw new System.NotSupportedException(NOT_IMPLEMENTED);
			}


			public virtual bool isStatic()
			{
				if (method != null)
				{
					return method.IsStatic;
				}
				throw new System.NotSupportedException(NOT_IMPLEMENTED);
			}

			public static SimpleModeledMethod getInstance(System.Reflection.MethodInfo m)
			{
				return new ACodeIntrospectionService.SimpleModeledMethod(m);
			}

			public virtual bool isAbstract()
			{
				return method.IsAbstract;
			}
		}

		//----------------------------------------------------------------------
		//
		//  Private data
		//
		//----------------------------------------------------------------------
		private IAgent fAgent;
		/// <summary>
		/// Receives trace and debug messages from the lookups.
		/// </summary>
		private IModuleFeedbackChannel fFeedback;
		/// <summary>
		/// Supplies the class repository, which is fetched again on each public call.
		/// </summary>
		private IDynamicInstrumentationTransformer fTransformer;
		/// <summary>
		/// Decides whether a method may be redefined and whether it already has tracers.
		/// </summary>
		private IDynamicInstrumentationFilter fFilter;
		private const System.String NOT_IMPLEMENTED = "Not implemented";
		/// <summary>
		/// Message prefixes that are combined with the offending name and stored on a
		/// ClassMethodName when a lookup fails.
		/// </summary>
		private const System.String INVALID_METHOD_NAME_IN_DYNAMIC_INTRUMENTATION_REQUEST = "Invalid method name in dynamic intrumentation request: ";
		private const System.String INVALID_CLASS_NAME_IN_DYNAMIC_INTRUMENTATION_REQUEST = "Invalid class name in dynamic intrumentation request: ";
	}
}
