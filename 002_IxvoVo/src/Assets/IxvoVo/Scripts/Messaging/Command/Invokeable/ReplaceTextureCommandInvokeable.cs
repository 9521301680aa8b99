/*
 * Handles REPLACE_TEX_REFERENCES messages that swap one texture id for another. invoke reads the
 * old id from field "O" and the new id from "N", both as longs, and hands them to a
 * ReplaceTextureReferencesCommandTask through the inherited Execute. When run, the task passes
 * both ids to EntityManager.Instance.replaceTextureReferences, old first and new second.
 */
using UnigineApp;
using UnigineApp.Messaging.Command.Invokeable;
using net.zalvevex.wellania.namedpipe.messaging.message;
using IxvoVo;

namespace Assets.IxvoVo.Scripts.Messaging.Command.Invokeable
{
    public class ReplaceTextureReferencesCommandInvokeable : AbstractUnityCommandInvokeable
	{
        public const string TYPE = "REPLACE_TEX_REFERENCES";

        public ReplaceTextureReferencesCommandInvokeable() : base(TYPE)
		{

		}

		public override void invoke(MessageData args, MessageDataBuilder returned)
        {
            long oldTextureId = args.getLong("O");
            long newTextureId = args.getLong("N");

            Execute(new ReplaceTextureReferencesCommandTask(oldTextureId, newTextureId));
		}

	}

	public class ReplaceTextureReferencesCommandTask : AbstractUnityTask
	{
        long oldTextureId;
        long newTextureId;

        public ReplaceTextureReferencesCommandTask(long oldTextureId, long newTextureId)
        {
            this.oldTextureId = oldTextureId;
            this.newTextureId = newTextureId;
        }

		public override void Execute()
        {
            EntityManager.Instance.replaceTextureReferences(oldTextureId, newTextureId);
		}
    }
}
