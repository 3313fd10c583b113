/*
 * Runs each SEFAZ service for the request file named in vXmlNFeDadosMsg, which must be set first.
 * Every public service calls Enviar with the address read from the configuration file, the SOAP
 * service and operation names, and that service's file suffixes. Enviar signs when a tag is given,
 * validates, checks the connection, posts through a proxy cached per address, and returns the
 * response element or null. On success the service hands that element to GerarXml. Erro and
 * Mensagem hold the outcome of the last call.
 */
using System;
using System.Reflection;
using System.Xml;

namespace ClassLibrary
{
    /// <summary>
    /// Os serviços da SEFAZ: assina quando preciso, valida, confere a conexão, envia o XML de
    /// vXmlNFeDadosMsg e grava o retorno. Erro e Mensagem trazem o resultado.
    /// </summary>
    public class ServicoNFe
    {
        public string vXmlNFeDadosMsg { get; set; }

        public GerarXml oGerarXml = new GerarXml();

        public int Erro { get; set; }

        public string Mensagem { get; set; }

        protected Auxiliar oAux = new Auxiliar();

        /// <summary>
        /// O arquivo que foi enviado: o assinado, quando o serviço assina.
        /// </summary>
        private string vXmlEnviado;

        public void Validar()
        {
            Validar(vXmlNFeDadosMsg);
        }

        /// <summary>
        /// Tipo do arquivo pelo elemento raiz: Erro 0, ou 1 com o texto do validador em Mensagem.
        /// </summary>
        private void Validar(string pArquivo)
        {
            Mensagem = oAux.ValidarArqXml(pArquivo, 0);
            Erro = Mensagem == string.Empty ? 0 : 1;
        }

        public void StatusServico()
        {
            // A null tag and null signed suffix mean the request goes out unsigned. The response
            // is saved only when Enviar returns one.
            string sRetorno = Enviar(LerURLws().NFeStatusServico, "NfeStatusServico2", "nfeStatusServicoNF2", ExtXml.PedSta, null, null, ExtXmlRet.Sta_ERR);
            if (sRetorno != null)
            {
                oGerarXml.XmlRetorno(ExtXml.PedSta, ExtXmlRet.Sta, sRetorno);
            }
        }

        public void Consultar()
        {
            string sRetorno = Enviar(LerURLws().NFeConsulta, "NfeConsulta2", "nfeConsultaNF2", ExtXml.PedSit, null, null, ExtXmlRet.SitERR);
            if (sRetorno != null)
            {
                oGerarXml.XmlRetorno(ExtXml.PedSit, ExtXmlRet.RetSit, sRetorno);
            }
        }

        /// <summary>
        /// Grava o retorno do lote e, para cada NF-e autorizada (100) ou denegada (110, 301, 302),
        /// o nfeProc em PastaAutorizadas ou PastaDenegadas.
        /// </summary>
        public void Transmitir()
        {
            // Nothing is signed on this path, so the NFe elements in the lot file are sent exactly
            // as they are.
            string sRetorno = Enviar(LerURLws().NFeAutorizacao, "NfeAutorizacao", "nfeAutorizacaoLote", ExtXml.EnvLot, null, null, ExtXmlRet.LotERR);
            if (sRetorno == null)
            {
                return;
            }
            oGerarXml.XmlRetorno(ExtXml.EnvLot, ExtXmlRet.RetLot, sRetorno);
            XmlDocument oRetorno = new XmlDocument();
            oRetorno.LoadXml(sRetorno);
            foreach (XmlElement oProtNFe in oRetorno.GetElementsByTagName("protNFe"))
            {
                string sStat = oProtNFe.GetElementsByTagName("cStat")[0].InnerText;
                // 100 goes to PastaAutorizadas, and 110, 301 and 302 go to PastaDenegadas. Any
                // other status, such as 204 for a duplicate, gets no nfeProc and no move.
                if (sStat == "100" || sStat == "110" || sStat == "301" || sStat == "302")
                {
                    string sChave = oProtNFe.GetElementsByTagName("chNFe")[0].InnerText;
                    oGerarXml.XmlDistNFe(vXmlNFeDadosMsg, sChave, oProtNFe.OuterXml);
                    string sPasta = sStat == "100" ? Empresa.PastaAutorizadas : Empresa.PastaDenegadas;
                    oAux.MoverArquivo(Empresa.PastaEnvio + "\\" + sChave + ExtXmlRet.ProcNFe, sPasta + "\\" + sChave + ExtXmlRet.ProcNFe);
                }
            }
        }

