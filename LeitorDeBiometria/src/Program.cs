/*
 * Checks the reader when the first argument is "teste", otherwise runs one capture, and prints the
 * resulting string.
 */
using System;
using System.Linq;

namespace LeitorDeBiometria
{
    internal class Program
    {
        static void Main(string[] args)
        {
            var leitor = new Leitor();
            Console.WriteLine(args.FirstOrDefault() == "teste" ? leitor.TestarLeitor() : leitor.ExecutarLeituraBiometria());
        }
    }
}
