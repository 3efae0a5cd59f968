/*
 * ScriptableObject asset holding SceneAudioInfo entries keyed by scene name. GetSceneAudioInfo
 * looks an entry up. SaveSceneAudiosData captures the SceneAudio in the loaded scene and either
 * appends a new entry or refreshes the matching one, so each name gets one entry.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Audio;

using CrossingSouls.Audio;

namespace CrossingSouls.Audio
{
    /// <summary>
    /// SceneAudio holds all the information of SceneAudioInfo
    /// </summary>
    [CreateAssetMenu(menuName = "SceneAudiosData")]
    public class SceneAudiosData : ScriptableObject
    {
        #region Variables

        [SerializeField]
        private List<SceneAudioInfo> _audioInfos = new List<SceneAudioInfo>();

        #endregion


        #region public functions

        public SceneAudioInfo GetSceneAudioInfo(string sceneName)
        {
            // Linear search with List.Find on an exact, case-sensitive name. It returns null when
            // nothing matches and the first match if names repeat.
            SceneAudioInfo info = _audioInfos.Find((x) => { return x.SceneName == sceneName; });

            return info;
        }

        /// <summary>
        /// This function is used for the edition of data on Edit/ runtime
        /// </summary>
        public void SaveSceneAudiosData(string sceneName)
        {
            // If no active SceneAudio exists in the loaded scenes, the method does nothing and the
            // list is unchanged.
            SceneAudio sceneAudio = GameObject.FindObjectOfType<SceneAudio>();

            if (sceneAudio != null)
            {
                SceneAudioInfo info = _audioInfos.Find((x) => { return x.SceneName == sceneName; });

                // A first save for this name appends a new entry. A later save updates that entry
                // in place, so it keeps its list position.
                if (info == null)
                {
                    info = new SceneAudioInfo(sceneName, sceneAudio);
                    _audioInfos.Add(info);
                }
                else
                {
                    info.Update(sceneAudio);
                }
            }
        }

        #endregion
    }
}
