using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;

using Rendavan.Egather;
using Rendavan.Util;
using Telrevex.XmlPackageProcessor;

namespace Rendavan.Gur
{
	/// <summary>
	/// The applicability rules trace, written when the DebugEnable setting is YES: GUR2 has each
	/// rule of a descriptor evaluated again node by node and appends the tree with each node's
	/// result to Update_ApplicabilityRulesTrace.txt in the log directory.
	/// </summary>
	public class GurDebugger
	{
		private const string TRACE_FILE = "\\Update_ApplicabilityRulesTrace.txt";

		private EgatherParser parser;

		/// <summary>
		/// The descriptor being traced, with one son per rule (DetectInstall, Dependencies,
		/// SeverityOverride) that the descriptor has.
		/// </summary>
		public Node root = new Node("", null);

		public GurDebugger(EgatherParser parser)
		{
			this.parser = parser;
		}

		/// <summary>
		/// The host data the rule leaves are checked against.
		/// </summary>
		public EgatherParser Parser
		{
			set { parser = value; }
		}

		/// <summary>
		/// Reads the rules of the descriptor, a path from the current directory (the package
		/// folder), and starts its section of the trace.
		/// </summary>
		public void Start(string descriptorFileName)
		{
			PackageProcessor processor = new PackageProcessor();
			processor.File = descriptorFileName;
			processor.LoadFromFile();
			PackageElement package = processor.Package;
			root = new Node(descriptorFileName, null);
			AddRule(root, "DetectInstall", package.DetectInstall);
			AddRule(root, "Dependencies", package.Dependencies);
			AddRule(root, "SeverityOverride", package.SeverityOverride);
			LogIt(System.Environment.NewLine + DateTime.Now + " Descriptor: " + descriptorFileName);
		}

		/// <summary>
		/// Evaluates every node below node and sets its Status and Eval.
		/// </summary>
		public void EvaluateNode(Node node, bool compatiblePackage)
		{
			LogIt(node.Id + " rule, descriptor version " + (compatiblePackage ? "2.29 or earlier" : "2.30"));
			Evaluate(node, new RuleEvaluator(parser, false));
		}

		/// <summary>
		/// Appends the message as a line of the trace file.
		/// </summary>
		public void LogIt(string msg)
		{
			using (StreamWriter writer = File.AppendText(InfoUtilities.LogDirectory + TRACE_FILE))
				writer.WriteLine(msg);
		}

		private static void AddRule(Node parent, string id, RuleContainerElement element)
		{
			if (element != null && element.Rule != null)
				parent.Add(new Node(id, element.Rule));
		}

		private static void Evaluate(Node node, RuleEvaluator evaluator)
		{
			foreach (Node son in node.GetSons()) {
				try {
					son.Status = evaluator.EvaluateRule(son.Rule);
					son.Eval = son.Status.ToString();
				} catch (Exception e) {
					son.Status = false;
					son.Eval = "error: " + e.Message;
				}
				Evaluate(son, evaluator);
			}
		}

		/// <summary>
		/// A node of the trace tree: a rule of the descriptor or a node of its rule tree, with the
		/// values of a leaf.
		/// </summary>
		public class Node
		{
			private string id;
			private RuleElement rule;
			private ArrayList sons = new ArrayList();
			private bool status;
			private string eval = "";

			/// <summary>
			/// The sons of a rule node are the nodes of its rule tree.
			/// </summary>
			public Node(string id, RuleElement rule)
			{
				this.id = id;
				this.rule = rule;
				if (rule == null)
					return;
				if (id != rule.GetType().Name)
					sons.Add(new Node(rule.GetType().Name, rule));
				else if (rule is ILogicalEnclosure)
					foreach (RuleElement child in ((ILogicalEnclosure)rule).Rules)
						sons.Add(new Node(child.GetType().Name, child));
			}

			public string Id
			{
				get { return id; }
			}

			public RuleElement Rule
			{
				get { return rule; }
			}

			public bool Status
			{
				get { return status; }
				set { status = value; }
			}

			public string Eval
			{
				get { return eval; }
				set { eval = value; }
			}

			public Node[] GetSons()
			{
				return sons.ToArray(typeof(Node)) as Node[];
			}

			public void Add(Node son)
			{
				sons.Add(son);
			}

			/// <summary>
			/// This node and, one level deeper each, its sons, one line per node indented by
			/// indent spaces per level: "-Id values = Eval".
			/// </summary>
			public string SonsString(int level, int indent)
			{
				StringBuilder text = new StringBuilder();
				text.Append(new string(' ', level * indent) + "-" + id + Values() + " = " + eval + System.Environment.NewLine);
				foreach (Node son in sons)
					text.Append(son.SonsString(level + 1, indent));
				return text.ToString();
			}

			/// <summary>
			/// The fields of a leaf as " Name=value", lists joined by commas.
			/// </summary>
			private string Values()
			{
				if (rule == null || rule is ILogicalEnclosure || id != rule.GetType().Name)
					return "";
				return Values(rule);
			}

			private static string Values(object values)
			{
				StringBuilder text = new StringBuilder();
				foreach (FieldInfo field in values.GetType().GetFields()) {
					object value = field.GetValue(values);
					if (value is Array) {
						ArrayList items = new ArrayList();
						foreach (object item in (Array)value)
							items.Add((item is string || item.GetType().IsPrimitive) ? item.ToString() : "(" + Values(item).Trim() + ")");
						value = String.Join(",", (string[])items.ToArray(typeof(string)));
					}
					if (value != null)
						text.Append(" " + field.Name + "=" + value);
				}
				return text.ToString();
			}
		}
	}
}
