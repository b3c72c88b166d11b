using System;

using TALTANOR.iAT.ToolsLib;

namespace TALTANOR.iAT.Client
{
    public class HWStateInfo
    {
        public String ClientID;
        public String SN;
        public DateTime ExpTime;
    }

    public class ATObject
    {
        private System.Timers.Timer ATTimer;
        private static ATObject atObj;

        public static void Initialize()
        {
            atObj = new ATObject();
        }

        public static ATObject ATObj
        {
            get
            {
                return atObj;
            }
        }

        private ATRemotingAPI remotingServer;
        private String m_ClientID;
        private String m_SN;
        private ATSvStateEnum m_ATState = ATSvStateEnum.Unactived;
        private DateTime m_ATServerExpTime;

        private ATObject()
        {
            ATTimer = new System.Timers.Timer(1000);
            ATTimer.Elapsed += new System.Timers.ElapsedEventHandler(ATTimer_Elapsed);
            ATTimer.Enabled = true;

            remotingServer = new ATRemotingAPI();
            remotingServer.Url = Utility.GetTestServerURL();
            remotingServer.Timeout = 60000;
            m_ATState = ReadATSvState();
        }

        private void ATTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (ATSvStateEnum.Actived == m_ATState)
            {
                if (ATServerExpTime < DateTime.Now)
                {
                    this.ATState = ATSvStateEnum.Overdue;
                }
            }
            else if (ATSvStateEnum.Overdue == m_ATState)
            {
                if (ATServerExpTime > DateTime.Now)
                {
                    this.ATState = ATSvStateEnum.Actived;
                }
            }
        }

        private ATSvStateEnum ReadATSvState()
        {
            ATSvStateEnum state = ATSvStateEnum.Unactived;
            ATHWStateEnum hwState;
            Int32 dt;

            {
                String[] snAndId;

                snAndId = ATPClientAPI.GetClientSNAndId();
                m_SN = snAndId[0];
                m_ClientID = snAndId[1];
            }

            hwState = ATPClientAPI.GetState();
            LocalATState.WriteATState((Int32)hwState);
            
            switch (hwState)
            {
                case ATHWStateEnum.Enroll:
                    dt = dTimer;
                    m_ATServerExpTime = ATPClientAPI.GetExpTime();

                    state = ATSvStateEnum.Actived;
                    if (-2 == dt || DateTime.MinValue == m_ATServerExpTime)
                    {
                        state = ATSvStateEnum.ActivedErro;
                    }
                    else
                    {
                        if (-1 == dt)
                        {
                            state = ATSvStateEnum.Suspend;
                        }

                        if (m_ATServerExpTime < DateTime.Now)
                        {
                            state = ATSvStateEnum.Overdue;
                        }
                    }
                    break;

                case ATHWStateEnum.DeEnroll:
                    state = ATSvStateEnum.Unactived;
                    break;

                case ATHWStateEnum.NoSupportAT:
                    throw new Exception("机器硬件不支持AT功能或没有正确安装AT MEI驱动程序，无法使用超级保镖服务！");

                case ATHWStateEnum.NoSupportATVer:
                    throw new Exception("机器AT版本不支持（比如是1.*或以后出的更高版本");

                case ATHWStateEnum.Erro:
                    throw new Exception("读取机器AT状态时出错！");
            }

            return state;
        }

        public String ClientID
        {
            get
            {
                return m_ClientID;
            }
        }

        public String SN
        {
            get
            {
                return m_SN;
            }
        }

        public DateTime ATServerExpTime
        {
            get
            {
                return m_ATServerExpTime;
            }
        }

        public Int32 dTimer
        {
            get
            {
                return ATPClientAPI.GetDTimer();
            }
        }

        public ATSvStateEnum ATState
        {
            get
            {
                return m_ATState;
            }

            private set
            {
                ATSvStateEnum curState = m_ATState;

                m_ATState = value;

                if (m_ATState != curState && null != ATStateChanged)
                {
                    try
                    {
                        ATStateChanged(curState, m_ATState);
                    }
                    catch (Exception)
                    {}
                }
            }
        }

        public event ATStateChangedHandler ATStateChanged;

        private void PostMsg(Byte[] out_msg, AtPackage pack)
        {
            Int32 out_msgLen = -1;

            while (ATOpTypeEnum.PostMsg == pack.ATOpType)
            {
                out_msgLen = -1;

                ATPClientAPI.ClientProcessMsg(pack.ATMsg, pack.ATMsg.Length, out_msg, ref out_msgLen);
                if (out_msgLen <= 0)
                {
                    break;
                }

                pack.ATOpType = ATOpTypeEnum.PostMsg;
                pack.ATMsg = new Byte[out_msgLen];
                Array.Copy(out_msg, pack.ATMsg, out_msgLen);
                pack = remotingServer.Postman(pack);

                if (ATOpTypeEnum.Erro == pack.ATOpType)
                {
                    throw new Exception(pack.Message);
                }
            }
        }