        public void Inutilizar()
        {
            // Signs infInut, so the signed copy is what is sent and what later becomes the
            // distribution file.
            string sRetorno = Enviar(LerURLws().NFeInutilizacao, "NfeInutilizacao2", "nfeInutilizacaoNF2", ExtXml.PedInu, ExtXml.AssInu, "infInut", ExtXmlRet.InuERR);
            if (sRetorno != null)
            {
                oGerarXml.XmlDistInut(vXmlEnviado, sRetorno);
            }
        }

        public void Cancelar()
        {
            // Cancelar, Corrigir and Manifestar share one address and operation; only their
            // request, signed and error suffixes differ.
            string sRetorno = Enviar(LerURLws().NFeRecepcaoEvento, "RecepcaoEvento", "nfeRecepcaoEvento", ExtXml.PedCan, ExtXml.AssCan, "infEvento", ExtXmlRet.CanERR);
            if (sRetorno != null)
            {
                oGerarXml.XmlDistCanc(vXmlEnviado, sRetorno);
            }
        }

        public void Corrigir()
        {
            string sRetorno = Enviar(LerURLws().NFeRecepcaoEvento, "RecepcaoEvento", "nfeRecepcaoEvento", ExtXml.PedCar, ExtXml.AssCar, "infEvento", ExtXmlRet.CarERR);
            if (sRetorno != null)
            {
                oGerarXml.XmlDistCart(vXmlEnviado, sRetorno);
            }
        }

        public void Manifestar()
        {
            string sRetorno = Enviar(LerURLws().NFeRecepcaoEvento, "RecepcaoEvento", "nfeRecepcaoEvento", ExtXml.PedMan, ExtXml.AssMan, "infEvento", ExtXmlRet.ManERR);
            if (sRetorno != null)
            {
                oGerarXml.XmlDistManif(vXmlEnviado, sRetorno);
            }
        }

        public void ConsultEmit()
        {
            string sRetorno = Enviar(LerURLws().NFeConsultaNFeDest, "NFeConsultaDest", "nfeConsultaNFDest", ExtXml.PedEmt, null, null, ExtXmlRet.Emt_ERR);
            if (sRetorno != null)
            {
                oGerarXml.XmlRetorno(ExtXml.PedEmt, ExtXmlRet.Emt, sRetorno);
            }
        }

        public void DownLoadNfe()
        {
            string sRetorno = Enviar(LerURLws().NFeDownload, "NfeDownloadNF", "nfeDownloadNF", ExtXml.PedDwn, null, null, ExtXmlRet.Dwn_ERR);
            if (sRetorno != null)
            {
                oGerarXml.XmlRetorno(ExtXml.PedDwn, ExtXmlRet.Dwn, sRetorno);
            }
        }

        /// <summary>
        /// Os endereços dos web services, um elemento de Config por propriedade de URLws.
        /// </summary>
        private static URLws LerURLws()
        {
            // Reads the configuration file again on every call. Each public property of URLws gets
            // what Empresa.LerAtributoXml returns for that property's name under Config.
            URLws oURLws = new URLws();
            foreach (PropertyInfo oPropriedade in typeof(URLws).GetProperties())
            {
                oPropriedade.SetValue(oURLws, Empresa.LerAtributoXml(@"c:\temp\var\nfconfig.xml", "Config", oPropriedade.Name), null);
            }
            return oURLws;
        }

