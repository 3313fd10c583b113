/*
 * Posts one XML message to a single SEFAZ address as a SOAP 1.2 envelope and returns the answer
 * element. The address and the optional client certificate are fixed when the object is built and
 * reused by every call.
 */
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;

namespace ClassLibrary
{
    /// <summary>
    /// Cliente SOAP 1.2 de um endereço de web service da SEFAZ, com o certificado do cliente.
    /// </summary>
    public class WebServiceProxy
    {
        private string sUrl;
        private X509Certificate2 oCertificado;

        public WebServiceProxy(string pUrl, X509Certificate2 pCertificado)
        {
            sUrl = pUrl;
            oCertificado = pCertificado;
        }

        /// <summary>
        /// Envia o XML em nfeDadosMsg e devolve o elemento de resposta de dentro de
        /// {pOperacao}Result, sem declaração. Uma falha lança exceção.
        /// </summary>
        public string Invocar(string pServico, string pOperacao, XmlDocument pDados)
        {
            string sNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/" + pServico;
            StringBuilder conteudo = new StringBuilder();
            conteudo.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            conteudo.Append("<soap12:Envelope xmlns:soap12=\"http://www.w3.org/2003/05/soap-envelope\">");
            // versaoDados is the root's versao attribute, which is empty when missing, and cUF
            // comes from Empresa.
            conteudo.AppendFormat("<soap12:Header><nfeCabecMsg xmlns=\"{0}\"><cUF>{1}</cUF><versaoDados>{2}</versaoDados></nfeCabecMsg></soap12:Header>", sNamespace, Empresa.cUF, pDados.DocumentElement.GetAttribute("versao"));
            // Only the root element is embedded, so the file's XML declaration is left out.
            conteudo.AppendFormat("<soap12:Body><nfeDadosMsg xmlns=\"{0}\">{1}</nfeDadosMsg></soap12:Body>", sNamespace, pDados.DocumentElement.OuterXml);
            conteudo.Append("</soap12:Envelope>");

            HttpWebRequest oRequisicao = (HttpWebRequest)WebRequest.Create(sUrl);
            oRequisicao.Method = "POST";
            // SOAP 1.2 carries the action as a content-type parameter: here, the WSDL namespace
            // plus the operation name.
            oRequisicao.ContentType = "application/soap+xml; charset=utf-8; action=\"" + sNamespace + "/" + pOperacao + "\"";
            if (oCertificado != null)
            {
                oRequisicao.ClientCertificates.Add(oCertificado);
            }
            byte[] bytEnvio = Encoding.UTF8.GetBytes(conteudo.ToString());
            using (Stream oFluxo = oRequisicao.GetRequestStream())
            {
                oFluxo.Write(bytEnvio, 0, bytEnvio.Length);
            }
            XmlDocument oResposta = new XmlDocument();
            // GetResponse throws WebException for an HTTP error status, such as a SOAP fault, so
            // such answers never reach the parsing below.
            using (WebResponse oRetorno = oRequisicao.GetResponse())
            {
                oResposta.Load(oRetorno.GetResponseStream());
            }
            XmlNode oResultado = oResposta.GetElementsByTagName(pOperacao + "Result", sNamespace)[0];
            if (oResultado != null)
            {
                // Returns the first element child, skipping whitespace and text nodes. An empty or
                // absent Result falls through to the exception.
                foreach (XmlNode oNo in oResultado.ChildNodes)
                {
                    if (oNo is XmlElement)
                    {
                        return oNo.OuterXml;
                    }
                }
            }
            throw new WebException("Resposta sem " + pOperacao + "Result de " + sUrl);
        }
    }
}
