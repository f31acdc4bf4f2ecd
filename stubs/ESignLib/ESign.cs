// Stand-in for the e-signature library ESignLib (not served). It does what the mail server asks of
// it: it reads the private key and certificate from a PKCS#12 file and signs a file into
// "<file>.p7s", a CMS (PKCS#7) SignedData holding the file itself (or a detached signature).
using System;
using System.IO;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Utilities.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ESignLib
{
    public class ESign
    {
        private AsymmetricKeyParameter key;
        private X509Certificate cert;

        /// <summary>The text of the last error.</summary>
        public string ErrorStr { get; private set; } = string.Empty;

        /// <summary>Loads the library from the folder given (here there is nothing to load).</summary>
        public bool InitLib(string path)
        {
            ErrorStr = string.Empty;
            return true;
        }

        public void ClearPrivKey()
        {
            key = null;
            cert = null;
        }

        /// <summary>Reads the private key and its certificate from a PKCS#12 file.</summary>
        public bool ReadPrivKeyFromFile(string fileName, string password)
        {
            try
            {
                using (var fs = File.OpenRead(fileName))
                {
                    var store = new Pkcs12StoreBuilder().Build();
                    store.Load(fs, (password ?? string.Empty).ToCharArray());
                    string alias = store.Aliases.Cast<string>().FirstOrDefault(store.IsKeyEntry);
                    if (alias == null)
                    {
                        ErrorStr = "No private key in " + fileName;
                        return false;
                    }
                    key = store.GetKey(alias).Key;
                    cert = store.GetCertificate(alias).Certificate;
                }
                return true;
            }
            catch (Exception ex)
            {
                ErrorStr = ex.Message;
                return false;
            }
        }

        /// <summary>Signs fileName into fileName + ".p7s"; detached leaves the file's content out of it.</summary>
        public bool SignFile(string fileName, bool detached)
        {
            if (key == null)
            {
                ErrorStr = "The private key is not read";
                return false;
            }
            try
            {
                var gen = new CmsSignedDataGenerator();
                gen.AddSigner(key, cert, CmsSignedGenerator.DigestSha256);
                gen.AddCertificates(CollectionUtilities.CreateStore(new List<X509Certificate> { cert }));
                CmsSignedData signed = gen.Generate(new CmsProcessableByteArray(File.ReadAllBytes(fileName)), !detached);
                File.WriteAllBytes(fileName + ".p7s", signed.GetEncoded());
                return true;
            }
            catch (Exception ex)
            {
                ErrorStr = ex.Message;
                return false;
            }
        }
    }
}
