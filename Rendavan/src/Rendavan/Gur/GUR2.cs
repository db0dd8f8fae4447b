using System;
using System.Collections;
using System.Diagnostics;

using Rendavan.Environment;
using Rendavan.Beans;
using Rendavan.Egather;
using Rendavan.Util.Log;
using Telrevex.XmlPackageProcessor;
using Level = Telrevex.Util.Log.Level;

namespace Rendavan.Gur
{
	/// <summary>
	/// Provides a high level interface for the GUR system.
	/// </summary>
	public class GUR2
	{
		private EnvironmentManager em = null;
		public GUR2()
		{
			em=EnvironmentManager.Instance;
			// The debugger is created only when DebugEnable is exactly "YES". Every later debug
			// step checks the same flag.
			if (em.DebugEnable.Equals("YES")) 
				gD = new GurDebugger(EGatherParser);
		}
		
		/// <summary>
		/// Establish the descriptor that will be used to evaluate the rules through the GUR object.
		/// </summary>
		/// <param name="ud">The descriptor for the application or driver that contains the rules exported
		/// from Prepare Release.</param>
		public void SetXmlDescriptor(Update ud)
		{
			// The package replaces any one set earlier. The rule evaluation methods read it.
			this.package = ud.Package;
			if (em.DebugEnable.Equals("YES")) 
				gD.Start(ud.FileName);
		}
		
		/// <summary>
		/// Evaluate the Detect Install applicability rule.
		/// </summary>
		/// <returns>True if the Detect Install rule is evaluated as true / matched it's data agains the platform's configuration.</returns>
		public bool EvaluateDetectInstall()
		{
			logger.Logger.Log(Level.Info, "Evaluating rule");
			bool result=false;
			try {
				// Prerequisite lookup is off here, because only the Dependencies rule collects
				// co-requisites.
				RuleEvaluator evaluator = new RuleEvaluator(egatherParser, false);
				DetectInstallElement detectInstallElement = package.DetectInstall;
				if(detectInstallElement != null) {
					if(detectInstallElement.Rule != null) {

						// A rule with no operator and no child rules counts as absent, so the
						// result stays at its default.
						if(detectInstallElement.Rule.RuleType != LogicalOperator.None || ((ILogicalEnclosure)detectInstallElement.Rule).Rules.Count > 0) {
							result = evaluator.EvaluateRule(detectInstallElement);
						}
					}
				}
			}catch(Exception ex) {
				logger.Logger.Log(Level.Severe, "Error evaluating rule", ex);
				result=false;
			}
			logger.Logger.Log(Level.Info, "Rule result: " + result);
			if (em.DebugEnable.Equals("YES")) {
				gD.Parser = EGatherParser;
				// Debug output only repeats the evaluation of the DetectInstall node for the log.
				// The returned result comes from the evaluator above.
				for(int i=0; i<gD.root.GetSons().Length; i++) {
					try {
						if(gD.root.GetSons()[i].Id.Equals("DetectInstall")) {
							gD.EvaluateNode(gD.root.GetSons()[i], package.compatiblePackage);
							gD.root.GetSons()[i].Status = result;
							gD.root.GetSons()[i].Eval = result.ToString();
							string msg =
										System.Environment.NewLine + 
										"-" + gD.root.Id + System.Environment.NewLine +
										gD.root.GetSons()[i].SonsString(1, 2);
							gD.LogIt(msg);
						}
					}catch (Exception ex) {
						logger.Severe("GurDebugger DetectInstall Exception!!!\n" + ex.Message + "\n" + ex.StackTrace);
					}
				}
			}
			return result;
		}
		
