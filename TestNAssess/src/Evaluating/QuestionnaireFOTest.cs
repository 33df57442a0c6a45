/*
 * Checks that a questionnaire built over the embedded test codebook renders as XSL-FO and, through
 * a pluggable engine, as PDF. getQuestionnaire gives each test a fresh questionnaire. ToFO turns
 * it into an FO stream, and ToPdf passes it on to the engine set as PdfEngine.
 */
namespace TestNAssess.Evaluating
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Xml;
    using Microsoft.VisualStudio.TestTools.UnitTesting;
    using NAssess.Engines;
    using NAssess.Engines.Questionnaire;
    using NAssess.Evaluating;
    using NerdBank.Tools;

    [TestClass()]
    public class QuestionnaireFOTest
    {
        private static Questionnaire getQuestionnaire()
        {
            XmlDocument ddiXmlDoc = new XmlDocument();
            ddiXmlDoc.LoadXml(EmbeddedResources.LoadFileFromAssemblyWithNamespace("/Evaluating/testddi.xml", "TestNAssess"));
            Questionnaire questionnaire = new Questionnaire();
            questionnaire.Codebook = new Ddi(ddiXmlDoc);
            // The consent, introduction and closing are HTML fragments whose text must reach the
            // FO.
            questionnaire.Consent = "<p>I <b>consent</b>.</p>";
            questionnaire.Introduction = "<p>Welcome.</p>";
            questionnaire.ClosingStatement = "<p>Thank you.</p>";
            return questionnaire;
        }

        [TestMethod()]
        public void ToFOTest()
        {
            XmlDocument fo = new XmlDocument();
            fo.Load(getQuestionnaire().ToFO());
            Assert.AreEqual("http://www.w3.org/1999/XSL/Format", fo.DocumentElement.NamespaceURI);
            // InnerText joins text across elements, so "consent" is found inside its <b>. The
            // strings not set in getQuestionnaire must come from the test codebook.
            foreach (string text in new string[] { "consent", "Welcome.", "Section A", "How often do you feel so?", "Cheerful", "Does not apply", "Your name", "Section B", "Your weight in kg", "Section C", "Comments", "Thank you." })
                StringAssert.Contains(fo.InnerText, text);
        }

        /// <summary>Section B's weight question moved into a group within its group.</summary>
        [TestMethod()]
        public void ToFONestedGroupTest()
        {
            Questionnaire questionnaire = getQuestionnaire();
            XmlDocument ddi = questionnaire.Codebook.Xml;
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(ddi.NameTable);
            nsmgr.AddNamespace("ddi", Ddi.DdiUri);
            // The XPath uses a prefix, so the DDI namespace has to be registered with the manager
            // first.
            XmlElement body = (XmlElement)ddi.SelectSingleNode("//ddi:varGrp[@ID='body']", nsmgr);
            // A shallow clone copies the group's attributes but none of its children. It becomes
            // the new group "weight", holding Vweight, while body keeps only Vage and names weight
            // as its subgroup, so the weight question is reached only through nesting.
            XmlElement weight = (XmlElement)body.ParentNode.InsertAfter(body.CloneNode(false), body);
            weight.SetAttribute("ID", "weight");
            weight.SetAttribute("var", "Vweight");
            body.SetAttribute("var", "Vage");
            body.SetAttribute("varGrp", "weight");
            // The codebook is rebuilt from the edited XML so the questionnaire sees the new
            // grouping.
            questionnaire.Codebook = new Ddi(ddi);
            XmlDocument fo = new XmlDocument();
            fo.Load(questionnaire.ToFO());
            StringAssert.Contains(fo.InnerText, "Your weight in kg");
        }

        [TestMethod()]
        [ExpectedException(typeof(ArgumentException))]
        public void ToFOUnwritableStreamTest()
        {
            // A MemoryStream over a fixed array created with writable false cannot be written to,
            // and ToFO must refuse it with ArgumentException.
            getQuestionnaire().ToFO(new MemoryStream(new byte[0], false));
        }

        /// <summary>Renders the FO to PDF with Apache FOP (Debian's fop).</summary>
        private class FopEngine : IFOtoPdfEngine
        {
            public Stream PdfStream { get; set; }

            public void Render(Stream foStream)
            {
                // GetTempFileName creates an empty file, which File.Create then overwrites with
                // the FO. The PDF goes beside it under the same name plus ".pdf".
                string fo = Path.GetTempFileName(), pdf = fo + ".pdf";
                using (Stream file = File.Create(fo)) foStream.CopyTo(file);
                // Runs fop quietly, straight from the PATH without the shell, so fop must be
                // installed for this test.
                Process fop = Process.Start(new ProcessStartInfo("fop", "-q -fo " + fo + " -pdf " + pdf) { UseShellExecute = false });
                fop.WaitForExit();
                Assert.AreEqual(0, fop.ExitCode, "fop failed");
                using (Stream file = File.OpenRead(pdf)) file.CopyTo(PdfStream);
                File.Delete(fo);
                File.Delete(pdf);
            }
        }

        [TestMethod()]
        public void ToPdfTest()
        {
            Questionnaire questionnaire = getQuestionnaire();
            questionnaire.PdfEngine = new PluggablePdf(new FopEngine());
            MemoryStream pdf = new MemoryStream();
            questionnaire.ToPdf(pdf);
            // Every PDF file starts with the header "%PDF-", so its first five bytes show that fop
            // wrote a PDF.
            StringAssert.StartsWith(Encoding.ASCII.GetString(pdf.ToArray(), 0, 5), "%PDF-");
        }
    }
}
