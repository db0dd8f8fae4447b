using System;
using System.Collections;
using System.Xml.Serialization;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// A node of a rule tree: a logical node (And, Or, Not) or a leaf check. In the descriptor
	/// each node is an element named after its class.
	/// </summary>
	[Serializable]
	public abstract class RuleElement
	{
		public virtual LogicalOperator RuleType
		{
			get { return LogicalOperator.None; }
		}
	}

	/// <summary>
	/// A node that holds child rules.
	/// </summary>
	public interface ILogicalEnclosure
	{
		ArrayList Rules { get; }
	}

	[Serializable]
	public abstract class LogicalRuleElement : RuleElement, ILogicalEnclosure
	{
		private ArrayList rules = new ArrayList();

		/// <summary>
		/// The child nodes, in descriptor order.
		/// </summary>
		public ArrayList Rules
		{
			get { return rules; }
		}
	}

	/// <summary>
	/// True when every child rule is true.
	/// </summary>
	[Serializable]
	public class And : LogicalRuleElement
	{
		public override LogicalOperator RuleType
		{
			get { return LogicalOperator.And; }
		}
	}

	/// <summary>
	/// True when any child rule is true.
	/// </summary>
	[Serializable]
	public class Or : LogicalRuleElement
	{
		public override LogicalOperator RuleType
		{
			get { return LogicalOperator.Or; }
		}
	}

	/// <summary>
	/// True when its one child rule is false.
	/// </summary>
	[Serializable]
	public class Not : LogicalRuleElement
	{
		public override LogicalOperator RuleType
		{
			get { return LogicalOperator.Not; }
		}
	}

	/// <summary>
	/// A rule of the package: its one child element is the root node of the rule tree, which
	/// must be a logical node.
	/// </summary>
	[Serializable]
	public abstract class RuleContainerElement
	{
		public RuleElement Rule;
	}

	/// <summary>
	/// True when the package is already installed.
	/// </summary>
	[Serializable]
	public class DetectInstallElement : RuleContainerElement
	{
	}

	/// <summary>
	/// True when the package applies to the machine.
	/// </summary>
	[Serializable]
	public class DependenciesElement : RuleContainerElement
	{
	}

	/// <summary>
	/// When true, the package severity becomes Type.
	/// </summary>
	[Serializable]
	public class SeverityOverrideElement : RuleContainerElement
	{
		[XmlAttribute] public int Type;
	}
}
