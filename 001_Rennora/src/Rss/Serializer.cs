/*
 * Converts objects to and from XML text with XmlSerializer, and reads or writes whole files as
 * strings. The static PrettyPrint flag is shared process-wide and changes the layout of every
 * later ToXml call.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Rennora.Rss {
	public class Serializer {
		#region Properties
		const string TargetNamespace = @"http://www.w3.org/2001/XMLSchema";
		
		/// <summary>
		/// Declares the xs and xsi prefixes so the output uses them instead of prefixes the
		/// serializer generates.
		/// </summary>
		private static XmlSerializerNamespaces GetNamespaces() {
			const string XSUriString = @"http://www.w3.org/2001/XMLSchema";
			const string XSIUriString = @"http://www.w3.org/2001/XMLSchema-instance";
			XmlSerializerNamespaces xsn = new XmlSerializerNamespaces();
			xsn.Add(@"xs", XSUriString);
			xsn.Add(@"xsi", XSIUriString);
			return xsn;
		}

		private static bool prettyPrint;
		public static bool PrettyPrint {
			get { return prettyPrint; }
			set { prettyPrint = value; }
		}
		#endregion
		#region Methods
		public static string ToXml(object Obj, Type ObjType) {
			XmlSerializer xs = new XmlSerializer(ObjType, TargetNamespace);
			MemoryStream ms;
			using (ms = new MemoryStream()) {
				XmlTextWriter xw = new XmlTextWriter(ms, Encoding.UTF8);
				try {
					if (PrettyPrint) {
						xw.Formatting = Formatting.Indented;
						xw.Indentation = 1;
						xw.IndentChar = Convert.ToChar(9);
					}
					xw.Namespaces = true;
					xs.Serialize(xw, Obj, GetNamespaces());
				}
				finally {
					xw.Close();
				}
			}
			// GetBuffer returns the whole internal array, which can run past the written bytes
			// with zero fill, and the UTF-8 writer may begin with a preamble. The two trims keep
			// only the span from the first code-60 character through the last code-62 character.
			string s = Encoding.UTF8.GetString(ms.GetBuffer());
			s = s.Substring(s.IndexOf(Convert.ToChar(60)));
			s = s.Substring(0, s.LastIndexOf(Convert.ToChar(62)) + 1);
			return s;
		}
		public static object FromXml(string Xml, Type ObjType) {
			object o;
			XmlSerializer xs = new XmlSerializer(ObjType);
			using (StringReader sr = new StringReader(Xml)) {
				XmlTextReader xr = new XmlTextReader(sr);
				// A null resolver stops the reader from fetching external resources the document
				// refers to.
				xr.XmlResolver = null;
				try {
					o = xs.Deserialize(xr);
				}
				finally {
					xr.Close();
				}
			}
			return o;
		}
		public static string StringFromFile(string FilePath) {
			string s = null; // return variable
			// StreamReader detects the encoding from a byte order mark and otherwise reads UTF-8.
			using (StreamReader sr = new StreamReader(FilePath)) {
				s = sr.ReadToEnd();
			}
			return s;
		}
		public static bool StringToFile(string FilePath, string Str) {
			bool Success = false;
			// Append is false, so an existing file is replaced; the text is written as UTF-8.
			using (StreamWriter sw = new StreamWriter(FilePath, false, Encoding.UTF8)) {
				sw.Write(Str);
				Success = true;
			}
			return Success;
		}
		#endregion
	}
}
