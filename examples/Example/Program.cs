// A desktop caller's part: mono Example.exe HOST PORT USER PASSWORD
using System;
using AppServerClient;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Set_Appserver comes first; ProgramLogin then opens the session that the later calls
            // on this proxy need.
            using (AppServerProxy proxy = new AppServerProxy())
            {
                proxy.Set_Appserver(args[0], args[1]);
                object login;
                string error;
                // A nonzero result means the pair was refused, with the reason in error.
                if (proxy.ProgramLogin(new object[] { args[2], args[3] }, out login, out error) != 0)
                {
                    Console.WriteLine("Login refused: " + error);
                    return 1;
                }
                // login comes back as an array whose first element is the user name.
                Console.WriteLine("Logged in as " + ((object[])login)[0]);

                int errorCount;
                object ownerData = null;
                // Each element of the delta is one record, and ownerData is passed again by
                // reference in the next call.
                proxy.AS_ApplyUpdates("Customers", new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, -1, out errorCount, ref ownerData);

                int recsOut;
                object parameters = DBNull.Value;
                // Count -1 asks for all records stored under the provider.
                object records = proxy.AS_GetRecords("Customers", -1, out recsOut, 0, "", ref parameters, ref ownerData);
                Console.WriteLine(recsOut + " records:");
                foreach (object[] record in (object[])records)
                {
                    Console.WriteLine("  " + string.Join(", ", record));
                }

                Console.WriteLine("Server date: " + proxy.BuscarFechaServidor());
            }
            return 0;
        }
    }
}
