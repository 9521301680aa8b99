/*
 * Applies a window position and size through ApplicationStateManager.Instance.SetWindowPosition,
 * but only when Settings.connectDirectlyToICE is set and ClientChooser reports the NORMAL_3D
 * client type; otherwise the values are dropped.
 */
using IxvoVo;

namespace UnigineApp.Messaging.Command.Invokeable {

    internal class MoveWindowTask : AbstractUnityTask {

        public int x;
        public int y;
        public int width;
        public int height;

        public MoveWindowTask(int x, int y, int width, int height) {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public override void Execute() {
            if(Settings.connectDirectlyToICE && ClientChooser.GetClientType() == ClientChooser.ClientType.NORMAL_3D)
            {
                ApplicationStateManager.Instance.SetWindowPosition(x, y, width, height);
            }
        }
    }
}
