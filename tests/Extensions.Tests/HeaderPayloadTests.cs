/*
 * Checks the header value the decorator builds: pairs added out of order come out in slot order,
 * in each of the four security forms. The second test runs the decorator tracer on an ASP.NET
 * request that carries a caller GUID, then reads both response headers it writes.
 */
using System;
using System.Text;
using System.Web;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.servletheaderdecorator;
using com.melsabex.introscope.agent.servletheaderdecorator.ws;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.properties;
using com.melsabex.util;
using com.melsabex.util.obfuscation;
using Xunit;

namespace Extensions.Tests
{
	/// <summary>
	/// The decorator's header value: "slot=value" pairs in slot order, in clear, Base64, or masked
	/// (obfuscated, encrypted: each with its own seed) and then Base64, per the security setting.
	/// On an ASP.NET request the tracer writes it into the response headers x-melsabex-info (the
	/// correlation GUID, the caller's when the request brings one) and x-melsabex-servlet.
	/// </summary>
	public class HeaderPayloadTests
	{
		/// <summary>
		/// The expected clear form has slots 1, 3, 4, 8 in ascending order, and "Default;aspx" is
		/// escaped as Default%3Baspx so that its semicolon does not split a pair.
		/// </summary>
		private const string kClear = "1=127.0.0.1;3=Default%3Baspx;4=42;8=db:5432,cache:6379";

		private static string payload(int encoding)
		{
			TranInfoPayload payload = new TranInfoPayload();
			payload.setEncoding(encoding);
			// Slots are added as 8, 4, 1, 3, so kClear shows that toPayloadString sorts them.
			payload.addParameter(8, "db:5432,cache:6379");
			payload.addParameter(4, "42");
			payload.addParameter(1, "127.0.0.1");
			payload.addParameter(3, "Default;aspx");
			return payload.toPayloadString();
		}

		private static string unmask(string header, int seed)
		{
			// Base64-decodes the header to signed bytes and undoes the transform in place with the
			// given seed. The (Array) cast then lets the sbyte[] be read as byte[] for UTF-8
			// decoding.
			sbyte[] bytes = Base64.decode(header, Base64.kNoOptions);
			new SimpleDecryptor(seed).transformInPlace(bytes);
			return Encoding.UTF8.GetString((byte[]) (Array) bytes);
		}

		[Fact]
		public void PayloadIsWrittenInTheFormOfEachSecuritySetting()
		{
			Assert.Equal(kClear, payload(TranInfoPayload.kEncodingClear));
			Assert.Equal(kClear, Encoding.UTF8.GetString((byte[]) (Array) Base64.decode(payload(TranInfoPayload.kEncodingBase64), Base64.kNoOptions)));

			string obfuscated = payload(TranInfoPayload.kEncodingObfuscated);
			string encrypted = payload(TranInfoPayload.kEncodingEncrypted);
			// The same input gives different masked forms, because each setting has its own seed,
			// and the masked bytes must not show the address in clear.
			Assert.NotEqual(obfuscated, encrypted);
			Assert.DoesNotContain("127.0.0.1", Encoding.UTF8.GetString(Convert.FromBase64String(obfuscated)));
			Assert.Equal(kClear, unmask(obfuscated, 180150000));
			Assert.Equal(kClear, unmask(encrypted, 3939834));
		}

		[Fact]
		public void DecoratorTracerWritesBothHeadersOnTheResponse()
		{
			AgentProcess.start();
			// The request brings x-melsabex-guid, so x-melsabex-info must carry CALLER-GUID.
			HttpContext context = new HttpContext(new CorrelationTests.HeaderWorkerRequest(new string[][] { new string[] { "x-melsabex-guid", "CALLER-GUID" } }));
			AttributeListing parameters = new AttributeListing();
			parameters.put(ITracerFactory_Fields.kNameKey, "HTTPHeaderDecorator");
			IParameterizedMethodTracer tracer = AgentShim.ProbeBuilderEntryPoint_loadParameterizedTracer(7501, "Shop.Page", "ProcessRequest", "[mscorlib]System.Void([System.Web]System.Web.HttpContext)", null, typeof(HTTPHeaderDecorator).FullName + "," + parameters.save());
			tracer.IParameterizedMethodTracer_setParameter(0, (object) context);
			tracer.IMethodTracer_startTrace();
			tracer.IMethodTracer_finishTrace();

			Assert.Equal("0=CALLER-GUID", context.Response.Headers["x-melsabex-info"]);
			string servlet = context.Response.Headers["x-melsabex-servlet"];
			Assert.StartsWith("1=", servlet);
			Assert.Contains(";2=ExtensionsTests;3=Page;4=", servlet);
			// Slot 8 is written even though it is empty.
			Assert.Contains(";8=;", servlet);
		}
	}
}
