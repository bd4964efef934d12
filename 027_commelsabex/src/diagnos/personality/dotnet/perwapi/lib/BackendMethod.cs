/*
 * Adapts a MethodDef and its ILReader to IBackendMethod, and loads the method's byte codes only
 * when they are first needed. Most queries pass straight to the MethodDef. Any member that touches
 * instructions, max stack or locals first calls faultInInstructions, which reads the byte codes
 * once and wraps the code buffer in MethodInstructions. Write turns the current locals into a
 * signature registered with the reader and then emits the code buffer. AlwaysParseBackendMethod
 * does the load in its constructor instead.
 */
using System;
using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
using com.melsabex.wilyassert;
using com.melsabex.diagnos.personality.dotnet.perwapi.cil;
using com.melsabex.diagnos.personality.dotnet.perwapi.model;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
	internal class BackendMethod : IBackendMethod
	{
		private readonly ILReader fReader;
		private readonly MethodDef fMethod;
		/// <summary>
		/// Set after the first load, so faultInInstructions reads the byte codes at most once per
		/// instance; fInstructions stays null until then.
		/// </summary>
		private bool fFaultedAlready;
		
		private Instructions fInstructions ;
		
		public BackendMethod(ILReader reader, MethodDef method)
		{
			fReader = reader;
			fMethod = method;
			fFaultedAlready = false;
			fInstructions = null;
		}
		
		protected void faultInInstructions()
		{
			if ( !fFaultedAlready )
			{
				fReader.ScopedReadByteCodes(fMethod);
				fInstructions = new MethodInstructions( fReader, fMethod.GetCodeBuffer() );
				fFaultedAlready = true;
			}
		}
		
		public String Name()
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
        
		public virtual bool HasInstructions()
		{
			return true;
		}
		
		public Instructions GetInstructions()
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

		public void AddLocal(Local newLocal)
		{		
			faultInInstructions();
			// Class-typed locals are registered with the reader as type references before they are
			// added to the method; AddLocal_Optimized skips this step.
			if ( newLocal.LocalType is Class )
				fReader.addTypeRef((Class)(newLocal.LocalType));
			fMethod.AddLocal( newLocal );
		}
        
		public void AddLocal_Optimized(Local newLocal)
		{	
			faultInInstructions();
			fMethod.AddLocal( newLocal ); 
		}
        
		public Class GetParentClass()
		{
			return fMethod.GetParentClass();
		}
        
		public CustomAttribute[] GetCustomAttributes()
		{
			Assertion.unimplemented();
			return null;
		}
        
		public void AddCustomAttribute(Method cTorMeth, byte[] val)
		{
			fReader.addCustomAttribute(cTorMeth, val);
		}
        
		public void Write(MethodWriter writer)
		{
			faultInInstructions();
			// Stays 0 when the method has no locals, so CheckCode gets no local signature.
			uint localSigIx = 0;
			if (fMethod.GetLocals() != null)
			{
				LocalSig locals = new LocalSig(fMethod.GetLocals());
				localSigIx = fReader.addLocalSignature(locals);
			}
            
			// CheckCode receives the local signature index, the init-locals flag and the max stack
			// before the buffer is written.
			fMethod.GetCodeBuffer().CheckCode(localSigIx, fMethod.GetInitLocalsFlag(), fMethod.GetMaxStack() );
			fMethod.GetCodeBuffer().Write(writer);
		}
	}

    internal class AlwaysParseBackendMethod : BackendMethod
    {
        public AlwaysParseBackendMethod(ILReader reader, MethodDef method) : base(reader, method)
        {
            faultInInstructions();
        }
		
        public override bool HasInstructions()
        {
            // The constructor has already loaded the code, so this reports whether loading
            // produced an instruction wrapper, instead of the base class's constant true.
            return (GetInstructions() != null);
        }
    }
}