		/// <summary>
		/// Evaluate the Severity Override applicability rule.
		/// </summary>
		/// <returns>True if the Severity Override rule is evaluated as true / matched it's data agains the platform's configuration.</returns>
		public bool EvaluateSeverityOverride()
		{
			logger.Logger.Log(Level.Info, "Evaluating rule");
			bool result=false;
			try {
				RuleEvaluator evaluator = new RuleEvaluator(egatherParser, false);
				SeverityOverrideElement severityOverrideElement = package.SeverityOverride;
				// With no Severity Override rule, the result is false and the package severity is
				// not overridden.
				if(severityOverrideElement != null) {
					if(severityOverrideElement.Rule != null) {
						if(severityOverrideElement.Rule.RuleType != LogicalOperator.None || ((ILogicalEnclosure)severityOverrideElement.Rule).Rules.Count > 0) {
							result = evaluator.EvaluateRule(severityOverrideElement);
						}
					}
				}
			}catch(Exception ex) {
				logger.Logger.Log(Level.Severe, "Error evaluating rule", ex);
				result=false;
			}
			logger.Logger.Log(Level.Info, "Rule result: " + result);
			if (em.DebugEnable.Equals("YES")) {
				gD.Parser = EGatherParser;
				for(int i=0; i<gD.root.GetSons().Length; i++) {
					try {
						if(gD.root.GetSons()[i].Id.Equals("SeverityOverride")) {
							gD.EvaluateNode(gD.root.GetSons()[i], package.compatiblePackage);
							gD.root.GetSons()[i].Status = result;
							gD.root.GetSons()[i].Eval = result.ToString();
							string msg =
										System.Environment.NewLine + 
										"-" + gD.root.Id + System.Environment.NewLine +
										gD.root.GetSons()[i].SonsString(1, 2);
							gD.LogIt(msg);
						}
					}catch (Exception ex) {
						logger.Severe("GurDebugger SeverityOverride Exception!!!\n" + ex.Message + "\n" + ex.StackTrace);
					}
				}
			}
			return result;
		}
		
		/// <summary>
		/// Evaluate the Dependencies applicability rule.
		/// </summary>
		/// <param name="useCoreqs">Determines if pre-requistes are to be evaluated.</param>
		/// <returns>True if the Dependencies rule is matched, and the Prerequisites / Corequisites were detected.</returns>
		public bool EvaluateDependencies(bool useCoreqs)
		{
			logger.Logger.Log(Level.Info, "Evaluating rule");
			// Co-requisites from a previous call are cleared, so CoreqUpdates reflects only this
			// evaluation.
			coreqUpdates = null;
			// Unlike the other rules, a package with no Dependencies rule is treated as satisfied.
			// Only an error turns the result to false.
			bool result=true;
			try {
				RuleEvaluator evaluator = new RuleEvaluator(egatherParser, useCoreqs);
				DependenciesElement dependenciesElement = package.Dependencies;
				if(dependenciesElement != null) {
					if(dependenciesElement.Rule != null) {
						if(dependenciesElement.Rule.RuleType != LogicalOperator.None || ((ILogicalEnclosure)dependenciesElement.Rule).Rules.Count > 0) {
							result = evaluator.EvaluateRule(dependenciesElement);
							// Co-requisites are collected only when the rule was actually
							// evaluated. Otherwise they stay null.
							coreqUpdates = evaluator.GetCoreqUpdates();
						}
					}
				}
			}catch(Exception ex) {
				logger.Logger.Log(Level.Severe, "Error evaluating rule", ex);
				result=false;
			}
			logger.Logger.Log(Level.Info, "Rule result: " + result);
			if (em.DebugEnable.Equals("YES")) {
				gD.Parser = EGatherParser;
				try {
					if (gD != null) {
						for(int i=0; i<gD.root.GetSons().Length; i++) {
							if(gD.root.GetSons()[i].Id.Equals("Dependencies")) {
								gD.EvaluateNode(gD.root.GetSons()[i], package.compatiblePackage);
								gD.root.GetSons()[i].Status = result;
								gD.root.GetSons()[i].Eval = result.ToString();
								string msg =
											System.Environment.NewLine + 
											"-" + gD.root.Id + System.Environment.NewLine +
											gD.root.GetSons()[i].SonsString(1, 2);
								gD.LogIt(msg);
							}
						}
					}
				}catch (Exception ex) {
					logger.Severe("GurDebugger Dependecies Exception!!!\n" + ex.Message + "\n" + ex.StackTrace);
				}
			}
			return result;
		}
		
