using System.Security.Cryptography.X509Certificates;

namespace ClassLibrary
{
    /// <summary>
    /// Seleciona, no repositório "My" do usuário, o certificado da empresa: o que traz o CNPJ no
    /// assunto e tem chave privada. Null quando não há nenhum.
    /// </summary>
    public class CertificadoDigital
    {
        public X509Certificate2 Certificado { get; set; }

        public void SelecionarCertificado()
        {
            SelecionaCertificado();
        }

        public X509Certificate2 SelecionaCertificado()
        {
            string sCNPJ = Empresa.CNPJ;
            Certificado = null;
            X509Store oStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            oStore.Open(OpenFlags.ReadOnly);
            foreach (X509Certificate2 oCertificado in oStore.Certificates)
            {
                if (Certificado == null && oCertificado.Subject.Contains(sCNPJ) && oCertificado.HasPrivateKey)
                {
                    Certificado = oCertificado;
                }
            }
            oStore.Close();
            return Certificado;
        }
    }
}
