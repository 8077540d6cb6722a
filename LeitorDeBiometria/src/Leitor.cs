/*
 * Wraps a fingerprint reader so that one capture comes back as a Base64 string.
 * ExecutarLeituraBiometria subscribes RealizarLeituraBiometria to the capture event, starts
 * capture and polls every second. The handler writes the encoded image into Captura, which is the
 * only state shared between the event and the polling loop. Failures come back as message text
 * rather than as exceptions.
 */
using Compuletra.Biometria;
using System;
using System.Drawing;
using System.Threading;

namespace LeitorDeBiometria
{
    public class Leitor
    {
        private LeitorImpressaoDigital LeitorBiometria
        {
            get; set;
        }
        private string Captura
        {
            get; set;
        }
        public Leitor()
        {
            Captura = null;
            LeitorBiometria = new LeitorImpressaoDigital();
        }

        ~Leitor()
        {
            LeitorBiometria.PararCaptura();
            LeitorBiometria.Dispose();
        }

        public string ExecutarLeituraBiometria()
        {
            try
            {
                var contador = 0;
                // The handler is attached before capture starts, so a print taken at once still
                // reaches it.
                LeitorBiometria.EventoImpressaoDigitalCapturada += RealizarLeituraBiometria;
                LeitorBiometria.IniciarCaptura(new TimeSpan(1, 0, 0));
                // Captura becomes non-null only when the handler runs, so this loop ends on the
                // first converted print.
                while (Captura == null)
                {
                    Thread.Sleep(1000);
                    contador++;
                    // Gives up after twenty one-second polls, about twenty seconds, though capture
                    // was started with a one-hour window; finally stops it either way.
                    if (contador == 20)
                    {
                        return "Não foi possível ler a biometria";
                    }
                }
                return Captura;
            }
            catch (Exception ex)
            {
                // Any exception is returned as its message, so callers get plain text for both
                // captures and errors.
                return ex.Message;
            }
            finally
            {
                LeitorBiometria.EventoImpressaoDigitalCapturada -= RealizarLeituraBiometria;
                LeitorBiometria.PararCaptura();
            }
        }
        public string ProcessarBase64 (Image img)
        {
            ImageConverter converter = new ImageConverter();
            // ImageConverter serializes the image to a byte array, which is then Base64-encoded
            // the same way as in the handler.
            return Convert.ToBase64String((byte[])converter.ConvertTo(img, typeof(byte[])));
        }

        /// <summary>
        /// Event handler that encodes the captured bitmap and stores it, which ends the wait in
        /// ExecutarLeituraBiometria.
        /// </summary>
        public void RealizarLeituraBiometria(Bitmap imagemDedo)
        {
            ImageConverter converter = new ImageConverter();
            Captura = Convert.ToBase64String((byte[])converter.ConvertTo(imagemDedo, typeof(byte[])));
        }
        public string TestarLeitor()
        {
            // Returns the reader's model name when one is connected, otherwise an error message.
            if (!LeitorBiometria.ExisteLeitorConectado())
            {
                return "Não foi possível localizar o leitor biométrico";
            }
            else
            {
                return LeitorBiometria.ModeloLeitor;
            }
        }

    }
}
