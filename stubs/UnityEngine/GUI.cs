// Stands in for the Unity engine: the immediate-mode GUI types that scripts hold (GUIStyle, GUIContent), TextEditor
// with the clipboard it copies to (GUIUtility.systemCopyBuffer), and the inspector's RangeAttribute.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's GUI content holders, a text editor that copies its selection to a clipboard
    /// string, and the inspector's Range attribute.
    /// </summary>
    public class GUIStyle
    {
    }

    public class GUIContent
    {
        public GUIContent()
        {
        }

        public GUIContent(string text)
        {
            this.text = text;
        }

        public string text { get; set; } = "";
    }

    public sealed class GUIUtility
    {
        /// <summary>
        /// Unlike Unity, which reads and writes the system clipboard, this stub keeps a static
        /// string that starts empty.
        /// </summary>
        public static string systemCopyBuffer { get; set; } = "";
    }

    public class TextEditor
    {
        int selectStart;
        int selectEnd;

        public GUIContent content { get; set; } = new GUIContent();

        public void SelectAll()
        {
            selectStart = 0;
            selectEnd = content.text.Length;
        }

        public void Copy()
        {
            int start = Math.Min(Math.Min(selectStart, selectEnd), content.text.Length);
            int end = Math.Min(Math.Max(selectStart, selectEnd), content.text.Length);
            if (end > start)
                GUIUtility.systemCopyBuffer = content.text.Substring(start, end - start);
        }
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public sealed class RangeAttribute : Attribute
    {
        public readonly float min;
        public readonly float max;

        public RangeAttribute(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
    }
}
