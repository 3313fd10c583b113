/*
 * Supplies company settings and working folders for the document workflow, plus logging and shared
 * certificate and proxy state. Each setting is one child of the Config element in a fixed XML
 * file, read through LerAtributoXml and reloaded on every access. Folder properties derive from
 * PastaEmpresa and create their directory the first time they are requested. The certificate field
 * and the proxy dictionary are static, so every caller in the process shares them.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Text;
using System.Xml;
using System.Security.Cryptography.X509Certificates;
using System.IO;

namespace ClassLibrary
{
    public class Empresa
    {
        /// <summary>
        /// Convert.ToInt32 throws a FormatException when the element text is empty or not numeric.
        /// </summary>
        public static int    cUF    { get { return Convert.ToInt32( Empresa.LerAtributoXml( @"c:\temp\var\nfconfig.xml" , "Config" , "cUF"  ) ); } }
        public static int    tpAmb  { get { return Convert.ToInt32( Empresa.LerAtributoXml( @"c:\temp\var\nfconfig.xml" , "Config" , "tpAmb" ) ); } }
        public static int    tpEmis { get { return Convert.ToInt32( Empresa.LerAtributoXml( @"c:\temp\var\nfconfig.xml" , "Config" , "tpEmis") ); } }
        public static string CNPJ   { get { return Empresa.LerAtributoXml( @"c:\temp\var\nfconfig.xml" , "Config" , "CNPJ" ); } }
        public static string dhEvento { get { return Empresa.LerAtributoXml( @"c:\temp\var\nfconfig.xml" , "Config" , "dhEvento" ); } }
        public static string Pasta  { get { return Empresa.LerAtributoXml(@"c:\temp\var\nfconfig.xml",  "Config", "pTrabalho"); } }

        /// <summary>
        /// Pasta and CNPJ are joined with no separator, so the working folder value must end with a
        /// backslash; for example "c:\nfe\" and "123" give "c:\nfe\123".
        /// </summary>
        public static string PastaEmpresa
        {
            get
            {
                string p = Pasta + CNPJ;
                if ( !Directory.Exists(p) )
                {  
                    Directory.CreateDirectory( p);
                }
                return p;
            }
        }
        /// <summary>
        /// Reading any subfolder property goes through PastaEmpresa first, so the company folder is
        /// also created if it is absent.
        /// </summary>
        public static string PastaEnvio
        {
            get
            { 
                string p = PastaEmpresa + @"\envio";
                if ( !Directory.Exists(p) )
                {  
                    Directory.CreateDirectory( p);
                }
                return p;
            }
        }
        public static string PastaAutorizadas
        {
            get
            {
                string p = PastaEmpresa + @"\autorizadas";
                if ( !Directory.Exists(p) )
                {  
                    Directory.CreateDirectory( p);
                }
                return p;
            }
        }
        public static string PastaDenegadas
        {
            get
            {
                string p = PastaEmpresa + @"\denegadas";
                if ( !Directory.Exists(p) )
                {  
                    Directory.CreateDirectory( p);
                }
                return p;
            }
        }
        public static string PastaRetorno
        {
            get
            {
                string p = PastaEmpresa + @"\retorno";
                if ( !Directory.Exists(p) )
                {  
                    Directory.CreateDirectory( p);
                }
                return p;
            }
        }
        public static string PastaErro
        {
            get
            {
                string p = PastaEmpresa + @"\erro";
                if ( !Directory.Exists(p) )
                {  
                    Directory.CreateDirectory( p);
                }
                return p;
            }
        }
        /// <summary>
        /// This folder sits under the process's current directory rather than the configured
        /// working folder, so it follows the working directory.
        /// </summary>
        public static string PastaXsd
        {
            get
            {
                string p = Directory.GetCurrentDirectory() + @"\xsd";
                if ( !Directory.Exists(p) )
                {  
                    Directory.CreateDirectory( p);
                }
                return p;
            }
        }
        public static string PastaXml
        {
            get
            {
                string p = PastaEmpresa + @"\xml";
                if ( !Directory.Exists(p) )
                {  
                    Directory.CreateDirectory( p);
                }
                return p;
            }
        }

        private static X509Certificate2 m_X509Cert = null;

        /// <summary>
        /// Holds the last selected certificate and stays null until X509Certificado is read or a
        /// caller assigns it.
        /// </summary>
        public static X509Certificate2 X509Cert { get { return m_X509Cert; } set { m_X509Cert = value; } }
        /// <summary>
        /// Each read runs a new certificate selection and overwrites X509Cert, so read X509Cert to
        /// reuse the cached one.
        /// </summary>
        public static X509Certificate2 X509Certificado
        {
            get
            {
                CertificadoDigital cert = new ClassLibrary.CertificadoDigital();
                cert.SelecionarCertificado();
                X509Cert = cert.Certificado;
                return cert.Certificado;
            }
        }

        /// <summary>
        /// Loads the whole file on every call and keeps the text from the last pTag match. It
        /// returns an empty string when no pTag exists, and throws when a matching tag lacks
        /// pElemento because the indexer then yields null.
        /// </summary>
        public static string LerAtributoXml(string pArqXml, string pTag, string pElemento)
        {
            string sResposta = string.Empty;

            XmlDocument xmlResposta = new XmlDocument();
            xmlResposta.Load(pArqXml);

            XmlNodeList nodeResposta = xmlResposta.GetElementsByTagName(pTag);
            for ( int i=0; i < nodeResposta.Count; i++ )
                 sResposta = nodeResposta[i][pElemento].InnerText;

            return sResposta;
        }

        /// <summary>
        /// Appends one line per call, prefixed with a local yyyyMMddTHHmmss timestamp; ASCII
        /// encoding turns non-ASCII characters into question marks.
        /// </summary>
        public static void GravarLogs(string xStr)
        {
            StreamWriter sw = new StreamWriter(@"c:\temp\x.log", true, Encoding.ASCII);
            sw.WriteLine(System.DateTime.Now.ToString("yyyyMMddTHHmmss") + " - " +xStr);
            sw.Close();
        }

        /// <summary>
        /// Deletes the same file that GravarLogs writes, so the next log entry starts a new file.
        /// </summary>
        public static void LimparLogs()
        {
            FileInfo fInfo = new FileInfo(@"c:\temp\x.log");
            if (fInfo.Exists)
            {
               fInfo.Delete();
            }
        }

        /// <summary>
        /// Process-wide map from a string key to a web-service proxy.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, WebServiceProxy> WSProxy = new System.Collections.Generic.Dictionary<string, WebServiceProxy>();
    }

}
