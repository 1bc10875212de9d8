using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmSydazoBD.Tests
{
    public class KNmSydazoTests
    {
        /// <summary>
        /// Expected tail of the COM message when a call fails on a dropped connection that the
        /// client does not rebuild; the message is the exception's type name followed directly by
        /// this text, with no separator.
        /// </summary>
        const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        static KNmSydazo Conectar(ServidorPrueba servidor, string usuario = "ana")
        {
            var cliente = new KNmSydazo();
            cliente.Set_Appserver("localhost", servidor.Puerto);
            object datos;
            string error;
            cliente.ProgramLogin(new object[] { usuario }, out datos, out error);
            return cliente;
        }

        [Fact]
        public void ProgramLogin_AcceptsRefusesAndReportsTransportFailure()
        {
            using var servidor = new ServidorPrueba();
            var cliente = new KNmSydazo();
            cliente.Set_Appserver("localhost", servidor.Puerto);
            object datos;
            string error;

            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            Assert.Equal(new object[] { "ana", "clave" }, datos);

            Assert.Equal(1, cliente.ProgramLogin(new object[] { "" }, out datos, out error));
            Assert.Equal("Usuario no indicado", error);

            servidor.Dispose();
            var sinServidor = new KNmSydazo();
            sinServidor.Set_Appserver("localhost", servidor.Puerto);
            // With no server listening the result is still 0 and the data is 0. Only a non-empty
            // error text shows the failure, which is why callers must check both.
            Assert.Equal(0, sinServidor.ProgramLogin(new object[] { "ana" }, out datos, out error));
            Assert.Equal(0, datos);
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void ProviderData_IsStoredReadAndParamsAreWrapped()
        {
            using var servidor = new ServidorPrueba();
            var cliente = Conectar(servidor);
            object ownerData = "";
            int errores;
            int registros;

            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("Empleados", new object[] { "EMP01", "Ana" }, 0, out errores, ref ownerData));
            Assert.Equal(0, errores);

            // A single value is sent as a one-item array: the server stores { 5 }, and the ref
            // argument comes back as "", not as what the server holds.
            object parametros = 5;
            Assert.Equal(new object[] { "EMP01", "Ana" }, cliente.AS_GetRecords("Empleados", -1, out registros, 0, null, ref parametros, ref ownerData));
            Assert.Equal(2, registros);
            Assert.Equal("", parametros);
            Assert.Equal("Empleados", cliente.AS_GetProviderNames());
            Assert.Equal(new object[] { 5 }, cliente.AS_GetParams("Empleados", ref ownerData));

            parametros = DBNull.Value;
            // DBNull.Value goes out as one empty-text item, giving { "" }.
            cliente.AS_GetRecords("Empleados", -1, out registros, 0, null, ref parametros, ref ownerData);
            Assert.Equal(new object[] { "" }, cliente.AS_GetParams("Empleados", ref ownerData));

            // A dropped connection leaves the update's fate unknown, so it is not sent again.
            servidor.Reiniciar();
            Assert.Throws<COMException>(() => cliente.AS_ApplyUpdates("Empleados", new object[] { "EMP02" }, 0, out errores, ref ownerData));
            Assert.Equal("", cliente.AS_GetProviderNames());
        }

        [Fact]
        public void DataRequestAndRowRequest_ReachTheServer()
        {
            using var servidor = new ServidorPrueba();
            var cliente = Conectar(servidor);
            object ownerData = "";

            Assert.Equal(new object[] { "" }, cliente.AS_DataRequest("Empleados", DBNull.Value));
            Assert.Equal("fila", cliente.AS_RowRequest("Empleados", "fila", 1, ref ownerData));
        }

        [Fact]
        public void AS_Execute_SendsParams_AndFaultsBecomeComMessages()
        {
            using var servidor = new ServidorPrueba();
            var cliente = Conectar(servidor);
            object ownerData = "";
            object parametros = new object[] { 7 };

            cliente.AS_Execute("Empleados", "UPDATE", ref parametros, ref ownerData);
            // Params that is already an array is sent as is, not wrapped again.
            Assert.Equal(new object[] { 7 }, cliente.AS_GetParams("Empleados", ref ownerData));

            var sinLogin = new KNmSydazo();
            sinLogin.Set_Appserver("localhost", servidor.Puerto);
            // A client that never logged in gets the server's fault reason as the COMException
            // message.
            var error = Assert.Throws<COMException>(() => sinLogin.AS_Execute("Empleados", "UPDATE", ref parametros, ref ownerData));
            Assert.Equal("Debe iniciar sesión antes de llamar AS_Execute", error.Message);
        }

        [Fact]
        public void Generic_SendsDBNullAsEmptyItem()
        {
            using var servidor = new ServidorPrueba();
            var cliente = Conectar(servidor);
            object datos;

            Assert.Equal(1, cliente.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, datos);
        }

        [Fact]
        public void ServiceCalls_ReachTheServer()
        {
            using var servidor = new ServidorPrueba();
            var cliente = Conectar(servidor);
            object datos;

            Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            cliente.ActualizarSalidas("NM001");
            cliente.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "", "A", "ana", out datos);
            Assert.Equal(new object[] { "NM001", "NM002" }, datos);
            Assert.Equal(3, cliente.GenerarRMT(new object[] { 1, 2, 3 }));
            cliente.AsignaEmpresa(new object[] { "EMP" });
            // Void calls are checked through the lines the server prints; arrays are printed in
            // brackets.
            Assert.True(servidor.Imprimio("ActualizarSalidas NM001"));
            Assert.True(servidor.Imprimio("AsignaEmpresa [EMP]"));
        }

        [Fact]
        public void EjecutarSQL_ReconnectsAfterRestart_OtherCallsFail()
        {
            using var servidor = new ServidorPrueba();
            var cliente = Conectar(servidor);
            object datos;
            string error;

            Assert.Equal(1, cliente.EjecutarSQL(new object[] { "" }, out datos, out error));
            Assert.Equal("Sentencia SQL vacía", error);

            // After a drop the statement is not sent again, but the channel is rebuilt for the next call.
            servidor.Reiniciar();
            // The failed statement is not sent again, but the channel is rebuilt and the stored
            // login is sent at once. Imprimio only sees lines printed since the last start, so
            // this check covers the reconnect.
            Assert.Throws<COMException>(() => cliente.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            Assert.True(servidor.Imprimio("ProgramLogin [ana]"));
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            Assert.Equal(new object[] { "SELECT 1" }, datos);

            servidor.Reiniciar();
            // After this second drop the call fails with the type name plus the inactivity text,
            // and the AS_Execute that follows fails too.
            var fallo = Assert.Throws<COMException>(() => cliente.Generic(new object[] { 1 }, out datos));
            Assert.Matches(@"^System\.ServiceModel\.\w+Exception" + Inactividad + "$", fallo.Message);
            object ownerData = "";
            object parametros = new object[] { 1 };
            Assert.Throws<COMException>(() => cliente.AS_Execute("Empleados", "UPDATE", ref parametros, ref ownerData));
        }

        [Fact]
        public void Reconnect_WithRefusedLogin_FailsWithServerText()
        {
            using var servidor = new ServidorPrueba();
            var cliente = Conectar(servidor, "");

            servidor.Reiniciar();
            // On reconnect the client sends the refused login again, and the call fails with the
            // server's login error text.
            var fallo = Assert.Throws<COMException>(() => cliente.AS_GetProviderNames());
            Assert.Equal("Usuario no indicado", fallo.Message);
        }

        [Fact]
        public void Dispose_ClosesChannel_AndIgnoresMissingOne()
        {
            using var servidor = new ServidorPrueba();
            var cliente = Conectar(servidor);
            object datos;

            cliente.Dispose();
            var fallo = Assert.Throws<COMException>(() => cliente.Generic(new object[] { 1 }, out datos));
            // After Dispose, a call fails with a message that starts with
            // ObjectDisposedException's type name.
            Assert.StartsWith("System.ObjectDisposedException", fallo.Message);

            // Dispose on a client that never had an application server set does not throw.
            new KNmSydazo().Dispose();
        }
    }
}
