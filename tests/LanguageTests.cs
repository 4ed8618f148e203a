/*
 * Loads Language.xml from the test output folder and checks that LList lists exactly English and
 * 中文 in that order. It then checks that each language has every node in the list and that its
 * firmware label list has 17 lines.
 */
using System;
using System.IO;
using System.Xml;
using Xunit;

namespace DordeNia.Tests
{
    public class LanguageTests
    {
        // Read as Window1.LoadLangList and LoadLanguage read it: spaces dropped, one entry a line.
        private static string[] Lines(XmlNode node)
        {
            // Because spaces are removed, no entry can contain one. Splitting on both \r and \n
            // with empty entries removed gives the same lines for CRLF and LF files and drops
            // blank lines.
            return node.InnerText.Replace(" ", "").Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public void EveryLanguageHasEveryNodeWindow1Reads()
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(Path.Combine(AppContext.BaseDirectory, "Language.xml"));
            XmlNode root = xmlDoc.SelectSingleNode("Language");
            string[] langs = Lines(root.SelectSingleNode("LList"));
            Assert.Equal(new[] { "English", "中文" }, langs);

            string[] nodes = { ".Tab.state", ".Tab.CtrGain", ".Tab.Balance", ".Tab.joystick", ".Tab.firmware", ".Tab.Pid",
                               ".Button.Read", ".Button.Write", ".Button.Import", ".Button.Export", ".Tab.FlightFrame",
                               ".Tab.state.LabStr", ".Tab.CtrGain.LabStr", ".Tab.Balance.LabStr", ".Tab.joystick.LabStr",
                               ".Tab.firmware.LabStr", ".Tab.Pid.LabStr",
                               ".UpdateErr", ".FileErr", ".SwVerErr", ".ToolsVerErr", ".SetLevel", ".ParModeConf", ".AppyRunAlready" };
            foreach (string lang in langs)
            {
                foreach (string node in nodes)
                    Assert.True(root.SelectSingleNode(lang + node) != null, lang + node + " is missing");
                // The count is exact, so adding or removing a firmware label line in any language
                // fails the test.
                Assert.Equal(17, Lines(root.SelectSingleNode(lang + ".Tab.firmware.LabStr")).Length);
            }
        }
    }
}
