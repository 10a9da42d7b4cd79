// Stand-in for the license web service (WebService.asmx), which can't be had here.
// It listens on localhost (port from the command line, 8731 by default), answers the
// ActivateTrialLicense SOAP 1.1 call that ServiceSoapClient sends, prints each request,
// and always refuses: result false, an empty license and the reason in lastError.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace BrimeRo.License.Stubs
{
    static class Program
    {
        static readonly XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace service = "http://tempuri.org/";

        static void Main(string[] args)
        {
            string port = args.Length > 0 ? args[0] : "8731";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            Console.WriteLine("License server stand-in listening on http://localhost:" + port + "/WebService.asmx");

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                XElement call = XDocument.Load(context.Request.InputStream).Descendants(soap + "Body").Elements().FirstOrDefault();
                if (call == null || call.Name != service + "ActivateTrialLicense")
                {
                    context.Response.StatusCode = 400;
                    context.Response.Close();
                    continue;
                }

                Console.WriteLine("ActivateTrialLicense appInfo=" + (string)call.Element(service + "appInfo"));
                XDocument answer = new XDocument(new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", soap),
                    new XElement(soap + "Body", new XElement(service + "ActivateTrialLicenseResponse",
                        new XElement(service + "ActivateTrialLicenseResult", false),
                        new XElement(service + "license", string.Empty),
                        new XElement(service + "lastError", "The activation was refused by the license server stand-in.")))));
                byte[] body = Encoding.UTF8.GetBytes(answer.ToString(SaveOptions.DisableFormatting));
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
