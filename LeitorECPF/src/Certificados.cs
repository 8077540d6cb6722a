/*
 * Searches the current-user and local-machine certificate stores with a caller-supplied predicate,
 * and creates and checks detached CMS signatures over byte arrays. PesquisaCertificados calls
 * EncontraCertificado once per store location and joins the results. Assina and ValidaAssinatura
 * both wrap the data with detached set to true, so the encoded signature never carries the content
 * and verification needs the same original bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Pkcs;

namespace LeitorECPF
{
    public static class Certificados
    {
        private static IEnumerable<X509Certificate2> EncontraCertificado
            (StoreLocation storeloc, Func<X509Certificate2, bool> fcomparacao)
        {
            using (var store = new X509Store(storeloc))
            {
                // OpenExistingOnly opens the store read-only and throws instead of creating a
                // missing store.
                store.Open(OpenFlags.OpenExistingOnly);
                // ToList runs the predicate while the store is still open and hands back a
                // concrete list.
                return store.Certificates.Cast<X509Certificate2>().Where(fcomparacao).ToList();
            }
        }

        public static List<X509Certificate2> PesquisaCertificados
            (Func<X509Certificate2, bool> fComparacao)
        {
            var lstCert = new List<X509Certificate2>();
            lstCert.AddRange(EncontraCertificado(StoreLocation.CurrentUser, fComparacao));
            // Current-user certificates come first, and a certificate installed in both stores
            // appears twice.
            lstCert.AddRange(EncontraCertificado(StoreLocation.LocalMachine, fComparacao));
            return lstCert;
        }

        public static byte[] Assina(X509Certificate2 cert, byte[] dados)
        {
            var signedCms = new SignedCms(new ContentInfo(dados), true);
            var cmsSigner = new CmsSigner(cert);
            // Passing false lets the platform show a prompt, such as a PIN request for a
            // smart-card key.
            signedCms.ComputeSignature(cmsSigner, false);
            return signedCms.Encode();
        }

        public static void ValidaAssinatura(byte[] assinatura, byte[] dados)
        {
            var signedCms = new SignedCms(new ContentInfo(dados), true);
            signedCms.Decode(assinatura);
            // Passing false checks the signature value, the certificate chain and its validity
            // dates.
            signedCms.CheckSignature(false);
        }
    }

}
