/*
 * Holds one set of zoom settings and, when Execute runs, hands it to EntityManager.startZoomTo,
 * which starts the flight.
 */
using UnityEngine;
using AldeVan;

namespace Assets.IxvoVo.Scripts.Messaging.Command.Invokeable
{
    public class ZoomToTask : UnigineApp.AbstractUnityTask
    {
        private ZoomToEntitySettings settings;

        public ZoomToTask(ZoomToEntitySettings settings)
        {
            this.settings = settings;
        }

        public override void Execute()
        {
            global::IxvoVo.EntityManager.Instance.startZoomTo(settings);
        }
    }
}
