/*
 * Signs one element of an XML file with the certificate held in vCertificado. The short overload
 * builds the path from the company's send folder and the key. The long one checks the certificate,
 * signs the first element with the given tag by its Id attribute, and saves a copy under a new
 * suffix. Failures are reported through Erro and Mensagem rather than thrown, so callers read both
 * after each call.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace ClassLibrary
{
    /// <summary>
    /// Assinatura XML-DSig envelopada (RSA-SHA1, SHA1, C14N) da tag indicada, com o certificado
    /// em KeyInfo. A assinatura é acrescentada ao elemento pai da tag.
    /// </summary>
    public class AssinaturaDigital
    {
        /// <summary>
        /// Must be set before Assinar, for instance from
        /// oCertificadoDigital.SelecionaCertificado(). Left null, signing stops with Erro 1.
        /// </summary>
        public X509Certificate2 vCertificado;

        public CertificadoDigital oCertificadoDigital = new CertificadoDigital();

        public int Erro { get; set; }

        public string Mensagem { get; set; }

        /// <summary>
        /// Assina PastaEnvio\{pChave}-nfe.xml (tag infNFe) em PastaEnvio\{pChave}-ass.xml.
        /// </summary>
        public void Assinar(string pChave)
        {
            Assinar(Empresa.PastaEnvio + "\\" + pChave + ExtXml.Nfe, ExtXml.Nfe, ExtXml.Ass, "infNFe");
        }

        /// <summary>
        /// O arquivo assinado tem o nome de pArquivo com pFinalEntrada trocado por pFinalSaida. Sem
        /// certificado, ou com ele vencido, nada é gravado.
        /// </summary>
        public void Assinar(string pArquivo, string pFinalEntrada, string pFinalSaida, string pTag)
        {
            Erro = 0;
            Mensagem = string.Empty;
            if (vCertificado == null)
            {
                Erro = 1;
                Mensagem = "Nenhum certificado digital com chave privada encontrado para o CNPJ " + Empresa.CNPJ;
                return;
            }
            if (vCertificado.NotAfter < DateTime.Now)
            {
                Erro = (int)ErroPadrao.CertificadoVencido;
                Mensagem = MsgErro.ErroPreDefinido(ErroPadrao.CertificadoVencido);
                return;
            }
            try
            {
                XmlDocument doc = new XmlDocument();
                // Keeps whitespace as read, so the saved file holds the same text the digest was
                // computed over.
                doc.PreserveWhitespace = true;
                doc.Load(pArquivo);
                // When the tag is absent the node list is empty and its indexer gives null, which
                // the check below catches.
                XmlElement oTag = (XmlElement)doc.GetElementsByTagName(pTag)[0];
                if (oTag == null)
                {
                    Erro = 1;
                    Mensagem = "A tag " + pTag + " não existe no arquivo " + pArquivo;
                    return;
                }
                SignedXml oAssinatura = new SignedXml(doc);
                oAssinatura.SigningKey = vCertificado.PrivateKey;
                oAssinatura.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
                Reference oReferencia = new Reference("#" + oTag.GetAttribute("Id"));
                oReferencia.DigestMethod = SignedXml.XmlDsigSHA1Url;
                oReferencia.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                oReferencia.AddTransform(new XmlDsigC14NTransform());
                oAssinatura.AddReference(oReferencia);
                oAssinatura.KeyInfo = new KeyInfo();
                oAssinatura.KeyInfo.AddClause(new KeyInfoX509Data(vCertificado));
                oAssinatura.ComputeSignature();
                // GetXml builds the Signature in another XmlDocument, so it is imported first and
                // then appended to the tag's parent, as a sibling of the signed element.
                oTag.ParentNode.AppendChild(doc.ImportNode(oAssinatura.GetXml(), true));
                // For example, pArquivo "a-ped.xml" with pFinalEntrada "-ped.xml" and pFinalSaida
                // "-ass.xml" is saved as "a-ass.xml". The input file is not rewritten.
                doc.Save(pArquivo.Substring(0, pArquivo.Length - pFinalEntrada.Length) + pFinalSaida);
            }
            catch (Exception ex)
            {
                Erro = 1;
                Mensagem = ex.Message;
            }
        }
    }
}
