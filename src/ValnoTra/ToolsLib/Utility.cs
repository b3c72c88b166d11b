using System;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TALTANOR.iAT.ToolsLib
{
    public class Utility
    {
        public static DateTime FormUnixTime(Double seconds)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds).ToLocalTime();
        }

        public static String ToMD5(String text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLower();
            }
        }

        // AT服务器地址，取自运行程序配置文件的appSettings（直接读文件：Mono下创建Web服务代理后ConfigurationManager.AppSettings可能不再读它）
        public static String GetTestServerURL()
        {
            return ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings["TestServerURL"].Value;
        }
    }

    public class LocalATState
    {
        // 记录刚读取的机器AT硬件状态
        public static void WriteATState(Int32 state)
        {
            String dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TALTANOR");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "ATState"), state.ToString());
        }
    }
}
