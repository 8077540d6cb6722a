/*
 * Runs the LeitorDeBiometria program under mono, with LEITOR_BIOMETRIA_IMAGEM pointing at an image
 * file or unset, and checks what it prints: the reader model for "teste", the finger as base64
 * PNG, or an error text. NovaImagem makes the finger image, and ConfereMesmaImagem decodes the
 * printed text and compares it pixel by pixel, also for Leitor.ProcessarBase64 called in-process.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using LeitorDeBiometria;
using Xunit;

namespace Security.Tests
{
    public class LeitorDeBiometriaTests
    {
        /// <summary>
        /// A null imagem removes the variable, so the program finds no reader; any path, even of a
        /// missing file, counts as a connected reader.
        /// </summary>
        private static string Executar(string argumentos, string imagem)
        {
            return Processo.Executar("mono", new Uri(typeof(Leitor).Assembly.CodeBase).LocalPath + " " + argumentos,
                "LEITOR_BIOMETRIA_IMAGEM", imagem);
        }

        private static Bitmap NovaImagem()
        {
            // Every pixel gets its own colour, with red 0 to 180 by column and green 0 to 200 by
            // row, so a swapped or shifted pixel fails the comparison; pixel (3,2) is 180, 200,
            // 128.
            var imagem = new Bitmap(4, 3);
            for (var x = 0; x < 4; x++)
                for (var y = 0; y < 3; y++)
                    imagem.SetPixel(x, y, Color.FromArgb(x * 60, y * 100, 128));
            return imagem;
        }

        private static void ConfereMesmaImagem(Bitmap esperada, string base64)
        {
            var imagem = new Bitmap(new MemoryStream(Convert.FromBase64String(base64)));
            // PNG is lossless, which lets the exact ARGB match below hold.
            Assert.Equal(ImageFormat.Png, imagem.RawFormat);
            Assert.Equal(esperada.Size, imagem.Size);
            for (var x = 0; x < imagem.Width; x++)
                for (var y = 0; y < imagem.Height; y++)
                    Assert.Equal(esperada.GetPixel(x, y).ToArgb(), imagem.GetPixel(x, y).ToArgb());
        }

        [Theory]
        [InlineData("nenhum.png", "Leitor simulado")]
        [InlineData(null, "Não foi possível localizar o leitor biométrico")]
        public void TesteMostraOModeloDoLeitor(string imagem, string esperado)
        {
            Assert.Equal(esperado, Executar("teste", imagem));
        }

        [Fact]
        public void CapturaImprimeADigitalEmBase64()
        {
            var imagem = NovaImagem();
            var arquivo = Path.GetTempFileName();
            imagem.Save(arquivo, ImageFormat.Png);

            ConfereMesmaImagem(imagem, Executar("", arquivo));
        }

        [Theory]
        [InlineData("/nenhum/dedo.png", "Não foi possível ler a biometria")]
        [InlineData(null, "Nenhum leitor biométrico conectado")]
        public void CapturaSemDedoOuSemLeitorDaErro(string imagem, string esperado)
        {
            Assert.Equal(esperado, Executar("", imagem));
        }

        [Fact]
        public void ProcessarBase64DaOsBytesDaImagem()
        {
            var imagem = NovaImagem();

            ConfereMesmaImagem(imagem, new Leitor().ProcessarBase64(imagem));
        }
    }
}
