// Does a COM client's part: creates KBiLisch and calls it through IKBiLisch and Midas.IAppServer.
// Arguments: host:port path user password company sql
using System;
using System.Text;
using KBiLischBD;

static class Program
{
    static string Show(object value)
    {
        // An object[] out-value prints as its items in braces, so {"ana", 1} shows as "{ana, 1}".
        // Any other value goes through Convert.ToString, which turns null into an empty string.
        return value is object[] ? "{" + string.Join(", ", (object[])value) + "}" : Convert.ToString(value);
    }

    static int Main(string[] args)
    {
        // Both variables below refer to this one object, so the provider calls later in Main run
        // after the login made through app.
        var kbilisch = new KBiLisch();
        IKBiLisch app = kbilisch;
        Midas.IAppServer provider = kbilisch;
        object data;
        string error;
        app.Set_Appserver(args[0], args[1]);
        int code = app.ProgramLogin(new object[] { args[2], args[3] }, out data, out error);
        Console.WriteLine("ProgramLogin: " + code + " " + Show(data) + " " + error);
        // A nonzero code means the login was refused. The object is still disposed before Main
        // returns 1.
        if (code != 0)
        {
            kbilisch.Dispose();
            return 1;
        }
        app.AsignaEmpresa(new object[] { args[4] });
        Console.WriteLine("BuscarFechaServidor: " + app.BuscarFechaServidor());
        code = app.EjecutarSQL(new object[] { args[5] }, out data, out error);
        Console.WriteLine("EjecutarSQL: " + code + " " + Show(data) + " " + error);
        int errors, records;
        object owner = null, parameters = DBNull.Value;
        Console.WriteLine("AS_ApplyUpdates: " + Show(provider.AS_ApplyUpdates("Example", Encoding.UTF8.GetBytes(args[5]), 0, out errors, ref owner)) + " errors " + errors);
        // The result is cast to byte[], so a result of any other type throws InvalidCastException
        // here.
        var packet = (byte[])provider.AS_GetRecords("Example", -1, out records, 0, args[5], ref parameters, ref owner);
        Console.WriteLine("AS_GetRecords: " + records + " " + Encoding.UTF8.GetString(packet));
        kbilisch.Dispose();
        return 0;
    }
}
