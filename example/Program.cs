// Does what the desktop client does through COM: points KNmSydazo at an application server,
// logs in, stores a data packet, reads it back and asks for the server's date.
using System;
using System.Runtime.InteropServices;
using KNmSydazoBD;

class Program
{
    static void Main(string[] args)
    {
        using (var servidor = new KNmSydazo())
        {
            try
            {
                servidor.Set_Appserver(args[0], args[1]);
                object datosLogin;
                string error;
                int respuesta = servidor.ProgramLogin(new object[] { args[2] }, out datosLogin, out error);
                Console.WriteLine("ProgramLogin: " + respuesta + " " + error);
                // A dropped connection also returns 0, with the transport's message as the error text.
                if (respuesta != 0 || !string.IsNullOrEmpty(error))
                {
                    return;
                }

                object paquete = new object[] { "EMP01", "Empleado uno" };
                object ownerData = "";
                int errores;
                int registros;
                object parametros = DBNull.Value;
                servidor.AS_ApplyUpdates("Empleados", paquete, 0, out errores, ref ownerData);
                object[] leido = (object[])servidor.AS_GetRecords("Empleados", -1, out registros, 0, null, ref parametros, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + registros + " registros: " + string.Join(", ", leido));
                Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor());
            }
            catch (COMException ex)
            {
                Console.WriteLine("COMException: " + ex.Message);
            }
        }
    }
}
