/*
 * Checks that a LoggerHandler on a GameObject named "Logger" writes each Debug log call into one
 * HTML page under the data path's Logger folder, with a severity class and icon for each line, and
 * stops writing once its object is deactivated, leaving the page ending with the closing div and
 * body tags.
 */
using System.IO;
using AssemblyCSharp;
using UnityEngine;
using Xunit;

namespace Tests.Tools
{
    public class LoggerHandlerTests : EngineTest
    {
        [Fact]
        public void EachLogLineLandsInTheHtmlPageUnderLoggerUntilTheHandlerIsDisabled()
        {
            var go = new GameObject("Logger");
            go.AddComponent<LoggerHandler>();

            Debug.LogWarning("door is locked");
            Debug.Log("hero saved");
            // Deactivating the object is what detaches the handler here, so the error logged next
            // must be absent from the page.
            go.SetActive(false);
            Debug.LogError("after the handler");

            string[] pages = Directory.GetFiles(Path.Combine(DataPath, "Logger"), "*.html");
            Assert.Single(pages);
            string page = File.ReadAllText(pages[0]);
            Assert.StartsWith("<!DOCTYPE html>", page);
            Assert.Contains("class=\"StackTrace Warning\"><div onclick=\"Hide(this)\"><span class=\"WarningIcon\">door is locked</span>", page);
            Assert.Contains("<span class=\"LogIcon\">hero saved</span>", page);
            Assert.DoesNotContain("after the handler", page);
            Assert.EndsWith("</div></body>" + System.Environment.NewLine, page);
        }
    }
}
