using System.Diagnostics;
using System.Text;

namespace Security.Tests
{
    internal static class Processo
    {
        /// <summary>
        /// Starts a program, with one environment variable set, or removed when valor is null, and returns what
        /// it printed, without Mono's byte-order mark.
        /// </summary>
        public static string Executar(string programa, string argumentos, string variavel = null, string valor = null)
        {
            var inicio = new ProcessStartInfo(programa, argumentos)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8
            };
            if (variavel != null)
            {
                inicio.EnvironmentVariables.Remove(variavel);
                if (valor != null) inicio.EnvironmentVariables[variavel] = valor;
            }
            using (var processo = Process.Start(inicio))
            {
                var saida = processo.StandardOutput.ReadToEnd();
                processo.WaitForExit();
                return saida.Trim('\uFEFF', '\r', '\n');
            }
        }
    }
}
