/*
 * Checks two dialogue helpers. A Chat Mapper project saved as XML comes back with its title,
 * fields, root flag and condition string, whether loaded from the file or from a TextAsset holding
 * the file's text. A subtitle panel given to an override controls component is hidden once the
 * component starts.
 */
using System;
using System.IO;
using System.Text;
using PixelCrushers.DialogueSystem;
using PixelCrushers.DialogueSystem.ChatMapper;
using UnityEngine;
using Xunit;

namespace Tests.Tools
{
    /// <summary>The dialogue helpers: Chat Mapper project XML saved and loaded, per-actor override controls.</summary>
    public class ChatMapperToolsTests : EngineTest
    {
        [Fact]
        public void AProjectSavedAsUtf16XmlLoadsBackFromTheFileAndFromATextAsset()
        {
            var project = new ChatMapperProject { Title = "Town", Author = "Dev" };
            var talk = new ChatMapperConversation { ID = 4 };
            talk.Fields.Add(new ChatMapperField { Type = "Text", Title = "Title", Value = "Kevin/Talk" });
            talk.DialogEntries.Add(new ChatMapperDialogEntry { ID = 1, IsRoot = true, ConditionsString = "Variable[\"Gold\"] > 2" });
            project.Assets.Conversations.Add(talk);
            // Written under the test's DataPath, where each run has its own files.
            string file = Path.Combine(DataPath, "town.xml");

            ChatMapperTools.Save(project, file);
            byte[] bytes = File.ReadAllBytes(file);
            Assert.Equal(new byte[] { 0xFF, 0xFE }, new[] { bytes[0], bytes[1] }); // UTF-16 LE with its mark

            // Both load paths run the same asserts; the condition string has to come back with its
            // quotes and its greater-than sign.
            foreach (ChatMapperProject back in new[] { ChatMapperTools.Load(file), ChatMapperTools.Load(new TextAsset(File.ReadAllText(file))) })
            {
                Assert.Equal("Town", back.Title);
                ChatMapperConversation c = back.Assets.Conversations[0];
                Assert.Equal("Kevin/Talk", c.Fields[0].Value);
                Assert.True(c.DialogEntries[0].IsRoot);
                Assert.Equal("Variable[\"Gold\"] > 2", c.DialogEntries[0].ConditionsString);
            }
        }

        [Fact]
        public void OverrideControlsAreHiddenWhenTheSceneStarts()
        {
            var go = new GameObject("Kevin");
            // Inactive while the subtitle controls are assigned, so the component sees them on its
            // first start.
            go.SetActive(false);
            var line = new GameObject("Line").AddComponent<UnityEngine.UI.Text>();
            var panel = new GameObject("Panel").AddComponent<UnityEngine.UI.Image>();
            var overrides = go.AddComponent<OverrideUnityUIDialogueControls>();
            overrides.subtitle = new UnityUISubtitleControls { panel = panel, line = line };
            go.SetActive(true);

            // One frame lets the component start and hide the panel.
            Engine.Frame();
            Assert.False(panel.gameObject.activeSelf);
        }
    }
}
