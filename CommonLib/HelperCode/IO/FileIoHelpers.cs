namespace CommonLib.HelperCode.IO{
	using System;
	using System.IO;
	using System.Linq;
	using System.Security.AccessControl;
	using System.Security.Principal;
	using System.Text;
	using System.Windows.Media.Imaging;
	using System.Xml.Serialization;
	using Microsoft.Win32;

	/// <summary>
	/// Reading, writing, choosing and naming files.
	/// </summary>
	public static class FileIoHelpers
	{
		#region Bytes and Text

		public static void WriteByteArrayToDisk(byte[] bytes, string filename)
		{
			File.WriteAllBytes(filename, bytes);
		}

		public static byte[] ReadFileBytes(string filename)
		{
			return File.ReadAllBytes(filename);
		}

		/// <summary>
		/// Reads count bytes from the file, starting at byte start.
		/// </summary>
		public static byte[] ReadByteArrayFromDisk(string filename, int start, int count)
		{
			byte[] bytes = new byte[count];
			using (FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				fileStream.Seek(start, SeekOrigin.Begin);
				int total = 0;
				while (total < count)
				{
					int read = fileStream.Read(bytes, total, count - total);
					if (read == 0)
					{
						break;
					}
					total += read;
				}
			}
			return bytes;
		}

		public static string ReadFile(string filename)
		{
			return File.ReadAllText(filename);
		}

		public static void SaveFile(string filename, string text)
		{
			File.WriteAllText(filename, text);
		}

		/// <summary>
		/// Reads up to the first numberOfLines lines of a text file into header.
		/// Returns "" when all went well, else the error message.
		/// </summary>
		public static string ReadFirstNLinesFromTextFile(string filename, int numberOfLines, ref string header)
		{
			try
			{
				StringBuilder lines = new StringBuilder();
				using (StreamReader reader = new StreamReader(filename))
				{
					string line;
					for (int i = 0; i < numberOfLines && (line = reader.ReadLine()) != null; i++)
					{
						lines.AppendLine(line);
					}
				}
				header = lines.ToString();
				return string.Empty;
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		#endregion Bytes and Text

		#region Serialization

		public static string SerializeToString<T>(T obj)
		{
			XmlSerializer serializer = new XmlSerializer(obj.GetType());
			using (MemoryStream stream = new MemoryStream())
			{
				// a UTF-8 writer, so that the declaration says utf-8 as the text is stored
				StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false));
				serializer.Serialize(writer, obj);
				writer.Flush();
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		public static T DeserializeFromString<T>(string text)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(T));
			using (StringReader reader = new StringReader(text))
			{
				return (T)serializer.Deserialize(reader);
			}
		}

		#endregion Serialization

		#region File Names

		/// <summary>
		/// Replaces the characters a file name may not hold with '_'.
		/// </summary>
		public static string MakeValidFileName(string name)
		{
			char[] invalid = Path.GetInvalidFileNameChars().Union(new[] { '<', '>', ':', '"', '/', '\\', '|', '?', '*' }).ToArray();
			StringBuilder valid = new StringBuilder(name.Length);
			foreach (char c in name)
			{
				valid.Append(invalid.Contains(c) ? '_' : c);
			}
			return valid.ToString();
		}

		public static bool StringIsValidFilename(string name)
		{
			return !string.IsNullOrWhiteSpace(name) && MakeValidFileName(name) == name;
		}

		#endregion File Names

		#region Dialogs

		/// <summary>
		/// Asks the user for a file to open. Returns "" when cancelled.
		/// </summary>
		public static string GetFilenameToOpen(string defaultName, string defaultExtension, string filter, string initialDirectory)
		{
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.FileName = defaultName;
			dialog.DefaultExt = defaultExtension;
			dialog.Filter = filter;
			if (!string.IsNullOrEmpty(initialDirectory) && Directory.Exists(initialDirectory))
			{
				dialog.InitialDirectory = initialDirectory;
			}
			return dialog.ShowDialog() == true ? dialog.FileName : string.Empty;
		}

		/// <summary>
		/// Asks the user for a file to save to. Returns "" when cancelled.
		/// </summary>
		public static string GetFilenameToSaveTo(string defaultName, string defaultExtension, string filter, string initialDirectory)
		{
			SaveFileDialog dialog = new SaveFileDialog();
			dialog.FileName = defaultName;
			dialog.DefaultExt = defaultExtension;
			dialog.Filter = filter;
			if (!string.IsNullOrEmpty(initialDirectory) && Directory.Exists(initialDirectory))
			{
				dialog.InitialDirectory = initialDirectory;
			}
			return dialog.ShowDialog() == true ? dialog.FileName : string.Empty;
		}

		/// <summary>
		/// Asks the user for a PNG file and saves the image to it.
		/// </summary>
		public static void SaveBitmapSourceToFile(BitmapSource image)
		{
			string filename = GetFilenameToSaveTo("Screenshot.png", ".png", "PNG images (*.png)|*.png", string.Empty);
			if (filename.Length == 0)
			{
				return;
			}

			PngBitmapEncoder encoder = new PngBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(image));
			using (FileStream fileStream = new FileStream(filename, FileMode.Create))
			{
				encoder.Save(fileStream);
			}
		}

		#endregion Dialogs

		#region Permissions

		/// <summary>
		/// Gives the current user full control of the folder and all it holds.
		/// </summary>
		public static void SetFullAccessPermissionsForCurrentUser(string folder)
		{
			DirectoryInfo directoryInfo = new DirectoryInfo(folder);
			DirectorySecurity security = directoryInfo.GetAccessControl();
			SecurityIdentifier currentUser = WindowsIdentity.GetCurrent().User;
			security.AddAccessRule(new FileSystemAccessRule(currentUser, FileSystemRights.FullControl,
				InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
			directoryInfo.SetAccessControl(security);
		}

		#endregion Permissions
	}
}
