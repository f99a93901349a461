/*
 * Static helpers for getting the current time and for storing objects as XML files, either plain
 * or passed through EncDec encryption. The time helpers read the Date header of a web response and
 * fall back to the local clock when that request fails in any way. The load methods read the whole
 * file and decrypt it with EncDec.Decrypt when a key is given. They then rebuild an object with an
 * XmlSerializer made from the runtime type of obj, which serves only as a type sample, so callers
 * must cast the result. The save methods serialize the same way and overwrite the target file.
 */
using Zenlelin.Common.Domain.Constants;
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;

namespace Zenlelin.Common.Encryption
{
    public class SSHUtilities
    {
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static DateTime GetCurrentDateFromWeb()
        {

            // The address comes from EncryptionConstants.RequestUri, and only the response headers
            // are used.
            var _req = WebRequest.Create(EncryptionConstants.RequestUri);
            // Timeout is in milliseconds, so a server silent for four seconds makes this throw,
            // which GetDate turns into a local-clock fallback.
            _req.Timeout = 4000;
            using (var _res = _req.GetResponse())
            {
                // The header is parsed in the fixed HTTP date format as UTC. AssumeUniversal
                // without AdjustToUniversal makes ParseExact return local time, matching the
                // DateTime.Now fallback. A missing header or other format throws.
                var _serverTime = DateTime.ParseExact(_res.Headers["date"], "ddd, dd MMM yyyy HH:mm:ss 'GMT'", CultureInfo.InvariantCulture.DateTimeFormat, DateTimeStyles.AssumeUniversal);
                _res.Close();
                return _serverTime;
            }
        }

        public static DateTime GetCurrentDateFromLocalSystem()
        {
            return DateTime.Now;
        }

        /// <summary>
        /// first tries to get the time from web and if unsuccessful it gets the time from local system
        /// </summary>
        public static DateTime GetDate()
        {
            var dt = DateTime.MinValue;
            try
            {
                // Any exception here, including timeouts and parse errors, is swallowed and
                // replaced by the local clock; the ref overload reports which source was used.
                dt = SSHUtilities.GetCurrentDateFromWeb();
            }
            catch
            {
                dt = SSHUtilities.GetCurrentDateFromLocalSystem();
            }
            return dt;
        }

        public static object DeserializeEncryptedFile(object obj, string fullPathCache, string secretKey)
        {
            // Only obj's runtime type is used; a new instance is returned.
            XmlSerializer _ser = new XmlSerializer(obj.GetType());
            using (StreamReader _rdr = new StreamReader(fullPathCache))
            {
                // The whole file is read and decrypted in one step before any XML parsing, so the
                // serializer only ever sees decrypted text.
                string _result = EncDec.Decrypt(_rdr.ReadToEnd(), true, secretKey);

                using (StringReader reader = new StringReader(_result))
                {
                    {
                        return _ser.Deserialize(reader);
                    }
                }
            }
        }

        /// <summary>
        /// loads the xml serialized object
        /// </summary>
        public static object Load(object obj, string fullPathCache)
        {
            // Reads unencrypted XML, as written by Save, straight from the file stream.
            XmlSerializer _ser = new XmlSerializer(obj.GetType());
            using (StreamReader reader = new StreamReader(fullPathCache))
            {
                {
                    return _ser.Deserialize(reader);
                }
            }
        }

        public static object DeserializeLoad(object obj, string fullPathCache, string secretKey)
        {
            XmlSerializer _ser = new XmlSerializer(obj.GetType());
            // Same result as DeserializeEncryptedFile, with the read-and-decrypt step moved into
            // DecryptedReadFile.
            string result = SSHUtilities.DecryptedReadFile(fullPathCache, secretKey);
            using (StringReader reader = new StringReader(result))
            {
                {
                    return _ser.Deserialize(reader);
                }
            }
        }

        private static string DecryptedReadFile(string fullPathCache, string secretKey)
        {
            using (StreamReader _rdr = new StreamReader(fullPathCache))
            {
                return EncDec.Decrypt(_rdr.ReadToEnd(), true, secretKey);
            }
        }

        public static void EncryptedSave(object obj, string fullPathCache, string secretKey, bool isFIPS = true)
        {
            var sb = new StringBuilder();
            StringWriter _writer = new StringWriter(sb);
            try
            {
                XmlSerializer _ser = new XmlSerializer(obj.GetType());
                // Serializing into a StringBuilder first lets the full XML text be encrypted as
                // one string.
                using (_writer = new StringWriter(sb))
                {
                    _ser.Serialize(_writer, obj);
                }

                // ToString returns the StringBuilder's contents, which stay readable after the
                // writer is disposed.
                string _unencryptedString = _writer.ToString();
                // isFIPS defaults to true and selects EncDec.Encrypt; false selects
                // EncDec.EncryptNotFIPS.
                string _encryptedString = isFIPS ? EncDec.Encrypt(_unencryptedString, true, secretKey) : EncDec.EncryptNotFIPS(_unencryptedString, true, secretKey);
                // The file is opened, and so truncated, only after serialization and encryption
                // succeed, so a failure before this point leaves any existing file as it was.
                using (StreamWriter _wrtr = new StreamWriter(fullPathCache))
                {
                    _wrtr.Write(_encryptedString);
                }
            }
            catch (Exception ex)
            {
                // Every failure is rethrown as a plain Exception with the same message and the
                // original as InnerException; callers needing the specific type must look there.
                throw new Exception(ex.Message, ex);
            }
        }

        public static DateTime GetDate(ref bool IsLocalTime)
        {
            var dt = DateTime.MinValue;
            try
            {
                // The flag is cleared before the attempt, so it ends true only when the web call
                // threw and the local clock was used.
                IsLocalTime = false;
                dt = SSHUtilities.GetCurrentDateFromWeb();
            }
            catch
            {
                IsLocalTime = true;
                dt = SSHUtilities.GetCurrentDateFromLocalSystem();
            }
            return dt;
        }

        /// <summary>
        /// Same result as DeserializeEncryptedFile, except the file is closed before deserializing
        /// starts.
        /// </summary>
        public static object DecryptedLoad(object obj, string fullPathCache, string secretKey)
        {
            XmlSerializer _ser = new XmlSerializer(obj.GetType());
            string result;
            using (StreamReader _rdr = new StreamReader(fullPathCache))
            {
                result = EncDec.Decrypt(_rdr.ReadToEnd(), true, secretKey);
            }

            using (StringReader reader = new StringReader(result))
            {
                {
                    return _ser.Deserialize(reader);
                }
            }
        }

        /// <summary>
        /// saves the serialized object to the harddrive, if you want to use encyrption see 'EncryptedSave' with 'secretKey' param
        /// </summary>
        public static void Save(object obj, string fullPathCache)
        {
            try
            {
                XmlSerializer _ser = new XmlSerializer(obj.GetType());

                // Unlike EncryptedSave, this serializes directly into the file, which is truncated
                // as soon as it is opened, before serialization begins.
                using (StreamWriter _wrtr = new StreamWriter(fullPathCache))
                {
                    _ser.Serialize(_wrtr, obj);
                }
            }
            catch (Exception ex)
            {
                // Wrapped the same way as in EncryptedSave, with the original exception as
                // InnerException.
                throw new Exception(ex.Message, ex);
            }
        }
    }
}
