using System;

namespace TALTANOR.iAT.ToolsLib
{
    // 机器AT硬件状态，即atpclient.dll的GetState返回值
    public enum ATHWStateEnum
    {
        Enroll = 0,
        DeEnroll = 1,
        NoSupportAT = 2,
        NoSupportATVer = 3,
        Erro = 4
    }

    public enum ATSvStateEnum
    {
        Unactived,
        Actived,
        ActivedErro,
        Suspend,
        Overdue
    }

    public delegate void ATStateChangedHandler(ATSvStateEnum oldState, ATSvStateEnum newState);

    public enum ATOpTypeEnum
    {
        BeginEnroll,
        EndEnroll,
        BeginDeEnroll,
        EndDeEnroll,
        BeginChangeDTimer,
        EndChangeDTimer,
        BeginChangePW,
        EndChangePW,
        BeginRenewalsATSv,
        EndRenewalsATSv,
        Rendezvous,
        PostMsg,
        Erro
    }

    // 客户端与AT服务器之间传递的消息包
    public class AtPackage
    {
        public ATOpTypeEnum ATOpType;
        public Byte[] ATMsg;
        public String Message;
        public String ClientID;
        public Int32 dTimer;
    }

    public class ActiveATSvArgs
    {
        public String PW;
    }

    public class ChangePWArgs
    {
        public String newPW;
    }

    public enum SuspendOperateEnum
    {
        Suspend,
        Resume
    }

    public class SuspendSvArgs
    {
        public SuspendOperateEnum Operate;
    }

    public class VerifyByPWQRArgs
    {
    }

    public class UserAuthorityArgs
    {
    }

    public class RenewalsATSvArgs
    {
    }
}
