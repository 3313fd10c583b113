/*
 * Exercises signing through Nfe30. Each test writes a sample note into the send folder with
 * Ambiente.NovaNFe, calls Assinar with its key, and then checks the return code and the signed
 * file. The constructor calls Ambiente.Preparar so that Ambiente's static setup runs before any
 * test body; the working folder, config, certificates and the local SEFAZ are created once.
 */
using System.IO;
using System.Security.Cryptography.Xml;
using System.Xml;
using ClassLibrary;
using Xunit;

namespace Library.Tests
{
    public class AssinaturaTests
    {
        public AssinaturaTests()
        {
            Ambiente.Preparar();
        }

        [Fact]
        public void AssinarGravaNFeAssinadaQueConfereEValida()
        {
            string sChave = Ambiente.NovaNFe(101, "98765432000198");
            Nfe30 oNfe = new Nfe30();

            Assert.Equal(0, oNfe.Assinar(sChave));

            string sAssinado = Empresa.PastaEnvio + "\\" + sChave + ExtXml.Ass;
            XmlDocument oDoc = new XmlDocument { PreserveWhitespace = true };
            oDoc.Load(sAssinado);
            // The signature is looked up by the XML-DSig namespace and must be a direct child of
            // NFe.
            XmlElement oAssinatura = (XmlElement)oDoc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0];
            Assert.Equal("NFe", oAssinatura.ParentNode.LocalName);
            SignedXml oConferencia = new SignedXml(oDoc);
            oConferencia.LoadXml(oAssinatura);
            Assert.Equal(SignedXml.XmlDsigRSASHA1Url, oConferencia.SignatureMethod);
            // With verifySignatureOnly set to true, only the RSA-SHA1 signature value is checked
            // against the configured certificate, not its chain or validity dates.
            Assert.True(oConferencia.CheckSignature(Empresa.X509Certificado, true));
            Assert.Equal(0, oNfe.Validar(sAssinado));
        }

        [Fact]
        public void CertificadoVencidoRetorna3ENaoAssina()
        {
            // Configurar returns the previous CNPJ so that the finally block can restore it.
            // Without that restore, later tests would read the expired certificate's CNPJ from the
            // shared nfconfig.xml.
            string sCNPJ = Ambiente.Configurar("CNPJ", Ambiente.CNPJVencido);
            try
            {
                string sChave = Ambiente.NovaNFe(102, "98765432000198");
                Nfe30 oNfe = new Nfe30();

                Assert.Equal(3, oNfe.Assinar(sChave));

                Assert.Equal(MsgErro.ErroPreDefinido(ErroPadrao.CertificadoVencido), oNfe.Erro);
                // A failed signing must leave no .ass file behind.
                Assert.False(File.Exists(Empresa.PastaEnvio + "\\" + sChave + ExtXml.Ass));
            }
            finally
            {
                Ambiente.Configurar("CNPJ", sCNPJ);
            }
        }
    }
}
