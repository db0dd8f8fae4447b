using System;
using System.Collections;

using Rendavan.Beans;
using Rendavan.Egather;
using Rendavan.Util.Log;
using Telrevex.XmlPackageProcessor;
using Level = Telrevex.Util.Log.Level;

namespace Rendavan.Gur
{
	/// <summary>
	/// Walks the rule tree of a DetectInstall, Dependencies or SeverityOverride element: And,
	/// Or and Not combine their child rules, and each leaf is checked by its method of
	/// EgatherDetectionMethods (host data of the parser) or NoEgatherDetectionMethods (the live
	/// host).
	/// </summary>
	public class RuleEvaluator
	{
		private static RendavanLogger logger = RendavanLogger.Instance;

		private EgatherDetectionMethods egatherMethods;

		/// <summary>
		/// With useCoreqs the co-requisite leaves are checked against GUR2.CandidateUpdates and
		/// the candidates they match are collected; without it they are not checked and count as
		/// met.
		/// </summary>
		private bool useCoreqs;

		private ArrayList coreqUpdates = new ArrayList();

		public RuleEvaluator(EgatherParser parser, bool useCoreqs)
		{
			this.egatherMethods = new EgatherDetectionMethods(parser);
			this.useCoreqs = useCoreqs;
		}

		/// <summary>
		/// Evaluates the rule tree of a DetectInstall, Dependencies or SeverityOverride element.
		/// </summary>
		public bool EvaluateRule(RuleContainerElement element)
		{
			return EvaluateRule(element.Rule);
		}

		/// <summary>
		/// Evaluates one node of a rule tree with its children. And and Or stop at the first
		/// child that decides them, so later children are not checked.
		/// </summary>
		public bool EvaluateRule(RuleElement rule)
		{
			bool result;
			switch (rule.RuleType) {
				case LogicalOperator.And:
					result = All(((ILogicalEnclosure)rule).Rules);
					break;
				case LogicalOperator.Or:
					result = false;
					foreach (RuleElement child in ((ILogicalEnclosure)rule).Rules)
						if (EvaluateRule(child)) {
							result = true;
							break;
						}
					break;
				case LogicalOperator.Not:
					result = !All(((ILogicalEnclosure)rule).Rules);
					break;
				default:
					result = EvaluateLeaf(rule);
					break;
			}
			logger.Logger.Log(Level.Info, "Rule " + rule.GetType().Name + " result: " + result);
			return result;
		}

		/// <summary>
		/// The candidate updates matched by the co-requisite leaves checked so far, each once, or
		/// null when there are none.
		/// </summary>
		public Update[] GetCoreqUpdates()
		{
			return (coreqUpdates.Count > 0) ? coreqUpdates.ToArray(typeof(Update)) as Update[] : null;
		}

		private bool All(ArrayList rules)
		{
			foreach (RuleElement child in rules)
				if (!EvaluateRule(child))
					return false;
			return true;
		}