        public Boolean ActiveATSv(ActiveATSvArgs arg)
        {
            Boolean result = false;
            AtPackage atPack = remotingServer.StartActiveATSv(arg);

            if (ATOpTypeEnum.BeginEnroll != atPack.ATOpType)
            {
                throw new Exception(atPack.Message);
            }

            Enroll(atPack);
            m_ATState = ReadATSvState();
            if (ATSvStateEnum.ActivedErro == m_ATState)
            {
                Rendezvous(atPack);
            }

            m_ATState = ReadATSvState();
            result = (ATSvStateEnum.Actived == m_ATState || ATSvStateEnum.Overdue == m_ATState);
            if (result)
            {
                atPack.ATOpType = ATOpTypeEnum.EndEnroll;
                atPack.ATMsg = null;
                atPack.Message = Utility.ToMD5(arg.PW);
                remotingServer.Postman(atPack);
            }
            else
            {
                atPack.ATOpType = ATOpTypeEnum.Erro;
                atPack.ATMsg = null;
                atPack.Message = "激活超级保镖服务失败！";
                remotingServer.Postman(atPack);
            }

            return result;
        }

        private void Enroll(AtPackage pack)
        {
            Byte[] out_msg = new Byte[4096];
            Int32 out_msgLen = -1;

            m_ATState = ReadATSvState();
            if (ATSvStateEnum.Unactived == m_ATState)
            {
                ATPClientAPI.ClientEnroll(out_msg, ref out_msgLen);

                pack.ATOpType = ATOpTypeEnum.BeginEnroll;
                pack.ATMsg = new Byte[out_msgLen];
                Array.Copy(out_msg, pack.ATMsg, out_msgLen);
                
                pack = remotingServer.Postman(pack);
                if (ATOpTypeEnum.Erro == pack.ATOpType)
                {
                    throw new Exception(pack.Message);
                }

                pack.ATOpType = ATOpTypeEnum.PostMsg;
                PostMsg(out_msg, pack);
            }

            Rendezvous(pack);
        }

        public Boolean StopATSv(VerifyByPWQRArgs arg)
        {
            m_ATState = ReadATSvState();
            if (ATSvStateEnum.Unactived == m_ATState)
            {
                return true;
            }

            AtPackage atPack = remotingServer.StopATSv(arg);
            if (atPack.ClientID != ClientID)
            {
                throw new Exception("服务器返回错误的机器标识，发生这种情况的原因一般是服务器被重定向所致，请检查网络环境是否安全！");
            }

            if (ATOpTypeEnum.BeginDeEnroll != atPack.ATOpType)
            {
                throw new Exception(atPack.Message);
            }

            Rendezvous(atPack);

            atPack.ATOpType = ATOpTypeEnum.BeginDeEnroll;
            Byte[] out_msg = new Byte[4096];
            Int32 out_msgLen = -1;

            ATPClientAPI.ClientDeEnroll(out_msg, ref out_msgLen);
            atPack.ATMsg = new Byte[out_msgLen];
            Array.Copy(out_msg, atPack.ATMsg, out_msgLen);

            atPack = remotingServer.Postman(atPack);
            if (ATOpTypeEnum.Erro == atPack.ATOpType)
            {
                throw new Exception(atPack.Message);
            }

            atPack.ATOpType = ATOpTypeEnum.PostMsg;
            PostMsg(out_msg, atPack);

            m_ATState = ReadATSvState();
            if (ATSvStateEnum.Unactived == ATState)
            {
                atPack.ATOpType = ATOpTypeEnum.EndDeEnroll;
                atPack.ATMsg = null;
                atPack.Message = "OK";
                remotingServer.Postman(atPack);

                return true;
            }

            atPack.ATOpType = ATOpTypeEnum.Erro;
            atPack.ATMsg = null;
            atPack.Message = "终止超级保镖服务失败！";
            remotingServer.Postman(atPack);

            return false;
        }

