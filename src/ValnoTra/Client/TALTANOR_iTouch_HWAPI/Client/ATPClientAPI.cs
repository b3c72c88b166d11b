using System;
using System.Text;
using System.Runtime.InteropServices;
using TALTANOR.iAT.ToolsLib;

namespace TALTANOR.iAT.Client
{
    public class ATPClientAPI
    {
        [DllImport("atpclient.dll", EntryPoint = "GetState", CharSet = CharSet.Auto)]
        private static extern ATHWStateEnum _GetState();

        [DllImport("atpclient.dll", EntryPoint = "GetClientId", CharSet = CharSet.Ansi)]
        private static extern Int32 _GetClientId(
            Byte[] sn,
            ref Int32 snLen,
            Byte[] clientId,
            ref Int32 idLen);

        [DllImport("atpclient.dll", EntryPoint = "ClientEnroll", CharSet = CharSet.Ansi)]
        private static extern Int32 _ClientEnroll(Byte[] out_msg, ref Int32 out_len);

        [DllImport("atpclient.dll", EntryPoint = "ClientDeEnroll", CharSet = CharSet.Ansi)]
        private static extern Int32 _ClientDeEnroll(Byte[] out_msg, ref Int32 out_len);

        [DllImport("atpclient.dll", EntryPoint = "ClientApplySettings", CharSet = CharSet.Ansi)]
        private static extern Int32 _Rendezvous(Byte[] out_msg, ref Int32 out_len);

        [DllImport("atpclient.dll", EntryPoint = "ClientProcessMsg", CharSet = CharSet.Ansi)]
        private static extern Int32 _ClientProcessMsg(Byte[] in_msg, Int32 in_len, Byte[] out_msg, ref Int32 out_len);
         
        [DllImport("atpclient.dll", EntryPoint = "GetExpTime", CharSet = CharSet.Ansi)]
        private static extern Int32 _GetExpTime(ref Int32 exp_time);

        [DllImport("atpclient.dll", EntryPoint = "GetDTimer", CharSet = CharSet.Ansi)]
        private static extern Int32 _GetDTimer(ref Int32 dTimer);

        [DllImport("atpclient.dll", EntryPoint = "ClientVerifySerial", CharSet = CharSet.Ansi)]
        private static extern Int32 _ClientVerifySerial(Byte[] serial, Int32 serialLen);

        public static ATHWStateEnum GetState()
        {
            ATHWStateEnum atState = ATHWStateEnum.Erro;
            try
            {
                atState = _GetState();
            }
            catch (Exception)
            { }

            return atState;
        }

        public static String[] GetClientSNAndId()
        {
            Byte[] idbuf = new Byte[60];
            Byte[] snbuf = new Byte[60];
            Int32 idLen = 0;
            Int32 snLen = 0;
            String clientId = null;
            String sn = null;

            try
            {
                _GetClientId(snbuf, ref snLen, idbuf, ref idLen);
                sn = System.Text.Encoding.ASCII.GetString(snbuf, 0, snLen);
                clientId = System.Text.Encoding.ASCII.GetString(idbuf, 0, idLen);
            }
            catch (Exception)
            { }

            return new String[] { sn, clientId };
        }

        public static void ClientEnroll(Byte[] out_msg, ref Int32 out_msgLen)
        {
            Int32 iResult = -1;

            try
            {
                iResult = _ClientEnroll(out_msg, ref out_msgLen);

                if (iResult != 0)
                {
                    throw new Exception(String.Format("保级保镖管理器发生错误，错误码为：100-{0}，如果再次发生，则请退出程序后重新启动！", iResult));
                }

                if (-1 == out_msgLen)
                {
                    throw new Exception("保级保镖管理器发生错误，错误码为：10000，如果再次发生，则请退出程序后重新启动！");
                }
            }
            catch (Exception)
            {
                throw new Exception("保级保镖管理器发生错误，错误码为：10001，如果再次发生，则请退出程序后重新启动！");
            }
        }

        public static void ClientDeEnroll(Byte[] out_msg, ref Int32 out_msgLen)
        {
            Int32 iResult = -1;

            try
            {
                iResult = _ClientDeEnroll(out_msg, ref out_msgLen);

                if (iResult != 0)
                {
                    throw new Exception(String.Format("保级保镖管理器发生错误，错误码为：101-{0}，如果再次发生，则请退出程序后重新启动！", iResult));
                }

                if (-1 == out_msgLen)
                {
                    throw new Exception("保级保镖管理器发生错误，错误码为：10100，如果再次发生，则请退出程序后重新启动！");
                }
            }
            catch (Exception)
            {
                throw new Exception("保级保镖管理器发生错误，错误码为：10101，如果再次发生，则请退出程序后重新启动！");
            }
        }

        public static void Rendezvous(Byte[] out_msg, ref Int32 out_msgLen)
        {
            Int32 iResult = -1;

            try
            {
                iResult = _Rendezvous(out_msg, ref out_msgLen);

                if (iResult != 0)
                {
                    throw new Exception(String.Format("保级保镖管理器发生错误，错误码为：102-{0}，如果再次发生，则请退出程序后重新启动！", iResult));
                }

                if (-1 == out_msgLen)
                {
                    throw new Exception("保级保镖管理器发生错误，错误码为：10200，如果再次发生，则请退出程序后重新启动！");
                }
            }
            catch (Exception)
            {
                throw new Exception("保级保镖管理器发生错误，错误码为：10201，如果再次发生，则请退出程序后重新启动！");
            }
        }

        public static void ClientProcessMsg(Byte[] in_msg, Int32 in_len, Byte[] out_msg, ref Int32 out_msgLen)
        {
            Int32 iResult = -1;

            try
            {
                iResult = _ClientProcessMsg(in_msg, in_len, out_msg, ref out_msgLen);

                if (iResult != 0)
                {
                    throw new Exception(String.Format("保级保镖管理器发生错误，错误码为：103-{0}，如果再次发生，则请退出程序后重新启动！", iResult));
                }

                if (-1 == out_msgLen)
                {
                    throw new Exception("保级保镖管理器发生错误，错误码为：10300，如果再次发生，则请退出程序后重新启动！");
                }
            }
            catch (Exception)
            {
                throw new Exception("保级保镖管理器发生错误，错误码为：10301，如果再次发生，则请退出程序后重新启动！");
            }
        }

        public static DateTime GetExpTime()
        {
            Int32 expTime = 0;
            Int32 iResult = -1;
            
            try
            {
                iResult = _GetExpTime(ref expTime);
                if (iResult != 0)
                {
                    return DateTime.MinValue;
                }
            }
            catch (Exception)
            {
                return DateTime.MinValue;
            }

            return Utility.FormUnixTime(expTime);
        }

        public static Int32 GetDTimer()
        {
            Int32 dTimer = -2;

            try
            {
                _GetDTimer(ref dTimer);
            }
            catch (Exception)
            {
                return -2;
            }
            
            return dTimer;
        }

        public static Boolean ClientVerifySerial(String _serial)
        {
            Int32 iResult = -1;

            try
            {
                Byte[] _serialBuf = Encoding.ASCII.GetBytes(_serial);

                iResult = _ClientVerifySerial(_serialBuf, _serialBuf.Length);
                if (iResult == -1)
                {
                    throw new Exception("保级保镖管理器发生错误，错误码为：10400，如果再次发生，则请退出程序后重新启动！");
                }
                
            }
            catch (Exception)
            {
                throw new Exception("保级保镖管理器发生错误，错误码为：10401，如果再次发生，则请退出程序后重新启动！");
            }

            return (0 == iResult);
        }
    }
}
