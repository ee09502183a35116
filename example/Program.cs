// Plays the desktop client: creates KNmMause as it would through the ProgId KNmMauseBD.KNmMause,
// connects, logs in and makes a few calls of each kind. Usage: Example <host> <port> <user>
using System;
using System.Linq;
using System.Runtime.InteropServices;
using KNmMauseBD;

class Program
{
    /// <summary>
    /// Formats nested object arrays recursively as bracketed, comma-separated lists and any other
    /// value through Convert.ToString, so { 1, { 2, "a" } } prints as [1, [2, a]].
    /// </summary>
    static string Show(object value)
    {
        object[] items = value as object[];
        return items == null ? Convert.ToString(value) : "[" + string.Join(", ", items.Select(Show)) + "]";
    }

    static int Main(string[] args)
    {
        KNmMause server = new KNmMause();
        try
        {
            // args[0] is the host and args[1] the port; with fewer than three arguments the
            // indexing throws IndexOutOfRangeException, which the COMException handler does not
            // catch, though the finally block still disposes the client.
            server.Set_Appserver(args[0], args[1]);
            object data;
            string error;
            int login = server.ProgramLogin(new object[] { args[2] }, out data, out error);
            Console.WriteLine("ProgramLogin: {0} {1} {2}", login, Show(data), error);
            // Any nonzero login code means the server refused the user; the exit code becomes 1
            // and the finally block still disposes the client.
            if (login != 0)
                return 1;

            int errorCount;
            object ownerData = null;
            // The delta is an array of rows, each row itself an object array, and the same
            // ownerData is passed on by reference to AS_GetRecords below.
            object applied = server.AS_ApplyUpdates("Clientes", new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, 0, out errorCount, ref ownerData);
            // The tests expect AS_ApplyUpdates to return DBNull.Value, so that case is printed as
            // Null instead of being passed to Show.
            Console.WriteLine("AS_ApplyUpdates: {0} errors {1}", applied is DBNull ? "Null" : Show(applied), errorCount);

            int recsOut;
            object parameters = DBNull.Value;
            // A Count of -1 asks for every stored record of the provider.
            object records = server.AS_GetRecords("Clientes", -1, out recsOut, 0, null, ref parameters, ref ownerData);
            Console.WriteLine("AS_GetRecords: {0} RecsOut {1}", Show(records), recsOut);
            Console.WriteLine("AS_GetProviderNames: {0}", Show(server.AS_GetProviderNames()));
            Console.WriteLine("BuscarFechaServidor: {0}", server.BuscarFechaServidor());

            int length = server.Generic(new object[] { "eco", 7 }, out data);
            Console.WriteLine("Generic: {0} {1}", length, Show(data));
            int result = server.EjecutarSQL(new object[] { "SELECT 1" }, out data, out error);
            Console.WriteLine("EjecutarSQL: {0} {1} {2}", result, Show(data), error);
            return 0;
        }
        catch (COMException e)
        {
            // Failures reported by the server reach this program as COMException, so its message
            // is printed and the exit code is 1.
            Console.WriteLine("COMException: " + e.Message);
            return 1;
        }
        finally
        {
            // Runs on every exit path, including the early return after a refused login, so the
            // channel is always closed.
            server.Dispose();
        }
    }
}
