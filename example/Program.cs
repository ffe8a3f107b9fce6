/*
 * Logs in to the application server named on the command line, writes a four-byte packet to the
 * provider Example, reads it back and prints the server's date. One object, found by its ProgId,
 * is used through both interfaces: proxy sets the address and logs in, midas makes the provider
 * calls, which run only after a login that returns 0.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using AppServerClient;

// Usage: mono Example.exe HOST PORT USER PASSWORD
class Program
{
    static void Main(string[] args)
    {
        // There is no COM here: the class is found by its ProgId attribute, as COM activation would.
        Type type = typeof(IAppServerProxy).Assembly.GetTypes().First(t =>
            t.GetCustomAttributes(typeof(ProgIdAttribute), false).Any(a => ((ProgIdAttribute)a).Value == "KNmPcafpBD.KNmPcafp"));
        object server = Activator.CreateInstance(type);
        IAppServerProxy proxy = (IAppServerProxy)server;
        Midas.IAppServer midas = (Midas.IAppServer)server;

        proxy.Set_Appserver(args[0], args[1]);
        object data;
        string error;
        int login = proxy.ProgramLogin(new object[] { args[2], args[3] }, out data, out error);
        Console.WriteLine("ProgramLogin: " + login + " " + error);
        if (login == 0)
        {
            byte[] packet = { 1, 2, 3, 4 };
            int errors, records;
            object owner = null, parameters = DBNull.Value;
            midas.AS_ApplyUpdates("Example", packet, 0, out errors, ref owner);
            Console.WriteLine("AS_ApplyUpdates: " + BitConverter.ToString(packet) + ", errors " + errors);
            byte[] read = (byte[])midas.AS_GetRecords("Example", -1, out records, 0, null, ref parameters, ref owner);
            Console.WriteLine("AS_GetRecords: " + BitConverter.ToString(read) + ", equal " + read.SequenceEqual(packet));
            Console.WriteLine("BuscarFechaServidor: " + proxy.BuscarFechaServidor());
        }
        ((IDisposable)server).Dispose();
    }
}
