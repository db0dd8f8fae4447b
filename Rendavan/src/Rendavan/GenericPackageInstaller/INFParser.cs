using System;
using System.Text;
using Telrevex.Util;
using Telrevex.Util.Log;
using Rendavan.Util.Log;
using Rendavan.Util;
using Rendavan.Egather;
using System.IO;
using System.Collections;
using Path = System.IO.Path;
using System.Globalization;

namespace Rendavan.GenericPackageInstaller
{
    /// <summary>
    /// Finds the hardware IDs that apply to this machine by walking the INF file: [Manufacturer]
    /// line, then the model section for this OS, then the device lines, then the hardware IDs, then
    /// matching against the running system. Each empty step throws.
    /// </summary>
    public class INFParser
	{
		private RendavanLogger loger = RendavanLogger.Instance;
		private SectionModel system = null;

		/**
		* Delimiter used to separate the elements in the Install section of the package
		*/
		private char[] commaDelimiter =  new char[]{','};

		/**
		* Delimiter used in the par
		*/
		private char[] semiColonDelimiter =  new char[]{';'};

		/**
		* Delimiter used in the par
		*/
		private char[] newLineDelimiter =  new char[]{'\n'};

		/**
		* Device description as defined in the install section 
		* of the package
		*/
		private string[] deviceDescription = null;

		/**
		* This is the line of the .inf file that contain the definition
		* of the pivots and the location of the "models sections"
		*/
		private string INFManufacturerSection="";

		/**
		* This correspond to the line that contains the model sections that 
		* apply for this device after the '=' and before the ';'
		*/
		private string INFManufacturerLine="";

		/**
		* This corresponds to the models sections of current manufacturer
		*/
		private string INFModelsSectionLine="";

		/**
		* The line that define the section that apply for the target system
		*/
		private string INFApplicableModelSection="";

		/**
		* Section content
		*/
		private string INFSectionContent="";

		/**
		* Device description lines that apply to the current device
		*/
		private string INFApplicableDeviceLines = "";

		/**
		* Hardware ids found for the current device and specific model
		*/
		private string INFHardwareIDs="";
		
		/**
		* Hardware id to pass to the .inf
		*/
		private string hardwareID = "";

		/**
		 * Path of the inf file
		 * */
		private string infFile = "";

		private string manufacturer = "";

