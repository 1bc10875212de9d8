using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace KNmSydazoBD.Tests
{
    /// <summary>
    /// Runs the stand-in application server of stubs/KNmSydazoWCF under Mono on a free port, and
    /// keeps the lines it prints.
    /// </summary>
    public sealed class ServidorPrueba : IDisposable
    {
        public readonly string Puerto = PuertoLibre().ToString();
        ConcurrentQueue<string> salida;
        Process proceso;

        public ServidorPrueba()
        {
            Iniciar();
        }

        static int PuertoLibre()
        {
            var oyente = new TcpListener(IPAddress.Loopback, 0);
            oyente.Start();
            int puerto = ((IPEndPoint)oyente.LocalEndpoint).Port;
            oyente.Stop();
            return puerto;
        }

        void Iniciar()
        {
            // The tests run from tests/bin/CONFIG/net10.0; the solution builds the stand-in with
            // the same configuration.
            var pruebas = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            string programa = Path.Combine(pruebas.Parent.Parent.Parent.Parent.FullName,
                "stubs", "KNmSydazoWCF", "bin", pruebas.Parent.Name, "net48", "KNmSydazoWCF.exe");
            var escuchando = new ManualResetEventSlim();
            salida = new ConcurrentQueue<string>();
            proceso = new Process { StartInfo = new ProcessStartInfo("mono", "\"" + programa + "\" " + Puerto) { RedirectStandardOutput = true } };
            proceso.OutputDataReceived += (sender, e) =>
            {
                // The first line, or the end of the output when Mono fails, ends the wait below.
                if (e.Data != null)
                {
                    salida.Enqueue(e.Data);
                }
                escuchando.Set();
            };
            proceso.Start();
            proceso.BeginOutputReadLine();
            if (!escuchando.Wait(TimeSpan.FromSeconds(30)) || salida.IsEmpty)
            {
                throw new InvalidOperationException("The stand-in server did not start: " + programa);
            }
        }

        /// <summary>
        /// Whether the server, since it last started, printed the line, which it does as it gets a call.
        /// </summary>
        public bool Imprimio(string linea)
        {
            return SpinWait.SpinUntil(() => salida.Contains(linea), TimeSpan.FromSeconds(5));
        }

        /// <summary>
        /// Kills the server, so that the client's connection drops, and starts it again on the same port.
        /// </summary>
        public void Reiniciar()
        {
            Dispose();
            Iniciar();
        }

        public void Dispose()
        {
            proceso.Kill();
            proceso.WaitForExit();
        }
    }
}
