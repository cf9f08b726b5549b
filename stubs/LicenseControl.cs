// Stand-in for the licence library (LicenseControl), which can't be had. It holds no licence and always
// refuses: it reports that the product is not registered and returns. No key, setting or date passes it.
using System;

namespace LicenseControl
{
    public static class Reg
    {
        public static void RegStart(string product, int version)
        {
            Console.WriteLine("LicenseControl: product " + product + " v" + version + " is not registered");
        }
    }
}
