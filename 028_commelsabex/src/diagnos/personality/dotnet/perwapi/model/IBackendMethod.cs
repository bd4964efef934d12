using com.melsabex.diagnos.personality.dotnet.perwapi.lib;


namespace com.melsabex.diagnos.personality.dotnet.perwapi.model
{

// ---------------------------------------------------------------------------
	/// <summary>
	/// Interface to retrieve class/method information without actual
	/// <see cref="Method"/> calls
	/// </summary>
	public interface IBackendMethod
	{
		string Name();
		bool HasEntryPoint();
		bool IsStatic();
		bool IsAbstract();
		bool IsCIL();
		bool HasInstructions();
		Instructions GetInstructions();
		Type[] GetParTypes();
		Type GetRetType();
		/// <summary>
		/// The max stack size is passed directly to the output file.
		/// This does no calculation.
		/// </summary>
		/// <returns>how much stack space is used when executing the method</returns>
		int GetMaxStack();
		/// <summary>
		/// GetMaxStack reports the stored value without recalculating it, so code that adds
		/// instructions must raise this itself.
		/// </summary>
		void SetMaxStack(int maxStack);

		/// <summary>
		/// Unlike AddLocal_Optimized, this forces mandatory use of the InitLocal attribute.
		/// </summary>
		void AddLocal(Local newLocal);

        ///same as AddLocal but doesn't force mandatory use of InitLocal attrib
        void AddLocal_Optimized(Local newLocal);

		Class GetParentClass();

		CustomAttribute[] GetCustomAttributes();
		void AddCustomAttribute(Method ctorMeth, byte[] val);
		}
	}
