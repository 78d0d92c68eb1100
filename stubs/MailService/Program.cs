// Stand-in for the SOAP mail web service, which can't be had here: listens on
// http://localhost:8085/, takes MailSend(from, to, cc, bcc, subject, body) and writes each mail
// as one file in the outbox folder (the first argument, default stubs/MailService/outbox).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace MailService
{
    static class Program
    {
        static void Main(string[] args)
        {
            string outbox = Path.GetFullPath(args.Length > 0 ? args[0] : "stubs/MailService/outbox");
            Directory.CreateDirectory(outbox);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:8085/");
            listener.Start();
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                XDocument request = XDocument.Load(context.Request.InputStream);
                string[] fields = request.Descendants(XName.Get("MailSend", "http://tempuri.org/")).Single().Elements().Select(e => e.Value).ToArray();
                string name = DateTime.Now.ToString("yyyyMMddHHmmssfff") + "-" + Guid.NewGuid().ToString("N") + ".txt";
                File.WriteAllText(Path.Combine(outbox, name), "From: " + fields[0] + "\nTo: " + fields[1] + "\nCc: " + fields[2] + "\nBcc: " + fields[3] + "\nSubject: " + fields[4] + "\n\n" + fields[5]);
                byte[] response = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                    + "<MailSendResponse xmlns=\"http://tempuri.org/\"><MailSendResult>" + name + "</MailSendResult></MailSendResponse></soap:Body></soap:Envelope>");
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(response, 0, response.Length);
                context.Response.Close();
            }
        }
    }
}
