/*
 * Sends test mail through the server's TestEmail route and reads the .eml files that land in the
 * fixture's mail folder, finding each test's message by a subject made unique with a GUID.
 */
using Xunit;

namespace ERPServer.Tests
{
    [Collection("api")]
    public class MailTests
    {
        private readonly ApiFixture _api;

        public MailTests(ApiFixture api)
        {
            _api = api;
        }

        /// <summary>
        /// Sender, password, receiver, subject and body all travel in the query string; the body is
        /// "Body of" plus the subject, with + standing for a space.
        /// </summary>
        private static string Query(string receiver, string subject) =>
            $"api/TestEmail?_senderEmailAddress=sender@example.com&_senderPassword=secret&receiverEmailAddress={receiver}&subject={subject}&body=Body+of+{subject}";

        [Fact]
        public async Task TestEmailLandsInTheMailServer()
        {
            string subject = "Hi" + Guid.NewGuid().ToString("N");
            (await (await _api.SignIn()).GetAsync(Query("someone@example.com", subject))).EnsureSuccessStatusCode();
            // Single fails if no file, or more than one, contains this subject.
            var message = Directory.GetFiles(_api.MailFolder, "*.eml").Select(File.ReadAllText).Single(m => m.Contains(subject));
            Assert.Contains("From: sender@example.com", message);
            Assert.Contains("To: someone@example.com", message);
            Assert.Contains("Subject: " + subject, message);
            Assert.Contains("Body of " + subject, message);
        }

        [Fact]
        public async Task EmptyReceiverSendsNothing()
        {
            // An empty receiver still answers success but writes no message file.
            string subject = "Empty" + Guid.NewGuid().ToString("N");
            (await (await _api.SignIn()).GetAsync(Query("", subject))).EnsureSuccessStatusCode();
            Assert.DoesNotContain(Directory.GetFiles(_api.MailFolder, "*.eml").Select(File.ReadAllText), m => m.Contains(subject));
        }
    }
}
