// Stand-in for the SEFAZ web services: a console program answering the NF-e 3.10 SOAP 1.2
// requests (status, lot authorization, query, voiding, events, recipient query, download).
// Answers are computed from each request and from the notes it authorized, kept in memory.
// Usage: mono Sefaz.exe PORT [CNPJ ...]   (the CNPJs are recipients whose notes are denied)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

class Nota
{
    public string sChave, sProtNFe, sNFe, sDest, sEmitCNPJ, sEmitNome, sVNF, sDhEmi, sDigVal, sDhRecbto;
    public long iNSU;
    public bool bCancelada;
}

static class Program
{
    const string sNS = "http://www.portalfiscal.inf.br/nfe";
    const string sVerAplic = "SEFAZ-STUB";
    const string sNaoConsta = "Rejeicao: NF-e nao consta na base de dados da SEFAZ";
    static readonly Dictionary<string, Nota> oNotas = new Dictionary<string, Nota>();
    static HashSet<string> oDenegados;
    static long iProtocolo, iNSU;

    static void Main(string[] pArgs)
    {
        oDenegados = new HashSet<string>(pArgs.Skip(1));
        HttpListener oServidor = new HttpListener();
        oServidor.Prefixes.Add("http://127.0.0.1:" + pArgs[0] + "/");
        oServidor.Start();
        Console.WriteLine("SEFAZ stand-in listening on port " + pArgs[0]);
        while (true)
        {
            HttpListenerContext oContexto = oServidor.GetContext();
            string sRaiz = "?", sResposta;
            int iStatus = 200;
            try
            {
                XmlDocument oDoc = new XmlDocument { PreserveWhitespace = true };
                oDoc.LoadXml(new StreamReader(oContexto.Request.InputStream, Encoding.UTF8).ReadToEnd());
                XmlElement oDados = (XmlElement)oDoc.SelectSingleNode("//*[local-name()='nfeDadosMsg']");
                XmlElement oRaiz = oDados.ChildNodes.OfType<XmlElement>().First();
                sRaiz = oRaiz.LocalName;
                string sAmb = Texto(oRaiz, "tpAmb") ?? "2";
                string sUF = Texto(oRaiz, "cUF") ?? Texto(oDoc.DocumentElement, "nfeCabecMsg/cUF");
                string sOperacao, sRetorno;
                switch (sRaiz)
                {
                    case "consStatServ": sOperacao = "nfeStatusServicoNF2"; sRetorno = StatusServico(sAmb, sUF); break;
                    case "enviNFe": sOperacao = "nfeAutorizacaoLote"; sRetorno = Autorizar(oRaiz, sAmb, sUF); break;
                    case "consSitNFe": sOperacao = "nfeConsultaNF2"; sRetorno = Consultar(oRaiz, sAmb, sUF); break;
                    case "inutNFe": sOperacao = "nfeInutilizacaoNF2"; sRetorno = Inutilizar(oRaiz, sAmb, sUF); break;
                    case "envEvento": sOperacao = "nfeRecepcaoEvento"; sRetorno = Eventos(oRaiz, sAmb); break;
                    case "consNFeDest": sOperacao = "nfeConsultaNFDest"; sRetorno = ConsultarDest(oRaiz, sAmb); break;
                    case "downloadNFe": sOperacao = "nfeDownloadNF"; sRetorno = Download(oRaiz, sAmb); break;
                    default: throw new Exception("Unknown request element " + sRaiz);
                }
                sResposta = Envelope(string.Format("<{0}Result xmlns=\"{1}\">{2}</{0}Result>", sOperacao, oDados.NamespaceURI, sRetorno));
                Console.WriteLine("{0} {1}", sRaiz, string.Join(",", Regex.Matches(sRetorno, "<cStat>(\\d+)</cStat>").Cast<Match>().Select(m => m.Groups[1].Value)));
            }
            catch (Exception ex)
            {
                iStatus = 500;
                sResposta = Envelope(string.Format("<soap:Fault><soap:Code><soap:Value>soap:Sender</soap:Value></soap:Code><soap:Reason><soap:Text xml:lang=\"en\">{0}</soap:Text></soap:Reason></soap:Fault>", SecurityElement.Escape(ex.Message)));
                Console.WriteLine("{0} fault: {1}", sRaiz, ex.Message);
            }
            byte[] oBytes = new UTF8Encoding(false).GetBytes(sResposta);
            oContexto.Response.StatusCode = iStatus;
            oContexto.Response.ContentType = "application/soap+xml; charset=utf-8";
            oContexto.Response.ContentLength64 = oBytes.Length;
            oContexto.Response.OutputStream.Write(oBytes, 0, oBytes.Length);
            oContexto.Response.Close();
        }
    }

