/*
 * Saves an InvitationEmail with a body, a subject, a sender and a flipped IsHtml, then ends the
 * session. It reloads the email by id and checks that all four values survive storage.
 */
namespace TestNAssess
{
    using Microsoft.VisualStudio.TestTools.UnitTesting;
    using MyNHibernateContrib;
    using NAssess;
    using NAssess.FollowUp;
    using System.Net.Mail;

    [TestClass()]
    public class StudyEventEmailTest : TestBase
    {

        [TestMethod()]
        public void StudyEventEmailPersistenceTest()
        {
            InvitationEmail save = new InvitationEmail();

            save.Body = @"some body";
            save.Subject = "some subject";
            // Inverting the default makes the stored flag differ from what a fresh object would
            // have.
            save.IsHtml = !save.IsHtml;
            save.From = new MailAddress("addr@here.com", "somebody");

            mgr.Save(save);

            DbMgr.EndSession();

            Email result = DbMgr.Get<InvitationEmail>(save.Id);

            Assert.AreEqual(save.Body, result.Body);
            Assert.AreEqual(save.Subject, result.Subject);
            Assert.AreEqual(save.From, result.From);
            Assert.AreEqual(save.IsHtml, result.IsHtml);
        }

    }
}
