using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace com.melsabex.introscope.agent.transformer.dynamic
{
	/// <summary>
	/// Walks the IL of one method body (Globals.LoadOpCodes must have run) and lists the methods it
	/// calls. Constructors and tokens that can't be resolved are left out.
	/// </summary>
	public class MethodBodyParser
	{
		private readonly MethodBase fMethod;

		public MethodBodyParser(MethodBase method)
		{
			fMethod = method;
		}

		/// <summary>
		/// The targets of call, callvirt and ldftn/ldvirtftn in code order, repeats included.
		/// A method without a body (abstract, extern) gives an empty list.
		/// </summary>
		public List<MethodInfo> GetMethodCalls()
		{
			List<MethodInfo> calls = new List<MethodInfo>();
			MethodBody body = fMethod.GetMethodBody();
			if (body == null)
			{
				return calls;
			}
			byte[] il = body.GetILAsByteArray();
			Type[] typeArguments = fMethod.DeclaringType != null && fMethod.DeclaringType.IsGenericType ? fMethod.DeclaringType.GetGenericArguments() : null;
			Type[] methodArguments = fMethod.IsGenericMethod ? fMethod.GetGenericArguments() : null;
			int position = 0;
			while (position < il.Length)
			{
				OpCode code;
				int value = il[position++];
				if (value == 0xfe)
				{
					code = Globals.sMultiByteOpCodes[il[position++]];
				}
				else
				{
					code = Globals.sSingleByteOpCodes[value];
				}
				if (code.OperandType == OperandType.InlineMethod)
				{
					int token = BitConverter.ToInt32(il, position);
					if (code == OpCodes.Call || code == OpCodes.Callvirt || code == OpCodes.Ldftn || code == OpCodes.Ldvirtftn)
					{
						MethodInfo called = resolveMethod(token, typeArguments, methodArguments);
						if (called != null)
						{
							calls.Add(called);
						}
					}
				}
				position += getOperandSize(code, il, position);
			}
			return calls;
		}

		private MethodInfo resolveMethod(int token, Type[] typeArguments, Type[] methodArguments)
		{
			try
			{
				return fMethod.Module.ResolveMethod(token, typeArguments, methodArguments) as MethodInfo;
			}
			catch (ArgumentException)
			{
				return null;
			}
		}

		private static int getOperandSize(OpCode code, byte[] il, int position)
		{
			switch (code.OperandType)
			{
				case OperandType.InlineNone:
					return 0;
				case OperandType.ShortInlineBrTarget:
				case OperandType.ShortInlineI:
				case OperandType.ShortInlineVar:
					return 1;
				case OperandType.InlineVar:
					return 2;
				case OperandType.InlineI8:
				case OperandType.InlineR:
					return 8;
				case OperandType.InlineSwitch:
					return 4 + 4 * BitConverter.ToInt32(il, position);
				default:
					return 4;
			}
		}
	}
}
