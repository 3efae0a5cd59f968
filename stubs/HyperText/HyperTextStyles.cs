// Stand-in for the hypertext add-on (Candlelight.UI): the styles asset (inherited styles and quad styles).
using System.Collections.Generic;
using UnityEngine;

namespace Candlelight.UI
{
    public class HyperTextStyles : ScriptableObject
    {
        /// <summary>An inline image style, used in text as &lt;quad class="ClassName"/&gt;.</summary>
        [System.Serializable]
        public struct Quad
        {
            [SerializeField] private Sprite sprite;
            [SerializeField] private string className;
            [SerializeField] private float sizeScalar;
            [SerializeField] private float verticalOffset;
            [SerializeField] private bool shouldRespectColorization;
            [SerializeField] private string linkId;
            [SerializeField] private string linkClassName;

            public Quad(Sprite sprite, string className, float sizeScalar, float verticalOffset, bool shouldRespectColorization, string linkId, string linkClassName)
            {
                this.sprite = sprite;
                this.className = className;
                this.sizeScalar = sizeScalar;
                this.verticalOffset = verticalOffset;
                this.shouldRespectColorization = shouldRespectColorization;
                this.linkId = linkId;
                this.linkClassName = linkClassName;
            }

            public Sprite Sprite { get { return sprite; } }
            public string ClassName { get { return className; } }
            public float SizeScalar { get { return sizeScalar; } }
            public float VerticalOffset { get { return verticalOffset; } }
            public bool ShouldRespectColorization { get { return shouldRespectColorization; } }
            public string LinkId { get { return linkId; } }
            public string LinkClassName { get { return linkClassName; } }
        }

        [SerializeField] private List<HyperTextStyles> inheritedStyles = new List<HyperTextStyles>();
        [SerializeField] private List<Quad> quadStyles = new List<Quad>();

        /// <summary>The styles this one inherits from (its own quads win over theirs).</summary>
        public void SetInheritedStyles(IEnumerable<HyperTextStyles> styles)
        {
            inheritedStyles = new List<HyperTextStyles>(styles ?? new HyperTextStyles[0]);
        }

        /// <summary>Fills the list with this asset's own quad styles.</summary>
        public void GetQuadStyles(List<Quad> quads)
        {
            quads.Clear();
            quads.AddRange(quadStyles);
        }

        public void SetQuadStyles(IEnumerable<Quad> quads)
        {
            quadStyles = new List<Quad>(quads ?? new Quad[0]);
        }
    }
}
