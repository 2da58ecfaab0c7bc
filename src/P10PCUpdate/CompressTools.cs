/*
 * Wraps SevenZipSharp to zip a folder or a single file and to extract an archive, turning the
 * outcome into a CompressResults value, and hashes a file to a hex MD5 string for checking
 * downloads. Before any work, each archive method points the library at a native 7z DLL under libs
 * and attaches the caller's delegate as the progress event handler. Any exception is caught and
 * returned as UnKnown.
 */
namespace P10PCUpdate
{
	using System;
	using System.IO;
	using System.Security.Cryptography;
	using System.Text;
	using SevenZip;
	
	/// <summary>
	/// 压缩类
	/// </summary>
	public class CompressTools
	{
		/// <summary>
		/// 压缩Zip
		/// </summary>
		/// <param name="objectPathName">源文件目录</param>
		/// <param name="objectZipPathName">压缩文件目录</param>
		/// <param name="strPassword">压缩密码</param>
		/// <param name="compressingCall">压缩进度回调</param>
		/// <returns>返回压缩结果</returns>
		public static CompressResults Compress7zZip(string objectPathName, string objectZipPathName, string strPassword, Action<object, ProgressEventArgs> compressingCall)
		{
			try
			{
				// The path is built from the application's base directory, so it does not depend
				// on the current working directory; a 4-byte pointer means a 32-bit process, which
				// needs the 32-bit DLL.
				SevenZipCompressor.SetLibraryPath(AppDomain.CurrentDomain.BaseDirectory + (IntPtr.Size == 4 ? "libs\\7z.dll" : "libs\\7z64.dll"));
				SevenZip.SevenZipCompressor zip = new SevenZip.SevenZipCompressor();
				zip.Compressing += new EventHandler<ProgressEventArgs>(compressingCall);
				zip.CompressionLevel = CompressionLevel.Normal;
				zip.ArchiveFormat = OutArchiveFormat.Zip;
				
				// Relative paths and either slash resolve to a full path, so each has a folder part.
				string parentDir = Path.GetDirectoryName(Path.GetFullPath(objectPathName));
				if (!Directory.Exists(objectPathName) && !File.Exists(objectPathName))
				{
					return CompressResults.SourceObjectNotExist;
				}
				
				string firstPathPart = Path.GetDirectoryName(Path.GetFullPath(objectZipPathName));
				// An old archive is deleted only when its folder already existed, because a newly
				// created folder cannot hold it.
				if (!Directory.Exists(firstPathPart))
				{
					Directory.CreateDirectory(firstPathPart);
				}
				else if (File.Exists(objectZipPathName))
				{
					File.Delete(objectZipPathName);
				}
				
				if (Directory.Exists(objectPathName))
				{
					// A null or empty password produces an unencrypted archive.
					if (string.IsNullOrEmpty(strPassword))
					{
						zip.CompressDirectory(objectPathName, objectZipPathName);
					}
					else
					{
						zip.CompressDirectory(objectPathName, objectZipPathName, strPassword);
					}
				}
				else if (string.IsNullOrEmpty(strPassword))
				{
					zip.CompressFiles(objectZipPathName, objectPathName);
				}
				else
				{
					zip.CompressFilesEncrypted(objectZipPathName, strPassword, objectPathName);
				}
				
				return CompressResults.Success;
			}
			catch (Exception)
			{
				return CompressResults.UnKnown;
			}
		}
		
		/// <summary>
		/// 解压Zip
		/// </summary>
		/// <param name="zipFilePathName">压缩文件目录</param>
		/// <param name="unCompressDir">解压目标目录</param>
		/// <param name="strPassword">解压密码</param>
		/// <param name="extractingCall">解压进度回调</param>
		/// <returns>返回压缩结果</returns>
		public static CompressResults UnCompress7zZip(string zipFilePathName, string unCompressDir, string strPassword, Action<object, ProgressEventArgs> extractingCall)
		{
			try
			{
				// A 4-byte pointer means a 32-bit process, which needs the 32-bit DLL. These paths
				// are built from the application's base directory, as in Compress7zZip.
				if (IntPtr.Size == 4)
				{
					SevenZipCompressor.SetLibraryPath(AppDomain.CurrentDomain.BaseDirectory + "libs\\7z.dll");
				}
				else
				{
					SevenZipCompressor.SetLibraryPath(AppDomain.CurrentDomain.BaseDirectory + "libs\\7z64.dll");
				}
				
				if (!File.Exists(zipFilePathName))
				{
					return CompressResults.SourceObjectNotExist;
				}
				
				// Resets the archive file's attributes, such as read-only, to Normal.
				File.SetAttributes(zipFilePathName, FileAttributes.Normal);
				
				if (!Directory.Exists(unCompressDir))
				{
					Directory.CreateDirectory(unCompressDir);
				}
				
				SevenZip.SevenZipExtractor zipExt = null;
				if (string.IsNullOrEmpty(strPassword))
				{
					zipExt = new SevenZipExtractor(zipFilePathName);
				}
				else
				{
					zipExt = new SevenZipExtractor(zipFilePathName, strPassword);
				}
				
				// Progress events are raised while ExtractArchive runs, so the handler must be
				// attached before that call.
				zipExt.Extracting += new EventHandler<ProgressEventArgs>(extractingCall);
				try
				{
					zipExt.ExtractArchive(unCompressDir);
				}
				finally
				{
					zipExt.Dispose();
				}
				return CompressResults.Success;
			}
			catch (Exception)
			{
				return CompressResults.UnKnown;
			}
		}
		
		/// <summary>
		/// 获取文件的Md5值
		/// </summary>
		/// <param name="fileName">文件路径</param>
		/// <returns></returns>
		public static string GetMD5HashFromFile(string fileName)
		{
			try
			{
				if (File.Exists(fileName))
				{
					byte[] retVal = null;
					using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
					{
						MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
						retVal = md5.ComputeHash(file);
						file.Close();
					}
					
					StringBuilder sb = new StringBuilder();
					// Each of the 16 hash bytes becomes two lowercase hex digits, which gives a
					// 32-character string.
					for (int i = 0; i < retVal.Length; i++)
					{
						sb.Append(retVal[i].ToString("x2"));
					}
					return sb.ToString();
				}
				else
				{
					// Callers get an empty string for a missing file and, through the catch, for
					// any read or hash failure.
					return string.Empty;
				}
			}
			catch
			{
				return string.Empty;
			}
		}
	}
}
