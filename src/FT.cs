/*
 * Gathers small helpers: a logger that appends lines to one shared file, two settings read from
 * appSettings, and a TripleDES decryptor. LogWriter forwards to ErrorLog, so both use the same
 * lock and file. Each setting is read again on every get and is null when its key is absent.
 */
using System;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace FT.GenericBL
{
    public class ErrorLog
    {
        /// <summary>
        /// Serializes appends from concurrent requests in this AppDomain, since simultaneous
        /// AppendAllText calls on one file can fail with a sharing error.
        /// </summary>
        private static readonly object logLock = new object();

        /// <summary>Appends a dated line to the site's log file, App_Data/log.txt.</summary>
        public static void WriteLog(string strPage, string strMethod, string strMessage)
        {
            string strDir = Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data");
            lock (logLock)
            {
                Directory.CreateDirectory(strDir);
                File.AppendAllText(Path.Combine(strDir, "log.txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " | " + strPage + " | " + strMethod + " | " + strMessage + Environment.NewLine);
            }
        }
    }

    public class GenericConfigManager
    {
        public static string ODIN_CONN_STRING
        {
            get { return ConfigurationManager.AppSettings["ODIN_CONN_STRING"]; }
        }
    }
}

namespace FT.TradingBL
{
    public class ConfigManager
    {
        public static string WAVE_API_KEY
        {
            get { return ConfigurationManager.AppSettings["WAVE_API_KEY"]; }
        }
    }

    public class CommonMethods
    {
        /// <summary>Decrypts base64 text: TripleDES, ECB, PKCS7, keyed by the MD5 hash of the key's UTF-8 bytes.</summary>
        public static string DecryptTDES(string cipherText, string key)
        {
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            using (MD5 md5 = MD5.Create())
            using (TripleDES tdes = TripleDES.Create())
            {
                // MD5 yields 16 bytes, so TripleDES takes a two-part key, with the first part
                // reused as the third.
                tdes.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
                tdes.Mode = CipherMode.ECB;
                tdes.Padding = PaddingMode.PKCS7;
                using (ICryptoTransform decryptor = tdes.CreateDecryptor())
                {
                    // A non-base64 cipherText throws FormatException at FromBase64String; a wrong
                    // key usually throws CryptographicException here when the PKCS7 padding does
                    // not check out.
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length));
                }
            }
        }
    }
}

namespace FT
{
    public class LogWriter
    {
        /// <summary>Writes a failure to the same log file as FT.GenericBL.ErrorLog.</summary>
        public static void WriteLog(string strPage, string strMethod, string strMessage, string strSource)
        {
            // The source is put ahead of the message, so the line reads page | method | source |
            // message.
            FT.GenericBL.ErrorLog.WriteLog(strPage, strMethod, strSource + " | " + strMessage);
        }
    }
}
