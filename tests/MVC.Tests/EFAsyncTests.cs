using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.spec.metric;
using Microsoft.EntityFrameworkCore;
using Xunit;
using TracerUtilities = com.melsabex.diagnos.cmp.tracer.TracerUtilities;

namespace MVC.Tests
{
	public class Invoice
	{
		public int Id { get; set; }
	}

	/// <summary>An Entity Framework Core context on SQLite (a database file in the temp folder).</summary>
	public class BillingContext : DbContext
	{
		public DbSet<Invoice> Invoices { get; set; }

		protected override void OnConfiguring(DbContextOptionsBuilder options)
		{
			options.UseSqlite("Data Source=" + Path.Combine(Path.GetTempPath(), "MVC.Tests-billing.db"));
		}
	}

	public class EFAsyncTests
	{
		// EFAsync.pbd's line on IAsyncEnumerator`1 MoveNextAsync, as the probe builder encodes it
		private const string kEncoding = ",com.melsabex.introscope.agent.tracing.ef.AsyncEntityAccessBlamePointTracer,name=EntityFramework|{context}|{entity}&nameformatter=com.melsabex.introscope.agent.tracing.ef.EntityAccessNameFormatter";
		private const string kDescriptor = "[System.Threading.Tasks.Extensions]System.Threading.Tasks.ValueTask`1()";

		/// <summary>
		/// A real EF Core query, its enumerator's MoveNextAsync run in the probe EFAsync.pbd puts
		/// there: the extension names the metric by the context and entity types, one response per
		/// query (the calls after the first find the enumerator's data reader and are skipped).
		/// </summary>
		[Fact]
		public async Task QueryEnumerationReportsUnderItsContextAndEntity()
		{
			AgentProcess.start();
			using (BillingContext billing = new BillingContext())
			{
				billing.Database.EnsureDeleted();
				billing.Database.EnsureCreated();
				billing.Invoices.Add(new Invoice { Id = 1 });
				billing.Invoices.Add(new Invoice { Id = 2 });
				billing.SaveChanges();
			}
			List<Invoice> rows = new List<Invoice>();
			MelsabexTransactionStructure.getInstance().harvestForTimeslice();
			// the request the query runs in (a controller action)
			IMethodTracer request = AgentShim.ProbeBuilderEntryPoint_loadTracer(9201, "Billing.InvoicesController", "List", "[mscorlib]System.Void()", null,
				",com.melsabex.introscope.agent.MVC.ControllerFrontendTracer,name=MVC|Invoices|List");
			using (BillingContext billing = new BillingContext())
			{
				IAsyncEnumerator<Invoice> enumerator = billing.Invoices.AsAsyncEnumerable().GetAsyncEnumerator();
				Type type = enumerator.GetType().GetGenericTypeDefinition();
				while (true)
				{
					IParameterizedMethodTracer tracer = AgentShim.ProbeBuilderEntryPoint_loadParameterizedTracer(TracerUtilities.calculateProbeHashCode(type.FullName, "MoveNextAsync", kDescriptor, kEncoding),
						type.FullName, "MoveNextAsync", kDescriptor, enumerator, kEncoding);
					tracer.IMethodTracer_startTrace();
					ValueTask<bool> next = enumerator.MoveNextAsync();
					tracer.IParameterizedMethodTracer_setReturnValue((object) next);
					tracer.IMethodTracer_finishTrace();
					if (!await next)
					{
						break;
					}
					rows.Add(enumerator.Current);
				}
			}
			request.IMethodTracer_finishTrace();

			Assert.Equal(2, rows.Count);
			AgentMetricData[] harvested = MelsabexTransactionStructure.getInstance().harvestForTimeslice();
			Assert.Equal(1L, (long) Assert.Single(harvested, d => d.getAgentMetric().ToString(null) == "EntityFramework|BillingContext|Invoice:Responses Per Interval").getTimeslicedValue().getValueAsDouble(-1));
		}
	}
}
