// Stand-in for the fingerprint reader's SDK (Compuletra.Biometria), which no registry serves; it is not
// the device's driver. The environment variable LEITOR_BIOMETRIA_IMAGEM holds the path of an image file:
// set, a reader is connected; the file there, a finger is on the reader and its image is that file.
using System;
using System.Drawing;
using System.IO;
using System.Threading;

namespace Compuletra.Biometria
{
    public class LeitorImpressaoDigital : IDisposable
    {
        public event Action<Bitmap> EventoImpressaoDigitalCapturada;

        private string CaminhoImagem
        {
            get { return Environment.GetEnvironmentVariable("LEITOR_BIOMETRIA_IMAGEM"); }
        }

        public string ModeloLeitor
        {
            get { return "Leitor simulado"; }
        }

        public bool ExisteLeitorConectado()
        {
            return CaminhoImagem != null;
        }

        public void IniciarCaptura(TimeSpan tempo)
        {
            if (!ExisteLeitorConectado())
            {
                throw new InvalidOperationException("Nenhum leitor biométrico conectado");
            }
            if (File.Exists(CaminhoImagem))
            {
                // A device reports the finger from its own thread.
                var imagemDedo = new Bitmap(CaminhoImagem);
                new Thread(() => EventoImpressaoDigitalCapturada?.Invoke(imagemDedo)).Start();
            }
        }

        public void PararCaptura()
        {
        }

        public void Dispose()
        {
        }
    }
}
