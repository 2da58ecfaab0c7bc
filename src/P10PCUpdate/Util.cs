/*
 * Static helpers for an update program: local file handling (MD5 hashing, deletion with retries,
 * folder clearing, UTF-8 read and write), reversible string transforms (a character XOR with
 * SecretKey, DES, and AES in CBC mode with PKCS7, all but the XOR emitting Base64), Unix-second
 * conversion against a local-time epoch, and machine queries through WMI and the network interface
 * list. The localisation part keeps shared static state. InitLnaguage fills LanguageTransTypes and
 * LanguageDic, and GetLanguageText reads LanguageDic. InitLnaguage must therefore run first, or
 * the lookup dereferences null. GetSystemLanguage maps the current culture to an ELanguageType
 * value. A caller appends that value to a numeric message id to build the lookup key.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Management;
using System.Threading;
using System.Globalization;

namespace P10PCUpdate
{
    /// <summary>
    /// 工具类
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// Localised text table whose key is a five-digit message id followed by the string form of
        /// an ELanguageType value, e.g. "10001" + English gives "10001English". It stays null until
        /// InitLnaguage runs, and GetLanguageText uses it without a null check.
        /// </summary>
        public static Dictionary<string, string> LanguageDic = null;
        /// <summary>
        /// The languages that InitLnaguage gives text for, in the order it adds them. It is created
        /// only when null, so every further InitLnaguage call appends the same 26 values again.
        /// </summary>
        public static List<ELanguageType> LanguageTransTypes = null;
        /// <summary>
        /// Character key for TextEncrypt and TextDecrypt. Each input character is XORed with the
        /// key character at the same index modulo the key length. Changing this value means text
        /// transformed with the old value no longer round-trips.
        /// </summary>
        public static string SecretKey = "ÎÒ´òµÄ¾ÍÊÇÂÒÂë";
        /// <summary>
        /// 获取文件的Md5
        /// </summary>
        /// <param name="fileName">文件全路径名</param>
        public static string GetMD5HashFromFile(string fileName)
        {
            // Every failure, such as a locked file, denied access or a read error, is caught and
            // reported as string.Empty. A caller therefore cannot tell a missing file from an
            // unreadable one.
            try
            {
                // A missing path skips hashing and falls through to the empty-string return below.
                if (File.Exists(fileName))
                {
                    byte[] data = null;
                    // FileShare.ReadWrite lets the hash be taken while another process still holds
                    // the file open for writing.
                    using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        MD5 md5 = new MD5CryptoServiceProvider();
                        // ComputeHash reads the stream to its end and returns the 16-byte MD5
                        // digest.
                        data = md5.ComputeHash(file);
                        file.Close();
                    }

                    StringBuilder sb = new StringBuilder();
                    // Each digest byte becomes two lowercase hex digits ("x2"), e.g. 0x0A gives
                    // "0a" and 0xFF gives "ff", so a digest always yields a 32-character string.
                    for (int i = 0; i < data.Length; i++)
                    {
                        sb.Append(data[i].ToString("x2"));
                    }

                    return sb.ToString();
                }

                // Missing file: the same empty result as a failure, so callers comparing hashes
                // should treat string.Empty as "no hash" rather than as a match.
                return string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        public static void DeleteFile(string filePath)
        {
            // A null or empty path is rejected with ArgumentNullException, while a path to a file
            // that does not exist returns quietly without doing anything.
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath");
            }

            // Deleting only when the file exists keeps a missing file from being an error.
            if (File.Exists(filePath))
            {
                // Two recoverable failures are handled. A sharing or IO conflict gets one delayed
                // retry, and an access failure caused by the read-only attribute is cleared.
                try
                {
                    File.Delete(filePath);
                }
                catch (IOException)
                {
                    // Waits half a second for another handle to be released, then tries exactly
                    // once more. A second IOException propagates to the caller.
                    Thread.Sleep(500);
                    File.Delete(filePath);
                }
                catch (UnauthorizedAccessException)
                {
                    // Access was refused. Only the read-only attribute is treated as fixable here,
                    // and any other cause is rethrown below.
                    FileAttributes attributes = File.GetAttributes(filePath);
                    if ((attributes & FileAttributes.ReadOnly).Equals(FileAttributes.ReadOnly))
                    {
                        // Clears just the ReadOnly bit with a mask, so other attributes such as
                        // Hidden or Archive are kept, and then deletes again. A failure on this
                        // second delete propagates.
                        File.SetAttributes(filePath, attributes & ~FileAttributes.ReadOnly);
                        File.Delete(filePath);
                    }
                    else
                    {
                        // Bare throw rethrows the original UnauthorizedAccessException with its
                        // stack intact when the file was not read-only.
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// 清空和删除文件夹
        /// </summary>
        public static void DeleteFolder(string dirPath, bool delSelf)
        {
            // A directory that does not exist leaves the method with nothing done. With delSelf
            // false the directory itself is kept and only its contents are removed.
            var dirInfo = new DirectoryInfo(dirPath);
            if (dirInfo.Exists)
            {
                // Lists only the immediate children. Subdirectories are handled as whole trees by
                // the recursive delete below, and files by the attribute check.
                var fileSystemInfos = dirInfo.GetFileSystemInfos();
                foreach (var fileSystemInfo in fileSystemInfos)
                {
                    if (fileSystemInfo is DirectoryInfo)
                    {
                        // Each child directory is deleted together with everything beneath it
                        // through Delete(true).
                        var directoryInfo = new DirectoryInfo(fileSystemInfo.FullName);
                        directoryInfo.Delete(true);
                    }
                    else
                    {
                        // Attributes.ToString() gives the comma-separated flag names, e.g.
                        // "ReadOnly, Archive", so the substring test detects the read-only flag
                        // among others.
                        if (fileSystemInfo.Attributes.ToString().IndexOf("ReadOnly") != -1)
                        {
                            // Assigning Normal replaces every attribute, not just ReadOnly, so the
                            // following File.Delete is not refused for that reason.
                            fileSystemInfo.Attributes = FileAttributes.Normal;
                        }
                        File.Delete(fileSystemInfo.FullName);
                    }
                }

                // Runs after the children are gone. Delete(true) still recurses, so anything
                // created in the directory meanwhile is also removed.
                if (delSelf)
                    dirInfo.Delete(true);
            }
        }
        /// <summary>
		/// 写文本文件
		/// </summary>
		/// <param name="fileName">文件全路径名</param>
		/// <param name="value">写入的内容</param>
		public static void WriteFile(string fileName, string value)
        {
            // When the file is absent, an empty file is created first and its handle is released
            // at once by the using block. The containing directory must already exist.
            if (!File.Exists(fileName))
            {
                using (File.Create(fileName))
                {
                }
            }

            // append is false, so the file is truncated and fully overwritten with value.
            // Encoding.UTF8 writes a byte-order mark at the start of the file.
            using (var sw = new StreamWriter(fileName, false, System.Text.Encoding.UTF8))
            {
                sw.Write(value);
            }
        }
        /// <summary>
        /// 读取文件信息
        /// </summary>
        public static string ReadFile(string fileName)
        {
            // A missing file and an empty file both come back as string.Empty.
            if (!File.Exists(fileName))
            {
                return string.Empty;
            }
            string data = string.Empty;
            // FileShare.ReadWrite allows reading a file that another process is still writing, so
            // the text may be incomplete in that case.
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // The reader decodes UTF-8 and skips the byte-order mark WriteFile emits, so
                // WriteFile followed by ReadFile returns the same string.
                using (StreamReader reader = new StreamReader(stream, System.Text.Encoding.UTF8))
                {
                    data = reader.ReadToEnd();
                }
            }
            return data;
        }
        /// <summary>
        /// 检测文件路径是否存在
        /// </summary>
        public static bool CheckFilePath(string path)
        {
            // File.Exists reports false for a path that names a directory, so directories must be
            // checked with CheckDirPath instead.
            if (File.Exists(path))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 检测文件夹路径是否存在
        /// </summary>
        public static bool CheckDirPath(string path)
        {
            // Directory.Exists reports false for a path that names a file, mirroring
            // CheckFilePath.
            if (Directory.Exists(path))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 对文本进行加密
        /// </summary>
        /// <param name="_content">内容</param>
        public static string TextEncrypt(this string _content)
        {
            // XOR with the key character at index i % key.Length, which wraps the key over longer
            // input. A 10-character input with a 7-character key uses key[0..6], then key[0..2]
            // again. Length is kept, but results can hold control or unpaired surrogate
            // characters. A null receiver throws NullReferenceException here.
            char[] cArray = _content.ToCharArray();
            char[] key = SecretKey.ToCharArray();

            for (int i = 0; i < cArray.Length; i++)
            {
                // XOR is its own inverse: 'A' (0x41) XOR 0x01 gives '@' (0x40), and XOR 0x01 again
                // gives 'A'. That is why TextDecrypt repeats exactly this step.
                cArray[i] ^= key[i % key.Length];
            }
            return new string(cArray);
        }
        /// <summary>
        /// 对加密的文本进行解密
        /// </summary>
        public static string TextDecrypt(this string _content)
        {
            // Same transform as TextEncrypt, so TextDecrypt(TextEncrypt(s)) returns s as long as
            // SecretKey has not changed in between.
            char[] cArray = _content.ToCharArray();
            char[] key = SecretKey.ToCharArray();

            for (int i = 0; i < cArray.Length; i++)
            {
                cArray[i] ^= key[i % key.Length];
            }
            return new string(cArray);
        }

        /// <summary>
        /// DES with CBC and PKCS7 padding, the SymmetricAlgorithm defaults, with the same 8-byte
        /// value as both key and IV. Null or empty input is returned unchanged rather than
        /// encrypted.
        /// </summary>
        public static string Encrypt(this string content)
        {
            if (string.IsNullOrEmpty(content))
                return content;
            // This string's UTF-8 bytes become both the key and the IV. DES needs exactly 8 bytes,
            // so the string must encode to 8 UTF-8 bytes or the assignments below throw. Decrypt
            // must use the same string.
            string key = "CHANGEME";
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            // Encoding.GetBytes emits no byte-order mark, so only the text's own bytes are
            // encrypted.
            byte[] inputByteArray = Encoding.GetEncoding("UTF-8").GetBytes(content);
            des.Key = ASCIIEncoding.UTF8.GetBytes(key);
            des.IV = ASCIIEncoding.UTF8.GetBytes(key);
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            // FlushFinalBlock pads and writes the last block. Reading ms before it would lose the
            // final 8 bytes.
            cs.FlushFinalBlock();
            // Output length is the input rounded up to the next multiple of 8, with a full padding
            // block added when it is already a multiple. A 5-byte input gives 8 bytes (12 Base64
            // characters), and an 8-byte input gives 16 bytes (24 characters).
            return Convert.ToBase64String(ms.ToArray());
        }

        /// <summary>
        /// Inverse of Encrypt(this string) and only correct with the same key string. Unlike
        /// Encrypt it has no empty check. Input that is not Base64 throws FormatException from
        /// Convert.FromBase64String.
        /// </summary>
        public static string Decrypt(this string content)
        {
            string keySrc = "CHANGEME";
            byte[] rgbKey = Encoding.UTF8.GetBytes(keySrc);
            // The IV is the key bytes themselves, matching how Encrypt sets des.IV.
            byte[] rgbIV = rgbKey;
            byte[] inputByteArray = Convert.FromBase64String(content);
            DESCryptoServiceProvider dcsp = new DESCryptoServiceProvider();
            MemoryStream mStream = new MemoryStream();
            CryptoStream cStream = new CryptoStream(mStream, dcsp.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
            cStream.Write(inputByteArray, 0, inputByteArray.Length);
            // Processes the last block and removes the PKCS7 padding before the plaintext is read
            // from mStream.
            cStream.FlushFinalBlock();
            // The recovered bytes are decoded as UTF-8, matching the encoding used by Encrypt.
            return Encoding.UTF8.GetString(mStream.ToArray());
        }

        /// <summary>
        /// 对内容加密
        /// </summary>
        public static string Encrypt(string value, string key, string iv = "")
        {
            // Null or empty input returns string.Empty, so a null value never reaches the cipher.
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            key = "0000000000000000000000000000000000000000000000000000000000000000";

            // Parses the hex key two digits per byte. Only even indices 0, 2, 4… are kept, and
            // each takes Substring(x, 2) in base 16. The 64 digits therefore give 32 bytes, an
            // AES-256 key.
            var keyArray = Enumerable.Range(0, key.Length)
                        .Where(x => x % 2 == 0)
                        .Select(x => Convert.ToByte(key.Substring(x, 2), 16))
                        .ToArray();
            // The IV is parsed the same way. A 32-digit hex iv gives the 16 bytes AES needs. An
            // odd-length iv makes the final Substring(x, 2) throw ArgumentOutOfRangeException, a
            // non-hex digit throws FormatException, and the default empty iv gives an empty array.
            var ivArray = Enumerable.Range(0, iv.Length)
                            .Where(x => x % 2 == 0)
                            .Select(x => Convert.ToByte(iv.Substring(x, 2), 16))
                            .ToArray();

            // UTF-8 bytes of the plaintext without a byte-order mark, the form Decrypt turns back
            // into text.
            byte[] bytArr = Encoding.UTF8.GetBytes(value);

            using (var rm = new RijndaelManaged())
            {
                // With no iv, the IV is the UTF-8 bytes of the first 16 characters of the key
                // string. Hex digits are one byte each, so this gives 16 bytes. A supplied iv must
                // parse to 16 bytes or the assignment throws.
                rm.IV = !string.IsNullOrEmpty(iv) ? ivArray : Encoding.UTF8.GetBytes(key.Substring(0, 16));
                rm.Key = keyArray;
                // CBC and PKCS7 must match Decrypt(key, iv, ciphertext), which sets the same mode
                // and padding.
                rm.Mode = CipherMode.CBC;
                rm.Padding = PaddingMode.PKCS7;
                // TransformFinalBlock encrypts the whole input in one call. Output is the input
                // length rounded up to the next multiple of 16, with a full extra block when
                // already aligned: 20 bytes give 32, and 16 bytes give 32.
                var encryArray = rm.CreateEncryptor().TransformFinalBlock(bytArr, 0, bytArr.Length);
                return Convert.ToBase64String(encryArray, 0, encryArray.Length);
            }
        }
        /// <summary>
        /// 对内容进行解密
        /// </summary>
        public static string Decrypt(string key, string iv, string ciphertext)
        {
            key = "0000000000000000000000000000000000000000000000000000000000000000";

            // Same two-digits-per-byte hex parsing as in Encrypt, giving a 32-byte key.
            var keyArray = Enumerable.Range(0, key.Length)
                        .Where(x => x % 2 == 0)
                        .Select(x => Convert.ToByte(key.Substring(x, 2), 16))
                        .ToArray();
            // iv has no default here and is dereferenced, so callers pass "" rather than null to
            // get the fallback IV.
            var ivArray = Enumerable.Range(0, iv.Length)
                            .Where(x => x % 2 == 0)
                            .Select(x => Convert.ToByte(iv.Substring(x, 2), 16))
                            .ToArray();
            // Throws FormatException for text that is not valid Base64 before any decryption
            // starts.
            var _base64code = Convert.FromBase64String(ciphertext);
            using (var aes = Aes.Create())
            {
                aes.Key = keyArray;
                // Derives the IV exactly as Encrypt does, so both sides must either pass the same
                // hex iv or both pass an empty one.
                aes.IV = !string.IsNullOrEmpty(iv) ? ivArray : Encoding.UTF8.GetBytes(key.Substring(0, 16));

                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                // The decryptor is built from the key and IV just assigned. Mode and padding are
                // set beforehand because they are read when the transform is created.
                var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                using (var ms = new System.IO.MemoryStream(_base64code))
                {
                    // Read mode decrypts lazily as the reader pulls bytes, and strips the PKCS7
                    // padding at the end of the stream.
                    using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                    {
                        using (var sr = new StreamReader(cs))
                        {
                            // StreamReader decodes the plaintext as UTF-8 by default, the encoding
                            // Encrypt used.
                            return sr.ReadToEnd();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 把C#时间转换为时间戳（10位）
        /// </summary>
        public static int ConvertDateTimeUtc(DateTime time)
        {
            // The 1970-01-01 epoch is moved into local time, and time is subtracted from it.
            // DateTime subtraction ignores Kind, so time must be a local time. In UTC+8 the epoch
            // becomes 08:00 local, and a time of 1970-01-01 08:01:40 gives 100.
            DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            // The cast truncates fractional seconds toward zero, e.g. 99.9 s gives 99. Spans
            // beyond int range do not fit the 10-digit result this returns.
            return (int)(time - startTime).TotalSeconds;
        }

        /// <summary>
        /// 把utc时间戳转换为C#时间
        /// </summary>
        public static DateTime ConvertUtcDatetime(double utc)
        {
            // Inverse of ConvertDateTimeUtc: the local-time epoch plus the given seconds, so the
            // result is local time. In UTC+8, 100 gives 1970-01-01 08:01:40.
            DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            // AddSeconds keeps the fractional part of utc, rounded to the nearest millisecond, and
            // throws ArgumentOutOfRangeException if the result leaves the DateTime range.
            startTime = startTime.AddSeconds(utc);
            return startTime;
        }


        /// <summary>
        /// 获取当前系统操作系统版本
        /// </summary>
        public static string GetOperatingSystem()
        {
            string caption = string.Empty;
            string version = string.Empty;
            string architecture = string.Empty;

            // WMI query for the operating system's name, version and bitness. Both the searcher
            // and the result collection are disposed by the stacked using statements.
            using (ManagementObjectSearcher win32OsInfo = new ManagementObjectSearcher("SELECT Caption,Version,OSArchitecture FROM Win32_OperatingSystem"))
            using (ManagementObjectCollection results = win32OsInfo.Get())
            foreach (ManagementObject managementObject in results)
            {
                caption = managementObject["Caption"].ToString();
                // Version and OSArchitecture may be missing, and null-conditional calls turn that
                // into null, which interpolates as an empty string.
                version = managementObject["Version"]?.ToString();
                architecture = managementObject["OSArchitecture"]?.ToString();
                // Only the first returned instance is used. If none is returned, all three parts
                // stay empty and the result is " () ".
                break;
            }

            // The format is "caption (version) architecture", e.g. a caption, "(10.0.19045)" and
            // "64-bit" joined by single spaces.
            return $"{caption} ({version}) {architecture}";
        }

        /// <summary>
        /// 获取当前网络类型
        /// </summary>
        public static string GetNetworkType()
        {
            // Returns the category of the first interface, in enumeration order, that is up and is
            // Wi-Fi, a wireless WAN type or Ethernet. Order, not preference, decides: an Ethernet
            // adapter listed before an up Wi-Fi adapter yields "Ethernet". Loopback, tunnel and
            // other types are skipped.
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Interfaces that are down, disabled or not present are ignored whatever their
                // type.
                if (networkInterface.OperationalStatus == OperationalStatus.Up)
                {
                    if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                    {
                        // Wi-Fi 网络
                        return "WiFi";
                    }
                    else if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wman ||
                        networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wwanpp ||
                        networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wwanpp2)
                    {
                        // 无线广域网 (4G/5G) 网络
                        return "4G/5G";
                    }
                    else if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                    {
                        // 以太网 (有线) 网络
                        return "Ethernet";
                    }
                }
            }

            // 未知网络类型
            return "NotNetwork";
        }
        ///<summary>
        /// 获取cpu序列号
        /// </summary>
        public static string GetCpuProcessorId()
        {
            // Stays empty when WMI returns no processor rows.
            string cpuId = string.Empty;
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessorId FROM Win32_Processor"))
            using (ManagementObjectCollection results = searcher.Get())
            foreach (ManagementObject mo in results)
            {
                // Every processor row overwrites cpuId, so on a multi-socket machine the last
                // row's ProcessorId wins. A missing value becomes string.Empty.
                cpuId=mo["ProcessorId"]?.ToString() ?? string.Empty;
            }
            return cpuId;
        }

        /// <summary>
        /// 初始化多语言
        /// </summary>
        public static void InitLnaguage()
        {
            // The list is created only once. Later calls keep it and append the same 26 languages
            // again, producing duplicates.
            if (LanguageTransTypes == null)
            {
                LanguageTransTypes = new List<ELanguageType>();
            }
            // Adding order defines the order callers see when they walk LanguageTransTypes.
            LanguageTransTypes.Add(ELanguageType.ChineseSimplified);
            LanguageTransTypes.Add(ELanguageType.English);
            LanguageTransTypes.Add(ELanguageType.Japanese);
            LanguageTransTypes.Add(ELanguageType.Korean);
            LanguageTransTypes.Add(ELanguageType.PortugueseBrazil);
            LanguageTransTypes.Add(ELanguageType.Spanish);
            LanguageTransTypes.Add(ELanguageType.French);
            LanguageTransTypes.Add(ELanguageType.German);
            LanguageTransTypes.Add(ELanguageType.Russian);
            LanguageTransTypes.Add(ELanguageType.Hungarian);//匈牙利语
            LanguageTransTypes.Add(ELanguageType.Ukrainian);//乌克兰语
            LanguageTransTypes.Add(ELanguageType.Dutch);//荷兰语
            LanguageTransTypes.Add(ELanguageType.Swedish);//瑞典语
            LanguageTransTypes.Add(ELanguageType.Danish);//丹麦语
            LanguageTransTypes.Add(ELanguageType.Finnish);//芬兰语
            LanguageTransTypes.Add(ELanguageType.Thai);//泰语
            LanguageTransTypes.Add(ELanguageType.Vietnamese);//越南语
            LanguageTransTypes.Add(ELanguageType.Turkish);//土耳其语
            LanguageTransTypes.Add(ELanguageType.Polish);//波兰语
            LanguageTransTypes.Add(ELanguageType.Czech);//捷克语
            LanguageTransTypes.Add(ELanguageType.Estonian);//爱沙尼亚语
            LanguageTransTypes.Add(ELanguageType.Persian);//波斯语
            LanguageTransTypes.Add(ELanguageType.Armenian);//亚美尼亚语
            LanguageTransTypes.Add(ELanguageType.Latvian);//拉脱维亚语
            LanguageTransTypes.Add(ELanguageType.Romanian);//罗马尼亚语
            LanguageTransTypes.Add(ELanguageType.ChineseTraditional);


            // The dictionary is replaced on every call, so text is rebuilt rather than
            // accumulated. Indexer assignment overwrites an existing key instead of throwing on
            // duplicates.
            LanguageDic = new Dictionary<string, string>();

            // Message 10000 is the version-check status. Each entry's key is the id string
            // concatenated with the string form of the language value, e.g. "10000" + English
            // gives "10000English".
            LanguageDic["10000" + ELanguageType.ChineseSimplified] = "版本校验中...";
            LanguageDic["10000" + ELanguageType.English] = "Verifying version...";
            LanguageDic["10000" + ELanguageType.Japanese] = "バージョンを確認中...";
            LanguageDic["10000" + ELanguageType.Korean] = "버전 확인 중...";
            LanguageDic["10000" + ELanguageType.PortugueseBrazil] = "Verificando versão...";
            LanguageDic["10000" + ELanguageType.Spanish] = "Verificando versión...";
            LanguageDic["10000" + ELanguageType.French] = "Vérification de la version...";
            LanguageDic["10000" + ELanguageType.German] = "Version wird überprüft...";
            LanguageDic["10000" + ELanguageType.Russian] = "Проверка версии...";
            LanguageDic["10000" + ELanguageType.Hungarian] = "Verzió ellenőrzése...";
            LanguageDic["10000" + ELanguageType.Ukrainian] = "Перевірка версії...";
            LanguageDic["10000" + ELanguageType.Dutch] = "Versie controleren...";
            LanguageDic["10000" + ELanguageType.Swedish] = "Kontrollerar version...";
            LanguageDic["10000" + ELanguageType.Danish] = "Kontrollerer version...";
            LanguageDic["10000" + ELanguageType.Finnish] = "Version tarkistus...";
            LanguageDic["10000" + ELanguageType.Thai] = "กำลังตรวจสอบเวอร์ชัน...";
            LanguageDic["10000" + ELanguageType.Vietnamese] = "Xác minh phiên bản...";
            LanguageDic["10000" + ELanguageType.Turkish] = "Sürüm kontrol ediliyor...";
            LanguageDic["10000" + ELanguageType.Polish] = "Weryfikacja wersji...";
            LanguageDic["10000" + ELanguageType.Czech] = "Kontrola verze...";
            LanguageDic["10000" + ELanguageType.Estonian] = "Versiooni kontrollimine...";
            LanguageDic["10000" + ELanguageType.Persian] = "در حال بررسی نسخه...";
            LanguageDic["10000" + ELanguageType.Armenian] = "Տեսակի ստուգում...";
            LanguageDic["10000" + ELanguageType.Latvian] = "Versijas pārbaude...";
            LanguageDic["10000" + ELanguageType.Romanian] = "Verificare versiune...";
            LanguageDic["10000" + ELanguageType.ChineseTraditional] = "版本校驗中...";


            // Message 10001 carries a {0} placeholder for the download percentage, so the caller
            // must fill it with string.Format.
            LanguageDic["10001" + ELanguageType.ChineseSimplified] = "资源下载中...{0}%";
            LanguageDic["10001" + ELanguageType.English] = "Downloading resources...{0}%";
            LanguageDic["10001" + ELanguageType.Japanese] = "リソースをダウンロード中...{0}%";
            LanguageDic["10001" + ELanguageType.Korean] = "리소스 다운로드 중...{0}%";
            LanguageDic["10001" + ELanguageType.PortugueseBrazil] = "Baixando recursos...{0}%";
            LanguageDic["10001" + ELanguageType.Spanish] = "Descargando recursos...{0}%";
            LanguageDic["10001" + ELanguageType.French] = "Téléchargement des ressources...{0}%";
            LanguageDic["10001" + ELanguageType.German] = "Ressourcen werden heruntergeladen...{0}%";
            LanguageDic["10001" + ELanguageType.Russian] = "Загрузка ресурсов...{0}%";
            LanguageDic["10001" + ELanguageType.Hungarian] = "Erőforrások letöltése...{0}%";
            LanguageDic["10001" + ELanguageType.Ukrainian] = "Завантаження ресурсів...{0}%";
            LanguageDic["10001" + ELanguageType.Dutch] = "Hulpmiddelen downloaden...{0}%";
            LanguageDic["10001" + ELanguageType.Swedish] = "Laddar ner resurser...{0}%";
            LanguageDic["10001" + ELanguageType.Danish] = "Downloader ressourcer...{0}%";
            LanguageDic["10001" + ELanguageType.Finnish] = "Resurssien lataus...{0}%";
            LanguageDic["10001" + ELanguageType.Thai] = "กำลังดาวน์โหลดทรัพยากร...{0}%";
            LanguageDic["10001" + ELanguageType.Vietnamese] = "Đang tải tài nguyên...{0}%";
            LanguageDic["10001" + ELanguageType.Turkish] = "Kaynaklar indiriliyor...{0}%";
            LanguageDic["10001" + ELanguageType.Polish] = "Pobieranie zasobów...{0}%";
            LanguageDic["10001" + ELanguageType.Czech] = "Stahování zdrojů...{0}%";
            LanguageDic["10001" + ELanguageType.Estonian] = "Ressursside allalaadimine...{0}%";
            // The Persian entries place the percent sign before the placeholder, unlike the other
            // languages.
            LanguageDic["10001" + ELanguageType.Persian] = "در حال دانلود منابع... %{0}";
            LanguageDic["10001" + ELanguageType.Armenian] = "Արժեքների ներբեռնում...{0}%";
            LanguageDic["10001" + ELanguageType.Latvian] = "Resursu lejupielāde...{0}%";
            LanguageDic["10001" + ELanguageType.Romanian] = "Descărcare resurse...{0}%";
            LanguageDic["10001" + ELanguageType.ChineseTraditional] = "資源下載中...{0}%";


            // Message 10002 is the resource extraction status, again with a {0} slot for the
            // percentage.
            LanguageDic["10002" + ELanguageType.ChineseSimplified] = "资源解压中...{0}%";
            LanguageDic["10002" + ELanguageType.English] = "Decompressing resources...{0}%";
            LanguageDic["10002" + ELanguageType.Japanese] = "リソースを解凍中...{0}%";
            LanguageDic["10002" + ELanguageType.Korean] = "리소스 압축 해제 중...{0}%";
            LanguageDic["10002" + ELanguageType.PortugueseBrazil] = "Descompactando...{0}%";
            LanguageDic["10002" + ELanguageType.Spanish] = "Descomprimiendo...{0}%";
            LanguageDic["10002" + ELanguageType.French] = "Décompression...{0}%";
            LanguageDic["10002" + ELanguageType.German] = "Dekomprimierung...{0}%";
            LanguageDic["10002" + ELanguageType.Russian] = "Декомпрессия...{0}%";
            LanguageDic["10002" + ELanguageType.Hungarian] = "Erőforrások kicsomagolása...{0}%";
            LanguageDic["10002" + ELanguageType.Ukrainian] = "Розпакування...{0}%";
            LanguageDic["10002" + ELanguageType.Dutch] = "Uitpakken...{0}";
            LanguageDic["10002" + ELanguageType.Swedish] = "Dekomprimerar resurser...{0}%";
            LanguageDic["10002" + ELanguageType.Danish] = "Dekomprimerer ressourcer...{0}%";
            LanguageDic["10002" + ELanguageType.Finnish] = "Resurssien purku...{0}%";
            LanguageDic["10002" + ELanguageType.Thai] = "กำลังคลายการบีบอัดทรัพยากร...{0}%";
            LanguageDic["10002" + ELanguageType.Vietnamese] = "Đang giải nén tài nguyên...{0}%";
            LanguageDic["10002" + ELanguageType.Turkish] = "Kaynaklar açılıyor...{0}%";
            LanguageDic["10002" + ELanguageType.Polish] = "Rozpakowywanie zasobów...{0}%";
            LanguageDic["10002" + ELanguageType.Czech] = "Rozbalování zdrojů...{0}%";
            LanguageDic["10002" + ELanguageType.Estonian] = "Ressursside dekompressioon...{0}%";
            LanguageDic["10002" + ELanguageType.Persian] = "در حال استخراج منابع...%{0}";
            LanguageDic["10002" + ELanguageType.Armenian] = "Բեռնում...{0}%";
            LanguageDic["10002" + ELanguageType.Latvian] = "Resursu atspiešana...{0}%";
            LanguageDic["10002" + ELanguageType.Romanian] = "Dezarhivare resurse...{0}%";
            LanguageDic["10002" + ELanguageType.ChineseTraditional] = "資源解壓縮中...{0}%";

            // Messages 10003 to 10009 are fixed error texts with no placeholders, so they can be
            // shown as returned.
            LanguageDic["10003" + ELanguageType.ChineseSimplified] = "与服务器连接失败，请检查网络";
            LanguageDic["10003" + ELanguageType.English] = "Server connection error. Please check your network";
            LanguageDic["10003" + ELanguageType.Japanese] = "サーバー接続エラー。ネットワークを確認してください";
            LanguageDic["10003" + ELanguageType.Korean] = "서버 연결 오류. 네트워크를 확인하세요";
            LanguageDic["10003" + ELanguageType.PortugueseBrazil] = "Erro de conexão. Verifique a rede";
            LanguageDic["10003" + ELanguageType.Spanish] = "Error de conexión. Verifica tu red";
            LanguageDic["10003" + ELanguageType.French] = "Erreur de connexion. Vérifiez votre réseau";
            LanguageDic["10003" + ELanguageType.German] = "Serververbindungsfehler. Überprüfen Sie Ihr Netzwerk";
            LanguageDic["10003" + ELanguageType.Russian] = "Ошибка соединения с сервером. Проверьте сеть";
            LanguageDic["10003" + ELanguageType.Hungarian] = "Szerverkapcsolati hiba. Kérjük, ellenőrizze a hálózatot";
            LanguageDic["10003" + ELanguageType.Ukrainian] = "Помилка з'єднання. Перевірте мережу";
            LanguageDic["10003" + ELanguageType.Dutch] = "Serververbinding fout. Controleer je netwerk";
            LanguageDic["10003" + ELanguageType.Swedish] = "Serveranslutningsfel. Vänligen kontrollera ditt nätverk";
            LanguageDic["10003" + ELanguageType.Danish] = "Serverforbindelsesfejl. Tjek venligst dit netværk";
            LanguageDic["10003" + ELanguageType.Finnish] = "Palvelinyhteysvirhe. Tarkista verkko";
            LanguageDic["10003" + ELanguageType.Thai] = "เกิดข้อผิดพลาดในการเชื่อมต่อเซิร์ฟเวอร์ กรุณาตรวจสอบเครือข่าย";
            LanguageDic["10003" + ELanguageType.Vietnamese] = "Lỗi kết nối máy chủ. Vui lòng kiểm tra mạng của bạn";
            LanguageDic["10003" + ELanguageType.Turkish] = "Sunucu bağlantı hatası. Lütfen ağınızı kontrol edin";
            LanguageDic["10003" + ELanguageType.Polish] = "Błąd połączenia z serwerem. Proszę sprawdzić sieć";
            LanguageDic["10003" + ELanguageType.Czech] = "Chyba připojení k serveru. Zkontrolujte síť";
            LanguageDic["10003" + ELanguageType.Estonian] = "Serveri ühenduse viga. Palun kontrollige oma võrku";
            LanguageDic["10003" + ELanguageType.Persian] = "خطای اتصال به سرور. لطفاً شبکه خود را بررسی کنید";
            LanguageDic["10003" + ELanguageType.Armenian] = "Սերվերի կապի սխալ: Ստուգեք ցանցը:";
            LanguageDic["10003" + ELanguageType.Latvian] = "Servera savienojuma kļūda. Pārbaudiet tīklu";
            LanguageDic["10003" + ELanguageType.Romanian] = "Eroare de conectare la server. Verificați rețeaua";
            LanguageDic["10003" + ELanguageType.ChineseTraditional] = "與伺服器連線失敗，請檢查網絡";

            LanguageDic["10004" + ELanguageType.ChineseSimplified] = "参数解析错误，请重新启动再试";
            LanguageDic["10004" + ELanguageType.English] = "Parameter parsing error. Please restart.";
            LanguageDic["10004" + ELanguageType.Japanese] = "パラメータ解析エラー。再起動してください。";
            LanguageDic["10004" + ELanguageType.Korean] = "파라미터 파싱 오류. 다시 시작하세요.";
            LanguageDic["10004" + ELanguageType.PortugueseBrazil] = "Erro de parâmetros. Reinicie.";
            LanguageDic["10004" + ELanguageType.Spanish] = "Error de parámetros. Reinicia.";
            LanguageDic["10004" + ELanguageType.French] = "Erreur d'analyse. Veuillez redémarrer.";
            LanguageDic["10004" + ELanguageType.German] = "Parameterfehler. Bitte neu starten.";
            LanguageDic["10004" + ELanguageType.Russian] = "Ошибка параметров. Перезапустите.";
            LanguageDic["10004" + ELanguageType.Hungarian] = "Paraméterelemzési hiba. Kérjük, indítsa újra.";
            LanguageDic["10004" + ELanguageType.Ukrainian] = "Помилка параметрів. Перезапустіть.";
            LanguageDic["10004" + ELanguageType.Dutch] = "Parameterfout. Herstart alstublieft.";
            LanguageDic["10004" + ELanguageType.Swedish] = "Fel vid parameteranalys. Vänligen starta om.";
            LanguageDic["10004" + ELanguageType.Danish] = "Fejl ved parameteranalyse. Genstart venligst.";
            LanguageDic["10004" + ELanguageType.Finnish] = "Parametrien analysointivirhe. Käynnistä uudelleen.";
            LanguageDic["10004" + ELanguageType.Thai] = "เกิดข้อผิดพลาดในการวิเคราะห์พารามิเตอร์ กรุณารีสตาร์ท.";
            LanguageDic["10004" + ELanguageType.Vietnamese] = "Lỗi phân tích tham số. Vui lòng khởi động lại.";
            LanguageDic["10004" + ELanguageType.Turkish] = "Parametre ayrıştırma hatası. Lütfen yeniden başlatın.";
            LanguageDic["10004" + ELanguageType.Polish] = "Błąd analizy parametrów. Proszę zrestartować.";
            LanguageDic["10004" + ELanguageType.Czech] = "Chyba analýzy parametrů. Prosím, restartujte.";
            LanguageDic["10004" + ELanguageType.Estonian] = "Parameetrite analüüsi viga. Palun taaskäivitage.";
            LanguageDic["10004" + ELanguageType.Persian] = "خطای تجزیه پارامتر. لطفاً دوباره راه‌اندازی کنید.";
            LanguageDic["10004" + ELanguageType.Armenian] = "Պարամետրերի սխալ: Վերագործարկեք:";
            LanguageDic["10004" + ELanguageType.Latvian] = "Parametru kļūda. Restartējiet.";
            LanguageDic["10004" + ELanguageType.Romanian] = "Eroare de analiză a parametrilor. Repornire necesară.";
            LanguageDic["10004" + ELanguageType.ChineseTraditional] = "參數解析錯誤，請重新啟動再試";

            LanguageDic["10005" + ELanguageType.ChineseSimplified] = "资源下载错误，请重新启动再试";
            LanguageDic["10005" + ELanguageType.English] = "Resource download error. Please restart.";
            LanguageDic["10005" + ELanguageType.Japanese] = "リソースダウンロードエラー。再起動してください。";
            LanguageDic["10005" + ELanguageType.Korean] = "리소스 다운로드 오류. 다시 시작하세요.";
            LanguageDic["10005" + ELanguageType.PortugueseBrazil] = "Erro ao baixar. Reinicie.";
            LanguageDic["10005" + ELanguageType.Spanish] = "Error al descargar. Reinicia.";
            LanguageDic["10005" + ELanguageType.French] = "Erreur de téléchargement. Veuillez redémarrer.";
            LanguageDic["10005" + ELanguageType.German] = "Herunterladen fehlgeschlagen. Bitte neu starten.";
            LanguageDic["10005" + ELanguageType.Russian] = "Ошибка загрузки ресурсов. Перезапустите.";
            LanguageDic["10005" + ELanguageType.Hungarian] = "Erőforrás letöltési hiba. Kérjük, indítsa újra.";
            LanguageDic["10005" + ELanguageType.Ukrainian] = "Помилка завантаження. Перезапустіть.";
            LanguageDic["10005" + ELanguageType.Dutch] = "Downloadfout. Herstart alstublieft.";
            LanguageDic["10005" + ELanguageType.Swedish] = "Fel vid nedladdning av resurser. Vänligen starta om.";
            LanguageDic["10005" + ELanguageType.Danish] = "Fejl ved download af ressourcer. Genstart venligst.";
            LanguageDic["10005" + ELanguageType.Finnish] = "Resurssien latausvirhe. Käynnistä uudelleen.";
            LanguageDic["10005" + ELanguageType.Thai] = "เกิดข้อผิดพลาดในการดาวน์โหลดทรัพยากร กรุณารีสตาร์ท.";
            LanguageDic["10005" + ELanguageType.Vietnamese] = "Lỗi tải tài nguyên. Vui lòng khởi động lại.";
            LanguageDic["10005" + ELanguageType.Turkish] = "Kaynak indirme hatası. Lütfen yeniden başlatın.";
            LanguageDic["10005" + ELanguageType.Polish] = "Błąd pobierania zasobów. Proszę zrestartować.";
            LanguageDic["10005" + ELanguageType.Czech] = "Chyba stahování zdrojů. Prosím, restartujte.";
            LanguageDic["10005" + ELanguageType.Estonian] = "Ressursside allalaadimise viga. Palun taaskäivitage.";
            LanguageDic["10005" + ELanguageType.Persian] = "خطای دانلود منبع. لطفاً دوباره راه‌اندازی کنید.";
            LanguageDic["10005" + ELanguageType.Armenian] = "Ռեսուրսի ներբեռնումի սխալ: Վերագործարկեք:";
            LanguageDic["10005" + ELanguageType.Latvian] = "Lejupielādes kļūda. Restartējiet.";
            LanguageDic["10005" + ELanguageType.Romanian] = "Eroare la descărcarea resurselor. Repornire necesară.";
            LanguageDic["10005" + ELanguageType.ChineseTraditional] = "資源下載錯誤，請重新啟動再試";

            LanguageDic["10006" + ELanguageType.ChineseSimplified] = "资源校验错误，请重新启动再试";
            LanguageDic["10006" + ELanguageType.English] = "Resource verification error. Please restart.";
            LanguageDic["10006" + ELanguageType.Japanese] = "リソース検証エラー。再起動してください。";
            LanguageDic["10006" + ELanguageType.Korean] = "리소스 확인 오류. 다시 시작하세요.";
            LanguageDic["10006" + ELanguageType.PortugueseBrazil] = "Erro de verificação. Reinicie.";
            LanguageDic["10006" + ELanguageType.Spanish] = "Error de verificación. Reinicia.";
            LanguageDic["10006" + ELanguageType.French] = "Erreur de vérification. Veuillez redémarrer.";
            LanguageDic["10006" + ELanguageType.German] = "Überprüfung fehlgeschlagen. Bitte neu starten.";
            LanguageDic["10006" + ELanguageType.Russian] = "Ошибка проверки. Перезапустите.";
            LanguageDic["10006" + ELanguageType.Hungarian] = "Erőforrás-ellenőrzési hiba. Kérjük, indítsa újra.";
            LanguageDic["10006" + ELanguageType.Ukrainian] = "Помилка перевірки. Перезапустіть.";
            LanguageDic["10006" + ELanguageType.Dutch] = "Verificatiefout. Herstart alstublieft.";
            LanguageDic["10006" + ELanguageType.Swedish] = "Fel vid verifiering av resurser. Vänligen starta om.";
            LanguageDic["10006" + ELanguageType.Danish] = "Fejl ved verifikation af ressourcer. Genstart venligst.";
            LanguageDic["10006" + ELanguageType.Finnish] = "Resurssien tarkistusvirhe. Käynnistä uudelleen.";
            LanguageDic["10006" + ELanguageType.Thai] = "เกิดข้อผิดพลาดในการตรวจสอบทรัพยากร กรุณารีสตาร์ท.";
            LanguageDic["10006" + ELanguageType.Vietnamese] = "Lỗi xác minh tài nguyên. Vui lòng khởi động lại.";
            LanguageDic["10006" + ELanguageType.Turkish] = "Kaynak doğrulama hatası. Lütfen yeniden başlatın.";
            LanguageDic["10006" + ELanguageType.Polish] = "Błąd weryfikacji zasobów. Proszę zrestartować.";
            LanguageDic["10006" + ELanguageType.Czech] = "Chyba ověření zdrojů. Prosím, restartujte.";
            LanguageDic["10006" + ELanguageType.Estonian] = "Ressursside kontrollimise viga. Palun taaskäivitage.";
            LanguageDic["10006" + ELanguageType.Persian] = "خطای تأیید منبع. لطفاً دوباره راه‌اندازی کنید.";
            LanguageDic["10006" + ELanguageType.Armenian] = "Ռեսուրսի ստուգման սխալ: Վերագործարկեք:";
            LanguageDic["10006" + ELanguageType.Latvian] = "Pārbaudes kļūda. Restartējiet.";
            LanguageDic["10006" + ELanguageType.Romanian] = "Eroare de verificare a resurselor. Repornire necesară.";
            LanguageDic["10006" + ELanguageType.ChineseTraditional] = "資源校驗錯誤，請重新啟動再試";

            LanguageDic["10007" + ELanguageType.ChineseSimplified] = "资源丢失，请重新启动再试";
            LanguageDic["10007" + ELanguageType.English] = "Resource lost. Please restart.";
            LanguageDic["10007" + ELanguageType.Japanese] = "リソースが失われました。再起動してください。";
            LanguageDic["10007" + ELanguageType.Korean] = "리소스 손실. 다시 시작하세요.";
            LanguageDic["10007" + ELanguageType.PortugueseBrazil] = "Recurso perdido. Reinicie.";
            LanguageDic["10007" + ELanguageType.Spanish] = "Recurso perdido. Reinicia.";
            LanguageDic["10007" + ELanguageType.French] = "Ressource perdue. Veuillez redémarrer.";
            LanguageDic["10007" + ELanguageType.German] = "Ressource verloren. Bitte neu starten.";
            LanguageDic["10007" + ELanguageType.Russian] = "Ресурс потерян. Перезапустите.";
            LanguageDic["10007" + ELanguageType.Hungarian] = "Erőforrás elveszett. Kérjük, indítsa újra.";
            LanguageDic["10007" + ELanguageType.Ukrainian] = "Ресурс втрачено. Перезапустіть.";
            LanguageDic["10007" + ELanguageType.Dutch] = "Hulpmiddel verloren. Herstart alstublieft.";
            LanguageDic["10007" + ELanguageType.Swedish] = "Resurs förlorad. Vänligen starta om.";
            LanguageDic["10007" + ELanguageType.Danish] = "Ressource tabt. Genstart venligst.";
            LanguageDic["10007" + ELanguageType.Finnish] = "Resurssi kadonnut. Käynnistä uudelleen.";
            LanguageDic["10007" + ELanguageType.Thai] = "ทรัพยากรถูกสูญหาย กรุณารีสตาร์ท.";
            LanguageDic["10007" + ELanguageType.Vietnamese] = "Tài nguyên bị mất. Vui lòng khởi động lại.";
            LanguageDic["10007" + ELanguageType.Turkish] = "Kaynak kayboldu. Lütfen yeniden başlatın.";
            LanguageDic["10007" + ELanguageType.Polish] = "Zasób utracony. Proszę zrestartować.";
            LanguageDic["10007" + ELanguageType.Czech] = "Zdroje byly ztraceny. Prosím, restartujte.";
            LanguageDic["10007" + ELanguageType.Estonian] = "Ressurss kadus. Palun taaskäivitage.";
            LanguageDic["10007" + ELanguageType.Persian] = "منبع گم شده است. لطفاً دوباره راه‌اندازی کنید.";
            LanguageDic["10007" + ELanguageType.Armenian] = "Ռեսուրսը կորել է: Վերագործարկեք:";
            LanguageDic["10007" + ELanguageType.Latvian] = "Resurss pazudis. Restartējiet.";
            LanguageDic["10007" + ELanguageType.Romanian] = "Resursa a fost pierdută. Repornire necesară.";
            LanguageDic["10007" + ELanguageType.ChineseTraditional] = "資源遺失，請重新啟動再試";

            LanguageDic["10008" + ELanguageType.ChineseSimplified] = "版本错误，请卸载后重新安装";
            LanguageDic["10008" + ELanguageType.English] = "Version error. Please uninstall and reinstall.";
            LanguageDic["10008" + ELanguageType.Japanese] = "バージョンエラー。アンインストールして再試行してください。";
            LanguageDic["10008" + ELanguageType.Korean] = "버전 오류. 프로그램을 제거하고 다시 시도하세요.";
            LanguageDic["10008" + ELanguageType.PortugueseBrazil] = "Erro de versão. Desinstale e reinstale.";
            LanguageDic["10008" + ELanguageType.Spanish] = "Error de versión. Desinstala y reinstala.";
            LanguageDic["10008" + ELanguageType.French] = "Erreur de version. Désinstallez et réinstallez.";
            LanguageDic["10008" + ELanguageType.German] = "Versionsfehler. Deinstallieren und neu installieren.";
            LanguageDic["10008" + ELanguageType.Russian] = "Ошибка версии. Удалите и переустановите.";
            LanguageDic["10008" + ELanguageType.Hungarian] = "Verzió hiba. Kérjük, távolítsa el és telepítse újra.";
            LanguageDic["10008" + ELanguageType.Ukrainian] = "Помилка версії. Видаліть і переінсталюйте.";
            LanguageDic["10008" + ELanguageType.Dutch] = "Versiefout. Verwijder en installeer opnieuw.";
            LanguageDic["10008" + ELanguageType.Swedish] = "Versionsfel. Vänligen avinstallera och installera om.";
            LanguageDic["10008" + ELanguageType.Danish] = "Versionsfejl. Afinstaller og geninstaller venligst.";
            LanguageDic["10008" + ELanguageType.Finnish] = "Versiovika. Poista asennus ja asenna uudelleen.";
            LanguageDic["10008" + ELanguageType.Thai] = "เกิดข้อผิดพลาดเวอร์ชัน กรุณาถอนการติดตั้งและติดตั้งใหม่.";
            LanguageDic["10008" + ELanguageType.Vietnamese] = "Lỗi phiên bản. Vui lòng gỡ cài đặt và cài đặt lại.";
            LanguageDic["10008" + ELanguageType.Turkish] = "Sürüm hatası. Lütfen kaldırıp yeniden yükleyin.";
            LanguageDic["10008" + ELanguageType.Polish] = "Błąd wersji. Proszę odinstalować i zainstalować ponownie.";
            LanguageDic["10008" + ELanguageType.Czech] = "Chyba verze. Prosím, odinstalujte a nainstalujte znovu.";
            LanguageDic["10008" + ELanguageType.Estonian] = "Versiooni viga. Palun desinstallige ja installige uuesti.";
            LanguageDic["10008" + ELanguageType.Persian] = "خطای نسخه. لطفاً آن را حذف و دوباره نصب کنید.";
            LanguageDic["10008" + ELanguageType.Armenian] = "Վարկանիշի սխալ: Հեռացրեք և կրկին տեղադրեք:";
            LanguageDic["10008" + ELanguageType.Latvian] = "Versijas kļūda. Atinstalējiet un instalējiet atkārtoti.";
            LanguageDic["10008" + ELanguageType.Romanian] = "Eroare de versiune. Dezinstalați și reinstalați.";
            LanguageDic["10008" + ELanguageType.ChineseTraditional] = "版本錯誤，請解除安裝後重新安裝";

            LanguageDic["10009" + ELanguageType.ChineseSimplified] = "资源解压错误，请重新启动再试";
            LanguageDic["10009" + ELanguageType.English] = "Resource decompression error. Please restart.";
            LanguageDic["10009" + ELanguageType.Japanese] = "リソース解凍エラー。再起動してください。";
            LanguageDic["10009" + ELanguageType.Korean] = "리소스 압축 해제 오류. 다시 시작하세요.";
            LanguageDic["10009" + ELanguageType.PortugueseBrazil] = "Erro de descompactação. Reinicie.";
            LanguageDic["10009" + ELanguageType.Spanish] = "Error de descompresión. Reinicia.";
            LanguageDic["10009" + ELanguageType.French] = "Erreur de décompression. Veuillez redémarrer.";
            LanguageDic["10009" + ELanguageType.German] = "Dekomprimierungsfehler. Bitte neu starten.";
            LanguageDic["10009" + ELanguageType.Russian] = "Ошибка декомпрессии. Перезапустите.";
            LanguageDic["10009" + ELanguageType.Hungarian] = "Erőforrások kicsomagolási hiba. Kérjük, indítsa újra.";
            LanguageDic["10009" + ELanguageType.Ukrainian] = "Помилка розпакування. Перезапустіть.";
            LanguageDic["10009" + ELanguageType.Dutch] = "Uitpakkingsfout. Herstart alstublieft.";
            LanguageDic["10009" + ELanguageType.Swedish] = "Fel vid dekomprimering av resurser. Vänligen starta om.";
            LanguageDic["10009" + ELanguageType.Danish] = "Fejl ved dekomprimering af ressourcer. Genstart venligst.";
            LanguageDic["10009" + ELanguageType.Finnish] = "Resurssien purkuvirhe. Käynnistä uudelleen.";
            LanguageDic["10009" + ELanguageType.Thai] = "เกิดข้อผิดพลาดในการคลายการบีบอัดทรัพยากร กรุณารีสตาร์ท.";
            LanguageDic["10009" + ELanguageType.Vietnamese] = "Lỗi giải nén tài nguyên. Vui lòng khởi động lại.";
            LanguageDic["10009" + ELanguageType.Turkish] = "Kaynak açma hatası. Lütfen yeniden başlatın.";
            LanguageDic["10009" + ELanguageType.Polish] = "Błąd rozpakowywania zasobów. Proszę zrestartować.";
            LanguageDic["10009" + ELanguageType.Czech] = "Chyba rozbalování zdrojů. Prosím, restartujte.";
            LanguageDic["10009" + ELanguageType.Estonian] = "Ressursside dekompressiooni viga. Palun taaskäivitage.";
            LanguageDic["10009" + ELanguageType.Persian] = "خطای استخراج منبع. لطفاً دوباره راه‌اندازی کنید.";
            LanguageDic["10009" + ELanguageType.Armenian] = "Ռեսուրսի բացման սխալ: Վերագործարկեք:";
            LanguageDic["10009" + ELanguageType.Latvian] = "Atspiešanas kļūda. Restartējiet.";
            LanguageDic["10009" + ELanguageType.Romanian] = "Eroare de dezarhivare. Repornire necesară.";
            LanguageDic["10009" + ELanguageType.ChineseTraditional] = "資源解壓縮錯誤，請重新啟動再試";
         

            // Message 10010 has a {0} placeholder that, as the texts read, takes the name of the
            // program found running.
            LanguageDic["10010" + ELanguageType.ChineseSimplified] = "有一个 {0} 程序在运行中,请先关闭再试！";
            LanguageDic["10010" + ELanguageType.English] = "{0} is running. Please close it and try again.";
            LanguageDic["10010" + ELanguageType.Japanese] = "{0}が実行中です。閉じて再試行してください。";
            LanguageDic["10010" + ELanguageType.Korean] = "{0} 실행 중입니다. 닫고 다시 시도하세요.";
            LanguageDic["10010" + ELanguageType.PortugueseBrazil] = "{0} em execução. Feche e tente novamente.";
            LanguageDic["10010" + ELanguageType.Spanish] = "{0} en ejecución. Ciérralo y prueba de nuevo.";
            LanguageDic["10010" + ELanguageType.French] = "{0} est en cours d'exécution. Fermez-le et réessayez.";
            LanguageDic["10010" + ELanguageType.German] = "{0} läuft. Schließen und erneut versuchen.";
            LanguageDic["10010" + ELanguageType.Russian] = "{0} работает. Закройте и попробуйте снова.";
            LanguageDic["10010" + ELanguageType.Hungarian] = "{0} fut. Kérjük, zárja be és próbálja újra.";
            LanguageDic["10010" + ELanguageType.Ukrainian] = "{0} працює. Закрийте і спробуйте знову.";
            LanguageDic["10010" + ELanguageType.Dutch] = "{0} is actief. Sluit af en probeer opnieuw.";
            LanguageDic["10010" + ELanguageType.Swedish] = "{0} körs. Vänligen stäng det och försök igen.";
            LanguageDic["10010" + ELanguageType.Danish] = "{0} kører. Luk det og prøv igen.";
            LanguageDic["10010" + ELanguageType.Finnish] = "{0} on käynnissä. Sulje se ja yritä uudelleen.";
            LanguageDic["10010" + ELanguageType.Thai] = "{0} กำลังทำงาน กรุณาปิดและลองอีกครั้ง.";
            LanguageDic["10010" + ELanguageType.Vietnamese] = "{0} đang chạy. Vui lòng đóng và thử lại.";
            LanguageDic["10010" + ELanguageType.Turkish] = "{0} çalışıyor. Lütfen kapatın ve tekrar deneyin.";
            LanguageDic["10010" + ELanguageType.Polish] = "{0} działa. Proszę zamknąć i spróbować ponownie.";
            LanguageDic["10010" + ELanguageType.Czech] = "{0} běží. Prosím, zavřete a zkuste to znovu.";
            LanguageDic["10010" + ELanguageType.Estonian] = "{0} töötab. Palun sulgege see ja proovige uuesti.";
            LanguageDic["10010" + ELanguageType.Persian] = "{0} در حال اجراست. لطفاً آن را ببندید و دوباره تلاش کنید.";
            LanguageDic["10010" + ELanguageType.Armenian] = "{0} աշխատում է: Փակեք և կրկին փորձեք:";
            LanguageDic["10010" + ELanguageType.Latvian] = "{0} darbojas. Aizveriet un mēģiniet vēlreiz.";
            LanguageDic["10010" + ELanguageType.Romanian] = "{0} este activ. Închideți și încercați din nou.";
            LanguageDic["10010" + ELanguageType.ChineseTraditional] = "有一個 {0} 程式在運行,請先關閉再試！";

            // Message 10011 is a fixed notice that a newer version exists.
            LanguageDic["10011" + ELanguageType.ChineseSimplified] = "有新版本，请及时更新。";
            LanguageDic["10011" + ELanguageType.English] = "New version available. Please update.";
            LanguageDic["10011" + ELanguageType.Japanese] = "新しいバージョンが利用可能です。更新してください。";
            LanguageDic["10011" + ELanguageType.Korean] = "새 버전이 출시되었습니다. 업데이트하세요.";
            LanguageDic["10011" + ELanguageType.PortugueseBrazil] = "Nova versão disponível. Por favor, atualize.";
            LanguageDic["10011" + ELanguageType.Spanish] = "Nueva versión disponible. Por favor, actualiza.";
            LanguageDic["10011" + ELanguageType.French] = "Nouvelle version disponible. Veuillez mettre à jour.";
            LanguageDic["10011" + ELanguageType.German] = "Neue Version verfügbar. Bitte aktualisieren.";
            LanguageDic["10011" + ELanguageType.Russian] = "Доступна новая версия. Пожалуйста, обновите.";
            LanguageDic["10011" + ELanguageType.Hungarian] = "Új verzió elérhető. Kérlek frissítsd.";
            LanguageDic["10011" + ELanguageType.Ukrainian] = "Доступна нова версія. Будь ласка, оновіть.";
            LanguageDic["10011" + ELanguageType.Dutch] = "Nieuwe versie beschikbaar. Werk bij.";
            LanguageDic["10011" + ELanguageType.Swedish] = "Ny version tillgänglig. Uppdatera nu.";
            LanguageDic["10011" + ELanguageType.Danish] = "Ny version tilgængelig. Opdater venligst.";
            LanguageDic["10011" + ELanguageType.Finnish] = "Uusi versio saatavilla. Päivitä.";
            LanguageDic["10011" + ELanguageType.Thai] = "มีเวอร์ชันใหม่ให้บริการ กรุณาอัปเดต";
            LanguageDic["10011" + ELanguageType.Vietnamese] = "Có phiên bản mới. Vui lòng cập nhật.";
            LanguageDic["10011" + ELanguageType.Turkish] = "Yeni sürüm mevcut. Lütfen güncelleyin.";
            LanguageDic["10011" + ELanguageType.Polish] = "Dostępna jest nowa wersja. Proszę zaktualizować.";
            LanguageDic["10011" + ELanguageType.Czech] = "Nová verze je k dispozici. Prosím, aktualizujte.";
            LanguageDic["10011" + ELanguageType.Estonian] = "Saada uus versioon. Palun uuenda.";
            LanguageDic["10011" + ELanguageType.Persian] = "نسخه جدید در دسترس است. لطفاً به‌روزرسانی کنید.";
            LanguageDic["10011" + ELanguageType.Armenian] = "Նոր տարբերակը հասանելի է։ Խնդրում ենք թարմացնել։";
            LanguageDic["10011" + ELanguageType.Latvian] = "Pieejama jauna versija. Lūdzu, atjauniniet.";
            LanguageDic["10011" + ELanguageType.Romanian] = "Noua versiune este disponibilă. Te rugăm să o actualizezi.";
            LanguageDic["10011" + ELanguageType.ChineseTraditional] = "有新版本，請及時更新。";

            // Ids jump from 10011 to 10019. Keys for 10012 to 10018 are never added, so
            // GetLanguageText returns string.Empty for them.
            LanguageDic["10019" + ELanguageType.ChineseSimplified] = "主程序下载中...{0}%";
            LanguageDic["10019" + ELanguageType.English] = "Downloading installation files...{0}%";
            LanguageDic["10019" + ELanguageType.Japanese] = "インストールファイルをダウンロード中...{0}%";
            LanguageDic["10019" + ELanguageType.Korean] = "설치 파일 다운로드 중...{0}%";
            LanguageDic["10019" + ELanguageType.PortugueseBrazil] = "Baixando arquivos de instalação...{0}%";
            LanguageDic["10019" + ELanguageType.Spanish] = "Descargando archivos de instalación...{0}%";
            LanguageDic["10019" + ELanguageType.French] = "Téléchargement des fichiers d'installation...{0}%";
            LanguageDic["10019" + ELanguageType.German] = "Installationsdateien werden heruntergeladen...{0}%";
            LanguageDic["10019" + ELanguageType.Russian] = "Загрузка установочных файлов...{0}%";
            LanguageDic["10019" + ELanguageType.Hungarian] = "Telepítő fájlok letöltése...{0}%";
            LanguageDic["10019" + ELanguageType.Ukrainian] = "Завантаження установчих файлів...{0}%";
            LanguageDic["10019" + ELanguageType.Dutch] = "Installatiebestanden aan het downloaden...{0}%";
            LanguageDic["10019" + ELanguageType.Swedish] = "Laddar ner installationsfiler...{0}%";
            LanguageDic["10019" + ELanguageType.Danish] = "Henter installationsfiler...{0}%";
            LanguageDic["10019" + ELanguageType.Finnish] = "Asennustiedostoja ladataan...{0}%";
            LanguageDic["10019" + ELanguageType.Thai] = "กำลังดาวน์โหลดไฟล์การติดตั้ง...{0}%";
            LanguageDic["10019" + ELanguageType.Vietnamese] = "Đang tải các tệp cài đặt...{0}%";
            LanguageDic["10019" + ELanguageType.Turkish] = "Yükleme dosyaları indiriliyor...{0}%";
            LanguageDic["10019" + ELanguageType.Polish] = "Pobieranie plików instalacyjnych...{0}%";
            LanguageDic["10019" + ELanguageType.Czech] = "Stahování instalačních souborů...{0}%";
            LanguageDic["10019" + ELanguageType.Estonian] = "Installeerimisfailide allalaadimine...{0}%";
            LanguageDic["10019" + ELanguageType.Persian] = "در حال دانلود فایل‌های نصب...{0}%";
            LanguageDic["10019" + ELanguageType.Armenian] = "Ներբեռնում են ինստալացիոն ֆայլեր...{0}%";
            LanguageDic["10019" + ELanguageType.Latvian] = "Instalācijas failu lejupielāde...{0}%";
            LanguageDic["10019" + ELanguageType.Romanian] = "Descărcarea fișierelor de instalare...{0}%";
            LanguageDic["10019" + ELanguageType.ChineseTraditional] = "主程式下載中...{0}%";


            // Message 10020 is the main-program extraction status with a {0} percentage slot. It
            // is the last message id defined.
            LanguageDic["10020" + ELanguageType.ChineseSimplified] = "主程序解压中...{0}%";
            LanguageDic["10020" + ELanguageType.English] = "Decompressing installation files...{0}%";
            LanguageDic["10020" + ELanguageType.Japanese] = "インストールファイルを解凍中...{0}%";
            LanguageDic["10020" + ELanguageType.Korean] = "설치 파일 압축 해제 중...{0}%";
            LanguageDic["10020" + ELanguageType.PortugueseBrazil] = "Descompactando arquivos de instalação...{0}%";
            LanguageDic["10020" + ELanguageType.Spanish] = "Descomprimiendo archivos de instalación...{0}%";
            LanguageDic["10020" + ELanguageType.French] = "Décompression des fichiers d'installation...{0}%";
            LanguageDic["10020" + ELanguageType.German] = "Installationsdateien werden dekomprimiert...{0}%";
            LanguageDic["10020" + ELanguageType.Russian] = "Распаковка установочных файлов...{0}%";
            LanguageDic["10020" + ELanguageType.Hungarian] = "Telepítő fájlok kicsomagolása...{0}%";
            LanguageDic["10020" + ELanguageType.Ukrainian] = "Розпакування установчих файлів...{0}%";
            LanguageDic["10020" + ELanguageType.Dutch] = "Installatiebestanden worden uitgepakt...{0}%";
            LanguageDic["10020" + ELanguageType.Swedish] = "Dekomprimerar installationsfiler...{0}%";
            LanguageDic["10020" + ELanguageType.Danish] = "Dekomprimerer installationsfiler...{0}%";
            LanguageDic["10020" + ELanguageType.Finnish] = "Asennustiedostojen purku...{0}%";
            LanguageDic["10020" + ELanguageType.Thai] = "กำลังแตกไฟล์การติดตั้ง...{0}%";
            LanguageDic["10020" + ELanguageType.Vietnamese] = "Đang giải nén các tệp cài đặt...{0}%";
            LanguageDic["10020" + ELanguageType.Turkish] = "Yükleme dosyaları açılıyor...{0}%";
            LanguageDic["10020" + ELanguageType.Polish] = "Rozpakowywanie plików instalacyjnych...{0}%";
            LanguageDic["10020" + ELanguageType.Czech] = "Rozbalování instalačních souborů...{0}%";
            LanguageDic["10020" + ELanguageType.Estonian] = "Installeerimisfailide dekompressioon...{0}%";
            LanguageDic["10020" + ELanguageType.Persian] = "در حال استخراج فایل‌های نصب...{0}%";
            LanguageDic["10020" + ELanguageType.Armenian] = "Ապաքաղվում են ինստալացիոն ֆայլերը...{0}%";
            LanguageDic["10020" + ELanguageType.Latvian] = "Instalācijas failu izpakošana...{0}%";
            LanguageDic["10020" + ELanguageType.Romanian] = "Dezarhivarea fișierelor de instalare...{0}%";
            LanguageDic["10020" + ELanguageType.ChineseTraditional] = "主程式解壓縮中...{0}%";
        }
        /// <summary>
        /// 获取组合key对应的文本
        /// </summary>
        /// <param name="_key">组合key</param>
        public static string GetLanguageText(string _key)
        {
            // Unknown keys return string.Empty rather than throwing. That includes keys built with
            // a language that has no entries, such as Italian or Greek from GetSystemLanguage. A
            // null _key makes the Dictionary throw ArgumentNullException.
            string content = string.Empty;
            // TryGetValue sets content to null when the key is absent, so the line below restores
            // the empty-string result.
            if (!LanguageDic.TryGetValue(_key, out content))
            {
                content = string.Empty;
            }
            return content;
        }

        /// <summary>
        /// 获取当前操作系统的语言
        /// CultureInfo.CurrentCulture.Name.Equals("zh-CN") => "zh-CN" or CultureInfo.CurrentCulture.Name.Equals("zh-CHS") => "zh-CHS" or zh-Hans
        /// </summary>
        /// <returns>返回当前操作系统的语言</returns>
        public static ELanguageType GetSystemLanguage()
        {
            // English is the default for any two-letter code not listed below, including the
            // invariant culture's "iv".
            ELanguageType _language = ELanguageType.English;
            // Only the neutral language code is switched on, so regional variants share one
            // mapping. Chinese is the only case that also inspects the full culture name.
            switch (CultureInfo.CurrentCulture.TwoLetterISOLanguageName)
            {
                // Several mapped values, such as Afrikaans, Albanian, Arabic, Catalan, Croatian,
                // Greek and Italian, have no entries in LanguageDic, so GetLanguageText returns
                // string.Empty for them.
                case "af":
                    _language = ELanguageType.Afrikaans;
                    break;
                case "sq":
                    _language = ELanguageType.Albanian;
                    break;
                case "ar":
                    _language = ELanguageType.Arabic;
                    break;
                case "hy":
                    _language = ELanguageType.Armenian;
                    break;
                // Codes listed with English make the fallback explicit for those languages. They
                // behave the same as unlisted codes.
                case "bn":
                    _language = ELanguageType.English;
                    break;
                case "bs":
                    _language = ELanguageType.English;
                    break;
                case "ca":
                    _language = ELanguageType.Catalan;
                    break;
                case "hr":
                    _language = ELanguageType.Croatian;
                    break;
                case "cs":
                    _language = ELanguageType.Czech;
                    break;
                case "da":
                    _language = ELanguageType.Danish;
                    break;
                case "nl":
                    _language = ELanguageType.Dutch;
                    break;
                case "en":
                    _language = ELanguageType.English;
                    break;
                case "et":
                    _language = ELanguageType.Estonian;
                    break;
                case "tl"://无菲律宾语
                    _language = ELanguageType.English;
                    break;
                case "fi":
                    _language = ELanguageType.Finnish;
                    break;
                case "fr":
                    _language = ELanguageType.French;
                    break;
                case "de":
                    _language = ELanguageType.German;
                    break;
                case "el":
                    _language = ELanguageType.Greek;
                    break;
                case "gu":
                    _language = ELanguageType.English;
                    break;
                case "hi":
                    _language = ELanguageType.English;
                    break;
                case "hu":
                    _language = ELanguageType.Hungarian;
                    break;
                case "is":
                    _language = ELanguageType.Icelandic;
                    break;
                case "id":
                    _language = ELanguageType.Indonesian;
                    break;
                case "it":
                    _language = ELanguageType.Italian;
                    break;
                case "ja":
                    _language = ELanguageType.Japanese;
                    break;
                case "jw":
                    _language = ELanguageType.English;
                    break;
                case "kn":
                    _language = ELanguageType.English;
                    break;
                case "km":
                    _language = ELanguageType.English;
                    break;
                case "ko":
                    _language = ELanguageType.Korean;
                    break;
                case "la":
                    _language = ELanguageType.English;
                    break;
                case "lv":
                    _language = ELanguageType.Latvian;
                    break;
                case "lt":
                    _language = ELanguageType.Lithuanian;
                    break;
                case "mk":
                    _language = ELanguageType.Macedonian;
                    break;
                case "ml":
                    _language = ELanguageType.Malayalam;
                    break;
                case "mr":
                    _language = ELanguageType.English;
                    break;
                case "ne":
                    _language = ELanguageType.English;
                    break;
                case "no":
                    _language = ELanguageType.Norwegian;
                    break;
                case "pl":
                    _language = ELanguageType.Polish;
                    break;
                // Every Portuguese culture, whether Brazil or Portugal, maps to PortugueseBrazil,
                // the only Portuguese text set.
                case "pt":
                    _language = ELanguageType.PortugueseBrazil;
                    break;
                case "pa":
                    _language = ELanguageType.English;
                    break;
                case "ro":
                    _language = ELanguageType.Romanian;
                    break;
                case "ru":
                    _language = ELanguageType.Russian;
                    break;
                // Serbian maps to SerboCroatian, which InitLnaguage gives no text for.
                case "sr":
                    _language = ELanguageType.SerboCroatian;
                    break;
                case "si":
                    _language = ELanguageType.English;
                    break;
                case "sk":
                    _language = ELanguageType.Slovak;
                    break;
                case "sl":
                    _language = ELanguageType.Slovenian;
                    break;
                case "es":
                    _language = ELanguageType.Spanish;
                    break;
                case "su":
                    _language = ELanguageType.English;
                    break;
                case "sv":
                    _language = ELanguageType.Swedish;
                    break;
                case "ta":
                    _language = ELanguageType.English;
                    break;
                case "te":
                    _language = ELanguageType.English;
                    break;
                case "th":
                    _language = ELanguageType.Thai;
                    break;
                case "tr":
                    _language = ELanguageType.Turkish;
                    break;
                case "uk":
                    _language = ELanguageType.Ukrainian;
                    break;
                case "ur":
                    _language = ELanguageType.English;
                    break;
                case "vi":
                    _language = ELanguageType.Vietnamese;
                    break;
                case "cy":
                    _language = ELanguageType.English;
                    break;
                case "xh":
                    _language = ELanguageType.English;
                    break;
                case "yi":
                    _language = ELanguageType.English;
                    break;
                case "zu":
                    _language = ELanguageType.English;
                    break;
                // Persian ("fa") is one of the right-to-left languages that does have a full text
                // set.
                case "fa":
                    _language = ELanguageType.Persian;
                    break;
                case "zh":
                    // Simplified is chosen for "zh-CN", the legacy "zh-CHS", or any name
                    // containing "zh-Hans", e.g. "zh-Hans-HK". All other Chinese names, such as
                    // "zh-TW", "zh-HK", "zh-SG" or "zh-Hant", fall to Traditional.
                    if (CultureInfo.CurrentCulture.Name.Equals("zh-CN") ||
CultureInfo.CurrentCulture.Name.Equals("zh-CHS") ||
CultureInfo.CurrentCulture.Name.IndexOf("zh-Hans") > -1)
                    {
                        _language = ELanguageType.ChineseSimplified;
                    }
                    else
                    {
                        _language = ELanguageType.ChineseTraditional;
                    }
                    break;
            }
            // The result is always an ELanguageType value, never null. Whether text exists for it
            // depends on the entries InitLnaguage created.
            return _language;
        }
    }
}
