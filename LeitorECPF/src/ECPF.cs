/*
 * Wraps a certificate as a personal e-CPF. It reads the holder's name and CPF number from the
 * subject's CN by regex. It also lists installed candidates by subject keywords and passes signing
 * and verification to Certificados. The subject is expected to look like "CN=NAME:12345678901,".
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Security.Cryptography.X509Certificates;

namespace LeitorECPF
{
    public class ECPF
    {
        public ECPF(X509Certificate2 cert)
        {
            Certificado = cert;
        }

        public string Nome
        {
            get
            {
                // For "CN=MARIA SILVA:12345678901, OU=X" this yields "MARIA SILVA". If CN is the
                // last component with no trailing comma, nothing matches and the result is empty.
                return EncontraValor(new Regex("CN=(.*):.{11},"),
                    Certificado.Subject);
            }
        }

        public string NumeroCPF
        {
            get
            {
                // The group captures exactly the 11 characters between the colon and the comma,
                // "12345678901" in the same example.
                return EncontraValor(new Regex("CN=.*:(.{11}),"),
                    Certificado.Subject);
            }
        }

        public byte[] ChavePublica
        {
            // RawData is the whole DER-encoded certificate.
            get { return Certificado.RawData; }
        }

        public X509Certificate2 Certificado { get; private set; }

        public static ECPF[] ListaECPFInstalados()
        {
            // Lower-casing makes the five substring tests case-insensitive, and any one of them
            // anywhere in the subject is enough.
            return Certificados.PesquisaCertificados(cert =>
                    cert.Subject.ToLower().Contains("caixa pf") ||
                    cert.Subject.ToLower().Contains("e-cpf") ||
                    cert.Subject.ToLower().Contains("ecpf") ||
                    cert.Subject.ToLower().Contains("certificado pf") ||
                    cert.Subject.ToLower().Contains("advogado"))
               .Select(x509 => new ECPF(x509))
               .ToArray();
        }

        public byte[] Assina(byte[] dados)
        {
            return Certificados.Assina(Certificado, dados);
        }

        /// <summary>
        /// Confere a assinatura de acordo com os dados informados
        /// </summary>
        /// <param name="assinatura">Assinatura Retornada</param>
        /// <param name="dados">Dados que devem ser assinados</param>
        public void ConferirAssinatura(byte[] assinatura, byte[] dados)
        {
              Certificados.ValidaAssinatura(assinatura, dados);
        }

        private static string
            EncontraValor(Regex expressao, string texto)
        {
            var matches = expressao.Matches(texto);
            // Zero or several matches give an empty string rather than an exception.
            if (matches.Count != 1) return "";
            // Group 1 is the captured text. "&nbsp;" becomes a space before trimming.
            return matches[0].Groups[1]
                .Value.Replace("&nbsp;", " ").Trim();
        }

        public override string ToString()
        {
            // For example "12345678901 - MARIA SILVA".
            return string.Format("{0} - {1}", NumeroCPF, Nome);
        }
    }
}
