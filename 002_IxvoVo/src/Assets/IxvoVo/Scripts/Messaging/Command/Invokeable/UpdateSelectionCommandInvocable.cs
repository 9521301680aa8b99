/*
 * Decodes an "UPD_SEL" message into an entity id, selection flag, bounding-box corners, an
 * optional world matrix and two drawing flags. It passes them to Execute as an
 * UpdateSelectionCommandTask, whose Execute hands them to EntityManager.updateSelection.
 */
using net.zalvevex.wellania.namedpipe.messaging.message;
using UnityEngine;

namespace Assets.IxvoVo.Scripts.Messaging.Command.Invokeable
{
    public class UpdateSelectionCommandInvocable : UnigineApp.Messaging.Command.Invokeable.AbstractUnityCommandInvokeable
    {
        /// <summary>
        /// Message type that the base class registers for this handler.
        /// </summary>
        public const string TYPE = "UPD_SEL";

        private const string MSG_ID = "ID";
        private const string MSG_VALUE = "V";
        private const string MSG_BBMIN = "MIN";
        private const string MSG_BBMAX = "MAX";
        private const string MSG_WORLDMAT = "WM";
        private const string MSG_DRAW_SELECTION_BOX = "DSB";
        private const string MSG_FORCE_DRAW_BOUNDING_BOX = "FBB";

        public UpdateSelectionCommandInvocable() : base(TYPE)
        {
        }

        public override void invoke(MessageData args, MessageDataBuilder returned)
        {
            long id = args.getLong(MSG_ID);
            bool value = args.getBoolean(MSG_VALUE);
            double[] bbMin = args.getDoubleArray(MSG_BBMIN);
            double[] bbMax = args.getDoubleArray(MSG_BBMAX);
            double[] entityWorldMat = null;
            // The world matrix is the only optional field; when it is absent, null is passed down
            // to updateSelection.
            if (args.containsDoubleArray(MSG_WORLDMAT))
                entityWorldMat = args.getDoubleArray(MSG_WORLDMAT);
            bool drawSelectionBox = args.getBoolean(MSG_DRAW_SELECTION_BOX);
            bool forceDrawBoundingBox = args.getBoolean(MSG_FORCE_DRAW_BOUNDING_BOX);

            // The task constructor takes drawSelectionBox before entityWorldMat, so this argument
            // order must match it.
            Execute(new UpdateSelectionCommandTask(id, value, bbMin, bbMax, drawSelectionBox, entityWorldMat, forceDrawBoundingBox));
        }
    }
}
