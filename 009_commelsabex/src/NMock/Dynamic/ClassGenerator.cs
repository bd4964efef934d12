/*
 * Builds proxy classes at run time. Generate gathers the methods of every interface that
 * InterfaceLister reports for the type. Under one shared lock it emits a new sealed type into a
 * single dynamic module, then creates an instance with the handler and the same method array. Each
 * emitted method fetches its own MethodInfo from that array by a fixed index, packs its arguments
 * into an object array, calls Invoke and converts the result to the declared return type. The
 * array passed to the constructor must be the one the indexes were baked from.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;

namespace NMock.Dynamic
{
	/// <summary>
	/// Builds, with Reflection.Emit, a class implementing an interface (and the interfaces it
	/// extends) whose every method hands the call to an <see cref="IInvocationHandler"/>.
	/// Primitive arguments are boxed, and primitive results unboxed, through the Java glue boxes
	/// of <see cref="BoxingMethods"/>; a null result of a value type gives its default value.
	/// </summary>
	public class ClassGenerator
	{
		/// <summary>
		/// Created on first build and shared by every generator; this field and sTypeCount are only
		/// touched while sLock is held.
		/// </summary>
		private static ModuleBuilder sModule;
		/// <summary>
		/// Keeps type names unique within the module: for example, the third build, for an
		/// interface named IFoo, defines "Proxy3_IFoo".
		/// </summary>
		private static int sTypeCount;
		private static readonly object sLock = new object();

		private readonly Type fType;
		private readonly IInvocationHandler fHandler;

		/// <summary>A generator of proxies of <paramref name="type"/> calling <paramref name="handler"/>.</summary>
		public ClassGenerator(Type type, IInvocationHandler handler)
		{
			fType = type;
			fHandler = handler;
		}

		/// <summary>A new proxy instance.</summary>
		public virtual object Generate()
		{
			ArrayList methods = new ArrayList();
			// Type.GetMethods on an interface leaves out the methods of the interfaces it extends,
			// so each listed interface is asked in turn; any non-interface type from the lister is
			// skipped.
			foreach (Type t in new InterfaceLister().List(fType))
			{
				if (t.IsInterface)
				{
					methods.AddRange(t.GetMethods());
				}
			}
			MethodInfo[] methodArray = (MethodInfo[]) methods.ToArray(typeof(MethodInfo));
			Type proxyType;
			// The lock covers the lazy module creation and the counter increment as well as the
			// type build itself.
			lock (sLock)
			{
				proxyType = buildType(methodArray);
			}
			// The argument order must match the emitted constructor's signature: the handler
			// first, then the method array.
			return Activator.CreateInstance(proxyType, new object[] { fHandler, methodArray });
		}

		private Type buildType(MethodInfo[] methods)
		{
			if (sModule == null)
			{
				AssemblyBuilder assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("NMockDynamicProxies"), AssemblyBuilderAccess.Run);
				sModule = assembly.DefineDynamicModule("NMockDynamicProxies");
			}
			TypeBuilder typeBuilder = sModule.DefineType("Proxy" + (++sTypeCount) + "_" + fType.Name, TypeAttributes.Public | TypeAttributes.Class | TypeAttributes.Sealed);
			typeBuilder.AddInterfaceImplementation(fType);
			FieldBuilder handlerField = typeBuilder.DefineField("fHandler", typeof(IInvocationHandler), FieldAttributes.Private);
			FieldBuilder methodsField = typeBuilder.DefineField("fMethods", typeof(MethodInfo[]), FieldAttributes.Private);

			// The emitted constructor calls object's constructor, then stores its two arguments in
			// fHandler and fMethods.
			ConstructorBuilder ctor = typeBuilder.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, new Type[] { typeof(IInvocationHandler), typeof(MethodInfo[]) });
			ILGenerator il = ctor.GetILGenerator();
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Call, typeof(object).GetConstructor(Type.EmptyTypes));
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldarg_1);
			il.Emit(OpCodes.Stfld, handlerField);
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldarg_2);
			il.Emit(OpCodes.Stfld, methodsField);
			il.Emit(OpCodes.Ret);

			MethodInfo invoke = typeof(IInvocationHandler).GetMethod("Invoke");
			for (int m = 0; m < methods.Length; m++)
			{
				emitMethod(typeBuilder, methods[m], m, handlerField, methodsField, invoke);
			}
			return typeBuilder.CreateType();
		}

		private static void emitMethod(TypeBuilder typeBuilder, MethodInfo method, int index, FieldInfo handlerField, FieldInfo methodsField, MethodInfo invoke)
		{
			ParameterInfo[] parameters = method.GetParameters();
			Type[] parameterTypes = new Type[parameters.Length];
			for (int i = 0; i < parameters.Length; i++)
			{
				parameterTypes[i] = parameters[i].ParameterType;
			}
			// Explicit implementation, so methods of the same signature in two interfaces both work.
			MethodBuilder methodBuilder = typeBuilder.DefineMethod(method.DeclaringType.FullName + "." + method.Name + "#" + index,
				MethodAttributes.Private | MethodAttributes.Virtual | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.NewSlot,
				method.ReturnType, parameterTypes);
			typeBuilder.DefineMethodOverride(methodBuilder, method);
			ILGenerator il = methodBuilder.GetILGenerator();

			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldfld, handlerField);
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldfld, methodsField);
			// Loads this method's MethodInfo from fMethods, so the handler is told the interface
			// method that was called, not the emitted private one.
			il.Emit(OpCodes.Ldc_I4, index);
			il.Emit(OpCodes.Ldelem_Ref);
			il.Emit(OpCodes.Ldc_I4, parameters.Length);
			il.Emit(OpCodes.Newarr, typeof(object));
			for (int i = 0; i < parameters.Length; i++)
			{
				il.Emit(OpCodes.Dup);
				il.Emit(OpCodes.Ldc_I4, i);
				// Argument 0 is the proxy itself, hence i + 1. A by-ref parameter is dereferenced
				// so the handler gets the value, with Ldobj for value types and Ldind_Ref for
				// references.
				il.Emit(OpCodes.Ldarg, (short) (i + 1));
				Type type = parameterTypes[i];
				if (type.IsByRef)
				{
					type = type.GetElementType();
					if (type.IsValueType)
					{
						il.Emit(OpCodes.Ldobj, type);
					}
					else
					{
						il.Emit(OpCodes.Ldind_Ref);
					}
				}
				emitBox(il, type);
				il.Emit(OpCodes.Stelem_Ref);
			}
			// The stack now holds the handler, the MethodInfo and the argument array, in the order
			// Invoke takes them.
			il.Emit(OpCodes.Callvirt, invoke);
			emitUnbox(il, method.ReturnType);
			il.Emit(OpCodes.Ret);
		}

		private static void emitBox(ILGenerator il, Type type)
		{
			if (!type.IsValueType)
			{
				return;
			}
			// A type with a glue box is wrapped by that box's constructor; any other value type
			// uses a plain CLR box.
			ConstructorInfo box = BoxingMethods.getBoxingConstructor(type);
			if (box != null)
			{
				il.Emit(OpCodes.Newobj, box);
			}
			else
			{
				il.Emit(OpCodes.Box, type);
			}
		}

		private static void emitUnbox(ILGenerator il, Type type)
		{
			if (type == typeof(void))
			{
				// For a void method, the result of Invoke is discarded.
				il.Emit(OpCodes.Pop);
				return;
			}
			if (!type.IsValueType)
			{
				il.Emit(OpCodes.Castclass, type);
				return;
			}
			LocalBuilder result = il.DeclareLocal(type);
			Label isNull = il.DefineLabel();
			Label done = il.DefineLabel();
			// The copy is consumed by the null test, and the original is kept for unboxing or
			// popping.
			il.Emit(OpCodes.Dup);
			il.Emit(OpCodes.Brfalse, isNull);
			MethodInfo unbox = BoxingMethods.getUnboxingMethod(type);
			if (unbox != null)
			{
				// The cast to the box type lets the unboxing method be called on the object that
				// Invoke returned.
				il.Emit(OpCodes.Castclass, unbox.DeclaringType);
				il.Emit(OpCodes.Callvirt, unbox);
			}
			else
			{
				il.Emit(OpCodes.Unbox_Any, type);
			}
			il.Emit(OpCodes.Br, done);
			il.MarkLabel(isNull);
			// A null result becomes the type's default value through a zeroed local; for example,
			// an int method returns 0.
			il.Emit(OpCodes.Pop);
			il.Emit(OpCodes.Ldloca, result);
			il.Emit(OpCodes.Initobj, type);
			il.Emit(OpCodes.Ldloc, result);
			il.MarkLabel(done);
		}
	}
}
