// Stand-in for the central server (outside this project): the business-definition services. It
// hands the agent the definitions of a plain text file and matches nothing itself.
using System;
using System.Collections.Generic;
using System.IO;
using com.melsabex.apm.spec.tess.beans.bizdefinition;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.stubs.server
{
	/// <summary>
	/// The definitions file: one line per identifying id parameter,
	/// <c>business process|transaction|component|type|name|action|pattern</c> (type URL, QUERY,
	/// COOKIE, HTTP, ...; action 1 equals/wildcard pattern, 2 exists, 3 regular expression; the
	/// pattern is the rest of the line). Lines of one component are its parameters, all of which
	/// must match; empty lines and lines starting with # are skipped.
	/// </summary>
	public sealed class StandInBizDefinitions : IBizDefinitionLibrary, IBizDefinitionUpdatesRegistrationService
	{
		private static readonly TransactionComponent[] kNoComponents = new TransactionComponent[0];

		private StandInServer fServer;
		private TransactionComponent[] fComponents;
		private int fRegistrations;

		public StandInBizDefinitions(StandInServer server, string path)
		{
			fServer = server;
			Dictionary<string, TransactionComponent> components = new Dictionary<string, TransactionComponent>();
			Dictionary<string, List<BizObjectIDParam>> parameters = new Dictionary<string, List<BizObjectIDParam>>();
			foreach (string line in File.ReadAllLines(path))
			{
				if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
				{
					continue;
				}
				string[] f = line.Split(new char[] { '|' }, 7);
				string key = f[0] + "|" + f[1] + "|" + f[2];
				if (!components.ContainsKey(key))
				{
					TransactionComponent component = new TransactionComponent();
					component.setId(new LongGlue(components.Count + 1));
					component.setBusinessProcessName(f[0]);
					component.setBusinessTransactionName(f[1]);
					component.setTransactionComponentName(f[2]);
					component.setIsIdentifying(BooleanGlue.kTrue);
					component.setIsResponseBased(BooleanGlue.kFalse);
					components[key] = component;
					parameters[key] = new List<BizObjectIDParam>();
				}
				BizObjectIDParam param = new BizObjectIDParam();
				param.setType(f[3]);
				param.setName(f[4]);
				param.setNameType(IBizDefinitionConstants_Fields.kParamNameTypeLiteral);
				param.setAction(Int32.Parse(f[5]));
				param.setPattern(f[6]);
				param.setNameCaseSensitive(true);
				param.setValueCaseSensitive(true);
				parameters[key].Add(param);
			}
			foreach (KeyValuePair<string, TransactionComponent> pair in components)
			{
				pair.Value.setIdParams(parameters[pair.Key].ToArray());
			}
			fComponents = new List<TransactionComponent>(components.Values).ToArray();
		}

		/// <summary>Every definition of the file, whatever the filters (the agent matches them).</summary>
		public TransactionComponent[] findComprehensiveTransactionComponents(SearchFilter[] filters)
		{
			fServer.print("Business definitions: " + fComponents.Length + " transaction components handed to an agent");
			return fComponents;
		}

		/// <summary>The file does not change while the stand-in runs, so no update is ever sent.</summary>
		public string registerForComprehensiveTCUpdates(TransactionComponentUpdatesCallbackWrapper callback, SearchFilter[] searchFilters)
		{
			return "bizdef-" + System.Threading.Interlocked.Increment(ref fRegistrations);
		}

		// The members agents do not call: nothing is kept for them.
		public BusinessProcess[] findAllBusinessProcess() { return new BusinessProcess[0]; }
		public BusinessProcess findBusinessProcessById(LongGlue id) { return null; }
		public BusinessTransaction[] findAllBusinessTransactions() { return new BusinessTransaction[0]; }
		public BusinessTransaction findBusinessTransactionById(LongGlue id) { return null; }
		public BusinessTransaction[] findBusinessTransactionsByBPId(LongGlue bpId) { return new BusinessTransaction[0]; }
		public BusinessTransaction[] findBusinessTransactions(SearchFilter[] matchingFilters) { return new BusinessTransaction[0]; }
		public TransactionComponent[] findComprehensiveTransactionComponents() { return kNoComponents; }
		public TransactionComponent[] findAllTransactionComponents() { return kNoComponents; }
		public TransactionComponent[] findComprehensiveTransactionComponentsByBTId(LongGlue btId) { return kNoComponents; }
		public TransactionComponent findTransactionComponentById(LongGlue id) { return null; }
		public TransactionComponent[] findTransactionComponentsByBTId(LongGlue btId) { return kNoComponents; }
		public TransactionComponent[] findTransactionComponents(SearchFilter[] matchingFilters) { return kNoComponents; }
		public string registerForBPUpdates(BizProcessUpdatesCallbackWrapper callback, SearchFilter[] searchFilters) { return null; }
		public string registerForBTUpdates(BizTransactionUpdatesCallbackWrapper callback, SearchFilter[] searchFilters) { return null; }
		public string registerForTCUpdates(TransactionComponentUpdatesCallbackWrapper callback, SearchFilter[] searchFilters) { return null; }
		public void updateBPSearchFilters(string registrationID, SearchFilter[] searchFilters) { }
		public void updateBTSearchFilters(string registrationID, SearchFilter[] searchFilters) { }
		public void updateTCSearchFilters(string registrationID, SearchFilter[] searchFilters) { }
		public void deRegisterFromBPUpdates(string registrationID) { }
		public void deRegisterFromBTUpdates(string registrationID) { }
		public void deRegisterFromTCUpdates(string registrationID) { }
	}
}
