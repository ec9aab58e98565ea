using ExamCreator.ServiceClasses;

namespace ExamCreator.DataClass
{
    /// <summary>
    /// The key pair of an exam file: the public key is stored in the file, the private key
    /// protects its questions.
    /// </summary>
    public class KeyPair
    {
        public string PublicKey { get; set; } = "";

        public string PrivateKey { get; set; } = "";

        public string Profile { get; set; } = "";

        public KeyPair() { }

        public KeyPair(string publicKey, string privateKey)
        {
            PublicKey = publicKey;
            PrivateKey = privateKey;
        }

        /// <summary>
        /// A file's signature is the public key shifted by the private key's char codes.
        /// </summary>
        public static bool Verify(string privateKey, string publicKey, string signature)
        {
            if (string.IsNullOrEmpty(privateKey) || string.IsNullOrEmpty(publicKey)) return false;
            return TextUtilities.AddCharCodes(privateKey, publicKey) == signature;
        }
    }
}
