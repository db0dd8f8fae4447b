// Stand-in for EnumCD.exe, the optical-drive probe that the detection rules run from the
// application folder: "EnumCD.exe" or "EnumCD.exe -n name1,name2". It answers from the
// <OpticalDrive Name="..." Types="..."/> elements of the machine description. The return code
// has a bit per drive type found (CD-ROM 0x1, CD-R 0x2, CD-RW 0x4, DVD-ROM 0x8, DVD-R 0x10,
// DVD-RAM 0x20, BD-ROM 0x40, BD-RW 0x80, HD-DVD 0x100) and bit 16+i when a drive has the i-th
// name given (compared without case); 0 without a machine description. A Linux exit status keeps only the low 8 bits; the whole
// value reaches a caller that runs the program in-process (AppDomain.ExecuteAssembly).
using System;
using System.Xml;

namespace StandIns
{
    internal static class EnumCD
    {
        private static readonly string[] Types = { "CD-ROM", "CD-R", "CD-RW", "DVD-ROM", "DVD-R", "DVD-RAM", "BD-ROM", "BD-RW", "HD-DVD" };

        private static int Main(string[] args)
        {
            string[] names = args.Length > 1 && args[0] == "-n" ? args[1].Trim('"').Split(',') : new string[0];
            XmlDocument machine;
            try
            {
                machine = Machine.Load();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("EnumCD: " + e.Message);
                return 0;
            }
            int result = 0;
            foreach (XmlElement drive in machine.GetElementsByTagName("OpticalDrive"))
            {
                foreach (string type in drive.GetAttribute("Types").Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int bit = Array.FindIndex(Types, t => string.Compare(t, type, StringComparison.OrdinalIgnoreCase) == 0);
                    if (bit >= 0)
                        result |= 1 << bit;
                }
                for (int i = 0; i < names.Length && i < 15; i++)
                    if (string.Compare(names[i].Trim(), drive.GetAttribute("Name"), StringComparison.OrdinalIgnoreCase) == 0)
                        result |= 1 << (16 + i);
            }
            return result;
        }
    }
}