        public Boolean SuspendSv(SuspendSvArgs arg)
        {
            AtPackage atPack = remotingServer.SuspendSv(arg);
            if (atPack.ClientID != ClientID)
            {
                throw new Exception("服务器返回错误的机器标识，发生这种情况的原因一般是服务器被重定向所致，请检查网络环境是否安全！");
            }

            if (ATOpTypeEnum.BeginChangeDTimer != atPack.ATOpType)
            {
                throw new Exception(atPack.Message);
            }

            Rendezvous(atPack);

            m_ATState = ReadATSvState();
            atPack.ATOpType = ATOpTypeEnum.EndChangeDTimer;
            atPack.ATMsg = null;
            atPack.Message = (ATSvStateEnum.Suspend == ATState ? "S" : "R");
            remotingServer.Postman(atPack);

            if ((SuspendOperateEnum.Suspend == arg.Operate && ATSvStateEnum.Suspend == ATState) ||
                (SuspendOperateEnum.Resume == arg.Operate && ATSvStateEnum.Suspend != ATState))
            {
                return true;
            }
            
            return false;
        }

        public Boolean ChangePW(ChangePWArgs arg)
        {
            AtPackage atPack = remotingServer.ChangePW(arg);
            if (ATOpTypeEnum.Erro == atPack.ATOpType)
            {
                throw new Exception(atPack.Message);
            }

            if (atPack.ClientID != ClientID)
            {
                throw new Exception("服务器返回错误的机器标识，发生这种情况的原因一般是服务器被重定向所致，请检查网络环境是否安全！");
            }

            if (ATOpTypeEnum.BeginChangePW != atPack.ATOpType)
            {
                throw new Exception(atPack.Message);
            }

            Rendezvous(atPack);
            atPack.ATOpType = ATOpTypeEnum.EndChangePW;
            atPack.ATMsg = null;
            atPack.Message = Utility.ToMD5(arg.newPW);
            remotingServer.Postman(atPack);

            return true;
        }

        public Boolean ChangeAU(UserAuthorityArgs arg)
        {
            return remotingServer.ChangeAU(arg);
        }

        public UserAuthorityArgs ReadAuthority(VerifyByPWQRArgs args)
        {
            return remotingServer.ReadAuthority(args);
        }

        public Boolean RenewalsATSv(RenewalsATSvArgs arg)
        {
            DateTime preExpTime = m_ATServerExpTime;

            AtPackage atPack = remotingServer.StartRenewalsATSv(arg);

            if (ATOpTypeEnum.Erro == atPack.ATOpType)
            {
                throw new Exception(atPack.Message);
            }

            if (atPack.ClientID != ClientID)
            {
                throw new Exception("服务器返回错误的机器标识，发生这种情况的原因一般是服务器被重定向所致，请检查网络环境是否安全！");
            }

            if (ATOpTypeEnum.BeginRenewalsATSv != atPack.ATOpType)
            {
                throw new Exception(atPack.Message);
            }

            Rendezvous(atPack);
            m_ATState = ReadATSvState();

            // 检查返回结果
            if (preExpTime != m_ATServerExpTime)
            {
                atPack.ATOpType = ATOpTypeEnum.EndRenewalsATSv;
                atPack.ATMsg = null;
                atPack.Message = String.Format("有效期由{0}变更为{1}", preExpTime, m_ATServerExpTime);
                remotingServer.Postman(atPack);

                return true;
            }

            atPack.ATOpType = ATOpTypeEnum.Erro;
            atPack.ATMsg = null;
            atPack.Message = "有效期变更失败，续费操作不成功。";
            remotingServer.Postman(atPack);

            return false;
        }

        private void Rendezvous(AtPackage pack)
        {
            pack.dTimer = dTimer;
            pack.ATOpType = ATOpTypeEnum.Rendezvous;
            Byte[] out_msg = new Byte[4096];
            Int32 out_msgLen = -1;

            ATPClientAPI.Rendezvous(out_msg, ref out_msgLen);

            pack.ATMsg = new Byte[out_msgLen];
            Array.Copy(out_msg, pack.ATMsg, out_msgLen);
            pack = remotingServer.Postman(pack);

            if (ATOpTypeEnum.Erro == pack.ATOpType)
            {
                throw new Exception(pack.Message);
            }

            pack.ATOpType = ATOpTypeEnum.PostMsg;
            PostMsg(out_msg, pack);
        }

        public HWStateInfo ReadSMBIOS()
        {
            String[] snAndId = ATPClientAPI.GetClientSNAndId();
            return new HWStateInfo { SN = snAndId[0], ClientID = snAndId[1], ExpTime = ATPClientAPI.GetExpTime() };
        }

        public Boolean VerifySerial(String _serial)
        {
            return ATPClientAPI.ClientVerifySerial(_serial);
        }
    }
}
