using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using TALTANOR.iAT.ToolsLib;

namespace TALTANOR.iAT.Client
{
    // AT服务器的Web服务代理（SOAP 1.1，document/literal）
    [WebServiceBinding(Name = "ATRemotingAPISoap", Namespace = "http://tempuri.org/")]
    public class ATRemotingAPI : SoapHttpClientProtocol
    {
        [SoapDocumentMethod("http://tempuri.org/StartActiveATSv")]
        public AtPackage StartActiveATSv(ActiveATSvArgs arg)
        {
            return (AtPackage)this.Invoke("StartActiveATSv", new Object[] { arg })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/StopATSv")]
        public AtPackage StopATSv(VerifyByPWQRArgs arg)
        {
            return (AtPackage)this.Invoke("StopATSv", new Object[] { arg })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/SuspendSv")]
        public AtPackage SuspendSv(SuspendSvArgs arg)
        {
            return (AtPackage)this.Invoke("SuspendSv", new Object[] { arg })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/ChangePW")]
        public AtPackage ChangePW(ChangePWArgs arg)
        {
            return (AtPackage)this.Invoke("ChangePW", new Object[] { arg })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/StartRenewalsATSv")]
        public AtPackage StartRenewalsATSv(RenewalsATSvArgs arg)
        {
            return (AtPackage)this.Invoke("StartRenewalsATSv", new Object[] { arg })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/Postman")]
        public AtPackage Postman(AtPackage pack)
        {
            return (AtPackage)this.Invoke("Postman", new Object[] { pack })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/ChangeAU")]
        public Boolean ChangeAU(UserAuthorityArgs arg)
        {
            return (Boolean)this.Invoke("ChangeAU", new Object[] { arg })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/ReadAuthority")]
        public UserAuthorityArgs ReadAuthority(VerifyByPWQRArgs arg)
        {
            return (UserAuthorityArgs)this.Invoke("ReadAuthority", new Object[] { arg })[0];
        }
    }
}