		private bool EvaluateLeaf(RuleElement rule)
		{
			switch (rule) {
				case AddRemovePrograms leaf:
					return egatherMethods.EvalAddRemovePrograms(leaf.ProductID);
				case BiosByLevel leaf:
					return egatherMethods.EvalBiosByLevel(leaf.Level);
				case BiosByVersion leaf:
					return egatherMethods.EvalBiosByVersion(leaf.Version);
				case BiosDate leaf:
					return egatherMethods.EvalBiosDate(leaf.Date);
				case CPU leaf:
					return egatherMethods.EvalCPU(leaf.AddressWidth);
				case DriverByServiceNameByVersion leaf:
					return egatherMethods.EvalDriverByServiceNameByVersion(leaf.ServiceName, leaf.Version, leaf.Date);
				case DriverByServiceNameByLevel leaf:
					return egatherMethods.EvalDriverByServiceNameByLevel(leaf.ServiceName, leaf.Level, leaf.Date);
				case DriverByFileByVersion leaf:
					return egatherMethods.EvalDriverByFileByVersion(leaf.File, leaf.Version, leaf.Date);
				case DriverByFileByLevel leaf:
					return egatherMethods.EvalDriverByFileByLevel(leaf.File, leaf.Level, leaf.Date);
				case EmbeddedControllerVersionByVersion leaf:
					return egatherMethods.EvalEmbeddedControllerVersionByVersion(leaf.Version);
				case EmbeddedControllerVersionByLevel leaf:
					return egatherMethods.EvalEmbeddedControllerVersionByLevel(leaf.Level);
				case HDDByVersion leaf:
					return egatherMethods.EvalHDDByVersion(leaf.Model, leaf.Version);
				case HDDByLevel leaf:
					return egatherMethods.EvalHDDByLevel(leaf.Model, leaf.Level);
				case Os leaf:
					return egatherMethods.EvalOs(leaf.Code);
				case OsLangs leaf:
					return egatherMethods.EvalOsLangs(leaf.Lang);
				case OsNLangs leaf:
					return egatherMethods.EvalOsNLangs(leaf.NLang);
				case PnPID leaf:
					return egatherMethods.EvalPnPID(leaf.Id);
				case SupportedSystems leaf:
					return egatherMethods.EvalSupportedSystems(leaf.Mtm);
				case SystemVendor leaf:
					return egatherMethods.EvalSystemVendor(leaf.Vendor);
				case ExternalDetection leaf:
					return NoEgatherDetectionMethods.evalExternalDetection(leaf.ExeFile, leaf.ExpectedReturnCode);
				case FileDate leaf:
					return NoEgatherDetectionMethods.evalFileDate(leaf.FilePath, leaf.Operator, leaf.Date, leaf.TimeZone);
				case FileVersionByVersion leaf:
					return NoEgatherDetectionMethods.evalFileVersionByVersion(leaf.File, leaf.Version);
				case FileVersionByLevel leaf:
					return NoEgatherDetectionMethods.evalFileVersionByLevel(leaf.File, leaf.Level);
				case FileExists leaf:
					return NoEgatherDetectionMethods.evalFileExists(leaf.File);
				case CoreqByVersion leaf:
					return EvaluateCoreq(leaf.Name, leaf.Version, false);
				case CoreqByLevel leaf:
					return EvaluateCoreq(leaf.Name, leaf.Level, true);
				case FreeSpace leaf:
					return NoEgatherDetectionMethods.evalFreeSpace(leaf.Operator, leaf.Space);
				case MemDetect leaf:
					return NoEgatherDetectionMethods.evalMemDetect(leaf.Operator, leaf.MemorySize);
				case Ioctl leaf:
					return NoEgatherDetectionMethods.evalIoctl(leaf.DeviceQuery);
				case OpticalDrive leaf:
					return NoEgatherDetectionMethods.evalOpticalDrive(leaf.Type, leaf.DeviceName);
				case RegistryKey leaf:
					return EvaluateRegistry(leaf.Key, null, null);
				case RegistryKeyValue leaf:
					return EvaluateRegistry(leaf.Key, leaf.ValueName, leaf.Value);
				default:
					throw new GurException("Unknown rule " + rule.GetType().Name);
			}
		}

		/// <summary>
		/// A co-requisite leaf holds when a candidate update has the package name and a matching
		/// version (or level); the first such candidate is collected.
		/// </summary>
		private bool EvaluateCoreq(string name, string pattern, bool byLevel)
		{
			if (!useCoreqs)
				return true;
			bool result = byLevel ? NoEgatherDetectionMethods.evalCoreqByLevel(name, pattern)
				: NoEgatherDetectionMethods.evalCoreqByVersion(name, pattern);
			if (result) {
				foreach (Update candidate in GUR2.CandidateUpdates) {
					string version = candidate.Package.Version;
					if (candidate.Package.Name.ToLower() == name.ToLower()
					    && (byLevel ? LevelVersionParser.parseLevel(pattern, version) : LevelVersionParser.parseVersion(pattern, version))) {
						if (coreqUpdates.IndexOf(candidate) < 0)
							coreqUpdates.Add(candidate);
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// True when the key ("HKLM\Software\...") exists, and, with a value name, holds that
		/// value; with expected data too, the data must equal it as text, ignoring case. The
		/// 64-bit view of the registry is tried first, then the view of the process.
		/// </summary>
		private static bool EvaluateRegistry(string key, string valueName, string expected)
		{
			int separator = key.IndexOf('\\');
			if (separator < 0)
				return false;
			string root = key.Substring(0, separator);
			string subKey = key.Substring(separator + 1);
			bool result = false;
			Wow64.DisableRedirection();
			try {
				result = HasRegistryValue(root, subKey, valueName, expected);
			} finally {
				Wow64.EnableRedirection();
			}
			if (!result)
				result = HasRegistryValue(root, subKey, valueName, expected);
			logger.Logger.Log(Level.Info, "Registry key: " + key + " value: " + valueName + " expected: " + expected + " result: " + result);
			return result;
		}

		private static bool HasRegistryValue(string root, string subKey, string valueName, string expected)
		{
			if (!Wow64RegistryKey.OpenRegKey(root, subKey, valueName))
				return false;
			if (valueName == null || expected == null)
				return true;
			byte[] data = Wow64RegistryKey.QueryRegValue(root, subKey, valueName, RegType.STRING);
			string text = System.Text.Encoding.Default.GetString(data).TrimEnd(new char[] { '\0' });
			return String.Compare(text.Trim(), expected.Trim(), true, System.Globalization.CultureInfo.InvariantCulture) == 0;
		}
	}
}