		/// <summary>
		/// Returns an array of pre-requists / co-requisites depending on the gur state and the
		/// update specified in the call.
		/// </summary>
		/// <param name="update">The Update descriptor from which to test the co-requisites
		/// listed in the header.</param>
		/// <returns>Pre-requistes / co-requisites array, null if no pre-requisites / co-requisites exist or are found.</returns>
		public static Update[] GetUpdateCoreqs(Update update)
		{
			// Without a candidate set nothing can be matched, so the result is null.
			if (CandidateUpdates != null) {
				ArrayList ret = new ArrayList();
				// The co-requisite names are read from the update's descriptor file, located at
				// LocalPath joined with FileName.
				CoreqLoader loader = new CoreqLoader(update.LocalPath + update.FileName);
				String[] coreqs = loader.CoreqNames;
				if (coreqs != null) {
					foreach (string s in coreqs) {
						foreach (Update u in CandidateUpdates) {
							// Names are compared ignoring case, and the update itself is never
							// listed as its own co-requisite.
							if (!Object.ReferenceEquals(u, update) && u.Package.Name.ToLower() == s.ToLower() ) {
								// Each candidate is added at most once. For each name, the first
								// candidate not already added is taken.
								if (ret.IndexOf(u) < 0) {
									ret.Add(u);
									break;
								}
							}
						}
					}
					// An empty result is returned as null, not as an empty array.
					return (ret.Count > 0) ? ret.ToArray(typeof(Update)) as Update[] : null;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Creates a new instance of the GUR that will queue the messages to be sent from the call.
		/// </summary>
		/// <param name="update">The Update to use to create the gur object.</param>
		/// <returns>The created gur object, null if no object was created or there was a major system error.</returns>
		public static GUR2 CreateGur(Update update)
		{
			// The constructor already creates the debugger when debugging is on, so Start below
			// has an object to run.
			GUR2 gur = new GUR2();
			try {
				gur.package = update.Package;
				// The parser is taken from EgatherManager. The property setter rejects null.
				gur.EGatherParser = EgatherManager.Egather;
				if (gur.em.DebugEnable.Equals("YES")) gur.gD.Start(update.FileName);
			}catch (Exception e) {
				logger.Logger.Log(Level.Severe, "There was a problem creating the GUR2 object");
				// Any setup failure is logged and rethrown as a GurException carrying only the
				// stack trace text.
				throw new GurException(e.StackTrace);
			}
			return gur;
		}
		
		/// <summary>
		/// The set of updates that will be processed by the gur.  This set of updates is checked when GetUpdateCoreqs is called.
		/// </summary>
		public static Update[] CandidateUpdates
		{
			get { return GUR2.candidateUpdates; }
			set { GUR2.candidateUpdates = value; }
		}
		
		/// <summary>
		/// The set of co-requisites found in the last call to the EvaluateDependencies method.
		/// </summary>
		public Update[] CoreqUpdates
		{
			get { return coreqUpdates; }
		}
		
		/// <summary>
		/// Gets or sets the Egather parser that is being used to hold the host data for the evaluation calls used by this object.
		/// </summary>
		/// <exception cref="System.NullReferenceException">NullReferenceException - if parser is null</exception>
		public EgatherParser EGatherParser
		{
			get { return egatherParser; }
			set {
				// Null is rejected, because every rule evaluation passes this parser to the
				// RuleEvaluator.
				if (value == null)
					throw new System.NullReferenceException("Parser cannot be null");
				else
					egatherParser = value;
			}
		}
		public static void Main(string[] args)
		{
			Update update = new Update(@"D:\Test\9d1z06us\9d1z06usa_2_.xml");
			update.LocalPath = @"D:\Test\9d1z06us\9d1z06usa_2_.xml";
			GUR2 res = GUR2.CreateGur(update);
			System.Console.WriteLine("Detect Install: " + res.EvaluateDetectInstall());
			System.Console.WriteLine("Dependencies: " + res.EvaluateDependencies(false));
			System.Console.WriteLine("Severity Override: " + res.EvaluateSeverityOverride());
		}
		
		private static RendavanLogger logger = RendavanLogger.Instance;
		
		private EgatherParser egatherParser;
		
		private PackageElement package;
		
		private GurDebugger gD;
		
		private Update[] coreqUpdates;
		
		private static Update[] candidateUpdates;
	}
}
