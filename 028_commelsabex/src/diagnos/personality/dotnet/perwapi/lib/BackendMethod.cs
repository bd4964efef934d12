/*
 * Adapts a MethodDef read by an ILReader to IBackendMethod, reading the method's bytecode lazily.
 * Any call that needs the body (instructions, max stack, adding locals, writing) first calls
 * faultInInstructions, which reads the body once and wraps its code buffer in MethodInstructions.
 * Name, flags and signature types come straight from the MethodDef without reading the body. Write
 * emits the finished body through a MethodWriter such as ILWriter.
 */
using System;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
	internal class BackendMethod : com.melsabex.diagnos.personality.dotnet.perwapi.model.IBackendMethod
	{
		private readonly ILReader fReader;
		private readonly MethodDef fMethod;
		/// <summary>
		/// Set once the body has been read, so the bytecode is never read a second time for this
		/// object.
		/// </summary>
		private bool fFaultedAlready;
		private com.melsabex.diagnos.personality.dotnet.perwapi.model.Instructions fInstructions;
		public BackendMethod(ILReader reader, MethodDef method)
		{
			fReader = reader;
			fMethod = method;
			fFaultedAlready = false;
			fInstructions = null;
		}

		/// <summary>
		/// Runs at most once per object. The code buffer is wrapped only after ScopedReadByteCodes
		/// has run for this method.
		/// </summary>
		protected void faultInInstructions()
		{
			if (!fFaultedAlready)
			{
				fReader.ScopedReadByteCodes(fMethod);
				fInstructions = new MethodInstructions(fReader, fMethod.GetCodeBuffer());
				fFaultedAlready = true;
			}
		}

		#region IBackendMethod Members

		public string Name()
		{
			return fMethod.Name();
		}

		public bool HasEntryPoint()
		{
			return fMethod.HasEntryPoint();
		}

		public bool IsStatic()
		{
			return fMethod.IsStatic();
		}

		public bool IsAbstract()
		{
			return fMethod.IsAbstract();
		}

		public bool IsCIL()
		{
			return fMethod.IsCIL();
		}

		/// <summary>
		/// The base class always reports that instructions exist; AlwaysParseBackendMethod
		/// overrides this with a real check.
		/// </summary>
		public virtual bool HasInstructions()
		{
			return true;
		}

		public com.melsabex.diagnos.personality.dotnet.perwapi.model.Instructions GetInstructions()
		{
			faultInInstructions();
			return fInstructions;
		}

		public Type[] GetParTypes()
		{
			return fMethod.GetParTypes();
		}

		public Type GetRetType()
		{
			return fMethod.GetRetType();
		}

		public int GetMaxStack()
		{
			faultInInstructions();
			return fMethod.GetMaxStack();
		}

		public void SetMaxStack(int maxStack)
		{
			faultInInstructions();
			fMethod.SetMaxStack(maxStack);
		}

		/// <summary>
		/// A local whose type is a Class is first registered with the reader as a type reference.
		/// AddLocal_Optimized adds the local without that step.
		/// </summary>
		public void AddLocal(Local newLocal)
		{
			faultInInstructions();
			if (newLocal.LocalType is Class)
			{
				fReader.addTypeRef((Class)newLocal.LocalType);
			}
			fMethod.AddLocal(newLocal);
		}

		public void AddLocal_Optimized(Local newLocal)
		{
			faultInInstructions();
			fMethod.AddLocal(newLocal);
		}

		public Class GetParentClass()
		{
			return fMethod.GetParentClass();
		}

		public CustomAttribute[] GetCustomAttributes()
		{
			com.melsabex.wilyassert.Assertion.unimplemented();
			return null;
		}

		public void AddCustomAttribute(Method cTorMeth, byte[] val)
		{
			fReader.addCustomAttribute(cTorMeth, val);
		}

		#endregion

		/// <summary>
		/// With no locals, the local signature index stays 0. Otherwise the locals' signature is
		/// added to the reader and the index it returns is used. CheckCode gets that index, the
		/// init-locals flag and the max stack before the code buffer is written.
		/// </summary>
		public void Write(MethodWriter writer)
		{
			faultInInstructions();
			uint localSigIndex = 0;
			if (fMethod.GetLocals() != null)
			{
				LocalSig localSig = new LocalSig(fMethod.GetLocals());
				localSigIndex = fReader.addLocalSignature(localSig);
			}

			fMethod.GetCodeBuffer().CheckCode(localSigIndex, fMethod.GetInitLocalsFlag(),
						fMethod.GetMaxStack(), null);
			fMethod.GetCodeBuffer().Write(writer, false);

		}
	}
}
