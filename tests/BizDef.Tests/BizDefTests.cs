/*
 * Runs business-definition matching end to end against one in-process agent, started once from a
 * profile written to a fresh temp folder, and one definition support bean taken from it that every
 * test shares. Requests are real System.Web HttpContext objects that carry the fixed URL and query
 * and a "tier" cookie. Rules are tested alone, in sets, and as whole definitions pushed through
 * the support bean's private callback handler. Each reset replaces the definitions the previous
 * test installed. Lookups by request run inside a short front-end tracer invocation that is always
 * finished, even when an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Web;
using com.melsabex.apm.spec.tess.beans.bizdefinition;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.bizdef;
using com.melsabex.introscope.agent.bizdef.constants;
using com.melsabex.introscope.agent.bizdef.definition;
using com.melsabex.introscope.agent.bizdef.patternDef;
using com.melsabex.introscope.agent.bizdef.types;
using com.melsabex.introscope.agent.biztrxhttp.trace;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.asp.hc2;
using com.melsabex.introscope.agent.trace.servlet;
using com.melsabex.introscope.install;
using com.melsabex.introscope.spec.agent.beans.bizdef;
using com.melsabex.introscope.spec.agent.bizdef;
using com.melsabex.util.feedback;
using Xunit;

namespace melsabex.BizDef.Tests
{
	/// <summary>
	/// Business definitions reach the agent as TransactionComponents (from the server's definition
	/// library, then through its transaction-component callbacks); each id parameter becomes a rule
	/// that tests one part of a System.Web request (path, query, cookie, ...) with a name operation
	/// and a value operation, and a request is identified as the transaction whose rules all match.
	/// </summary>
	public class BizDefTests
	{
		/// <summary>
		/// Signature for the tracers loaded here that take no parameters.
		/// </summary>
		private const string kVoid = "[mscorlib]System.Void()";
		/// <summary>
		/// The request every rule case is evaluated against: path /shop/cart.aspx, with query
		/// parameters item=42 and mode=fast and no "coupon".
		/// </summary>
		private const string kUrl = "http://127.0.0.1/shop/cart.aspx";
		private const string kQuery = "item=42&mode=fast";

		/// <summary>
		/// Static initializers run in textual order, so the agent exists before the administrator
		/// factory below is built from it.
		/// </summary>
		private static readonly IAgent sAgent = startAgent();
		/// <summary>
		/// Shared by all tests; several tests reach its private fields by reflection.
		/// </summary>
		private static readonly IBizDefSupportBean sSupport = (IBizDefSupportBean) new BizDefAdministratorFactory(sAgent).getTraceSupportInstance();

		/// <summary>
		/// Traced cases: "coupon" is absent, so NAME_NOT_EXISTS holds and the "*" match fails.
		/// "it.m" as a name regex finds "item". "/cart*" fails against the path "/shop/cart.aspx".
		/// "as" is expected not to match "fast", so a value regex has to cover the whole value.
		/// </summary>
		[Theory]
		[InlineData("QUERY", "item", "LITERAL_NAME_OPERATION", "SIMPLE_MATCH_VALUE_OPERATION", "*", true)]
		[InlineData("QUERY", "coupon", "LITERAL_NAME_OPERATION", "SIMPLE_MATCH_VALUE_OPERATION", "*", false)]
		[InlineData("QUERY", "coupon", "LITERAL_NAME_OPERATION", "NAME_NOT_EXISTS_OPERATION", "", true)]
		[InlineData("QUERY", "item", "LITERAL_NAME_OPERATION", "NAME_NOT_EXISTS_OPERATION", "", false)]
		[InlineData("QUERY", "item", "LITERAL_NAME_OPERATION", "SIMPLE_MATCH_VALUE_OPERATION", "42", true)]
		[InlineData("COOKIE", "tier", "LITERAL_NAME_OPERATION", "SIMPLE_MATCH_VALUE_OPERATION", "gold", true)]
		[InlineData("QUERY", "item", "LITERAL_NAME_OPERATION", "SIMPLE_MATCH_VALUE_OPERATION", "43", false)]
		[InlineData("QUERY", "item", "LITERAL_NAME_OPERATION", "NOT_EQUALS_OPERATION", "43", true)]
		[InlineData("QUERY", "item", "LITERAL_NAME_OPERATION", "NOT_EQUALS_OPERATION", "42", false)]
		[InlineData("QUERY", "mode", "LITERAL_NAME_OPERATION", "REGEX_VALUE_OPERATION", "fa.t", true)]
		[InlineData("QUERY", "mode", "LITERAL_NAME_OPERATION", "REGEX_VALUE_OPERATION", "slow|medium", false)]
		[InlineData("QUERY", "it.m", "REGEX_NAME_OPERATION", "SIMPLE_MATCH_VALUE_OPERATION", "42", true)]
		[InlineData("QUERY", "x.*z", "REGEX_NAME_OPERATION", "SIMPLE_MATCH_VALUE_OPERATION", "42", false)]
		[InlineData("PATH", "Path", "LITERAL_NAME_OPERATION", "SIMPLE_MATCH_VALUE_OPERATION", "/shop/*", true)]
		[InlineData("PATH", "Path", "LITERAL_NAME_OPERATION", "SIMPLE_MATCH_VALUE_OPERATION", "/cart*", false)]
		[InlineData("QUERY", "mode", "LITERAL_NAME_OPERATION", "REGEX_VALUE_OPERATION", "as", false)]
		public void EachOperationTestsItsPartOfTheRequest(string type, string name, string nameOperation, string valueOperation, string pattern, bool expected)
		{
			// The constructor takes the value operation before the name operation.
			BizHttpRulePattern rule = new BizHttpRulePattern(name, BizDefType.getInstance(type), pattern, new BizOperationType(valueOperation), new BizOperationType(nameOperation));

			// The parameter set always carries the cookie tier=gold, which the COOKIE case relies
			// on.
			Assert.Equal(expected, rule.matches(parameterSet(kUrl, kQuery)));
		}

		[Fact]
		public void ARegularExpressionNameMatchesWithoutCaseSensitivity()
		{
			// "MO.E" can reach the parameter "mode" only if the name comparison ignores case; the
			// two trailing flags set the case handling for this rule.
			BizHttpRulePattern rule = new BizHttpRulePattern("MO.E", BizDefType.getInstance("QUERY"), "fast", KBizConstants.kBizSimpleMatchOperationType, KBizConstants.kBizRegexNameOperationType, false, true);

			Assert.True(rule.matches(parameterSet(kUrl, kQuery)));
		}

		[Fact]
		public void ADefinitionWithAnInvalidRegularExpressionIsReportedAndTheOthersStillApply()
		{
			BizRulePatternArraySet sets = new BizRulePatternArraySet();
			// "[fast" opens a character class that never closes, so this regex cannot compile.
			BizRulePatternSet broken = new BizRulePatternSet(component(1, "Broken", param("QUERY", "mode", IBizDefinitionConstants_Fields.kParamNameTypeLiteral, IBizDefinitionConstants_Fields.kParamActionExpression, "[fast")));
			broken.addPatternAtEnd(new BizHttpRulePattern("mode", BizDefType.getInstance("QUERY"), "[fast", KBizConstants.kBizRegexValueOperationType, KBizConstants.kBizLiteralNameOperationType));
			BizRulePatternSet buy = new BizRulePatternSet(component(2, "Buy", param("QUERY", "item", IBizDefinitionConstants_Fields.kParamNameTypeLiteral, IBizDefinitionConstants_Fields.kParamActionPattern, "42")));
			buy.addPatternAtEnd(new BizHttpRulePattern("item", BizDefType.getInstance("QUERY"), "42", KBizConstants.kBizSimpleMatchOperationType, KBizConstants.kBizLiteralNameOperationType));
			// The broken set is added first, so matching has to get past it before it reaches
			// "Buy".
			sets.addPatternAtEnd(broken);
			sets.addPatternAtEnd(buy);
			CapturingFeedback feedback = new CapturingFeedback();

			// The test expects the set whose regex fails to be skipped with a warning rather than
			// an exception, and the later set still to be returned.
			BizRulePatternSet found = sets.matches(parameterSet(kUrl, kQuery), feedback, KBizConstants.PostMatchFlag_Fields.kBizDefExcludePostParams, false, true);

			Assert.Same(buy, found);
			Assert.Contains(feedback.fWarnings, w => w.Contains("[fast") && w.Contains("invalid regular expression"));
		}

		[Fact]
		public void DefinitionsFromTheServerCallbackIdentifyTheRequest()
		{
			// the handler the administrator registers with the server for definition changes
			ITransactionComponentUpdatesCallback callback = (ITransactionComponentUpdatesCallback) field(sSupport, "fTrxComponentCallbackHandler");
			// Replaces every definition at once. "(fast" is an unclosed group. "Gold Buy" adds a
			// cookie rule to the same path rule that "Browse" has.
			callback.transactionComponentResetAll(new TransactionComponent[] {
				component(11, "Browse", param("URL", "Path", IBizDefinitionConstants_Fields.kParamNameTypeLiteral, IBizDefinitionConstants_Fields.kParamActionPattern, "/shop/*")),
				component(12, "Broken", param("QUERY", "mode", IBizDefinitionConstants_Fields.kParamNameTypeLiteral, IBizDefinitionConstants_Fields.kParamActionExpression, "(fast")),
				component(13, "Gold Buy", param("URL", "Path", IBizDefinitionConstants_Fields.kParamNameTypeLiteral, IBizDefinitionConstants_Fields.kParamActionPattern, "/shop/*"),
					param("COOKIE", "tier", IBizDefinitionConstants_Fields.kParamNameTypeLiteral, IBizDefinitionConstants_Fields.kParamActionPattern, "gold")) });

			// Both Browse and Gold Buy match a gold request; the test expects Gold Buy, which has
			// the extra cookie rule.
			Assert.Equal("Gold Buy", identify(kUrl, kQuery, "gold").getBizTrxName());
			// A silver cookie fails Gold Buy's cookie rule, leaving Browse, which checks only the
			// path.
			Assert.Equal("Browse", identify(kUrl, kQuery, "silver").getBizTrxName());
			Assert.Null(identify("http://127.0.0.1/help/index.aspx", kQuery, "gold"));
		}

		[Fact]
		public void AnExistRuleIdentifiesTheRequestsThatCarryTheParameter()
		{
			((ITransactionComponentUpdatesCallback) field(sSupport, "fTrxComponentCallbackHandler")).transactionComponentResetAll(new TransactionComponent[] {
				component(31, "Buy", param("QUERY", "item", IBizDefinitionConstants_Fields.kParamNameTypeLiteral, IBizDefinitionConstants_Fields.kParamActionExist, "")) });

			Assert.Equal("Buy", identify(kUrl, kQuery, "gold").getBizTrxName());
			// The query lacks "item", so the Exist rule fails and no transaction is found.
			Assert.Null(identify(kUrl, "mode=fast", "gold"));
		}

		[Fact]
		public void ASystemWebRequestGivenToTheTracedMethodIsIdentified()
		{
			((ITransactionComponentUpdatesCallback) field(sSupport, "fTrxComponentCallbackHandler")).transactionComponentResetAll(new TransactionComponent[] {
				component(21, "Buy", param("QUERY", "item", IBizDefinitionConstants_Fields.kParamNameTypeLiteral, IBizDefinitionConstants_Fields.kParamActionPattern, "42")) });
			// the handler's HttpContext argument, as the rewritten IL hands it over (no wrapper)
			IParameterizedMethodTracer tracer = AgentShim.ProbeBuilderEntryPoint_loadParameterizedTracer(9303, "Shop.CartPage", "ProcessRequest", "[mscorlib]System.Void([System.Web]System.Web.HttpContext)", null, "," + typeof(FrontendTracer).FullName + ",name=Shop");
			// Hands over the raw HttpContext, unlike identify, which wraps it in
			// SystemWebHttpContextWrapper first.
			tracer.IParameterizedMethodTracer_setParameter(0, (object) newContext(kUrl, kQuery, "gold"));
			tracer.IMethodTracer_startTrace();
			try
			{
				// The lookup runs while the trace is started. The full name joins the segment, the
				// process "Shop", and the transaction and component names, which component() sets
				// to the same value.
				Assert.Equal("Business Segment|Shop|Buy|Buy", sSupport.getBusinessTransactionComponent(tracer, true).getBizFullName());
			}
			finally
			{
				// Finishing in finally ends the trace even when the assertion throws.
				tracer.IMethodTracer_finishTrace();
			}
		}

		[Fact]
		public void TheTracerGetsTheDefinitionSupportFromTheExtensionsFolder()
		{
			// Loads BizTrxHttpTracer, which the agent finds through the profile's extensions
			// directory; the invocation is finished without being started.
			IMethodTracer tracer = AgentShim.ProbeBuilderEntryPoint_loadTracer(9302, "Shop.CartPage", "ProcessRequest", kVoid, null, "," + typeof(BizTrxHttpTracer).FullName + ",name=Business Segment");
			tracer.IMethodTracer_finishTrace();

			// The probe is expected to hold exactly one tracer factory, the business tracer
			// itself.
			BizTrxHttpTracer bizTracer = Assert.IsType<BizTrxHttpTracer>(Assert.Single(((InvocationData) tracer).getProbeInformation().getTracerFactories()));
			// A tracer that loaded its definition support is not shut off and holds an
			// IBizDefSupportBean.
			Assert.False((bool) field(bizTracer, "fShutoff"));
			Assert.IsAssignableFrom<IBizDefSupportBean>(field(bizTracer, "fBizDefSupport"));
		}

		[Fact]
		public void RepeatedRequestsForOnePageShareOneDecoratedDefinition()
		{
			object external = field(sSupport, "fExternalBizDefAdm");
			// GetMethod without binding flags finds only public methods.
			MethodInfo decorate = external.GetType().GetMethod("getBRTMTrxDef");
			BTThreadLocalAdministrator.getInstance().insert("BrowserAgentExcludeURL", false);
			MapGlue page = new HashMapGlue();
			// The page map's "p" value supplies the suffix: "Buy" and "Home" give "Buy via Home".
			page.put("p", "Home");
			IBizTrx buy = new BizTrxDef(41, "Shop", "Buy", "Buy", true, false);

			IBizTrx first = (IBizTrx) decorate.Invoke(external, new object[] { buy, page });
			IBizTrx again = (IBizTrx) decorate.Invoke(external, new object[] { buy, page });

			Assert.Equal("Buy via Home", first.getBizTrxName());
			// Equal ids from two calls with the same definition and page show that the decorated
			// definition is reused rather than created again.
			Assert.Equal(first.getId(), again.getId());
		}

		private static object field(object owner, string name)
		{
			// Reads private instance fields only. GetField returns null for an unknown name, so
			// GetValue then throws NullReferenceException.
			return owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
		}

		private static IBizTrx identify(string url, string query, string tier)
		{
			// Each lookup gets a fresh invocation, finished in finally so an exception from the
			// lookup still closes it.
			InvocationData data = newInvocationData();
			try
			{
				return sSupport.getBusinessTransactionComponent(data, new com.melsabex.introscope.agent.trace.asp.SystemWebHttpContextWrapper(newContext(url, query, tier)), true);
			}
			finally
			{
				data.IMethodTracer_finishTrace();
			}
		}

		/// <summary>The parameters the agent loads from a System.Web request, as the rules see them.</summary>
		private static IBizParameterSet parameterSet(string url, string query)
		{
			MapGlue parameters = new HashMapGlue();
			// Fills the map with the request's parameters; the LazyBizParameterSetMap built below
			// reads from that map.
			ServletParameterLoader loader = new ServletParameterLoader(sAgent, sAgent.IAgent_getModuleFeedback(), "BizDefTests", parameters);
			loader.setLoadExtraParams(true);
			InvocationData data = newInvocationData();
			// The cookie is fixed to "gold" here, whatever the caller's case.
			loader.executeSafe(data, new com.melsabex.introscope.agent.trace.asp.SystemWebHttpContextWrapper(newContext(url, query, "gold")));
			// The invocation only serves the load and is finished before the set is used.
			data.IMethodTracer_finishTrace();
			return new LazyBizParameterSetMap(sSupport, parameters, sAgent);
		}

		private static HttpContext newContext(string url, string query, string tier)
		{
			// the URL with its query, as a host hands it over (the query alone does not reach Url)
			HttpRequest request = new HttpRequest("", url + "?" + query, query);
			// The only cookie, which the COOKIE rules test.
			request.Cookies.Add(new HttpCookie("tier", tier));
			// Response output goes to TextWriter.Null and is discarded.
			return new HttpContext(request, new HttpResponse(TextWriter.Null));
		}

		private static InvocationData newInvocationData()
		{
			// The tracer encoding is a leading comma, the tracer type's full name and its name
			// attribute; the process segment "Shop" comes from that attribute.
			return (InvocationData) AgentShim.ProbeBuilderEntryPoint_loadTracer(9301, "Shop.CartPage", "ProcessRequest", kVoid, null, "," + typeof(FrontendTracer).FullName + ",name=Shop");
		}

		private static TransactionComponent component(long id, string name, params BizObjectIDParam[] parameters)
		{
			TransactionComponent component = new TransactionComponent();
			component.setId(new LongGlue(id));
			component.setBusinessProcessName("Shop");
			component.setBusinessTransactionName(name);
			// The transaction and component names are the same, which gives the repeated "Buy|Buy"
			// at the end of full names.
			component.setTransactionComponentName(name);
			// Only identifying, request-based definitions are built, so rules are tested against
			// the request and not the response.
			component.setIsIdentifying(BooleanGlue.kTrue);
			component.setIsResponseBased(BooleanGlue.kFalse);
			// Every parameter becomes one rule; a definition matches only when all of them match.
			component.setIdParams(parameters);
			return component;
		}

		private static BizObjectIDParam param(string type, string name, int nameType, int action, string pattern)
		{
			BizObjectIDParam param = new BizObjectIDParam();
			param.setType(type);
			param.setName(name);
			param.setNameType(nameType);
			param.setAction(action);
			param.setPattern(pattern);
			// Both comparisons are case-sensitive unless a rule is built directly with other
			// flags.
			param.setNameCaseSensitive(true);
			param.setValueCaseSensitive(true);
			return param;
		}

		private static IAgent startAgent()
		{
			// A unique folder per run keeps profiles from different runs apart.
			string home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "bizdef-tests-" + Guid.NewGuid().ToString("N"))).FullName;
			string profile = Path.Combine(home, KIntroscopeConfigConstants.kDefaultAgentProfileFileName);
			File.WriteAllText(profile, "introscope.agent.agentName=BizDefTests\n"
				+ "introscope.agent.enterprisemanager.connectionorder=DEFAULT\n"
				+ "introscope.agent.enterprisemanager.transport.tcp.host.DEFAULT=127.0.0.1\n"
				+ "introscope.agent.enterprisemanager.transport.tcp.port.DEFAULT=1\n"
				+ "introscope.agent.ext.directory=" + AppDomain.CurrentDomain.BaseDirectory + "\n");
			// The profile path is registered under the lower-cased key before the shim starts, so
			// the agent reads this profile.
			SystemGlue.setProperty(KIntroscopeConfigConstants.kAgentProfilePathKey.ToLower(), profile);
			AgentShim.ProbeBuilderEntryPoint_initializeAgentShim("BizDefTests");
			return AgentShim.getAgent();
		}

		/// <summary>Keeps the warnings written to it.</summary>
		private sealed class CapturingFeedback : SimpleModuleFeedbackChannel
		{
			/// <summary>
			/// Only WARN messages are kept; other severities are dropped.
			/// </summary>
			internal readonly List<string> fWarnings = new List<string>();

			public CapturingFeedback() : base("BizDefTests")
			{
			}

			protected override void doLog(SeverityLevel severity, com.melsabex.util.feedback.Module module, string message, Exception t, bool forceImmediate)
			{
				if (severity == SeverityLevel.WARN)
				{
					fWarnings.Add(message);
				}
			}
		}
	}
}
