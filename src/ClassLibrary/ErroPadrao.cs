/*
 * Numeric codes classifying failures: none detected, internet, certificate expiry and web-service
 * submission errors.
 */
namespace ClassLibrary
{
    public enum ErroPadrao
    {
        ErroNaoDetectado=0,
        FalhaInternet=1,
        FalhaEnvioXmlWS=2,
        CertificadoVencido=3,
        FalhaEnvioXmlWSDPEC=4,
        FalhaEnvioXmlNFeWS=5
    }   
}
