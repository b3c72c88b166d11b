// Stand-in for the AT server (a server that commands the enrolled machines, which can't be had here).
// `mono ATRemoting.exe URL [PERIOD]` answers the SOAP calls of ATRemotingAPI on the loopback URL it is
// given, for one client, and prints one line for each call. PERIOD: the seconds that an activation or a
// renewal adds to the expiry (default one year).
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using TALTANOR.iAT.ToolsLib;

namespace TALTANOR.iAT.ATRemoting
{
    class Program
    {
        const String Ns = "http://tempuri.org/";
        const String SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";

        static Int32 m_Period = 365 * 86400;
        static String m_ClientID;
        static Int32 m_ExpTime;
        static Int32 m_DTimer;
        static String m_PWDigest;
        static ATOpTypeEnum m_Op = ATOpTypeEnum.Erro;
        static SuspendOperateEnum m_Operate;
        static UserAuthorityArgs m_Authority;
        static Dictionary<String, XmlSerializer> m_Serializers = new Dictionary<String, XmlSerializer>();

        static void Main(String[] args)
        {
            if (args.Length > 1)
            {
                m_Period = Int32.Parse(args[1]);
            }

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("AT服务器已启动：{0}", args[0]);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                XmlDocument request = new XmlDocument();
                request.Load(context.Request.InputStream);
                XmlElement call = (XmlElement)request.GetElementsByTagName("Body", SoapNs)[0].FirstChild;
                Object result = Answer(call.LocalName, (XmlElement)call.FirstChild);

                StringBuilder body = new StringBuilder();
                using (XmlWriter writer = XmlWriter.Create(body, new XmlWriterSettings { OmitXmlDeclaration = true }))
                {
                    writer.WriteStartElement("soap", "Envelope", SoapNs);
                    writer.WriteStartElement("soap", "Body", SoapNs);
                    writer.WriteStartElement(call.LocalName + "Response", Ns);
                    if (null != result)
                    {
                        Serializer(result.GetType(), call.LocalName + "Result").Serialize(writer, result);
                    }
                }

                Byte[] bytes = Encoding.UTF8.GetBytes(body.ToString());
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        // XmlSerializer made with an XmlRootAttribute is not cached by the framework: keep one per type and root
        static XmlSerializer Serializer(Type type, String root)
        {
            String key = type.FullName + " " + root;
            XmlSerializer serializer;
            if (!m_Serializers.TryGetValue(key, out serializer))
            {
                serializer = new XmlSerializer(type, new XmlRootAttribute(root) { Namespace = Ns });
                m_Serializers[key] = serializer;
            }
            return serializer;
        }

        static T Read<T>(XmlElement arg)
        {
            return (T)Serializer(typeof(T), arg.LocalName).Deserialize(new XmlNodeReader(arg));
        }

        static AtPackage Pack(ATOpTypeEnum type, String msg)
        {
            AtPackage pack = new AtPackage();
            pack.ATOpType = type;
            pack.ClientID = m_ClientID;
            pack.ATMsg = (ATOpTypeEnum.PostMsg == type ? Encoding.ASCII.GetBytes(msg) : null);
            pack.Message = (ATOpTypeEnum.PostMsg == type ? null : msg);
            return pack;
        }

        // 开始一项操作：记下进行中的操作，Rendezvous据此下发设置
        static AtPackage Start(AtPackage answer)
        {
            m_Op = answer.ATOpType;
            return answer;
        }

        // 需要已激活客户端的操作
        static AtPackage Begin(ATOpTypeEnum type)
        {
            return Start(null == m_ClientID ? Pack(ATOpTypeEnum.Erro, "本机尚未激活超级保镖服务！") : Pack(type, null));
        }

        static Object Answer(String call, XmlElement arg)
        {
            Object result = null;
            String detail = "";

            switch (call)
            {
                case "StartActiveATSv":
                    result = Start(String.IsNullOrEmpty(Read<ActiveATSvArgs>(arg).PW) ? Pack(ATOpTypeEnum.Erro, "密码不能为空！") : Pack(ATOpTypeEnum.BeginEnroll, null));
                    break;

                case "StopATSv":
                    result = Begin(ATOpTypeEnum.BeginDeEnroll);
                    break;

                case "SuspendSv":
                    m_Operate = Read<SuspendSvArgs>(arg).Operate;
                    detail = m_Operate.ToString();
                    result = Begin(ATOpTypeEnum.BeginChangeDTimer);
                    break;

                case "ChangePW":
                    result = Begin(ATOpTypeEnum.BeginChangePW);
                    break;

                case "StartRenewalsATSv":
                    result = Begin(ATOpTypeEnum.BeginRenewalsATSv);
                    break;

                case "ChangeAU":
                    m_Authority = Read<UserAuthorityArgs>(arg);
                    result = true;
                    break;

                case "ReadAuthority":
                    result = m_Authority;
                    break;

                case "Postman":
                    AtPackage pack = Read<AtPackage>(arg);
                    detail = pack.ATOpType + " " + pack.Message;
                    result = Postman(pack);
                    break;
            }

            AtPackage answer = result as AtPackage;
            Console.WriteLine("{0} {1} -> {2}", call, detail, null == answer ? result : answer.ATOpType + " " + answer.Message);
            return result;
        }

        static AtPackage Postman(AtPackage pack)
        {
            Int32 now = (Int32)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;

            switch (pack.ATOpType)
            {
                case ATOpTypeEnum.BeginEnroll:
                    m_ClientID = Encoding.ASCII.GetString(pack.ATMsg).Substring("ENROLL ".Length);
                    return Pack(ATOpTypeEnum.PostMsg, "ENROLLED");

                case ATOpTypeEnum.Rendezvous:
                    if (ATOpTypeEnum.BeginEnroll == m_Op)
                    {
                        m_ExpTime = now + m_Period;
                        m_DTimer = 86400;
                    }
                    else if (ATOpTypeEnum.BeginRenewalsATSv == m_Op)
                    {
                        m_ExpTime = Math.Max(m_ExpTime, now) + m_Period;
                    }
                    else if (ATOpTypeEnum.BeginChangeDTimer == m_Op)
                    {
                        m_DTimer = (SuspendOperateEnum.Suspend == m_Operate ? -1 : 86400);
                    }
                    return Pack(ATOpTypeEnum.PostMsg, String.Format("SET {0} {1}", m_ExpTime, m_DTimer));

                case ATOpTypeEnum.BeginDeEnroll:
                    return Pack(ATOpTypeEnum.PostMsg, "DEENROLLED");

                case ATOpTypeEnum.EndDeEnroll:
                    m_ClientID = null;
                    break;

                case ATOpTypeEnum.EndEnroll:
                case ATOpTypeEnum.EndChangePW:
                    m_PWDigest = pack.Message;
                    break;
            }

            return Pack(pack.ATOpType, "OK");
        }
    }
}
