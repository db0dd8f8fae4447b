// Stand-in for tpisysidsu.exe, the device probe that the detection rules run from the
// application folder with the arguments "type index mask" repeated once per query. Query i is
// found when the machine description has a <Device Type="..." Index="..." Mask="..."/> with the
// same three values (compared without case); the return code has bit i set for each query
// found, 0 when none is, -1 (a tool error) without a machine description. A Linux exit status keeps only the low 8 bits (8 queries).
using System;
using System.Xml;

namespace StandIns
{
    internal static class Tpisysidsu
    {
        private static int Main(string[] args)
        {
            XmlDocument machine;
            try
            {
                machine = Machine.Load();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("tpisysidsu: " + e.Message);
                return -1;
            }
            int result = 0;
            for (int i = 0; (i + 1) * 3 <= args.Length && i < 31; i++)
            {
                foreach (XmlElement device in machine.GetElementsByTagName("Device"))
                {
                    if (Same(device.GetAttribute("Type"), args[i * 3]) && Same(device.GetAttribute("Index"), args[i * 3 + 1])
                        && Same(device.GetAttribute("Mask"), args[i * 3 + 2]))
                    {
                        result |= 1 << i;
                        break;
                    }
                }
            }
            return result;
        }

        private static bool Same(string a, string b)
        {
            return string.Compare(a, b, StringComparison.OrdinalIgnoreCase) == 0;
        }
    }
}
