using System;
using TALTANOR.iAT.Client;
using TALTANOR.iAT.ToolsLib;

namespace TALTANOR.iAT.ATConsole
{
    // 示例：调用程序一侧的工作，每行一条命令
    class Program
    {
        static void Main(String[] args)
        {
            ATObject.Initialize();
            ATObject at = ATObject.ATObj;
            at.ATStateChanged += delegate(ATSvStateEnum oldState, ATSvStateEnum newState)
            {
                Console.WriteLine("ATStateChanged: {0} -> {1}", oldState, newState);
            };
            PrintState(at);

            String line;
            while (null != (line = Console.ReadLine()))
            {
                String[] cmd = line.Trim().Split(new Char[] { ' ' }, 2);
                String arg = (cmd.Length > 1 ? cmd[1] : "");
                try
                {
                    switch (cmd[0])
                    {
                        case "state": PrintState(at); break;
                        case "activate": Console.WriteLine(at.ActiveATSv(new ActiveATSvArgs { PW = arg })); break;
                        case "stop": Console.WriteLine(at.StopATSv(new VerifyByPWQRArgs())); break;
                        case "suspend": Console.WriteLine(at.SuspendSv(new SuspendSvArgs { Operate = SuspendOperateEnum.Suspend })); break;
                        case "resume": Console.WriteLine(at.SuspendSv(new SuspendSvArgs { Operate = SuspendOperateEnum.Resume })); break;
                        case "renew": Console.WriteLine(at.RenewalsATSv(new RenewalsATSvArgs())); break;
                        case "changepw": Console.WriteLine(at.ChangePW(new ChangePWArgs { newPW = arg })); break;
                        case "changeau": Console.WriteLine(at.ChangeAU(new UserAuthorityArgs())); break;
                        case "readau": Console.WriteLine(null != at.ReadAuthority(new VerifyByPWQRArgs())); break;
                        case "verify": Console.WriteLine(at.VerifySerial(arg)); break;
                        case "smbios":
                            HWStateInfo info = at.ReadSMBIOS();
                            Console.WriteLine("ClientID={0} SN={1} ExpTime={2}", info.ClientID, info.SN, info.ExpTime);
                            break;
                        default: Console.WriteLine("命令：state, activate PW, stop, suspend, resume, renew, changepw NEWPW, changeau, readau, verify SERIAL, smbios"); break;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }

        static void PrintState(ATObject at)
        {
            Console.WriteLine("ClientID={0} SN={1} ATState={2} ATServerExpTime={3} dTimer={4}", at.ClientID, at.SN, at.ATState, at.ATServerExpTime, at.dTimer);
        }
    }
}
