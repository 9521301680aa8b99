// Stand-in for the engine's UI layout groups (UnityEngine.UI: HorizontalLayoutGroup, VerticalLayoutGroup), written from
// the start that puts them on the lists that the code fills: each frame, after LateUpdate and before the cameras render,
// a group places its active children one after another from its rect's upper-left corner, each at its rect's size; a
// child that is itself a group takes the size of what it holds. Unlike the engine, which lays out only the groups on
// show, a hidden group is laid out too (the headset's wrist menu takes pushes while hidden).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : MonoBehaviour
    {
        // Where each child goes (its inset from the left and from the top) and its size; returns the size of them all.
        internal abstract Vector2 Arrange(List<Vector2> sizes, List<Vector2> insets);

        // Run by the frame loop: every group in the scene and its prefabs, a group before those under it.
        internal static void PlaceAll()
        {
            foreach (GameObject go in GameObject.all.ToList())
            {
                foreach (LayoutGroup group in go.comps.OfType<LayoutGroup>().ToList())
                {
                    if (group.enabled)
                    {
                        group.Place();
                    }
                }
            }
        }

        void Place()
        {
            List<RectTransform> children = transform.Cast<Transform>().OfType<RectTransform>().Where(c => c.gameObject.activeSelf).ToList();
            var sizes = children.Select(SizeOf).ToList();
            var insets = new List<Vector2>();
            Arrange(sizes, insets);
            for (int i = 0; i < children.Count; i++)
            {
                children[i].SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, insets[i].x, sizes[i].x);
                children[i].SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, insets[i].y, sizes[i].y);
            }
        }

        Vector2 SizeOf(RectTransform child)
        {
            LayoutGroup group = child.GetComponent<LayoutGroup>();
            if (group == null || !group.enabled)
            {
                return child.rect.size;
            }
            List<Vector2> sizes = child.Cast<Transform>().OfType<RectTransform>().Where(c => c.gameObject.activeSelf).Select(group.SizeOf).ToList();
            return group.Arrange(sizes, new List<Vector2>());
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        internal override Vector2 Arrange(List<Vector2> sizes, List<Vector2> insets)
        {
            int axis = this is HorizontalLayoutGroup ? 0 : 1;
            Vector2 extent = Vector2.zero;
            foreach (Vector2 size in sizes)
            {
                Vector2 inset = Vector2.zero;
                inset[axis] = extent[axis];
                insets.Add(inset);
                extent[axis] += size[axis];
                extent[1 - axis] = Mathf.Max(extent[1 - axis], size[1 - axis]);
            }
            return extent;
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
}
