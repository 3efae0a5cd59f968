// Stand-in for the dialogue add-on (PixelCrushers.DialogueSystem): the sequencer and the base of sequencer commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using PixelCrushers.DialogueSystem.SequencerCommands;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    /// <summary>
    /// Plays a sequence: "Name(param, param)@seconds; ...". Each command becomes the component
    /// SequencerCommands.SequencerCommand&lt;Name&gt; on this object, given its parameters right after it is added (the
    /// engine then runs its Start). A command that calls Stop is destroyed; the rest are destroyed when the sequence stops.
    /// </summary>
    public class Sequencer : MonoBehaviour
    {
        private class QueuedCommand
        {
            public string name;
            public string[] parameters;
            public float time;
        }

        private readonly List<QueuedCommand> queued = new List<QueuedCommand>();
        private readonly List<SequencerCommand> active = new List<SequencerCommand>();
        private float startTime;

        private static readonly Dictionary<string, Type> commandTypes = new Dictionary<string, Type>();

        public Transform Speaker { get; set; }
        public Transform Listener { get; set; }

        /// <summary>True while commands wait for their time or run.</summary>
        public bool IsPlaying { get { return queued.Count > 0 || active.Count > 0; } }

        public void PlaySequence(string sequence)
        {
            // Timing always uses Unity's unscaled real time here. The add-on instead reads its own
            // dialogue clock, which can be set to follow game time.
            startTime = Time.unscaledTime;
            foreach (var command in Parse(sequence)) queued.Add(command);
            Dispatch();
        }

        /// <summary>Drops the commands not started yet and destroys the running ones.</summary>
        public void Stop()
        {
            queued.Clear();
            foreach (var command in active) if (command != null) Destroy(command);
            active.Clear();
        }

        private void Update()
        {
            Dispatch();
            for (int i = active.Count - 1; i >= 0; i--)
            {
                var command = active[i];
                if (command == null) { active.RemoveAt(i); continue; }
                if (!command.IsPlaying)
                {
                    active.RemoveAt(i);
                    Destroy(command);
                }
            }
        }

        private void Dispatch()
        {
            float elapsed = Time.unscaledTime - startTime;
            for (int i = 0; i < queued.Count; i++)
            {
                if (queued[i].time > elapsed) continue;
                var command = queued[i];
                queued.RemoveAt(i--);
                Activate(command);
            }
        }

        private void Activate(QueuedCommand queuedCommand)
        {
            if (string.Equals(queuedCommand.name, "None", StringComparison.OrdinalIgnoreCase)) return;
            // Every command here must be a component class named SequencerCommand plus the
            // command's name. The add-on's sequencer also runs its built-in commands, such as
            // Camera or Delay, itself. In this stub those names only log the warning below and do
            // nothing, unless such a class exists.
            var type = FindCommandType(queuedCommand.name);
            if (type == null)
            {
                if (DialogueDebug.LogWarnings) Debug.LogWarning(string.Format("{0}: Sequencer: Can't find a sequencer command named {1}() (component SequencerCommand{1}).", DialogueDebug.Prefix, queuedCommand.name));
                return;
            }
            var command = gameObject.AddComponent(type) as SequencerCommand;
            if (command == null) return;
            command.Initialize(this, queuedCommand.parameters);
            active.Add(command);
        }

        private static Type FindCommandType(string name)
        {
            Type type;
            if (commandTypes.TryGetValue(name, out type)) return type;
            string fullName = "PixelCrushers.DialogueSystem.SequencerCommands.SequencerCommand" + name;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(fullName, false, true);
                if (type != null && typeof(SequencerCommand).IsAssignableFrom(type) && !type.IsAbstract) break;
                type = null;
            }
            commandTypes[name] = type;
            return type;
        }

        /// <summary>Splits a sequence into commands: name, parameters (commas outside quotes, trimmed, quotes removed) and @time.</summary>
        private static List<QueuedCommand> Parse(string sequence)
        {
            var result = new List<QueuedCommand>();
            if (string.IsNullOrEmpty(sequence)) return result;
            foreach (var raw in SplitOutsideQuotes(sequence, ';'))
            {
                string s = raw.Trim();
                if (s.StartsWith("required ", StringComparison.OrdinalIgnoreCase)) s = s.Substring(9).Trim();
                if (s.Length == 0) continue;
                int open = s.IndexOf('(');
                int close = s.LastIndexOf(')');
                var command = new QueuedCommand();
                if (open < 0 || close < open)
                {
                    command.name = s;
                    command.parameters = new string[0];
                }
                else
                {
                    command.name = s.Substring(0, open).Trim();
                    string inner = s.Substring(open + 1, close - open - 1);
                    var parameters = SplitOutsideQuotes(inner, ',');
                    for (int i = 0; i < parameters.Count; i++) parameters[i] = parameters[i].Trim().Trim('"', '\'');
                    if (parameters.Count == 1 && parameters[0].Length == 0) parameters.Clear();
                    command.parameters = parameters.ToArray();
                    // Only a numeric "@seconds" suffix sets the time here. A suffix that does not
                    // parse leaves the time at 0, so the command starts at once. The add-on also
                    // accepts "@Message(...)" to wait for a message and "->Message(...)" to send
                    // one when the command ends; this stub honors neither.
                    string rest = s.Substring(close + 1).Trim();
                    if (rest.StartsWith("@"))
                    {
                        float t;
                        if (float.TryParse(rest.Substring(1).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out t)) command.time = t;
                    }
                }
                result.Add(command);
            }
            return result;
        }

        private static List<string> SplitOutsideQuotes(string s, char separator)
        {
            var parts = new List<string>();
            var current = new StringBuilder();
            bool inQuotes = false;
            foreach (char c in s)
            {
                if (c == '"') inQuotes = !inQuotes;
                if (c == separator && !inQuotes) { parts.Add(current.ToString()); current.Length = 0; }
                else current.Append(c);
            }
            parts.Add(current.ToString());
            return parts;
        }
    }
}

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    /// <summary>Base of a sequencer command component; the command reads its parameters in Start and calls Stop when done.</summary>
    public abstract class SequencerCommand : MonoBehaviour
    {
        public bool IsPlaying { get; private set; }
        public Sequencer Sequencer { get; private set; }
        public string[] Parameters { get; private set; }

        public void Initialize(Sequencer sequencer, params string[] parameters)
        {
            Sequencer = sequencer;
            Parameters = parameters ?? new string[0];
            IsPlaying = true;
        }

        protected void Stop() { IsPlaying = false; }

        protected string GetParameter(int i, string defaultValue = null)
        {
            return (Parameters != null && i >= 0 && i < Parameters.Length) ? Parameters[i] : defaultValue;
        }

        protected int GetParameterAsInt(int i, int defaultValue = 0)
        {
            int value;
            return int.TryParse(GetParameter(i), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        protected float GetParameterAsFloat(int i, float defaultValue = 0f)
        {
            float value;
            return float.TryParse(GetParameter(i), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        protected bool GetParameterAsBool(int i, bool defaultValue = false)
        {
            bool value;
            return bool.TryParse(GetParameter(i), out value) ? value : defaultValue;
        }

        /// <summary>The parameters as written, comma-separated.</summary>
        protected string GetParameters()
        {
            return Parameters == null ? string.Empty : string.Join(", ", Parameters);
        }

        protected Transform GetSubject(int i, Transform defaultSubject = null)
        {
            return GetSubject(GetParameter(i), defaultSubject);
        }

        /// <summary>"speaker", "listener", "tag=Tag", an actor's registered transform, or an object by name (inactive too).</summary>
        protected Transform GetSubject(string specifier, Transform defaultSubject = null)
        {
            if (string.IsNullOrEmpty(specifier)) return defaultSubject;
            if (string.Equals(specifier, "speaker", StringComparison.OrdinalIgnoreCase)) return Sequencer != null ? Sequencer.Speaker : defaultSubject;
            if (string.Equals(specifier, "listener", StringComparison.OrdinalIgnoreCase)) return Sequencer != null ? Sequencer.Listener : defaultSubject;
            if (specifier.StartsWith("tag=", StringComparison.OrdinalIgnoreCase))
            {
                var tagged = GameObject.FindWithTag(specifier.Substring(4));
                return tagged != null ? tagged.transform : defaultSubject;
            }
            var registered = CharacterInfo.GetRegisteredActorTransform(specifier);
            if (registered != null) return registered;
            var go = Tools.GameObjectHardFind(specifier);
            return go != null ? go.transform : defaultSubject;
        }
    }
}
