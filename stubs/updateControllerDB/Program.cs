// Stand-in for the application's database updater (updateControllerDB.exe), which is not part of
// this project; used to run and test the updater here. It exits with UPDATE_DB_EXIT (0 when unset).
using System;

namespace updateControllerDB
{
    static class Program
    {
        static int Main()
        {
            Console.WriteLine("updateControllerDB (stand-in) ran");
            var exitCode = Environment.GetEnvironmentVariable("UPDATE_DB_EXIT");
            return string.IsNullOrEmpty(exitCode) ? 0 : int.Parse(exitCode);
        }
    }
}
