// Stand-in for Unity's engine (Camera, Canvas, CanvasGroup, text enums, UnityEngine.UI.Text); not the real thing.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Camera has no members in this stub; Unity's Camera carries view and rendering settings such
    /// as fieldOfView and depth.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        private Camera()
        {
        }
    }

    /// <summary>
    /// Canvas here holds only worldCamera; Unity's Canvas also has renderMode, sortingOrder and
    /// other settings.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        [SerializeField]
        private Camera m_Camera;

        private Canvas()
        {
        }

        public Camera worldCamera
        {
            get { return m_Camera; }
            set { m_Camera = value; }
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField]
        private float m_Alpha = 1f;

        [SerializeField]
        private bool m_Interactable = true;

        [SerializeField]
        private bool m_BlocksRaycasts = true;

        private CanvasGroup()
        {
        }

        public float alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = Math.Max(0f, Math.Min(1f, value)); }
        }

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public bool blocksRaycasts
        {
            get { return m_BlocksRaycasts; }
            set { m_BlocksRaycasts = value; }
        }
    }

    public enum TextAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2,
    }

    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8,
    }
}

namespace UnityEngine.UI
{
    /// <summary>Base of UI elements: a script on a RectTransform.</summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour
    {
    }

    /// <summary>A label (text and alignment are kept, nothing is drawn).</summary>
    public class Text : Graphic
    {
        [SerializeField]
        private string m_Text = "";

        [SerializeField]
        private TextAnchor m_Alignment = TextAnchor.UpperLeft;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        public TextAnchor alignment
        {
            get { return m_Alignment; }
            set { m_Alignment = value; }
        }
    }
}
