/*
 * Checks that KeyPair.Verify accepts a signature made by shifting the public key with the pair's
 * private key, and rejects the same signature checked against a different private key.
 */
using ExamCreator.DataClass;
using ExamCreator.ServiceClasses;
using Xunit;

namespace ExamCreator.Tests
{
    public class KeyPairTests
    {
        [Fact]
        public void VerifyAcceptsThePairsOwnSignatureOnly()
        {
            var pair = new KeyPair("public-key-123", "private");
            string signature = TextUtilities.AddCharCodes(pair.PrivateKey, pair.PublicKey);

            Assert.True(KeyPair.Verify(pair.PrivateKey, pair.PublicKey, signature));
            Assert.False(KeyPair.Verify("another", pair.PublicKey, signature));
        }
    }
}
