// Stand-in for the carrier's web service, which can't be had here: a small HttpListener server on
// localhost that speaks the protocol the plug-in uses (../../../shared/protocol.md), with its own
// ways and label templates, and the orders it accepts kept in memory.
//
//   CarrierServer.exe <port> <id:key>...      the accounts that it knows
//
// - GET  /labelTypes?r=...  {"ReturnValue": 1, "RecList": [{"iID", "cName"}]}: the label templates.
// - POST /doApp             JSON, signed: "icID", "TimeStamp" (Unix seconds) and "MD5", the lowercase
//   hex MD5 of the UTF-8 text icID + TimeStamp + key. By "RequestName":
//   "RecList"   "cqNum" an order or tracking number: {"ReturnValue": found, "RecList": [{"cNo", "cRNo"}]}
//   "AddOrders" "RecList" [records]: each record is checked (receiver, city, post code, country, a way
//               it serves, a goods line with an English name, price > 0 and quantity > 0, an order
//               number not taken yet) and kept with a new tracking number:
//               {"ReturnValue": accepted, "RecList": [{"NUM", "cNo"} or {"NUM", "cMess"}]}
//   "GetWays"   {"ReturnValue": count, "RecList": [{"cCode", "cName"}]}
// - POST /getLabel          JSON, signed, "RequestName" "sGetLabel", "cModelName" a template's name and
//   "aNo" [order or tracking numbers]: a PDF (Content-Type application/pdf), a page per number.
// ReturnValue: > 0 done, 0 nothing found, -1 account or signature refused, -2 request not understood;
// error answers also carry "cMess".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CarrierServer
{
    public class Server
    {
        static readonly string[][] Ways = { new[] { "EUB", "e邮宝" }, new[] { "EMS", "国际EMS" }, new[] { "AIR", "航空小包" } };
        static readonly string[] Templates = { "标准面单", "十乘十面单" };

        readonly HttpListener _listener = new HttpListener();
        readonly Dictionary<string, string> _accounts;
        readonly List<JObject> _orders = new List<JObject>();
        int _lastNumber;

        public Server(int port, IEnumerable<string> accounts)
        {
            _accounts = accounts.Select(a => a.Split(':')).ToDictionary(a => a[0], a => a[1]);
            _listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
        }

        static void Main(string[] args)
        {
            new Server(int.Parse(args[0]), args.Skip(1)).Start();
            Console.WriteLine("Listening on http://localhost:{0}/", args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Listens on a background thread, answering one request at a time.
        /// </summary>
        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = _listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    using (context.Response)
                    {
                        Answer(context);
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            JObject answer;
            byte[] pdf = null;
            try
            {
                if (path == "/labelTypes")
                {
                    answer = new JObject { { "ReturnValue", 1 }, { "RecList", new JArray(Templates.Select((t, i) => new JObject { { "iID", i + 1 }, { "cName", t } })) } };
                }
                else
                {
                    JObject request = JObject.Parse(new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd());
                    if (!Signed(request)) answer = Error(-1, "授权账号或签名不正确");
                    else if (path == "/doApp") answer = DoApp(request);
                    else if (path == "/getLabel") answer = GetLabel(request, out pdf);
                    else answer = Error(-2, "未知的地址");
                }
            }
            catch (Exception ex)
            {
                answer = Error(-2, ex.Message);
            }
            byte[] body = pdf ?? Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
            context.Response.ContentType = pdf != null ? "application/pdf" : "application/json; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }

        static JObject Error(int returnValue, string message)
        {
            return new JObject { { "ReturnValue", returnValue }, { "cMess", message } };
        }

        bool Signed(JObject request)
        {
            string id = (string)request["icID"], key;
            if (id == null || !_accounts.TryGetValue(id, out key)) return false;
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(id + (string)request["TimeStamp"] + key));
                return (string)request["MD5"] == string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }

        JObject DoApp(JObject request)
        {
            switch ((string)request["RequestName"])
            {
                case "RecList":
                    JObject[] found = _orders.Where(o => Numbered(o, (string)request["cqNum"])).ToArray();
                    if (found.Length == 0) return Error(0, "单号不存在");
                    return new JObject { { "ReturnValue", found.Length }, { "RecList", new JArray(found.Select(o => new JObject { { "cNo", o["cNo"] }, { "cRNo", o["NUM"] } })) } };
                case "AddOrders":
                    JArray answers = new JArray();
                    foreach (JObject record in (JArray)request["RecList"])
                    {
                        string error = Check(record);
                        if (error == null)
                        {
                            record["cNo"] = string.Format("LX{0:D9}CN", ++_lastNumber);
                            _orders.Add(record);
                        }
                        answers.Add(new JObject { { "NUM", record["NUM"] }, { error == null ? "cNo" : "cMess", error ?? record["cNo"] } });
                    }
                    return new JObject { { "ReturnValue", answers.Count(a => a["cNo"] != null) }, { "RecList", answers } };
                case "GetWays":
                    return new JObject { { "ReturnValue", Ways.Length }, { "RecList", new JArray(Ways.Select(w => new JObject { { "cCode", w[0] }, { "cName", w[1] } })) } };
                default:
                    return Error(-2, "未知的请求");
            }
        }

        static bool Numbered(JObject order, string number)
        {
            return (string)order["NUM"] == number || (string)order["cNo"] == number;
        }

        /// <summary>
        /// Why the record can't be accepted, or null.
        /// </summary>
        string Check(JObject record)
        {
            string[][] required = { new[] { "Receiver", "收件人" }, new[] { "RCity", "城市" }, new[] { "RPostCode", "邮编" }, new[] { "Country", "国家" } };
            foreach (string[] field in required)
            {
                if (string.IsNullOrWhiteSpace((string)record[field[0]])) return field[1] + "不能为空";
            }
            if (!Ways.Any(w => w[0] == (string)record["EMSKIND"])) return "不支持的渠道：" + record["EMSKIND"];
            JArray goods = record["Goods"] as JArray;
            if (goods == null || !goods.Any(g => !string.IsNullOrWhiteSpace((string)g["EnName"]) && (double)g["Price"] > 0 && (int)g["Quantity"] > 0))
            {
                return "缺少有效的申报物品";
            }
            if (_orders.Any(o => Numbered(o, (string)record["NUM"]))) return "订单号已提交：" + record["NUM"];
            return null;
        }

        JObject GetLabel(JObject request, out byte[] pdf)
        {
            pdf = null;
            string template = (string)request["cModelName"];
            if ((string)request["RequestName"] != "sGetLabel" || !Templates.Contains(template)) return Error(-2, "未知的面单模板");
            JObject[] orders = request["aNo"].Select(n => _orders.FirstOrDefault(o => Numbered(o, (string)n))).ToArray();
            if (orders.Length == 0 || orders.Contains(null)) return Error(0, "单号不存在");
            pdf = Pdf(orders.Select(o => new[] { "Tracking No: " + o["cNo"], "Order No: " + o["NUM"], "Receiver: " + o["Receiver"], "Country: " + o["Country"], "Template: " + template }));
            return null;
        }

        /// <summary>
        /// A plain PDF, a page of text lines each: ASCII lines in Helvetica, the others in the
        /// viewer's own Chinese font (STSong-Light, not embedded).
        /// </summary>
        static byte[] Pdf(IEnumerable<string[]> pages)
        {
            List<string> objects = new List<string> {
                "<< /Type /Catalog /Pages 2 0 R >>", null,
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
                "<< /Type /Font /Subtype /Type0 /BaseFont /STSong-Light /Encoding /UniGB-UCS2-H /DescendantFonts [5 0 R] >>",
                "<< /Type /Font /Subtype /CIDFontType0 /BaseFont /STSong-Light /CIDSystemInfo << /Registry (Adobe) /Ordering (GB1) /Supplement 2 >> /FontDescriptor 6 0 R >>",
                "<< /Type /FontDescriptor /FontName /STSong-Light /Flags 6 /FontBBox [0 -200 1000 900] /ItalicAngle 0 /Ascent 880 /Descent -120 /CapHeight 700 /StemV 80 >>" };
            List<string> kids = new List<string>();
            foreach (string[] lines in pages)
            {
                StringBuilder text = new StringBuilder("BT 16 TL 40 780 Td");
                foreach (string line in lines)
                {
                    text.Append(line.All(c => c < 128)
                        ? " /F1 12 Tf (" + line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") Tj T*"
                        : " /F2 12 Tf <" + BitConverter.ToString(Encoding.BigEndianUnicode.GetBytes(line)).Replace("-", "") + "> Tj T*");
                }
                text.Append(" ET");
                objects.Add(string.Format("<< /Length {0} >>\nstream\n{1}\nendstream", text.Length, text));
                objects.Add(string.Format("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R /F2 4 0 R >> >> /Contents {0} 0 R >>", objects.Count));
                kids.Add(objects.Count + " 0 R");
            }
            objects[1] = string.Format("<< /Type /Pages /Kids [{0}] /Count {1} >>", string.Join(" ", kids), kids.Count);
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            StringBuilder xref = new StringBuilder(string.Format("xref\n0 {0}\n0000000000 65535 f \n", objects.Count + 1));
            for (int i = 0; i < objects.Count; i++)
            {
                xref.AppendFormat("{0:D10} 00000 n \n", pdf.Length);
                pdf.AppendFormat("{0} 0 obj\n{1}\nendobj\n", i + 1, objects[i]);
            }
            pdf.AppendFormat("{0}trailer\n<< /Size {1} /Root 1 0 R >>\nstartxref\n{2}\n%%EOF\n", xref, objects.Count + 1, pdf.Length);
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }
    }
}
