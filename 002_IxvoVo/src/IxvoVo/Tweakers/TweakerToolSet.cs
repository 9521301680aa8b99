/*
 * Contract for a tweaker tool set with a read-only Id, a settable SenderId and TweakerManager, and
 * drag methods: InitializeDrag, MouseDragged, DragFinished and IsDragging, plus CleanUp.
 */
using UnityEngine;

namespace IxvoVo.Tweakers
{
    public interface TweakerToolSet
    {
        long Id { get; }
        long SenderId { get; set; }
        TweakerManager TweakerManager { get; set; }

        void CleanUp();
        void MouseDragged(Ray ray, Vector3 mousePosition);
        void InitializeDrag(Vector3 point, GameObject pickedObj);
        void DragFinished(Ray ray);
        bool IsDragging();
    }
}
