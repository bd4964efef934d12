/*
 * Looks up tracer encodings for modeled methods; hasTracerEncoding lets a caller check before
 * calling getTracerEncoding.
 */
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.classfile;
namespace com.melsabex.introscope.agent.transformer.dynamic
{
	public interface ITracerProviderService
	{
		bool hasTracerEncoding(IModeledMethod method);
		TracerEncoding getTracerEncoding(IModeledMethod method);
	}
}
