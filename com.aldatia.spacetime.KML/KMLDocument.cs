using System;
using System.Text;
using System.Xml.Serialization;
using System.Xml;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using System.Collections.Generic;

namespace com.aldatia.spacetime.KML
{
	#region KML Document class

	/// <summary>
	/// Represents a KML document that can be read and written to/from files and streams.
	/// Any Feature-derived object can be added (Document, Placemark, Folder, GroundOverlay, ScreenOverlay, NetworkLink, etc).
	/// </summary>
	[Serializable, XmlType(TypeName = "KmlType"), XmlRoot(ElementName = "kml")]
	public class KMLDocument
	{
		/// <summary>
		/// Controls refreshing of KML by a NetworkLink referring to this document.  If append isn't set, then this should be the only element in the KML document.
		/// </summary>
		/// <remarks><p>To load this into a NetworkLink, set the Link-object's Url to:</p>
		/// <para>http://your-web-server-path/this-file-name.kml</para></remarks>
		private NetworkLinkControl nlcField;

		/// <summary>
		/// The single top-level feature. If null, the root element is written without a feature
		/// child.
		/// </summary>
		private Feature featureField;

		/// <summary>
		/// Creates a new KML document (KML1).
		/// </summary>
		public KMLDocument()
		{
		}

		/// <summary>
		/// Creates a new KML name-spaced document (KML2.1, KML2.2). Feature here refers to a KML Feature (i.e., a Document, Placemark, Folder, GroundOverlay, ScreenOverlay, NetworkLink, etc).
		/// </summary>
		public KMLDocument(Feature f)
		{
			featureField = f;
		}

		/// <summary>
		/// Returns the version string formatted for KML namespaces.
		/// </summary>
		public static string Version
		{
			// Static and therefore shared by every document. Each Read stores the version found in
			// the namespace it parsed, and every later write uses it.
			get { return versionField; }
			set { versionField = value; }
		}

		/// <summary>
		/// The document name when reading in without a file name
		/// </summary>
		public static string Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>
		/// An serializer that handles unknown elements/attributes
		/// </summary>
		private static XmlSerializer NewSerializer
		{
			// Builds a fresh serializer on each access. If construction fails, the error is logged
			// and null is returned, so ReadFinal then fails with a NullReferenceException.
			get
			{
				try
				{
					XmlSerializer ser = new XmlSerializer(typeof(KMLDocument));

					ser.UnknownElement += new XmlElementEventHandler(HandleUnknownElement);
					ser.UnknownAttribute += new XmlAttributeEventHandler(HandleUnknownAttribute);
					return ser;
				}
				catch (Exception x)
				{
					Console.WriteLine(x.Message);
					return null;
				}
			}
		}

		/// <summary>
		/// Unknown attributes and elements are only logged to the console. Deserialization skips
		/// them and carries on.
		/// </summary>
		static void HandleUnknownAttribute(object sender, XmlAttributeEventArgs e)
		{
			System.Console.WriteLine(e.Attr.Name);
			System.Console.WriteLine(e.Attr.OuterXml);
			System.Console.WriteLine(e.Attr.InnerXml);
		}

		static void HandleUnknownElement(object sender, XmlElementEventArgs e)
		{
			Console.WriteLine("Element Name: " + e.Element.Name);
			Console.WriteLine("Outer XML: " + e.Element.OuterXml);
			Console.WriteLine("Expected Elements: " + e.ExpectedElements);
			Console.WriteLine("Class: " + e.ObjectBeingDeserialized.GetType().ToString());
			Console.WriteLine();
		}

		/// <summary>
		/// The top-level feature of this document, like a Placemark, Document or Folder.
		/// </summary>
		[XmlElement(ElementName = "PhotoOverlay", Type = typeof(PhotoOverlay))]
		[XmlElement(ElementName = "GroundOverlay", Type = typeof(GroundOverlay))]
		[XmlElement(ElementName = "Folder", Type = typeof(Folder))]
		[XmlElement(ElementName = "Placemark", Type = typeof(Placemark))]
		[XmlElement(ElementName = "NetworkLink", Type = typeof(NetworkLink))]
		[XmlElement(ElementName = "Document", Type = typeof(Document))]
		[XmlElement(ElementName = "ScreenOverlay", Type = typeof(ScreenOverlay))]
		public Feature Feature
		{
			get { return featureField; }
			set { featureField = value; }
		}

		/// <summary>
		/// Controls the behaviour of this document when it is fetched by a NetworkLink.
		/// </summary>
		[XmlElement(ElementName = "NetworkLinkControl", Type = typeof(NetworkLinkControl))]
		public NetworkLinkControl NetworkLinkControl
		{
			get { return nlcField; }
			set { nlcField = value; }
		}

		/// <summary>
		/// Attempts to write the full KML to the specified path.
		/// </summary>
		/// <param name="path"></param>
		public void WriteToFile(string path)
		{
			// Any failure inside Write is swallowed, so the caller gets no error and the file may
			// be left empty.
			using (StreamWriter stw = new StreamWriter(path))
			{
				try
				{
					this.Write(stw);
				}
				catch { }
				finally
				{
					stw.Close();
				}
			}
		}