    static string Envelope(string pCorpo)
    {
        return "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://www.w3.org/2003/05/soap-envelope\"><soap:Body>" + pCorpo + "</soap:Body></soap:Envelope>";
    }

    // Text of the first descendant along a path such as "dest/CNPJ" (any namespace), or null.
    static string Texto(XmlNode pNo, string pCaminho)
    {
        foreach (string sNome in pCaminho.Split('/'))
        {
            pNo = (pNo as XmlElement)?.GetElementsByTagName(sNome, "*")[0];
        }
        return pNo?.InnerText;
    }

    // Appends <pNome>pValor</pNome>; nothing when the value is null.
    static StringBuilder T(this StringBuilder oSb, string pNome, object pValor)
    {
        return pValor == null ? oSb : oSb.AppendFormat("<{0}>{1}</{0}>", pNome, SecurityElement.Escape(pValor.ToString()));
    }

    static string Agora() { return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"); }

    static string Protocolo(string pUF)
    {
        return (pUF ?? "").PadLeft(2, '0') + DateTime.Now.ToString("yy") + (++iProtocolo).ToString("D11");
    }

    // Checks the enveloped signature of pPai (NFe, inutNFe or evento) on a copy of the element
    // taken out of the SOAP envelope, as it was signed.
    static bool Assinado(XmlElement pPai, out string pDigVal)
    {
        pDigVal = Texto(pPai, "Signature/DigestValue");
        try
        {
            XmlDocument oDoc = new XmlDocument { PreserveWhitespace = true };
            oDoc.LoadXml(pPai.OuterXml);
            SignedXml oAssinatura = new SignedXml(oDoc.DocumentElement);
            oAssinatura.LoadXml((XmlElement)oDoc.DocumentElement.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
            return oAssinatura.CheckSignature();
        }
        catch { return false; }
    }

    static string StatusServico(string pAmb, string pUF)
    {
        StringBuilder oSb = new StringBuilder().AppendFormat("<retConsStatServ versao=\"3.10\" xmlns=\"{0}\">", sNS);
        oSb.T("tpAmb", pAmb).T("verAplic", sVerAplic).T("cStat", 107).T("xMotivo", "Servico em Operacao").T("cUF", pUF).T("dhRecbto", Agora()).T("tMed", 1);
        return oSb.Append("</retConsStatServ>").ToString();
    }

    /// <summary>
    /// Every lot gets 104 at once, with one protNFe per note, whatever the request's indSinc holds;
    /// the real service can answer a lot asynchronously with a receipt instead. Denial here comes
    /// only from the CNPJ list given at start.
    /// </summary>
    static string Autorizar(XmlElement pRaiz, string pAmb, string pUF)
    {
        string sAgora = Agora();
        StringBuilder oSb = new StringBuilder().AppendFormat("<retEnviNFe versao=\"3.10\" xmlns=\"{0}\">", sNS);
        oSb.T("tpAmb", pAmb).T("verAplic", sVerAplic).T("cStat", 104).T("xMotivo", "Lote processado").T("cUF", pUF).T("dhRecbto", sAgora);
        foreach (XmlElement oNFe in pRaiz.GetElementsByTagName("NFe", sNS))
        {
            string sChave = ((XmlElement)oNFe.GetElementsByTagName("infNFe", sNS)[0]).GetAttribute("Id").Replace("NFe", "");
            string sDest = Texto(oNFe, "dest/CNPJ"), sDigVal, sStat, sMotivo;
            if (!Assinado(oNFe, out sDigVal)) { sStat = "297"; sMotivo = "Rejeicao: Assinatura difere do calculado"; }
            else if (oNotas.ContainsKey(sChave)) { sStat = "204"; sMotivo = "Rejeicao: Duplicidade de NF-e"; }
            else if (sDest != null && oDenegados.Contains(sDest)) { sStat = "302"; sMotivo = "Uso Denegado: Irregularidade fiscal do destinatario"; }
            else { sStat = "100"; sMotivo = "Autorizado o uso da NF-e"; }
            string sProt = sStat == "100" || sStat == "302" ? Protocolo(sChave.Substring(0, 2)) : null;
            StringBuilder oProt = new StringBuilder("<protNFe versao=\"3.10\"><infProt>");
            oProt.T("tpAmb", pAmb).T("verAplic", sVerAplic).T("chNFe", sChave).T("dhRecbto", sAgora).T("nProt", sProt).T("digVal", sDigVal).T("cStat", sStat).T("xMotivo", sMotivo);
            oProt.Append("</infProt></protNFe>");
            oSb.Append(oProt);
            if (sStat == "100")
            {
                oNotas[sChave] = new Nota
                {
                    sChave = sChave, sProtNFe = oProt.ToString(), sNFe = oNFe.OuterXml, sDest = sDest,
                    sEmitCNPJ = Texto(oNFe, "emit/CNPJ"), sEmitNome = Texto(oNFe, "emit/xNome"), sVNF = Texto(oNFe, "vNF"),
                    sDhEmi = Texto(oNFe, "dhEmi") ?? Texto(oNFe, "dEmi"), sDigVal = sDigVal, sDhRecbto = sAgora, iNSU = ++iNSU
                };
            }
        }
        return oSb.Append("</retEnviNFe>").ToString();
    }

    static string Consultar(XmlElement pRaiz, string pAmb, string pUF)
    {
        string sChave = Texto(pRaiz, "chNFe");
        Nota oNota;
        oNotas.TryGetValue(sChave, out oNota);
        StringBuilder oSb = new StringBuilder().AppendFormat("<retConsSitNFe versao=\"3.10\" xmlns=\"{0}\">", sNS);
        oSb.T("tpAmb", pAmb).T("verAplic", sVerAplic);
        if (oNota == null) oSb.T("cStat", 217).T("xMotivo", sNaoConsta);
        else if (oNota.bCancelada) oSb.T("cStat", 101).T("xMotivo", "Cancelamento de NF-e homologado");
        else oSb.T("cStat", 100).T("xMotivo", "Autorizado o uso da NF-e");
        oSb.T("cUF", pUF ?? sChave.Substring(0, 2)).T("dhRecbto", Agora()).T("chNFe", sChave);
        if (oNota != null) oSb.Append(oNota.sProtNFe);
        return oSb.Append("</retConsSitNFe>").ToString();
    }

    static string Inutilizar(XmlElement pRaiz, string pAmb, string pUF)
    {
        string sCNPJ = Texto(pRaiz, "CNPJ"), sSerie = Texto(pRaiz, "serie"), sIni = Texto(pRaiz, "nNFIni"), sFin = Texto(pRaiz, "nNFFin"), sDigVal, sStat, sMotivo;
        long iIni = long.Parse(sIni), iFin = long.Parse(sFin);
        bool bUsado = oNotas.Values.Any(o => o.sChave.Substring(6, 14) == sCNPJ && int.Parse(o.sChave.Substring(22, 3)) == int.Parse(sSerie)
            && long.Parse(o.sChave.Substring(25, 9)) >= iIni && long.Parse(o.sChave.Substring(25, 9)) <= iFin);
        if (!Assinado(pRaiz, out sDigVal)) { sStat = "297"; sMotivo = "Rejeicao: Assinatura difere do calculado"; }
        else if (bUsado) { sStat = "241"; sMotivo = "Rejeicao: Um numero da faixa ja foi utilizado"; }
        else { sStat = "102"; sMotivo = "Inutilizacao de numero homologado"; }
        StringBuilder oSb = new StringBuilder().AppendFormat("<retInutNFe versao=\"3.10\" xmlns=\"{0}\"><infInut>", sNS);
        oSb.T("tpAmb", pAmb).T("verAplic", sVerAplic).T("cStat", sStat).T("xMotivo", sMotivo).T("cUF", pUF).T("ano", Texto(pRaiz, "ano"))
           .T("CNPJ", sCNPJ).T("mod", Texto(pRaiz, "mod")).T("serie", sSerie).T("nNFIni", sIni).T("nNFFin", sFin).T("dhRecbto", Agora())
           .T("nProt", sStat == "102" ? Protocolo(pUF) : null);
        return oSb.Append("</infInut></retInutNFe>").ToString();
    }

    /// <summary>
    /// Any event type is accepted for a known note, without the real service's checks on sequence
    /// number or deadline. Only 110111 changes state, marking the note as cancelled.
    /// </summary>
    static string Eventos(XmlElement pRaiz, string pAmb)
    {
        StringBuilder oSb = new StringBuilder().AppendFormat("<retEnvEvento versao=\"1.00\" xmlns=\"{0}\">", sNS);
        oSb.T("idLote", Texto(pRaiz, "idLote")).T("tpAmb", pAmb).T("verAplic", sVerAplic).T("cOrgao", Texto(pRaiz, "cOrgao"))
           .T("cStat", 128).T("xMotivo", "Lote de Evento Processado");
        foreach (XmlElement oEvento in pRaiz.GetElementsByTagName("evento", sNS))
        {
            string sChave = Texto(oEvento, "chNFe"), sTipo = Texto(oEvento, "tpEvento"), sOrgao = Texto(oEvento, "cOrgao"), sDigVal, sStat, sMotivo;
            if (!Assinado(oEvento, out sDigVal)) { sStat = "297"; sMotivo = "Rejeicao: Assinatura difere do calculado"; }
            else if (!oNotas.ContainsKey(sChave)) { sStat = "217"; sMotivo = sNaoConsta; }
            else
            {
                sStat = "135"; sMotivo = "Evento registrado e vinculado a NF-e";
                if (sTipo == "110111") oNotas[sChave].bCancelada = true;
            }
            oSb.Append("<retEvento versao=\"1.00\"><infEvento>");
            oSb.T("tpAmb", Texto(oEvento, "tpAmb") ?? pAmb).T("verAplic", sVerAplic).T("cOrgao", sOrgao).T("cStat", sStat).T("xMotivo", sMotivo)
               .T("chNFe", sChave).T("tpEvento", sTipo).T("xEvento", Texto(oEvento, "descEvento")).T("nSeqEvento", Texto(oEvento, "nSeqEvento"))
               .T("dhRegEvento", Agora()).T("nProt", sStat == "135" ? Protocolo(sOrgao) : null);
            oSb.Append("</infEvento></retEvento>");
        }
        return oSb.Append("</retEnvEvento>").ToString();
    }

    static string ConsultarDest(XmlElement pRaiz, string pAmb)
    {
        string sCNPJ = Texto(pRaiz, "CNPJ"), sUltNSU = Texto(pRaiz, "ultNSU");
        long iUlt = long.Parse(sUltNSU);
        List<Nota> oLista = oNotas.Values.Where(o => o.sDest == sCNPJ && o.iNSU > iUlt).OrderBy(o => o.iNSU).ToList();
        StringBuilder oSb = new StringBuilder().AppendFormat("<retConsNFeDest versao=\"1.01\" xmlns=\"{0}\">", sNS);
        oSb.T("tpAmb", pAmb).T("verAplic", sVerAplic);
        if (oLista.Count > 0) oSb.T("cStat", 138).T("xMotivo", "Documento localizado para o destinatario");
        else oSb.T("cStat", 137).T("xMotivo", "Nenhum documento localizado para o destinatario");
        oSb.T("dhResp", Agora()).T("indCont", 0).T("ultNSU", oLista.Count > 0 ? oLista.Last().iNSU.ToString() : sUltNSU);
        foreach (Nota oNota in oLista)
        {
            oSb.AppendFormat("<ret><resNFe NSU=\"{0}\">", oNota.iNSU);
            oSb.T("chNFe", oNota.sChave).T("CNPJ", oNota.sEmitCNPJ).T("xNome", oNota.sEmitNome).T("dEmi", (oNota.sDhEmi ?? oNota.sDhRecbto).Substring(0, 10))
               .T("tpNF", 1).T("vNF", oNota.sVNF).T("digVal", oNota.sDigVal).T("dhRecbto", oNota.sDhRecbto)
               .T("cSitNFe", oNota.bCancelada ? 3 : 1).T("cSitConf", 0);
            oSb.Append("</resNFe></ret>");
        }
        return oSb.Append("</retConsNFeDest>").ToString();
    }

    static string Download(XmlElement pRaiz, string pAmb)
    {
        string sChave = Texto(pRaiz, "chNFe");
        Nota oNota;
        oNotas.TryGetValue(sChave, out oNota);
        StringBuilder oSb = new StringBuilder().AppendFormat("<retDownloadNFe versao=\"1.00\" xmlns=\"{0}\">", sNS);
        oSb.T("tpAmb", pAmb).T("verAplic", sVerAplic);
        if (oNota == null) return oSb.T("cStat", 217).T("xMotivo", sNaoConsta).T("dhResp", Agora()).Append("</retDownloadNFe>").ToString();
        oSb.T("cStat", 139).T("xMotivo", "Pedido de Download processado").T("dhResp", Agora());
        oSb.Append("<retNFe>").T("chNFe", sChave).T("cStat", 140).T("xMotivo", "Download disponibilizado");
        oSb.AppendFormat("<procNFe><nfeProc versao=\"3.10\" xmlns=\"{0}\">{1}{2}</nfeProc></procNFe></retNFe>", sNS, oNota.sNFe, oNota.sProtNFe);
        return oSb.Append("</retDownloadNFe>").ToString();
    }
}
