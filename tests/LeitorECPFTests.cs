/*
 * Builds a temporary Mono user certificate store with openssl and certmgr, holding three
 * self-signed certificates, and checks the LeitorECPF program run under mono against it, as well
 * as the ECPF class called in-process. Each program run gets XDG_CONFIG_HOME set to the store, and
 * the static constructor sets it for this process too, so both read the same store. Loja must be
 * initialized before ComChave, whose initializer adds a certificate to it; static initializers run
 * in textual order, then the constructor body adds the other two certificates and the trust entry.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using LeitorECPF;
using Xunit;

namespace Security.Tests
{
    public class LeitorECPFTests
    {
        // The user's store: an e-CPF with its private key, one without it, and a certificate of another kind.
        private static readonly string Loja = NovaLoja();
        private static readonly X509Certificate2 ComChave =
            NovoCertificado(Loja, "/C=BR/O=ICP-Brasil/OU=e-CPF A1/CN=FULANO DE TAL:12345678901", true);

        static LeitorECPFTests()
        {
            NovoCertificado(Loja, "/C=BR/O=ICP-Brasil/OU=e-CPF A3/CN=SEM CHAVE:98765432100", false);
            NovoCertificado(Loja, "/C=BR/O=Outra AC/CN=OUTRO:11122233344", false);
            // The e-CPF with its key is also a trusted root, so that the signatures it makes pass the chain check.
            var raiz = Path.Combine(Loja, "raiz.cer");
            File.WriteAllBytes(raiz, ComChave.RawData);
            Processo.Executar("certmgr", "-add -c Trust " + raiz, "XDG_CONFIG_HOME", Loja);
            // Mono reads the user's store path once a process: this one and the programs it starts share Loja.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Loja);
        }

        private static string NovaLoja()
        {
            var loja = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(loja, ".mono/certs/My"));
            // The link makes the same folder reachable as MY, so the personal store is found under
            // either spelling.
            Processo.Executar("ln", "-s My " + Path.Combine(loja, ".mono/certs/MY"));
            return loja;
        }

        private static X509Certificate2 NovoCertificado(string loja, string titular, bool comChave)
        {
            var arquivo = Path.Combine(loja, Guid.NewGuid().ToString("N"));
            // A new unencrypted RSA 2048 key and a self-signed certificate valid for 30 days; the
            // CN holds the name and the CPF, separated by a colon.
            Processo.Executar("openssl", string.Format(
                "req -x509 -newkey rsa:2048 -nodes -days 30 -keyout {0}.key -out {0}.pem -subj \"{1}\"", arquivo, titular));
            // certmgr takes the private key along from a PFX, and none from a DER certificate.
            var certificado = arquivo + (comChave ? ".pfx" : ".cer");
            Processo.Executar("openssl", string.Format(comChave
                ? "pkcs12 -export -legacy -in {0}.pem -inkey {0}.key -out {1} -passout pass:x"
                : "x509 -in {0}.pem -outform DER -out {1}", arquivo, certificado));
            // The password x opens the PFX written above; the DER file has none to open.
            var resultado = new X509Certificate2(certificado, "x");
            // Mono's store cannot sign with a private key whose exponent starts with a zero byte: such a key is made again.
            if (comChave && ((RSA)resultado.PrivateKey).ExportParameters(true).D[0] == 0)
                return NovoCertificado(loja, titular, true);
            Processo.Executar("certmgr", "-add -c -p x My " + certificado, "XDG_CONFIG_HOME", loja);
            return resultado;
        }

        private static string Executar(string argumentos, string loja = null)
        {
            return Processo.Executar("mono", new Uri(typeof(ECPF).Assembly.CodeBase).LocalPath + " " + argumentos,
                "XDG_CONFIG_HOME", loja ?? Loja);
        }

        [Fact]
        public void AssinaADataComOECPFDoCPF()
        {
            var antes = DateTime.Now;
            var assinatura = Convert.FromBase64String(Executar("12345678901"));
            var depois = DateTime.Now;

            var cms = new SignedCms();
            cms.Decode(assinatura);
            // The first signer must be the e-CPF that has the private key.
            Assert.Equal(ComChave.Thumbprint, cms.SignerInfos[0].Certificate.Thumbprint);
            var conferidas = 0;
            // The signing moment lies between antes and depois, so each whole second from antes on
            // is tried: for antes 10:00:00.7 and depois 10:00:01.2 the loop formats 10:00:00 and
            // 10:00:01, and exactly one of them must verify.
            for (var instante = antes; instante <= depois.AddSeconds(1); instante = instante.AddSeconds(1))
            {
                try
                {
                    Certificados.ValidaAssinatura(assinatura,
                        Encoding.UTF8.GetBytes(instante.ToString("dd/MM/yyyy HH:mm:ss")));
                    conferidas++;
                }
                catch (CryptographicException)
                {
                }
            }
            Assert.Equal(1, conferidas);
        }

        [Fact]
        public void TesteMostraONomeDoTitular()
        {
            Assert.Equal("FULANO DE TAL", Executar("--teste 12345678901"));
        }

        [Theory]
        [InlineData("", "Erro: Forneça um CPF!")]
        [InlineData("--teste", "Erro: Forneça um CPF!")]
        [InlineData("11122233344", "Erro 10: ")]
        [InlineData("98765432100", "Erro 9: ")]
        public void ErrosComECPFNaLoja(string argumentos, string esperado)
        {
            Assert.StartsWith(esperado, Executar(argumentos));
        }

        [Fact]
        public void SemECPFNasLojasDaErro9()
        {
            // An empty store gives the same code 9 as an e-CPF without a key.
            Assert.StartsWith("Erro 9: ", Executar("12345678901", NovaLoja()));
        }

        [Fact]
        public void ListaOsECPFInstaladosPeloTitular()
        {
            var lista = ECPF.ListaECPFInstalados().Select(ecpf => ecpf.ToString()).OrderBy(texto => texto);

            // The certificate from the other authority is left out, while the e-CPF without a key
            // is listed.
            Assert.Equal(new[] { "12345678901 - FULANO DE TAL", "98765432100 - SEM CHAVE" }, lista);
        }

        [Fact]
        public void TitularForaDoFormatoDaNomeECPFVazios()
        {
            // The part of the CN after the colon has only three digits, and both properties come
            // back empty.
            var ecpf = new ECPF(NovoCertificado(NovaLoja(), "/OU=e-CPF A1/CN=SEM CPF:123", false));

            Assert.Equal("", ecpf.Nome);
            Assert.Equal("", ecpf.NumeroCPF);
        }

        [Fact]
        public void AssinaturaConfereSoComOsMesmosDadosEUmCertificadoConfiavel()
        {
            var ecpf = new ECPF(ComChave);
            var assinatura = ecpf.Assina(Encoding.UTF8.GetBytes("dados"));

            ecpf.ConferirAssinatura(assinatura, Encoding.UTF8.GetBytes("dados"));
            Assert.ThrowsAny<CryptographicException>(() =>
                ecpf.ConferirAssinatura(assinatura, Encoding.UTF8.GetBytes("outros")));
            // It is signed with its own key but is not among Loja's trusted roots, so its chain
            // check fails.
            var naoConfiavel = new ECPF(NovoCertificado(NovaLoja(), "/OU=e-CPF A1/CN=OUTRO:11122233344", true));
            Assert.ThrowsAny<CryptographicException>(() =>
                naoConfiavel.ConferirAssinatura(naoConfiavel.Assina(Encoding.UTF8.GetBytes("dados")),
                    Encoding.UTF8.GetBytes("dados")));
        }
    }
}
