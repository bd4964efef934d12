using com.melsabex.util.classfile;
using com.melsabex.util.classfile.dotnet;
using Xunit;

namespace melsabex.Agent.Tests.Util
{
	/// <summary>
	/// The probe builder writes each traced method's signature as descriptor text into the
	/// instrumented code, and the agent parses it back: the text must round-trip, with commas
	/// inside assembly names and generic arguments kept in their type.
	/// </summary>
	public class ClassfileTests
	{
		[Fact]
		public void MethodDescriptorRoundTripsAndRejectsMalformedText()
		{
			string descriptor = "[mscorlib]System.Void([System.Web, Version=4.0.0.0]System.Web.HttpContext,[mscorlib]System.Int32)";
			IMethodSignature signature = new MethodSignature(descriptor);

			Assert.Equal(2, signature.getParameterCount());
			Assert.True(signature.getReturnSlotSignature().isVoid());
			Assert.True(signature.getParameterSignatureByIndex(1).isSInt32());
			Assert.Equal(descriptor, signature.getSignatureString());
			Assert.Equal(signature, new MethodSignature(signature.getSignatureString()));

			IMethodSignature noParameters = new MethodSignature("[mscorlib]System.String()");
			Assert.Equal(0, noParameters.getParameterCount());
			Assert.True(noParameters.getReturnSlotSignature().isString());

			Assert.Throws<InvalidMethodDescriptorException>(() => new MethodSignature("System.Void"));
			Assert.Throws<InvalidMethodDescriptorException>(() => new MethodSignature("(System.Int32)"));
			Assert.Throws<InvalidMethodDescriptorException>(() => new MethodSignature("System.Void(System.Int32,)"));
		}
	}
}