        public INFParser(string infFile, string manufacturer, string[] deviceDescription)
		{
			
			system = new SectionModel();
			this.infFile = infFile.Trim();
			this.manufacturer = manufacturer.Trim();
			this.deviceDescription = deviceDescription;

			INFManufacturerSection = getSection("[Manufacturer]");
			if(INFManufacturerSection.Equals(""))
			{
				loger.Logger.Log(Level.Severe, "No [Manufacturer] section found");
				throw new Exception("Manufacturer section not found.");
			}

			loger.Logger.Log(Level.Info,String.Format("Manufacturer section: {0}",INFManufacturerSection));

			INFManufacturerLine= getManufacturerLine(INFManufacturerSection);
			if(INFManufacturerLine.Equals(""))
			{
				loger.Logger.Log(Level.Severe, "The Manufacturer section content is empty");
				throw new Exception("The manufacturer " +  manufacturer + " was not found.");
			}
			
			loger.Logger.Log(Level.Info,String.Format("Manufacturer line: {0}",INFManufacturerLine));

			INFModelsSectionLine = getModelsForManufacturer();
			if(INFModelsSectionLine.Equals(""))
			{
				loger.Logger.Log(Level.Severe, "No model sections found for the manufacturer");
				throw new Exception("There are not sections defined for manufacturer: " + manufacturer);
			}

			loger.Logger.Log(Level.Info,String.Format("Models: {0}",INFModelsSectionLine));

			INFApplicableModelSection = getApplicableSection();
			if(INFApplicableModelSection.Equals(""))
			{
				loger.Logger.Log(Level.Severe, "No sections applicable for "  + manufacturer + " were found.");
				throw new Exception("No sections applicable for "  + manufacturer + " were found.");
			}
			
			loger.Logger.Log(Level.Info,String.Format("Applicable model section: {0}",INFApplicableModelSection));
 
			INFSectionContent = getSection("[" + INFApplicableModelSection + "]");
			if(INFSectionContent.Equals(""))
			{
				loger.Logger.Log(Level.Severe, "The models section is empty");
				throw new Exception(String.Format("The models section is empty for this device: {0}", (object[])this.deviceDescription));
			}
			
			loger.Logger.Log(Level.Info,String.Format("Section {0} content: {1}",INFApplicableModelSection,INFSectionContent));
			
			INFApplicableDeviceLines = getLinesStartingWith(INFSectionContent,this.deviceDescription);
			if(INFApplicableDeviceLines.Equals(""))
			{
				loger.Logger.Log(Level.Severe, "The corresponding install section does not contains DeviceDecs for the current Package");
				throw new Exception(String.Format("The corresponding install section for: {0} does not contain entries for it.", (object[])this.deviceDescription));
			}

			loger.Logger.Log(Level.Info,String.Format("Device description lines: {0}",INFApplicableDeviceLines));

			INFHardwareIDs=getHardwareIDList();
			if(INFHardwareIDs==null || INFHardwareIDs.Equals(""))
			{
				loger.Logger.Log(Level.Severe, "Now hardware IDs defined for the current data.");
				throw new Exception("Now hardware IDs defined for the current data.");
			}
			
			// The trailing comma from getHardwareIDList gives an empty last entry. As a prefix it
			// matches every ID, so the caller must handle that.
			string[] hardwareIdsTab = INFHardwareIDs.Split(commaDelimiter);
			loger.Logger.Log(Level.Info,String.Format("Hardware IDs: {0}",INFHardwareIDs)); 

			//Get Hardware Ids from running system.
			EgatherParser egather = EgatherManager.Egather;
			string[] runningSystemIds = egather.PnPIDs;

			string temp = "";
            
			foreach(string id in runningSystemIds)
				temp += string.Format("{0} \n\r", id);
			
			loger.Logger.Log(Level.Info,String.Format("Hardware ids return by Egather = {0}",temp));

			foreach(string id in runningSystemIds)
			{
				foreach(string harId in hardwareIdsTab)
				{
					// A leading * matches by suffix; for example *PNP0C31 matches ACPI\PNP0C31.
					if(harId.StartsWith("*")) //for wildcard
					{
						if(id.ToLower(CultureInfo.InvariantCulture).EndsWith(harId.Substring(1).ToLower(CultureInfo.InvariantCulture)))
						{
							// The check for an existing entry compares against the INF pattern,
							// while the value added is the running system's ID.
							// ConcatIfNotIncluded removes exact duplicates.
							if(hardwareID.ToLower(CultureInfo.InvariantCulture).IndexOf(harId.ToLower(CultureInfo.InvariantCulture)) < 0)
								ConcatIfNotIncluded(id);
						}
					}
					else if (StringUtilities.Compare(id, harId, true))
					{
						if(hardwareID.ToLower(CultureInfo.InvariantCulture).IndexOf(harId.ToLower(CultureInfo.InvariantCulture)) < 0)
							ConcatIfNotIncluded(id);
					}
					//we need this becouse we may have situations like this in the manufacturer file:
                    // %ATI.DeskTop.TPM%   = GPUI_V_530_TPM, ACPI\ATI5301
					else if(id.ToLower(CultureInfo.InvariantCulture).StartsWith(harId.ToLower(CultureInfo.InvariantCulture)))
					{
						if(hardwareID.ToLower(CultureInfo.InvariantCulture).IndexOf(harId.ToLower(CultureInfo.InvariantCulture)) < 0)
							ConcatIfNotIncluded(id);
					}
				}
				//a single device, could have many Hardware ids so we have to avoid exit of function in the first match

			}

			// The separator after the last ID is removed so that splitting gives no empty entry.
			if(hardwareID.EndsWith(","))
				hardwareID = hardwareID.Substring(0, hardwareID.Length-1);

			if(hardwareID.Equals(""))
			{
				loger.Logger.Log(Level.Severe, "NO Hardware IDS applicables ofr the target system were found");
				throw new Exception("No hardware id found in the target machine.");
			}

			temp = "";
			string[] hardwaresId = hardwareID.Split(commaDelimiter);
			foreach(string id in hardwaresId)
				temp += string.Format("{0} \n\r", id);
			loger.Logger.Log(Level.Info,String.Format("Hardware ID's that apply to the system = {0}",temp));
		}
		
		/// <summary>
		/// The Hardware ID of your Device.
		/// </summary>
		public string HardwareID
		{
			get
			{
				return this.hardwareID;
			}
		}

		private void ConcatIfNotIncluded(string id)
		{
			string[] ids = hardwareID.Split(commaDelimiter);
			foreach(string s in ids)
				if(StringUtilities.Compare(id, s, true))
					return;
			// Every entry keeps a trailing comma, so the list looks like "A,B,".
			hardwareID = hardwareID + id + ",";
			return;
		}

