/*
 * Keeps the program's settings in two stores. Per-user options are string entries in one registry
 * key, and flags are stored as "1" or "0". Administrator values are read from appSettings and are
 * never written. A missing user entry falls back to a default chosen by each getter, while a
 * missing admin UI flag counts as on. The identity provider data is hex text: getEncodedClientID
 * encrypts it and adds an HMAC, and getDecodedClientID checks and opens it. Both use two keys that
 * deriveKey makes from the product name. Config's own methods never read or write the static
 * fields.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace CloudService
{
    /// <summary>
    /// The program's settings. The user's options live in the registry under
    /// HKEY_CURRENT_USER\Software\CloudService. What an administrator sets (service addresses,
    /// IDPData, the UI flags, the PAdES templates and tuning) is read from appSettings of the
    /// program's .config file and has no setter. The static fields hold the state of this run.
    /// </summary>
    internal static class Config
    {
        /// <summary>
        /// Path relative to the current user's hive, opened for reading by getUserValue and for
        /// writing by setUserValue.
        /// </summary>
        const string registryKey = @"Software\CloudService";

        public static bool autoLogin;
        public static string autoLoginUser = "";
        public static string autoLoginOtp = "";

        public static bool otpAuth;
        public static string otpAuthSeedFileName;
        public static string otpAuthConfigFileName;
        public static string otpAuthConfigCertName;
        public static string otpAuthCardPin;
        public static QRData otpAuthData;
        public static string otpAuthException;
        public static string otpAuthUserId;
        public static string otpAuthClientId;
        public static string otpAuthClientSecret;
        public static string otpAuthCardNo;
        public static string otpAuthCert;
        public static string otpAuthPubKey;

        static string getUserValue(string name)
        {
            // OpenSubKey opens read-only and gives null when the key does not exist yet, so
            // reading on a first run creates nothing; using releases the handle.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(registryKey))
            {
                // The "as string" cast turns a value stored with a non-string registry type into
                // null, so such an entry behaves as missing and the getter's default applies.
                return key == null ? null : key.GetValue(name) as string;
            }
        }

        /// <summary>
        /// A null value removes the entry.
        /// </summary>
        static void setUserValue(string name, string value)
        {
            // CreateSubKey opens the key writable and creates it when missing, so the first save
            // on a new machine works.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(registryKey))
            {
                // DeleteValue is called with throwOnMissingValue false, so clearing a setting that
                // was never saved does nothing, e.g. setLastUserName(null) on a first run.
                if (value == null)
                    key.DeleteValue(name, false);
                else
                    key.SetValue(name, value);
            }
        }

        static bool getUserFlag(string name, bool defaultValue)
        {
            string value = getUserValue(name);
            // Only an absent entry yields defaultValue; any stored text other than exactly "1"
            // reads as false, so "0", "true" or "" all give false.
            return value == null ? defaultValue : value == "1";
        }

        static void setUserFlag(string name, bool value)
        {
            setUserValue(name, value ? "1" : "0");
        }

        static string getAdminValue(string name)
        {
            // The AppSettings indexer gives null for a key missing from the .config file.
            return ConfigurationManager.AppSettings[name];
        }

        static bool getAdminFlag(string name)
        {
            // A missing key gives null, which is not "false", so the flag is on; the comparison is
            // exact, so "False" or "no" also leave it on.
            return getAdminValue(name) != "false";
        }

        static int getAdminNumber(string name, int defaultValue)
        {
            int value;
            // TryParse fails on null or non-numeric text, giving defaultValue; no range is
            // checked, so "0" or "-5" is returned as written.
            return int.TryParse(getAdminValue(name), out value) ? value : defaultValue;
        }

        public static CultureInfo getCultureInfo()
        {
            string name = getUserValue("Culture");
            // The stored name is what setCultureInfo wrote; a name the runtime does not know makes
            // the CultureInfo constructor throw.
            return name == null ? CultureInfo.CurrentUICulture : new CultureInfo(name);
        }

        /// <summary>
        /// Stores only the culture name, e.g. "en-US", which getCultureInfo turns back into a
        /// CultureInfo.
        /// </summary>
        public static void setCultureInfo(CultureInfo ci) { setUserValue("Culture", ci.Name); }

        /// <summary>
        /// Each user flag has its own default; Autostart is on until the user turns it off.
        /// </summary>
        public static bool getAutostart() { return getUserFlag("Autostart", true); }

        public static void setAutostart(bool value) { setUserFlag("Autostart", value); }

        public static bool getRememberLastUserName() { return getUserFlag("RememberLastUserName", true); }

        public static void setRememberLastUserName(bool value) { setUserFlag("RememberLastUserName", value); }

        /// <summary>
        /// Null when nothing was saved; passing null to the setter removes the entry again.
        /// </summary>
        public static string getLastUserName() { return getUserValue("LastUserName"); }

        public static void setLastUserName(string name) { setUserValue("LastUserName", name); }

        public static bool getShowLoginDialogOnAppRequest() { return getUserFlag("ShowLoginDialogOnAppRequest", true); }

        public static void setShowLoginDialogOnAppRequest(bool value) { setUserFlag("ShowLoginDialogOnAppRequest", value); }

        /// <summary>
        /// Defaults to off, unlike the app-request variant above, which defaults to on.
        /// </summary>
        public static bool getShowLoginDialogOnStart() { return getUserFlag("ShowLoginDialogOnStart", false); }

        public static void setShowLoginDialogOnStart(bool value) { setUserFlag("ShowLoginDialogOnStart", value); }

        public static bool getUnregisterCertsOnDisconnect() { return getUserFlag("UnregisterCertsOnDisconnect", true); }

        public static void setUnregisterCertsOnDisconnect(bool value) { setUserFlag("UnregisterCertsOnDisconnect", value); }

        public static bool getRememberPINinCSP() { return getUserFlag("RememberPINinCSP", false); }

        public static void setRememberPINinCSP(bool value) { setUserFlag("RememberPINinCSP", value); }

        public static bool getForgetPINinCSPonDisconnect() { return getUserFlag("ForgetPINinCSPonDisconnect", true); }

        public static void setForgetPINinCSPonDisconnect(bool value) { setUserFlag("ForgetPINinCSPonDisconnect", value); }

        /// <summary>
        /// Null means no proxy is stored; setProxy(null) deletes the entry.
        /// </summary>
        public static string getProxy() { return getUserValue("Proxy"); }

        public static void setProxy(string url) { setUserValue("Proxy", url); }

        public static string getPipeName() { return getUserValue("PipeName"); }

        public static void setPipeName(string name) { setUserValue("PipeName", name); }

        public static bool getUseKsp() { return getUserFlag("UseKsp", false); }

        public static void setUseKsp(bool value) { setUserFlag("UseKsp", value); }

        public static bool getHideCardsWithNoCerts() { return getUserFlag("HideCardsWithNoCerts", false); }

        public static void setHideCardsWithNoCerts(bool value) { setUserFlag("HideCardsWithNoCerts", value); }

        public static bool getHideExpiredCerts() { return getUserFlag("HideExpiredCerts", false); }

        public static void setHideExpiredCerts(bool value) { setUserFlag("HideExpiredCerts", value); }

        /// <summary>
        /// The template name is stored as text and is not checked against getPadesTemplateList.
        /// </summary>
        public static string getDefaultPadesTemplate() { return getUserValue("DefaultPadesTemplate"); }

        public static void setDefaultPadesTemplate(string name) { setUserValue("DefaultPadesTemplate", name); }

        /// <summary>
        /// Folder paths are stored verbatim; nothing here checks that they exist.
        /// </summary>
        public static string getDefaultMassPadesInFolder() { return getUserValue("DefaultMassPadesInFolder"); }

        public static void setDefaultMassPadesInFolder(string path) { setUserValue("DefaultMassPadesInFolder", path); }

        public static string getDefaultMassPadesOutFolder() { return getUserValue("DefaultMassPadesOutFolder"); }

        public static void setDefaultMassPadesOutFolder(string path) { setUserValue("DefaultMassPadesOutFolder", path); }

        public static string getDefaultMassPadesLogFileFolder() { return getUserValue("DefaultMassPadesLogFileFolder"); }

        public static void setDefaultMassPadesLogFileFolder(string path) { setUserValue("DefaultMassPadesLogFileFolder", path); }

        /// <summary>
        /// Returns the identity provider's address, and the client id and secret that IDPData
        /// holds encoded by getEncodedClientID.
        /// </summary>
        public static string getIdProviderAddress(string addrName, string dataName, ref string clientId, ref string clientSecret)
        {
            // The client id is decoded before the address is read, so a missing or undecodable
            // IDPData yields null even when the address entry exists.
            string data = getAdminValue(dataName);
            // The keys come from the product name, so data encoded under another product name
            // fails here and the provider counts as unconfigured.
            if (data == null || !getDecodedClientID(System.Windows.Forms.Application.ProductName, data, ref clientId, ref clientSecret))
                return null;
            return getAdminValue(addrName);
        }

        /// <summary>
        /// name is the appSettings key itself, so each card service entry has its own key.
        /// </summary>
        public static string getCloudCardAddress(string name) { return getAdminValue(name); }

        public static string getCloudCardAddressDescription(string name) { return getAdminValue(name); }

        public static string getSFSAddress() { return getAdminValue("SFSAddress"); }

        /// <summary>
        /// The templates are separated by '|', each one a name with an optional "(description)".
        /// </summary>
        public static string[] getPadesTemplateList()
        {
            string list = getAdminValue("PadesTemplateList");
            // Split keeps empty pieces: "A|B(desc)|" gives "A", "B(desc)" and an empty last entry.
            return list == null ? null : list.Split('|');
        }

        public static bool getMassPadesLogShowMethodTime(bool defaultValue)
        {
            string value = getAdminValue("MassPadesLogShowMethodTime");
            // Stricter than getAdminFlag: only the exact text "true" turns it on, and any other
            // text present turns it off.
            return value == null ? defaultValue : value == "true";
        }

        /// <summary>
        /// The thread counts and package length come back unchecked, so callers get zero or
        /// negative values as written.
        /// </summary>
        public static int getMassPadesPreSignThreadCount(int defaultValue) { return getAdminNumber("MassPadesPreSignThreadCount", defaultValue); }

        public static int getMassPadesPostSignThreadCount(int defaultValue) { return getAdminNumber("MassPadesPostSignThreadCount", defaultValue); }

        public static int getMassPadesSignMaxPackageLength(int defaultValue) { return getAdminNumber("MassPadesSignMaxPackageLength", defaultValue); }

        /// <summary>
        /// Each UI flag shows its feature unless appSettings holds exactly "false" for it.
        /// </summary>
        public static bool getUIShowCardList() { return getAdminFlag("UIShowCardList"); }
        public static bool getUIShowCardListRefresh() { return getAdminFlag("UIShowCardListRefresh"); }
        public static bool getUIShowCardManagement() { return getAdminFlag("UIShowCardManagement"); }
        public static bool getUIShowCardPersonalization() { return getAdminFlag("UIShowCardPersonalization"); }
        public static bool getUIShowCertImport() { return getAdminFlag("UIShowCertImport"); }
        public static bool getUIShowCertList() { return getAdminFlag("UIShowCertList"); }
        public static bool getUIShowCertManagement() { return getAdminFlag("UIShowCertManagement"); }
        public static bool getUIShowPadesMassSigning() { return getAdminFlag("UIShowPadesMassSigning"); }
        public static bool getUIShowCCardChangePin() { return getAdminFlag("UIShowCCardChangePin"); }
        public static bool getUIShowCCardChangePuk() { return getAdminFlag("UIShowCCardChangePuk"); }
        public static bool getUIShowCCardInit() { return getAdminFlag("UIShowCCardInit"); }
        public static bool getUIShowCCardResetPin() { return getAdminFlag("UIShowCCardResetPin"); }
        public static bool getUIShowCCertDelete() { return getAdminFlag("UIShowCCertDelete"); }
        public static bool getUIShowCCertDeleteRequests() { return getAdminFlag("UIShowCCertDeleteRequests"); }
        public static bool getUIShowCCertGenerateRequest() { return getAdminFlag("UIShowCCertGenerateRequest"); }
        public static bool getUIShowQCardChangePin() { return getAdminFlag("UIShowQCardChangePin"); }
        public static bool getUIShowQCardChangePuk() { return getAdminFlag("UIShowQCardChangePuk"); }
        public static bool getUIShowQCardInit() { return getAdminFlag("UIShowQCardInit"); }
        public static bool getUIShowQCardResetPin() { return getAdminFlag("UIShowQCardResetPin"); }
        public static bool getUIShowQCertDelete() { return getAdminFlag("UIShowQCertDelete"); }
        public static bool getUIShowQCertDeleteRequests() { return getAdminFlag("UIShowQCertDeleteRequests"); }
        public static bool getUIShowQCertGenerateRequest() { return getAdminFlag("UIShowQCertGenerateRequest"); }

        /// <summary>
        /// Encrypts user and key with AES under a key derived from the product name and seals the
        /// result with an HMAC. The output is hex, so it may stand in a URL's user info.
        /// </summary>
        public static string getEncodedClientID(string productName, string user, string key)
        {
            // Aes.Create uses CBC with PKCS7 padding and makes a random IV, so each call gives
            // different output for the same input.
            using (Aes aes = Aes.Create())
            {
                // SHA-256 yields 32 bytes, so the cipher runs as AES-256.
                aes.Key = deriveKey(productName, "enc");
                // A NUL joins user and key; decoding splits at the first NUL, so a NUL inside user
                // would move text into key.
                byte[] plain = Encoding.UTF8.GetBytes(user + "\0" + key);
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                // Layout is IV (16 bytes) then ciphertext, a whole number of 16-byte blocks. For
                // user "ab" and key "cd" the 5 plain bytes pad to one block, so data is 32 bytes.
                byte[] data = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(data, 0);
                cipher.CopyTo(data, aes.IV.Length);
                // The 32-byte HMAC over IV plus ciphertext is appended, so the example gives 64
                // bytes, which is 128 uppercase hex characters.
                return toHex(data) + toHex(seal(productName, data));
            }
        }

        /// <summary>
        /// Returns false for any text that getEncodedClientID did not make for this product.
        /// </summary>
        public static bool getDecodedClientID(string productName, string encoded, ref string user, ref string key)
        {
            try
            {
                // A non-hex pair throws a FormatException, which the catch turns into false; an
                // odd trailing character is dropped.
                byte[] all = fromHex(encoded);
                // Input shorter than 32 bytes gives a negative array size, which throws and is
                // caught as false.
                byte[] data = new byte[all.Length - 32];
                byte[] mac = new byte[32];
                Array.Copy(all, data, data.Length);
                Array.Copy(all, data.Length, mac, 0, 32);
                // At least 32 bytes must remain: a 16-byte IV and one cipher block. The MAC is
                // recomputed over IV plus ciphertext and compared as uppercase hex.
                if (data.Length < 32 || toHex(mac) != toHex(seal(productName, data)))
                    return false;
                using (Aes aes = Aes.Create())
                {
                    aes.Key = deriveKey(productName, "enc");
                    byte[] iv = new byte[16];
                    // The first 16 bytes are the IV that getEncodedClientID put in front of the
                    // ciphertext.
                    Array.Copy(data, iv, 16);
                    aes.IV = iv;
                    // A wrong key or damaged padding throws here and ends as false.
                    byte[] plain = aes.CreateDecryptor().TransformFinalBlock(data, 16, data.Length - 16);
                    // At most two parts, so NULs inside the key text stay in key.
                    string[] parts = Encoding.UTF8.GetString(plain).Split(new char[] { '\0' }, 2);
                    user = parts[0];
                    // Text with no NUL has a single part, so this index throws and the method
                    // returns false.
                    key = parts[1];
                    return true;
                }
            }
            catch
            {
                // Any failure, whether bad hex, bad length, MAC mismatch or bad padding, ends as
                // false, never as an exception.
                return false;
            }
        }

        static byte[] deriveKey(string productName, string use)
        {
            using (SHA256 sha = SHA256.Create())
            {
                // Hashing "enc:" or "mac:" before the product name gives separate keys for
                // encryption and for the HMAC.
                return sha.ComputeHash(Encoding.UTF8.GetBytes(use + ":" + productName));
            }
        }

        static byte[] seal(string productName, byte[] data)
        {
            using (HMACSHA256 hmac = new HMACSHA256(deriveKey(productName, "mac")))
            {
                // HMAC-SHA256 always gives 32 bytes, which is why decoding splits 32 bytes off the
                // end.
                return hmac.ComputeHash(data);
            }
        }

        static string toHex(byte[] data)
        {
            // BitConverter gives "0A-1F", and removing the dashes leaves "0A1F" in uppercase.
            return BitConverter.ToString(data).Replace("-", "");
        }

        static byte[] fromHex(string hex)
        {
            // Two characters make one byte, so a length of 129 reads 64 bytes and ignores the last
            // character.
            byte[] data = new byte[hex.Length / 2];
            for (int i = 0; i < data.Length; i++)
                data[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return data;
        }
    }
}
