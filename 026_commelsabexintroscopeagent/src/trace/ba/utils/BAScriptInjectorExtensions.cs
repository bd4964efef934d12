/*
 * Both methods share one static flag, so whichever is called first adds the script injector,
 * either directly as middleware or through a startup filter, and later calls to either do nothing.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;

namespace com.melsabex.introscope.agent.trace.ba.utils
{
	public static class BAScriptInjectorExtensions
	{
		private static bool addFlag = false;

		public static void UseBAScriptInjector(this IApplicationBuilder builder)
		{
			if (!addFlag)
			{
				addFlag=true;
				builder.UseMiddleware<BAScriptInjectorMiddleware>();
			}
		}

		public static void UseBAScriptInjector(this IServiceCollection services)
		{
			if (!addFlag)
			{
				addFlag = true;
				services.AddSingleton<IStartupFilter, BAScriptInjectionStartupFilter>();
			}
		}
	}
}