		private string getLinesStartingWith(string content, string[] substring)
		{
				StringBuilder buffer = new StringBuilder("");
				string[] currentLines  = content.Split(newLineDelimiter);
				foreach(string cad in currentLines)
					if(startsWithInArrayElement(cad.Trim() , substring))
						buffer.Append(cad.Trim() + "\n");
				return buffer.ToString();
		}

		private bool startsWithInArrayElement(string cad, string[] array)
		{
			foreach(string s in array)
				if(cad.Trim().ToLower(CultureInfo.InvariantCulture).StartsWith(s.Trim().ToLower(CultureInfo.InvariantCulture)))
					return true;
			return false;
		}

		private string getSection(string sectionName)
		{
			StringBuilder buffer = new StringBuilder("");
			StreamReader readerOfinf = null;

			try
			{
				// If the section name repeats, the content of every match is added. An IOException
				// returns whatever text was gathered up to that point.
				readerOfinf = new StreamReader(infFile, true);

				string temp = removeComments(readerOfinf.ReadLine());
						
				while(temp != null)
				{
					if(string.Compare(temp,sectionName, true, CultureInfo.InvariantCulture)==0)
					{
						temp = removeComments(readerOfinf.ReadLine());

						// A section runs until the next line that starts with [. Blank lines and
						// comment lines are left out.
						while(temp != null && !temp.StartsWith("["))
						{
							if(!temp.StartsWith(";")&& temp.Length > 0)
								buffer.Append(temp + "\n");
							temp = removeComments(readerOfinf.ReadLine());
						}
					}
					else
						temp = removeComments(readerOfinf.ReadLine());
				}
											
				readerOfinf.Close();
			}
			catch (IOException)
			{
				loger.Logger.Log(Level.Info, String.Format("Cannot find file: {0}", infFile));
			}
				
			return buffer.ToString();
		}

		private string getHardwareIDList()
		{
			string[] content = INFApplicableDeviceLines.Split(newLineDelimiter);
			string HardwareIDs = "";
			foreach(string line in content)
			{
				int indexOf;
				indexOf = line.IndexOf(",");
				// The hardware IDs are the comma-separated ids after the first comma, each trimmed;
				// lines without a comma, or with one at index 0, add nothing.
				if(indexOf > 0)
					HardwareIDs = HardwareIDs + String.Join(",", Array.ConvertAll(line.Substring(indexOf+1).Split(commaDelimiter), id => id.Trim()))+",";
			}

			return HardwareIDs;
		}
		
		private string getManufacturerLine(string manufacturerSection)
		{
			string[] lines = manufacturerSection.Split(newLineDelimiter);
			foreach(string line in lines)
				if(line.ToLower(CultureInfo.InvariantCulture).StartsWith(manufacturer.ToLower(CultureInfo.InvariantCulture)))
					return line;
			return "";
		}

	
		private string getApplicableSection()
		{
			// The models line is "base, base.NTx86.6.1, ...". The first name is the base, and the
			// result is base + "." + the best decoration that applies to this system.
			ArrayList sectionNames = new ArrayList();
			string[] sectionNamesList = INFModelsSectionLine.Split(commaDelimiter);
			StringBuilder firstString;
			string pivote;
			bool main_pivote_null;
			foreach(string s in sectionNamesList) sectionNames.Add(s.Trim());

			// With one name, with no names, or on OS major version below 5 or 5.0, the plain first
			// section is returned.
			if(sectionNames.Count == 1) return (string)sectionNames[0];
			if(sectionNames.Count == 0 ) return "";
			if(system.MajorVersion < 5) return (string)sectionNames[0];
			if(system.MajorVersion == 5 && system.MinorVersion == 0) return (string)sectionNames[0];

			/// Algoritmo: Pivote principal= Primera seccion mientras no se cumpla con este no se apunta a ningun .inf
			/// Comparo las siguientes secciones del archivo , para encontrar el Pivote principal, todos los otros no
			/// cumple el pivote principal son borradors
			/// Si en nen la comparatcion el pivote principal no ha cambiado dejamos el que esta
			/// De el otro modo comparamos el pivote Nuevo con el anterior y se queda el mas cercano
			/// Despues se continua con el bucle empezando por la linea borrada anterior
			/// Al final comparamos los pivotes encontrados para quedarnos con el mas cercano
			/// Si el pivote principal y el final es el mismo se retorna el simple si son diferentes se retorna el compuesto
			pivote = (string)sectionNames[0];
			firstString = new StringBuilder(pivote);
			main_pivote_null = false;
			int cadInit=0;
			for(int i = 1 ; i < sectionNames.Count; i++)
			{
				String tempPivote = (String)sectionNames[i];
				if(isPivot(tempPivote))
				{
					pivote = tempPivote;
					sectionNames.RemoveAt(cadInit);
					cadInit = i-1;
					i = i-1;
					main_pivote_null = true;
					break;
				}
				else
				{
					sectionNames.RemoveAt(i);
					i--;
				}
			}
			
			if(!main_pivote_null) return pivote;
			// If only the pivot is left, the result is the base joined to that pivot.
			if(sectionNames.Count == 1) return firstString.ToString() + "." + pivote;


			for(int i = 1 ; i < sectionNames.Count; i++)
			{
				String tempPivote = (String)sectionNames[i];
				if(isPivot(tempPivote))
				{
					if(comparePivots(tempPivote,pivote))
					{
						pivote = tempPivote;
						i--;
						sectionNames.RemoveAt(0);
					}
					else
					{
						sectionNames.RemoveAt(i);
						i--;
					}
				}
				else
				{
					sectionNames.RemoveAt(i);
					i--;
				}
			}
			return firstString.ToString() + "." + pivote;
		}