		/// <summary>
		/// Writes the full KML to a stream.
		/// </summary>
		/// <param name="kmlStream"></param>
		public void Write(Stream kmlStream)
		{
			// GetBytes never emits a byte order mark, so the stream receives only the encoded
			// text.
			string kmldoc = this.WriteToString();
			UTF8Encoding encoding = new UTF8Encoding();
			byte[] fbytes = encoding.GetBytes(kmldoc);
			kmlStream.Write(fbytes, 0, fbytes.Length);
		}

		/// <summary>
		/// Writes the full KML to a text writer
		/// </summary>
		/// <param name="kmlWriter"></param>
		public void Write(TextWriter kmlWriter)
		{
			string kmlText = this.WriteToString();
			kmlWriter.Write(kmlText);
		}

		/// <summary>
		/// Writes the full KML to a string.
		/// </summary>
		public string WriteToString()
		{
			// Stays empty when serialization fails, so callers receive an empty string rather than
			// an exception.
			string content = string.Empty;
			try
			{
				MemoryStream ms = new MemoryStream();
				XmlSerializer ser = new XmlSerializer(typeof(KMLDocument));
				ser.Serialize(ms, this);

				StreamReader sr = new StreamReader(ms);
				sr.BaseStream.Position = 0;

				content = sr.ReadToEnd();

				#region the kml namespace fix
				// The serializer writes its own namespace declarations on the root. The whole
				// opening tag is swapped for one carrying the KML namespace for the static
				// Version. For example, Version "2.2" gives a namespace ending in "/kml/2.2".
				if (content.Contains("<kml"))
				{
					try
					{
						int kmlIndex = content.IndexOf("<kml");
						// This is a length, not a position: the number of characters from "<kml"
						// up to and including the first ">".
						int closeTagIndex = content.IndexOf(">", kmlIndex) - kmlIndex + 1;

						#region Replace the kml xml tag with a versioned namespace tag
						content = content.Replace(content.Substring(kmlIndex, closeTagIndex), "<kml xmlns=\"http://earth.google.com/kml/" + versionField + "\">");
						#endregion
					}
					catch { }
				}
				#endregion

				sr.Close();
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
			return content;
		}

		/// <summary>
		/// Reads a KMZ or ZIP file from a stream. You will need to do something with the resulting KMLDocument[] array, as there may be more than one .kml or .kmz/.zip.
		/// </summary>
		/// <param name="kmz_zipStream">stream of the .kmz/.zip file to read from</param>
		public static KMLDocument[] ReadKMZorZip(Stream kmz_zipStream)
		{
			// Rewinds when the stream supports seeking. Otherwise, reading starts at the current
			// position.
			try
			{
				kmz_zipStream.Position = 0;
			}
			catch { }
			try
			{
				using (ZipInputStream s = new ZipInputStream(kmz_zipStream))
				{
					ZipEntry theEntry;

					List<KMLDocument> kmls = new List<KMLDocument>();

					while ((theEntry = s.GetNextEntry()) != null)
					{
						try
						{
							#region Read KML files from zip entry
							// The match is case-insensitive and checks only the end of the name.
							// Entries ending in none of kml, kmz or zip are skipped.
							if (theEntry.Name.ToLower().EndsWith("kml"))
							{
								using (MemoryStream kml_unzipStream = new MemoryStream())
								{
									int size = 2048;
									byte[] data = new byte[2048];
									// Stops when Read returns 0, which marks the end of the
									// current entry, not of the whole archive.
									while (true)
									{
										size = s.Read(data, 0, data.Length);
										if (size > 0)
										{
											kml_unzipStream.Write(data, 0, size);
										}
										else
										{
											break;
										}
									}
									// Read rewinds the buffer itself before parsing.
									KMLDocument thisKml = KMLDocument.Read(kml_unzipStream, theEntry.Name);
									kmls.Add(thisKml);
								}
							}
							#endregion

							#region Read ZIPs and KMZs from zip entry
							// Nested archives are read recursively, and their documents are
							// appended in entry order.
							if (theEntry.Name.ToLower().EndsWith("kmz") || theEntry.Name.ToLower().EndsWith("zip"))
							{
								using (MemoryStream kmz_unzipStream = new MemoryStream())
								{
									int size1 = 2048;
									byte[] data1 = new byte[2048];
									while (true)
									{
										size1 = s.Read(data1, 0, data1.Length);
										if (size1 > 0)
										{
											kmz_unzipStream.Write(data1, 0, size1);
										}
										else
										{
											break;
										}
									}
									try
									{
										kmz_unzipStream.Position = 0;
									}
									catch { }
									// A nested archive that cannot be read yields null. AddRange
									// then throws, and the catch below skips that entry.
									KMLDocument[] theKmls = KMLDocument.ReadKMZorZip(kmz_unzipStream);
									kmls.AddRange(theKmls);
								}
							}
							#endregion
						}
						catch
						{
							// A failing entry is skipped, and the remaining entries are still
							// read.
							continue;
						}
					}
					return kmls.ToArray();
				}
			}
			catch
			{ }
			// Returns null, not an empty array, when the archive itself cannot be opened or
			// walked.
			return null;
		}

		/// <summary>
		/// Reads a KMZ or ZIP file from a file path. You will need to do something with the resulting KMLDocument[] array, as there may be more than one .kml or .kmz/.zip.
		/// </summary>
		/// <param name="kmz_zipFilePath">path to the .kmz/.zip file to read from</param>
		public static KMLDocument[] ReadKMZorZipFromFile(string kmz_zipFilePath)
		{
			return KMLDocument.ReadKMZorZip(File.OpenRead(kmz_zipFilePath));
		}

		/// <summary>
		/// Reads the full KML from a file.
		/// </summary>
		/// <param name="path"></param>
		public static KMLDocument ReadFromFile(string path)
		{
			// Opened outside the try, so a missing file throws to the caller. Only IOException is
			// caught here; deserialization errors still propagate after the reader is closed.
			StreamReader stw = new StreamReader(path);
			KMLDocument doc = null;
			try
			{
				System.IO.FileInfo fi = new System.IO.FileInfo(path);
				// The file name, including its extension, becomes the static Name.
				doc = KMLDocument.Read(stw, fi.Name);
			}
			catch (IOException x)
			{
				Console.WriteLine(x.Message);
			}
			finally
			{
				stw.Close();
			}

			return doc;
		}

		/// <summary>
		/// Reads the full KML from a string.
		/// </summary>
		/// <param name="kmlString"></param>
		public static KMLDocument Read(string kmlString, string Name)
		{
			// The serializer expects a root without a namespace. First the version is taken from
			// the text between "/kml/" and the next quote, then the opening tag is cut down to
			// "<kml>". For example, a namespace ending in "/kml/2.2" sets Version to "2.2".
			if (kmlString.Contains("<kml"))
			{
				try
				{
					int kmlIndex = kmlString.IndexOf("<kml");
					int closeTagIndex = kmlString.IndexOf(">", kmlIndex) - kmlIndex + 1;

					try
					{
						int afterIndex = kmlString.Substring(kmlIndex, closeTagIndex).IndexOf("/kml/") + 5;
						int lastIndex = kmlString.Substring(kmlIndex, closeTagIndex).IndexOf("\"", afterIndex) - afterIndex;
						versionField = kmlString.Substring(kmlIndex, closeTagIndex).Substring(afterIndex, lastIndex);
					}
					catch { }
					// Replaces the whole opening tag, so any other root attributes are dropped
					// too.
					kmlString = kmlString.Replace(kmlString.Substring(kmlIndex, closeTagIndex), "<kml>");
				}
				catch { }
			}
			try
			{
				// Rewrites every "></>" as "/>", so "<a></>" becomes "<a/>".
				kmlString = kmlString.Replace("></>", "/>");
			}
			catch { }
			return ReadFinal(new StringReader(kmlString), Name);
		}

		/// <summary>
		/// Reads the full KML from a stream.
		/// </summary>
		/// <param name="kmlStream"></param>
		public static KMLDocument Read(Stream kmlStream, string Name)
		{
			// Requires a seekable stream. The stream is always read from its start, whatever its
			// current position.
			kmlStream.Position = 0;
			StreamReader ktr = new StreamReader(kmlStream);
			string kmlString = ktr.ReadToEnd();
			return Read(kmlString, Name);
		}

		/// <summary>
		/// Reads the full KML from a text reader.
		/// </summary>
		/// <param name="kmlReader"></param>
		public static KMLDocument Read(TextReader kmlReader, string Name)
		{
			string kmlString = kmlReader.ReadToEnd();
			return Read(kmlString, Name);
		}

		/// <summary>
		/// Reads and creates a KMLDocument from a reader of xml.
		/// </summary>
		/// <param name="kmlReader">the kml to create a document from</param>
		/// <param name="Name">the name of the KML doc (used especially if the feature name will be empty)</param>
		private static KMLDocument ReadFinal(TextReader kmlReader, string Name)
		{
			if (name == null || name.Trim() == string.Empty)
			{
				name = "KMLDoc";
			}
			name = name.Replace(".", "_");

			// The static Name ends up as the Name argument. It is shared by all documents, and the
			// last read wins.
			name = Name;

			// The serializer throws InvalidOperationException when the text is not well-formed or
			// does not match the KML types.
			return (KMLDocument)NewSerializer.Deserialize(kmlReader);
		}

		public override string ToString()
		{
			return base.ToString();
		}

		/// <summary>
		/// Used by WriteToString until a Read or the Version setter replaces it.
		/// </summary>
		private static string versionField = "2.1";

		private static string name = "Default";
	}

	#endregion
}
