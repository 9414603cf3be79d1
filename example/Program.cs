using System;
using GalriDex;
using GalriDex.Api;

namespace Example
{
    /// <summary>
    /// What an equipment program does with GalriDex: register the machine, get its equipment
    /// number for each fixture id given (by the machine's MAC when none is), then report an
    /// alarm for it and close it. The servers are taken from the environment:
    /// GALRIDEX_MES, GALRIDEX_ATEINFO and PINGLIBRARY_DB_HOST.
    /// </summary>
    class Program
    {
        static string Setting(string name, string value)
        {
            return Environment.GetEnvironmentVariable(name) ?? value;
        }

        static void Main(string[] args)
        {
            PelvivioMES.cfgStr = Setting("GALRIDEX_MES", "http://127.0.0.1:18080/wsrv");
            AteInfo.cfgStr = Setting("GALRIDEX_ATEINFO", "http://127.0.0.1:18080");
            Environment.SetEnvironmentVariable("PINGLIBRARY_DB_HOST", Setting("PINGLIBRARY_DB_HOST", "127.0.0.1"));

            GalriDexLib lib = new GalriDexLib(PELVIVIO_FACTORY.SZ_SG);
            Console.WriteLine("start-up: {0}", lib.GetErrorMsg());
            foreach (string id in args.Length > 0 ? args : new string[] { "" })
            {
                string equip = lib.GetEquipNumber(id);
                Console.WriteLine("GetEquipNumber(\"{0}\") = \"{1}\" {2}", id, equip, lib.GetErrorMsg());
                if (equip == "")
                {
                    continue;
                }
                string uuid = lib.AlarmReport("1", "E100", "1", "example alarm", "", equip, "", "", "");
                Console.WriteLine("alarm open: \"{0}\" {1}", uuid, lib.GetErrorMsg());
                string closed = lib.AlarmReport("1", "E100", "0", "example alarm", uuid, equip, "", "", "");
                Console.WriteLine("alarm close: \"{0}\" {1}", closed, lib.GetErrorMsg());
            }
        }
    }
}
