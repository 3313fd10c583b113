/*
 * Shared definitions for the fiscal document services: a connectivity check through the Windows
 * wininet API, numbered error messages, file name suffixes and integer codes for emission type and
 * environment. Request suffixes in ExtXml and reply or error suffixes in ExtXmlRet are plain text
 * constants. Auxiliar strips a suffix from a file name by its length and appends another. Editing
 * one constant's text therefore changes every file name built from it.
 */
using Microsoft.Win32;
using System.Security.Cryptography.X509Certificates;

namespace ClassLibrary
{
    public class InternetCS
    {
        [System.Runtime.InteropServices.DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(out int Description, int ReservedValue);

        public static bool IsConnectedToInternet()
        {
            int Desc;
            // Desc receives connection-type flags that are then discarded, so only the boolean
            // reaches the caller; the reserved argument is passed as 0.
            return InternetGetConnectedState(out Desc, 0);
        }
    }
    public class MsgErro
    {
        public static string ErroPreDefinido(ErroPadrao Erro)
        {
            return ErroPreDefinido(Erro, string.Empty);
        }
        public static string ErroPreDefinido(ErroPadrao Erro, string ComplementoMensagem)
        {
            string ErroFixo = string.Empty;
            // Only five ErroPadrao members have their own text; any other value falls to the
            // default text, though its own numeric value still appears in the prefix.
            switch (Erro)
            {
                case ErroPadrao.FalhaInternet:
                    ErroFixo = "1]-Sem conexão com a internet (Erro padrão)";
                    break;
                case ErroPadrao.FalhaEnvioXmlNFeWS:
                    ErroFixo = "2]-Não foi possível recupear o número do recibo retornado pelo sefaz, ... (Erro padrão)";
                    break;
                case ErroPadrao.FalhaEnvioXmlWS:
                    ErroFixo = "3]-Não foi possível obter o retorno do sefaz, ...(Erro padrão)";
                    break;
                case ErroPadrao.FalhaEnvioXmlWSDPEC:
                    ErroFixo = "4]-Não foi possível processar o DPEC, pois ocorreu uma falha no exato momento que o XML foi enviado...(Erro padrão)";
                    break;
                case ErroPadrao.CertificadoVencido:
                    ErroFixo = "5]-Certificado vencido (Erro padrão)";
                    break;
                default:
                    ErroFixo = "9]-Não foi possível identificar o erro (Padrão)";
                    break;
            }
            // The enum's numeric value is zero-padded to eight digits, so a member whose value is
            // 3 gives "00000003 - " followed by the fixed text.
            ErroFixo = ((int)Erro).ToString("00000000") + " - " + ErroFixo;
            // A null complement also passes this check and concatenates as empty, leaving only a
            // trailing space.
            if (ComplementoMensagem != string.Empty)
            {
                ErroFixo = ErroFixo + " " + ComplementoMensagem;
            }
            return ErroFixo;
        }
    }
    /// <summary>
    /// Request-side suffixes, all ending in .xml; ExtrairNomeArquivo removes a suffix by its length
    /// only, so a file name must really end with the suffix passed.
    /// </summary>
    public class ExtXml
    {
        public const string Nfe = "-nfe.xml";

        public const string Ass = "-ass.xml";

        public const string PedSta = "-ped-sta.xml";

        public const string PedSit = "-ped-sit.xml";

        public const string EnvLot = "-env-lot.xml";

        public const string AssLot = "-lot-ass.xml";

        public const string PedInu = "-ped-inu.xml";

        public const string AssInu = "-inu-ass.xml";

        public const string PedCan = "-ped-can.xml";

        public const string AssCan = "-can-ass.xml";

        public const string PedCar = "-ped-car.xml";

        public const string AssCar = "-car-ass.xml";

        public const string PedMan = "-ped-man.xml";

        public const string AssMan = "-man-ass.xml";

        public const string PedEmt = "-ped-emt.xml";

        public const string AssEmt = "-emt-ass.xml";

        public const string PedDwn = "-ped-dwn.xml";

        public const string AssDwn = "-dwn-ass.xml";
    }
    /// <summary>
    /// Reply-side suffixes; most .xml names have an .err partner for the same operation, for
    /// example RetLot with LotERR.
    /// </summary>
    public class ExtXmlRet
    {
        public const string RetLot = "-ret-lot.xml";

        public const string LotERR = "-ret-lot.err";

        public const string RetSit = "-ret-sit.xml";

        public const string SitERR = "-ret-sit.err";

        public const string RetInu = "-procInutNFe.xml";

        public const string InuERR = "-ret-inu.err";

        public const string RetCan = "-procCancNFe.xml";

        public const string CanERR = "-ret-can.err";

        public const string RetCar = "-procCartNFe.xml";

        public const string CarERR = "-ret-car.err";

        public const string RetMan = "-procManifNFe.xml";

        public const string ManERR = "-ret-man.err";

        public const string Sta = "-sta.xml";

        public const string Sta_ERR = "-sta.err";

        public const string Emt = "-emt.xml";

        public const string Dwn = "-dwn.xml";

        public const string Emt_ERR = "-emt.err";

        public const string Dwn_ERR = "-dwn.err";

        public const string Man_ERR = "-man.err";

        public const string Nfe_ERR = "-nfe.err";

        public const string ProcNFe = "-procNFe.xml";
    }
    /// <summary>
    /// Emission-type codes 1 to 6, kept as int constants rather than an enum, so any int is
    /// accepted wherever they are used.
    /// </summary>
    public class TipoEmissao
    {
        public const int teNormal = 1;

        public const int teContingencia = 2;

        public const int teSCAN = 3;

        public const int teDPEC = 4;

        public const int teFSDA = 5;

        public const int teSVCAN = 6;
    }
    /// <summary>
    /// Environment codes 1 and 2, kept as int constants like TipoEmissao.
    /// </summary>
    public class TipoAmbiente
    {
        public const int taProducao = 1;

        public const int taHomologacao = 2;
    }
}
