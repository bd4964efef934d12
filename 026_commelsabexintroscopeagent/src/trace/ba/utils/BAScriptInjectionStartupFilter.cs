/*
 * Puts the script injection middleware at the front of the pipeline: the returned action adds it
 * and then runs the next configuration step.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using System;

namespace com.melsabex.introscope.agent.trace.ba.utils
{
	public class BAScriptInjectionStartupFilter : IStartupFilter
	{
		public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next)
		{
			return app =>
			{
				app.UseMiddleware<BAScriptInjectorMiddleware>();
				next(app);
			};
		}
	}
}