        /// <summary>
        /// Assina a tag pTag (quando dada) no arquivo pFinalAssinado, valida, envia e devolve o
        /// elemento de resposta, com Erro 0 e Mensagem "cStat - xMotivo". Numa falha devolve null,
        /// com Erro e Mensagem gravados em PastaErro com o final pFinalErro.
        /// </summary>
        private string Enviar(string pUrl, string pServico, string pOperacao, string pFinalPedido, string pFinalAssinado, string pTag, string pFinalErro)
        {
            vXmlEnviado = vXmlNFeDadosMsg;
            Erro = 0;
            Mensagem = string.Empty;
            if (pTag != null)
            {
                AssinaturaDigital oAssinatura = new AssinaturaDigital();
                // The certificate is looked up again by CNPJ on every signed call.
                oAssinatura.vCertificado = oAssinatura.oCertificadoDigital.SelecionaCertificado();
                oAssinatura.Assinar(vXmlNFeDadosMsg, pFinalPedido, pFinalAssinado, pTag);
                Erro = oAssinatura.Erro;
                Mensagem = oAssinatura.Mensagem;
                // vXmlNFeDadosMsg must end with pFinalPedido. For example, "x-ped-can.xml" with
                // "-ped-can.xml" and "-ass-can.xml" gives "x-ass-can.xml", the same name Assinar
                // saves to. The path is set even when signing failed, but Erro then skips every
                // later step.
                vXmlEnviado = vXmlNFeDadosMsg.Substring(0, vXmlNFeDadosMsg.Length - pFinalPedido.Length) + pFinalAssinado;
            }
            // Each step runs only while Erro is still 0, so the first failure decides Erro and
            // Mensagem.
            if (Erro == 0)
            {
                Validar(vXmlEnviado);
            }
            if (Erro == 0 && !InternetCS.IsConnectedToInternet())
            {
                Erro = (int)ErroPadrao.FalhaInternet;
                Mensagem = MsgErro.ErroPreDefinido(ErroPadrao.FalhaInternet);
            }
            string sRetorno = null;
            if (Erro == 0)
            {
                try
                {
                    // A proxy is created once per address and kept in Empresa.WSProxy. Later calls
                    // to that address reuse the certificate it was created with, even if
                    // Empresa.X509Certificado changes.
                    if (!Empresa.WSProxy.ContainsKey(pUrl))
                    {
                        Empresa.WSProxy.Add(pUrl, new WebServiceProxy(pUrl, Empresa.X509Certificado));
                    }
                    XmlDocument oDados = new XmlDocument();
                    oDados.PreserveWhitespace = true;
                    oDados.Load(vXmlEnviado);
                    // Invocar throws on transport errors, HTTP error statuses and a missing Result
                    // element; all of these are caught below.
                    sRetorno = Empresa.WSProxy[pUrl].Invocar(pServico, pOperacao, oDados);
                    XmlDocument oRetorno = new XmlDocument();
                    oRetorno.LoadXml(sRetorno);
                    // Takes the first cStat and xMotivo in document order. If either is missing,
                    // the indexer gives null, the access throws, and the call is treated as a
                    // failed send.
                    Mensagem = oRetorno.GetElementsByTagName("cStat")[0].InnerText + " - " + oRetorno.GetElementsByTagName("xMotivo")[0].InnerText;
                }
                catch (Exception ex)
                {
                    // Needed because sRetorno was already assigned when parsing or the cStat
                    // lookup failed.
                    sRetorno = null;
                    Erro = (int)ErroPadrao.FalhaEnvioXmlWS;
                    Mensagem = MsgErro.ErroPreDefinido(ErroPadrao.FalhaEnvioXmlWS, ex.Message);
                }
            }
            if (Erro != 0)
            {
                // Every failure, from signing to sending, is written through Auxiliar from the
                // request path and both suffixes before null is returned.
                oAux.GravarArqErroServico(vXmlNFeDadosMsg, pFinalPedido, pFinalErro, Mensagem);
            }
            return sRetorno;
        }
    }
}
