using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using ClassLibrary;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Library.Tests
{
    /// <summary>
    /// A pasta de trabalho como diretório corrente, com nfconfig.xml e os schemas nos nomes que o
    /// código compõe, os certificados de teste no repositório "My" e a SEFAZ substituta numa porta
    /// livre de 127.0.0.1, para a qual o nfconfig.xml aponta.
    /// </summary>
    public static class Ambiente
    {
        public const string CNPJ = "12345678000195";
        public const string CNPJVencido = "99999999000191";
        public const string CNPJDenegado = "11222333000181";
        public const string Config = @"c:\temp\var\nfconfig.xml";
        static readonly string sSaida = AppDomain.CurrentDomain.BaseDirectory;

        static Ambiente()
        {
            string sPasta = Path.Combine(Path.GetTempPath(), "nfe30-" + Guid.NewGuid().ToString("N"), "trabalho");
            Directory.CreateDirectory(sPasta);
            Directory.SetCurrentDirectory(sPasta);
            foreach (string sSchema in Directory.GetFiles(Path.Combine(sSaida, "xsd")))
            {
                File.Copy(sSchema, Empresa.PastaXsd + "\\" + Path.GetFileName(sSchema));
            }
            string sPorta = PortaLivre().ToString();
            File.WriteAllText(Config, File.ReadAllText(Path.Combine(sSaida, "nfconfig.xml")).Replace("127.0.0.1:8099", "127.0.0.1:" + sPorta));
            Certificado(CNPJ, 365);
            Certificado(CNPJVencido, -1);
            Process oSefaz = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(sSaida, "Sefaz.exe") + "\" " + sPorta + " " + CNPJDenegado) { UseShellExecute = false, RedirectStandardOutput = true });
            oSefaz.BeginOutputReadLine();
            AppDomain.CurrentDomain.DomainUnload += (s, e) => oSefaz.Kill();
            for (int i = 0; i < 100 && !Conecta(int.Parse(sPorta)); i++)
            {
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Monta o ambiente, uma vez por execução.
        /// </summary>
        public static void Preparar()
        {
        }

        /// <summary>
        /// Troca o valor de um elemento de Config; devolve o valor anterior.
        /// </summary>
        public static string Configurar(string pElemento, string pValor)
        {
            string sAnterior = Empresa.LerAtributoXml(Config, "Config", pElemento);
            File.WriteAllText(Config, File.ReadAllText(Config).Replace("<" + pElemento + ">" + sAnterior + "<", "<" + pElemento + ">" + pValor + "<"));
            return sAnterior;
        }

        /// <summary>
        /// Grava PastaEnvio\{chave}-nfe.xml a partir do exemplo, com o número e o destinatário
        /// dados, e devolve a chave.
        /// </summary>
        public static string NovaNFe(int pNumero, string pDestinatario)
        {
            string sChave = "35261212345678000195550010" + pNumero.ToString("00000000") + "1000000019";
            string sNFe = File.ReadAllText(Path.Combine(sSaida, "exemplo-nfe.xml"))
                .Replace("35261212345678000195550010000000011000000019", sChave)
                .Replace("98765432000198", pDestinatario);
            File.WriteAllText(Empresa.PastaEnvio + "\\" + sChave + ExtXml.Nfe, sNFe);
            return sChave;
        }

        public static int PortaLivre()
        {
            TcpListener oEscuta = new TcpListener(IPAddress.Loopback, 0);
            oEscuta.Start();
            int iPorta = ((IPEndPoint)oEscuta.LocalEndpoint).Port;
            oEscuta.Stop();
            return iPorta;
        }

        static bool Conecta(int pPorta)
        {
            try
            {
                new TcpClient("127.0.0.1", pPorta).Close();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// Um certificado de teste para o CNPJ, vencido quando pDias é negativo, como DESIGN.md
        /// manda: openssl e o certmgr do Mono.
        /// </summary>
        static void Certificado(string pCNPJ, int pDias)
        {
            X509Store oStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            oStore.Open(OpenFlags.ReadOnly);
            bool bExiste = oStore.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, "CN=TESTE:" + pCNPJ, false).Count > 0;
            oStore.Close();
            if (!bExiste)
            {
                Executar("openssl", "req -newkey rsa:2048 -nodes -keyout c.key -out c.csr -subj /CN=TESTE:" + pCNPJ);
                Executar("openssl", "x509 -req -in c.csr -signkey c.key -out c.crt -days " + pDias);
                Executar("openssl", "pkcs12 -export -legacy -in c.crt -inkey c.key -out c.pfx -passout pass:teste");
                Executar("certmgr", "-add -c -p teste My c.pfx");
            }
        }

        static void Executar(string pPrograma, string pArgumentos)
        {
            Process oProcesso = Process.Start(new ProcessStartInfo(pPrograma, pArgumentos) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            oProcesso.StandardOutput.ReadToEnd();
            oProcesso.StandardError.ReadToEnd();
            oProcesso.WaitForExit();
            Assert.Equal(0, oProcesso.ExitCode);
        }
    }
}
