using System;
using System.Diagnostics;
using System.Threading;
using TALTANOR.iAT.ToolsLib;
using Xunit;

namespace TALTANOR.iAT.Client.Tests
{
    // 在App.config的TestServerURL上运行AT服务器替身（stubs/ATRemoting）
    public class ATServer : IDisposable
    {
        public const String Year = "31536000";

        private Process m_Process;
        private String m_Period;

        public ATServer()
        {
            Environment.SetEnvironmentVariable("ATPCLIENT_SN", "SN-TEST");
            Environment.SetEnvironmentVariable("ATPCLIENT_ID", "CID-TEST");
        }

        public void Run(String period)
        {
            if (period == m_Period)
            {
                return;
            }

            Dispose();
            ManualResetEvent started = new ManualResetEvent(false);
            m_Process = new Process();
            m_Process.StartInfo = new ProcessStartInfo("mono", String.Format("ATRemoting.exe {0} {1}", Utility.GetTestServerURL(), period));
            m_Process.StartInfo.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            m_Process.StartInfo.UseShellExecute = false;
            m_Process.StartInfo.RedirectStandardOutput = true;
            m_Process.OutputDataReceived += delegate { started.Set(); };
            m_Process.Start();
            m_Process.BeginOutputReadLine();
            Assert.True(started.WaitOne(30000));
            m_Period = period;
        }

        public void Dispose()
        {
            if (null != m_Process)
            {
                m_Process.Kill();
                m_Process.WaitForExit();
            }
        }
    }

    public class ATObjectTests : IClassFixture<ATServer>, IDisposable
    {
        private ATServer m_Server;

        public ATObjectTests(ATServer server)
        {
            m_Server = server;
            m_Server.Run(ATServer.Year);
            ATObject.Initialize();
        }

        public void Dispose()
        {
            ATObject.ATObj.StopATSv(new VerifyByPWQRArgs());
        }

        private static ATObject Activate()
        {
            Assert.True(ATObject.ATObj.ActiveATSv(new ActiveATSvArgs { PW = "secret" }));
            return ATObject.ATObj;
        }

        [Fact]
        public void InitializeReadsHardwareState()
        {
            Assert.Equal("CID-TEST", ATObject.ATObj.ClientID);
            Assert.Equal("SN-TEST", ATObject.ATObj.SN);
            Assert.Equal(ATSvStateEnum.Unactived, ATObject.ATObj.ATState);

            Activate();
            ATObject.Initialize();
            Assert.Equal(ATSvStateEnum.Actived, ATObject.ATObj.ATState);
            Assert.InRange(ATObject.ATObj.ATServerExpTime, DateTime.Now.AddDays(364), DateTime.Now.AddDays(366));
            Assert.Equal(86400, ATObject.ATObj.dTimer);
        }

        [Fact]
        public void ActiveATSv()
        {
            Assert.Equal(ATSvStateEnum.Actived, Activate().ATState);
        }

        [Fact]
        public void StopATSvAndStopWhenNotActive()
        {
            ATObject at = Activate();
            Assert.True(at.StopATSv(new VerifyByPWQRArgs()));
            Assert.Equal(ATSvStateEnum.Unactived, at.ATState);
            Assert.True(at.StopATSv(new VerifyByPWQRArgs()));
        }

        [Fact]
        public void SuspendSvThenResume()
        {
            ATObject at = Activate();
            Assert.True(at.SuspendSv(new SuspendSvArgs { Operate = SuspendOperateEnum.Suspend }));
            Assert.Equal(ATSvStateEnum.Suspend, at.ATState);
            Assert.Equal(-1, at.dTimer);
            Assert.True(at.SuspendSv(new SuspendSvArgs { Operate = SuspendOperateEnum.Resume }));
            Assert.Equal(ATSvStateEnum.Actived, at.ATState);
        }

        [Fact]
        public void ChangePW()
        {
            Assert.True(Activate().ChangePW(new ChangePWArgs { newPW = "new" }));
        }

        [Fact]
        public void ChangeAUThenReadAuthority()
        {
            Assert.True(ATObject.ATObj.ChangeAU(new UserAuthorityArgs()));
            Assert.NotNull(ATObject.ATObj.ReadAuthority(new VerifyByPWQRArgs()));
        }

        [Fact]
        public void RenewalsATSv()
        {
            ATObject at = Activate();
            DateTime preExpTime = at.ATServerExpTime;
            Assert.True(at.RenewalsATSv(new RenewalsATSvArgs()));
            Assert.Equal(preExpTime.AddSeconds(Int32.Parse(ATServer.Year)), at.ATServerExpTime);
        }

        [Fact]
        public void VerifySerial()
        {
            Assert.True(ATObject.ATObj.VerifySerial("SN-TEST"));
            Assert.False(ATObject.ATObj.VerifySerial("SN-OTHER"));
            Assert.Throws<Exception>(() => ATObject.ATObj.VerifySerial(""));
        }

        [Fact]
        public void ReadSMBIOS()
        {
            ATObject at = Activate();
            HWStateInfo info = at.ReadSMBIOS();
            Assert.Equal("CID-TEST", info.ClientID);
            Assert.Equal("SN-TEST", info.SN);
            Assert.Equal(at.ATServerExpTime, info.ExpTime);
        }

        [Fact]
        public void ATStateChangedWhenExpiryPasses()
        {
            m_Server.Run("2");
            ATObject.Initialize();
            ManualResetEvent changed = new ManualResetEvent(false);
            String seen = null;
            ATObject.ATObj.ATStateChanged += delegate(ATSvStateEnum oldState, ATSvStateEnum newState)
            {
                seen = oldState + ">" + newState;
                changed.Set();
            };

            Activate();
            Assert.True(changed.WaitOne(10000));
            Assert.Equal("Actived>Overdue", seen);
        }

        [Fact]
        public void RefusedCallsThrowServerMessage()
        {
            Exception ex = Assert.Throws<Exception>(() => ATObject.ATObj.ActiveATSv(new ActiveATSvArgs { PW = "" }));
            Assert.Equal("密码不能为空！", ex.Message);
            ex = Assert.Throws<Exception>(() => ATObject.ATObj.RenewalsATSv(new RenewalsATSvArgs()));
            Assert.Equal("本机尚未激活超级保镖服务！", ex.Message);
        }
    }
}
