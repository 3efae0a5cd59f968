/*
 * Interactive object that, after the base use handling, shows its configured image in the
 * fullscreen image viewer.
 */
using UnityEngine;
using VoxelBusters.RuntimeSerialization;
using CrossingSouls.GUI;

namespace CrossingSouls
{
    [RuntimeSerializable(false)]
    public class InteractiveObjectZoom : InteractiveObject
    {
        [SerializeField]
        protected Sprite image;

        #region Interactive methods
        public override void OnUse()
        {
            base.OnUse();
            GUIController.FullscreenImage.Show(image);
        }
        #endregion
    }
}
