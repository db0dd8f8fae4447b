using System;
using Microsoft.Win32;

namespace Rendavan.Environment
{
	/// <summary>
	/// This class represents the Setting of an Option in a Setting Set.
	/// </summary>
	public class KeySetting
	{
		public string _node;
		public string _default;
		public EnviromentSettingName _name;
		public string _valueSet;
		/// <summary>
		/// ValueSet stays null until it is assigned; the default is kept separately in _default.
		/// </summary>
		public KeySetting (EnviromentSettingName name, string node, string defaultValue)
		{
			_name = name;
			_node = node;
			_default = defaultValue;
		}
		
		/// <summary>
		/// Virtual so derived settings can change how the value is stored or read.
		/// </summary>
		public virtual string ValueSet {
			get { return _valueSet; }
			set { _valueSet = value; }
		}
	}
}
