using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using System.Xml.Serialization;
using VoxelBusters.RuntimeSerialization;

namespace CrossingSouls.SaveSystem
{
    [RuntimeSerializable(true, true)]
    [Serializable]
    public class CheckPointInfo
    {
        /// <summary>
        /// Used to store date of Save file
        /// </summary>
        public DateTime date;
        /// <summary>
        /// Used to store the chapter number
        /// </summary>
        public int chapterNum;
        /// <summary>
        /// Used to store chapter title
        /// </summary>
        public string chapterTitle;
        /// <summary>
        /// Used to store Screenshot of the game at the moment of Save
        /// </summary>
        public Sprite screenshot;

        /// <summary>
        /// Current scene name
        /// </summary>
        public string sceneName;

        /// <summary>
        /// Used to know which level are we in
        /// </summary>
        public int currentLevel;

        /// <summary>
        /// Position a partir de la cual se cargará en la escena actual si sceneName coincide con el nombre de la escena en la que estamos, sino se cargara desde la posición inicial en el nivel.
        /// </summary>
        public Vector3 playerPosition;

        public CheckPointInfo()
        {
        }

        public CheckPointInfo(int _chapterNum, string _chaterTitle, string _sceneName, int _currentLevel, Vector3 _playerPosition)
        {
            sceneName = _sceneName;
            currentLevel = _currentLevel;
            playerPosition = _playerPosition;
            date = DateTime.Now;
            chapterNum = _chapterNum;
            chapterTitle = _chaterTitle;

            CaptureScreenShot();
        }

        /// <summary>
        /// Used to get the date string by the current system configuration
        /// </summary>
        /// <returns>DateTime string</returns>
        public string GetDateByCurrentCultureInfo()
        {
            return date.ToString(CultureInfo.CurrentCulture);
        }

        private void CaptureScreenShot()
        {
            //what capture size.
            Vector2 captureSize = new Vector2(1920, 1080);

            //what is the size of the final screenshot.
            Vector2 screenshotSize = new Vector2(240, 135);

            RenderTexture rt = new RenderTexture((int)captureSize.x, (int)captureSize.y, 24);
            Camera.main.targetTexture = rt;
            Texture2D screenshotTexture = new Texture2D((int)captureSize.x, (int)captureSize.y, TextureFormat.RGB24, false);
            Camera.main.Render();
            RenderTexture.active = rt;
            screenshotTexture.ReadPixels(new Rect(0, 0, (int)captureSize.x, (int)captureSize.y), 0, 0);
            Camera.main.targetTexture = null;
            RenderTexture.active = null;
            UnityEngine.Object.Destroy(rt);

            //finally scale it to the ratio of our save gallery.
            Scale(screenshotTexture, (int)screenshotSize.x, (int)screenshotSize.y, FilterMode.Point);
            screenshot = Sprite.Create(screenshotTexture, new Rect(0, 0, screenshotTexture.width, screenshotTexture.height), Vector2.one * 0.5f, 25);
        }

        private void Scale(Texture2D tex, int width, int height, FilterMode mode = FilterMode.Trilinear)
        {
            Rect texR = new Rect(0, 0, width, height);
            _gpu_scale(tex, width, height, mode);

            //Update new texture
            tex.Resize(width, height);
            tex.ReadPixels(texR, 0, 0, true);
            RenderTexture scaledRT = RenderTexture.active;
            RenderTexture.active = null;
            UnityEngine.Object.Destroy(scaledRT);
            tex.Apply(true); //Remove this if you hate us applying textures for you :)  
        }


        // Internal unility that renders the source texture into the RTex at the specified size
        private void _gpu_scale(Texture2D src, int width, int height, FilterMode fmode)
        {
            //We need the source texture in VRAM because we render with it  
            src.filterMode = fmode;
            src.Apply(true);

            //Using RTT for best quality and performance. Thanks, Unity 5  
            RenderTexture rtt = new RenderTexture(width, height, 32);

            //Set the RTT in order to render to it  
            Graphics.SetRenderTarget(rtt);

            GL.LoadPixelMatrix(0, 1, 1, 0);

            //this will draw nothing, but it seems to fix an error that pops up sometimes (not always)
            GL.Clear(true, true, new Color(0, 0, 0, 0));

            //Render the texture using a quad
            Graphics.DrawTexture(new Rect(0, 0, 1, 1), src);
        }
    }

    [RuntimeSerializable(true, true)]
    [Serializable]
    internal struct SaveTuple
    {
        public string Key;
        public string Value;

        public SaveTuple(string _key, string _value)
        {
            Key = _key;
            Value = _value;
        }
    }
}
