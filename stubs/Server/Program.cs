// Stand-in for the client's server, which can't be had here: answers the docs.asmx web service
// (OpenDocument), DownloadModule.aspx and crystalxi.msi from one data folder.
// Usage: Server.exe <prefix, e.g. http://localhost:8088/> <data folder>
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace Stubs.Server
{
	class Program
	{
		const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
		const string Ns = "http://tempuri.org/";
		static string _dataFolder;
		static DataSet _data = new DataSet();

		static void Main(string[] args)
		{
			_dataFolder = args[1];
			_data.ReadXml(Path.Combine(_dataFolder, "data.xml"));
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(args[0]);
			listener.Start();
			Console.WriteLine("Listening on {0}", args[0]);
			while (true)
			{
				HttpListenerContext c = listener.GetContext();
				try
				{
					Answer(c.Request, c.Response);
					c.Response.Close();
				}
				catch (Exception ex)
				{
					// also when the client went away mid-answer (a cancelled download): drop the connection
					Console.WriteLine(ex);
					c.Response.Abort();
				}
			}
		}

		static void Answer(HttpListenerRequest request, HttpListenerResponse response)
		{
			string path = request.Url.AbsolutePath;
			if (path.EndsWith("/docs.asmx", StringComparison.OrdinalIgnoreCase))
			{
				XmlDocument soap = new XmlDocument();
				soap.Load(request.InputStream);
				string documentName = Value(soap, "documentName");
				Console.WriteLine("{0} {1} token={2}", path, documentName, Value(soap, "token"));
				WriteSoap(response, documentName, OpenDocument(soap, documentName));
				return;
			}
			Console.WriteLine("{0}{1}", path, request.Url.Query);
			DataRow module = null;
			if (path.EndsWith("/DownloadModule.aspx", StringComparison.OrdinalIgnoreCase))
				module = FindModule("ModuleName", request.QueryString["ModuleName"]);
			else if (path.EndsWith("/crystalxi.msi", StringComparison.OrdinalIgnoreCase))
				module = FindModule("FileName", "CrystalXI.msi");
			if (module == null)
			{
				response.StatusCode = 404;
				return;
			}
			byte[] bytes = ModuleBytes(module);
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
		}

		static DataSet OpenDocument(XmlDocument soap, string documentName)
		{
			DataSet ds = new DataSet();
			DataTable t = ds.Tables.Add("Table");
			switch (documentName)
			{
				case "ModuleInstallList":
					AddColumns(t, "ModuleName", typeof(string), "FileName", typeof(string), "FileVersion", typeof(string), "FileSize", typeof(int), "Description", typeof(string));
					foreach (DataRow m in _data.Tables["Module"].Rows)
						t.Rows.Add(m["ModuleName"], m["FileName"], m["FileVersion"], ModuleBytes(m).Length, m["Description"]);
					break;
				case "GetModuleFile":
					AddColumns(t, "FileData", typeof(byte[]));
					t.Rows.Add(ModuleBytes(FindModule("ModuleName", Parameter(soap, "@ModuleName"))));
					break;
				case "EntityList":
					AddColumns(t, "EntityID", typeof(int), "EntityName", typeof(string));
					foreach (DataRow e in _data.Tables["Entity"].Rows)
						t.Rows.Add(e["EntityID"], e["EntityName"]);
					break;
				case "LoginUnder":
					AddColumns(t, "Token", typeof(string));
					string token = Guid.NewGuid().ToString("N");
					Console.WriteLine("LoginUnder EntityID={0}: token {1}", Parameter(soap, "@EntityID"), token);
					t.Rows.Add(token);
					break;
				default:
					return null;
			}
			ds.AcceptChanges();
			return ds;
		}

		static void WriteSoap(HttpListenerResponse response, string documentName, DataSet ds)
		{
			response.ContentType = "text/xml; charset=utf-8";
			if (ds == null)
				response.StatusCode = 500;
			XmlWriter w = XmlWriter.Create(response.OutputStream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) });
			w.WriteStartElement("soap", "Envelope", SoapNs);
			w.WriteStartElement("soap", "Body", SoapNs);
			if (ds == null)
			{
				w.WriteStartElement("soap", "Fault", SoapNs);
				w.WriteElementString("faultcode", "soap:Server");
				w.WriteElementString("faultstring", "Unknown document: " + documentName);
				w.WriteEndElement();
			}
			else
			{
				w.WriteStartElement("OpenDocumentResponse", Ns);
				w.WriteStartElement("OpenDocumentResult", Ns);
				ds.WriteXmlSchema(w);
				ds.WriteXml(w, XmlWriteMode.DiffGram);
				w.WriteEndElement();
				w.WriteEndElement();
			}
			w.WriteEndElement();
			w.WriteEndElement();
			w.Close();
		}

		static void AddColumns(DataTable t, params object[] namesAndTypes)
		{
			for (int i = 0; i < namesAndTypes.Length; i += 2)
				t.Columns.Add((string)namesAndTypes[i], (Type)namesAndTypes[i + 1]);
		}

		static string Value(XmlDocument soap, string name)
		{
			XmlNodeList nodes = soap.GetElementsByTagName(name, Ns);
			return nodes.Count == 0 ? null : nodes[0].InnerText;
		}

		// parameterNames holds <string> items and parameterValues <anyType> items, in the same order
		static string Parameter(XmlDocument soap, string name)
		{
			XmlNodeList names = soap.GetElementsByTagName("string", Ns);
			for (int i = 0; i < names.Count; i++)
				if (names[i].InnerText == name)
					return soap.GetElementsByTagName("anyType", Ns)[i].InnerText;
			return null;
		}

		static DataRow FindModule(string column, string value)
		{
			foreach (DataRow m in _data.Tables["Module"].Rows)
				if ((string)m[column] == value)
					return m;
			return null;
		}

		static byte[] ModuleBytes(DataRow module)
		{
			return File.ReadAllBytes(Path.Combine(_dataFolder, (string)module["FileName"]));
		}
	}
}