		private bool comparePivots(String tempPivot, String currentPivot)
		{
			SectionModel pt1 = new SectionModel(tempPivot);
			SectionModel pt2 = new SectionModel(currentPivot);
			// A decoration with a field given ranks above one with that field unset. A higher
			// major version, then a higher minor version of the same major, wins.
			if(pt1.MajorVersion == -1 && pt2.MajorVersion != -1) return false;
			if(pt1.MajorVersion > pt2.MajorVersion) return true;
			if(pt1.MajorVersion < pt2.MajorVersion) return false;

			if(pt1.MinorVersion == -1 && pt2.MinorVersion != -1) return false;
			if(pt1.MinorVersion > pt2.MinorVersion) return true;

			if(pt1.ProductType == -1 && pt2.ProductType != -1) return false;
			if(pt1.ProductType != -1 && pt2.ProductType == -1) return true;

			if(pt1.SuiteMask == -1 && pt2.SuiteMask != -1) return false;
			if(pt1.SuiteMask != -1 && pt2.SuiteMask == -1) return true;

			if(pt2.Architecture.Equals("") && !pt1.Architecture.Equals("")) return true;

			return false;
		}

		private bool isPivot(String tempPivot)
		{
			SectionModel m = new SectionModel(tempPivot);
			// A decoration applies when each field it sets fits the system: version not newer,
			// equal product type, every suite bit present, and same architecture. Fields set to -1
			// or empty are ignored.
			if(m.MajorVersion != -1 && m.MajorVersion > system.MajorVersion)  return false;
			if(m.MinorVersion != -1 && m.MajorVersion == system.MajorVersion && m.MinorVersion > system.MinorVersion)  return false;
			if(m.ProductType != -1 && m.ProductType != system.ProductType)  return false;
			if(m.SuiteMask != -1 && ((m.SuiteMask & system.SuiteMask) != m.SuiteMask))  return false;
			if(!m.Architecture.Equals("") && string.Compare(m.Architecture, system.Architecture, true) != 0)  return false;
			return true;
		}

		public string removeComments(string s)
		{
			if(s!=null)
			{
				s = s.Trim();
				// Everything after the first ; is dropped, so a ; inside quoted text is cut as
				// well.
				int index = s.IndexOf(";");
				if(index != -1)
					s = s.Substring(0,index).Trim();
			}
			return s;
		}

		public string getModelsForManufacturer()
		{
			string models="";
			try 
			{
				// With no =, IndexOf returns -1 and the whole line comes back. The equality check
				// below turns that case into "".
				models = INFManufacturerLine.Substring(INFManufacturerLine.IndexOf("=") + 1);
			}
			catch(ArgumentOutOfRangeException)
			{
				return "";
			}
			if(models.Equals(INFManufacturerLine)) return "";
			return this.removeComments(models);
		}

		private static void Main()
		{
			string inf= "C:\\Atmel\\AtmelTpm.inf";
			string id = "\t\t%ATMEL%  ";
			INFParser parser;
			string[] array = {"%TPMDESC%  "};
			parser = new INFParser(inf,id,array);
		}
    }
}
