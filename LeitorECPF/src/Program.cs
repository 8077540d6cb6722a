/*
 * Console entry point that picks the installed e-CPF whose CPF equals the last argument and signs
 * the current local time with it. It prints one line: the base64 signature, the holder's name in
 * test mode, or an error message. Accepted forms are "<cpf>" and "--teste <cpf>".
 */
using System;
using System.Linq;
using System.Text;

namespace LeitorECPF
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;

            var resposta = string.Empty;
            var ecpfDisponiveis = ECPF.ListaECPFInstalados();
            // Test mode needs exactly two arguments with "--teste" first.
            bool ehTeste = ConfereSeEhTeste(args);

            // Missing certificates are reported before the arguments are looked at.
            if (ecpfDisponiveis == null || !ecpfDisponiveis.Any())
            {
                resposta =
                    "Erro 9: Falha na conexão com o e-CPF, por favor verifique se a leitora e cartão ou o pendrive está conectado corretamente no computador.";
            }
            else if (args.Length == 0 ||
                     (args.Length == 1 && args[0].Equals("--teste")))
            {
                // Reached with no arguments or with "--teste" alone.
                resposta = "Erro: Forneça um CPF!";
            }
            else
            {
                // The last argument is always taken as the CPF, and the first match wins,
                // current-user store first.
                var ecpf = ecpfDisponiveis.FirstOrDefault(x => x.NumeroCPF == args.Last());
                if (ecpf == null)
                {
                    resposta = "Erro 10: Falha ao autenticar o e-CPF do " +
                               "usuário.";
                }
                else
                {
                    try
                    {
                        // In a custom format "/" and ":" are replaced by the current culture's
                        // separators.
                        var dados =
                            Encoding.UTF8.GetBytes(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"));
                        // Signing runs in test mode too, so a test still needs access to the
                        // private key.
                        var assinaturaBase64 = Convert.ToBase64String(ecpf.Assina(dados));
                        if (ehTeste)
                        {
                            resposta = ecpf.Nome;
                        }
                        else
                        {
                            resposta = assinaturaBase64;
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure while signing, such as a removed card or a cancelled PIN, is
                        // reported as error 9.
                        resposta =
                            "Erro 9: Falha na conexão com o e-CPF, por favor verifique se a leitora e cartão ou o pendrive está conectado corretamente no computador.";
                    }
                }
            }
            // Every path ends here with exactly one line of output.
            Console.WriteLine(resposta);
        }

        static private bool ConfereSeEhTeste(string[] args)
        {
            return args.Length == 2 && args[0].Equals("--teste");
        }
    }
}
