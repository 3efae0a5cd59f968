/*
 * Sequencer command Cinema(name, directive, group, subject, ...) that plays a Cinema Director
 * cutscene from within a conversation. Start reads the directive and finds the cutscene in the
 * scene or instantiates it from a loaded asset. It then binds the main camera and the named
 * subjects to the cutscene's actor track groups and plays it. With waiting on, the command stays
 * until the cutscene's CutsceneFinished event calls Stop; otherwise it stops at once. OnDestroy
 * removes the cutscene only when it was instantiated in the "once" mode.
 */
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    /// <summary>
    /// Loads a Cinema Director cutscene.
    /// </summary>
    public class SequencerCommandCinema : SequencerCommand
    {

        private global::CinemaDirector.Cutscene cutscene;
        private bool wait;
        /// <summary>
        /// Set in Start from the directive, and cleared by LoadCutscene when the cutscene already
        /// exists in the scene.
        /// </summary>
        private bool unloadWhenDone = true;

        public void Start()
        {

            string directive = GetParameter(1, string.Empty);
            // Example: Cinema(Intro, nowait) plays and stops at once. Cinema(Intro, once) and
            // Cinema(Intro) both wait, and only "once" marks an instantiated copy for destruction.
            // Matching ignores case.
            wait = !string.Equals(directive, "nowait", System.StringComparison.OrdinalIgnoreCase);
            unloadWhenDone = string.Equals(directive, "once", System.StringComparison.OrdinalIgnoreCase);

            // Load the cutscene:
            LoadCutscene();

            // Play the loaded cutscene:
            if (cutscene != null)
            {
                cutscene.gameObject.SetActive(true);
                // Groups are bound before Play, so the cutscene starts with the supplied camera
                // and actors already assigned.
                BindGroups();
                cutscene.Play();
                if (wait)
                {
                    cutscene.CutsceneFinished += OnCutsceneFinished;
                }
                else
                {
                    Stop();
                }
            }
            else
            {
                Stop();
            }
        }

        /// <summary>
        /// Loads the cutscene from the scene or resources folder.
        /// </summary>
        private void LoadCutscene()
        {
            string assetName = GetParameter(0);
            if (string.IsNullOrEmpty(assetName))
            {
                if (DialogueDebug.LogWarnings) Debug.LogWarning(string.Format("{0}: Sequencer: Cinema({1}): No Cinema Director cutscene specified.", new System.Object[] { DialogueDebug.Prefix, GetParameters() }));
                return;
            }

            // Check if the cutscene is already in the hierarchy:
            GameObject go = Tools.GameObjectHardFind(assetName);
            cutscene = (go != null) ? go.GetComponent<global::CinemaDirector.Cutscene>() : null;
            if (cutscene != null)
            {
                // It's already in the hierarchy, so don't unload when done:
                unloadWhenDone = false;
                return;
            }

            // Load the cutscene prefab from Resources and instantiate it:
            Object prefab = DialogueManager.LoadAsset(assetName);
            if (prefab == null)
            {
                if (DialogueDebug.LogWarnings) Debug.LogWarning(string.Format("{0}: Sequencer: Cinema({1}): Couldn't load prefab {2}.", new System.Object[] { DialogueDebug.Prefix, GetParameters(), assetName }));
                return;
            }
            wait = true; // If we loaded a prefab (probably in the 'once' mode), wait until it's done before stopping the sequencer.
            go = Instantiate(prefab) as GameObject;
            // Searched in children because the Cutscene component may sit below the prefab's root.
            // If none is found, cutscene stays null and Start stops the command.
            cutscene = (go != null) ? go.GetComponentInChildren<global::CinemaDirector.Cutscene>() : null;
            if (cutscene == null)
            {
                if (DialogueDebug.LogWarnings) Debug.LogWarning(string.Format("{0}: Sequencer: Cinema({1}): No Cutscene component found on prefab {2}.", new System.Object[] { DialogueDebug.Prefix, GetParameters(), assetName }));
            }
        }

        /// <summary>
        /// Binds this sequencer command's actors to Cinema Director's Camera and Actor group actors.
        /// </summary>
        private void BindGroups()
        {
            // First subject is camera MainCamera:
            if (UnityEngine.Camera.main != null) BindGroup("Camera Group", UnityEngine.Camera.main.transform);

            // Remaining subjects are named pairs. First entry is the group name in the cutscene (e.g., "Actor 1"),
            // and the second entry is the subject to insert (e.g., the conversation actor).
            for (int i = 2; i < Parameters.Length; )
            {
                // Pairs start at parameter 2: with Cinema(Intro, once, Actor 1, Listener), group
                // "Actor 1 Group" gets the Listener subject. Sequencer.Speaker is passed as
                // GetSubject's default.
                string groupName = GetParameter(i) + " Group"; i++;
                Transform actorToInsert = GetSubject(i, Sequencer.Speaker); i++;
                if (actorToInsert != null)
                {
                    BindGroup(groupName, actorToInsert);
                }
                else
                {
                    // The warning names the subject parameter, read back with i - 1 because i has
                    // already advanced past it.
                    if (DialogueDebug.LogWarnings) Debug.LogWarning(string.Format("{0}: Sequencer: Cinema({1}): Actor {2} for group {3} not found.", new System.Object[] { DialogueDebug.Prefix, GetParameters(), GetParameter(i - 1), groupName }));
                }
            }
        }

        /// <summary>
        /// Binds Cinema Director group's actor to a specified actor.
        /// </summary>
        /// <param name="groupName">Group name.</param>
        /// <param name="actor">Actor.</param>
        private void BindGroup(string groupName, Transform actor)
        {
            // Transform.Find with a plain name looks only at direct children of the cutscene root.
            // A missing group or ActorTrackGroup is skipped without a warning.
            Transform group = cutscene.transform.Find(groupName);
            if (group == null) return;
            var actorTrackGroup = group.GetComponent<global::CinemaDirector.ActorTrackGroup>();
            if (actorTrackGroup == null) return;
            actorTrackGroup.Actor = actor;
        }

        /// <summary>
        /// Subscribed in Start only when waiting, so the command ends when the cutscene finishes.
        /// </summary>
        public void OnCutsceneFinished(object sender, global::CinemaDirector.CutsceneEventArgs e)
        {
            Stop();
        }

        /// <summary>
        /// Unloads the loaded cutscene if it exists (unless it's a permanent copy of a cutscene in the scene).
        /// </summary>
        public void OnDestroy()
        {
            if (cutscene != null) cutscene.CutsceneFinished -= OnCutsceneFinished;
            // Only an instantiated cutscene in the "once" mode is destroyed; a cutscene found in
            // the scene is left in place.
            if (unloadWhenDone)
            {
                if (cutscene != null) Destroy(cutscene.gameObject);
                Resources.UnloadUnusedAssets();
            }
        }

    }
}
