/*
 * Constants for the NF-e namespace and the layout version of each message. NF-e, status, situation
 * query and inutilization use 3.10, the event messages and download use 1.00, and the recipient
 * query uses 1.01.
 */
namespace ClassLibrary
{
    /// <summary>
    /// Namespace e versões dos leiautes usados na geração dos XML.
    /// </summary>
    public class ConfiguracaoApp
    {
        public const string nsURI = "http://www.portalfiscal.inf.br/nfe";

        public const string VersaoXmlNFe = "3.10";

        public const string VersaoXmlStatusServico = "3.10";

        public const string VersaoXmlPedSit = "3.10";

        public const string VersaoXmlInut = "3.10";

        public const string VersaoXmlEnvEvento = "1.00";

        public const string VersaoXmlCancEvento = "1.00";

        public const string VersaoXmlCartaEvento = "1.00";

        public const string VersaoXmlManifEvento = "1.00";

        public const string VersaoXmlDownLoadNfe = "1.00";

        public const string VersaoXmlConsNFeDest = "1.01";
    }
}
