/*
 * Holds a yardstick's name and endpoints and, when Execute runs, passes them to
 * EntityManager.updateYardstickFromServer.
 */
using UnityEngine;

namespace Assets.IxvoVo.Scripts.Messaging.Command.Invokeable
{
    public class UpdateYardstickCommandTask : UnigineApp.AbstractUnityTask
    {
        private string name;
        private Vector3 pos1;
        private Vector3 pos2;

        public UpdateYardstickCommandTask(string name, Vector3 pos1, Vector3 pos2)
        {
            this.name = name;
            this.pos1 = pos1;
            this.pos2 = pos2;
        }

        public override void Execute()
        {
            // Pairs with the log line in the invokeable, so the log shows whether a received
            // update was executed.
            Debug.Log("client UpdateYardstickCommandTask.Execute called");
            global::IxvoVo.EntityManager.Instance.updateYardstickFromServer(name, pos1, pos2);
        }
    }
}
