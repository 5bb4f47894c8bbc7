// Part of the engine stand-in (stubs/Unity): Transform and RectTransform (positions without rotation).
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentValue;

        public Vector3 localPosition { get; set; }

        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 localEulerAngles { get; set; }

        internal Vector3 lossyScale => parentValue == null ? localScale : Vector3.Scale(parentValue.lossyScale, localScale);

        public Vector3 position
        {
            // Rotation is ignored in this stub: localEulerAngles never turns the offset, as it
            // does in Unity.
            get { return parentValue == null ? localPosition : parentValue.position + Vector3.Scale(parentValue.lossyScale, localPosition); }
            set { localPosition = parentValue == null ? value : Vector3.Divide(value - parentValue.position, parentValue.lossyScale); }
        }

        public Transform parent => parentValue;

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale;
            GameObject oldRoot = gameObject.Root;
            parentValue?.children.Remove(this);
            parentValue = p;
            p?.children.Add(this);
            if (p == null)
            {
                gameObject.sceneRecord = oldRoot.sceneRecord;
                gameObject.isTemplate = oldRoot.isTemplate;
            }
            if (worldPositionStays)
            {
                position = pos;
                localScale = p == null ? scale : Vector3.Divide(scale, p.lossyScale);
            }
            Engine.RefreshTree(gameObject);
        }

        public void SetAsLastSibling()
        {
            if (parentValue == null) return;
            parentValue.children.Remove(this);
            parentValue.children.Add(this);
        }

        public IEnumerator GetEnumerator() => new List<Transform>(children).GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);

        public Rect rect => new Rect { width = sizeDelta.x, height = sizeDelta.y };
    }
}
