using Xunit;

namespace CloudService.Tests
{
    [Collection("server")]
    public class LoginTests
    {
        readonly StandInServer server;

        public LoginTests(StandInServer server)
        {
            this.server = server;
        }

        [Fact]
        public void LoginReadsCardsKeysAndCertificates()
        {
            Assert.Equal(0u, server.Login("alice"));
            SoftcardData card = server.Card("1111000000000002");
            Assert.Equal(2, card.certificates.Count);
            Assert.Equal(2048, CloudData.getPubKeyLen(card.public_keys[0]));
        }
    }
}
