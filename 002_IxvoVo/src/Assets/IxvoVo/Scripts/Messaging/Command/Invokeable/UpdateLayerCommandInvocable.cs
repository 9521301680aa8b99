/*
 * Sets a per-layer value from an UPD_LYR message. invoke reads the layer name under "N" and a
 * float under "V" and wraps them in an UpdateLayerTask. When executed, that task passes the pair
 * to EntityManager.Instance.updateLayerInfo, with the float as the layer's transparency.
 */
using UnigineApp;
using UnigineApp.Messaging.Command.Invokeable;
using UnityEngine;

using net.zalvevex.wellania.namedpipe.messaging.message;
using IxvoVo;

using Assets.IxvoVo.Scripts.Messaging.Command.Invokeable;

namespace Assets.IxvoVo.Scripts.Messaging.Command.Invokeable
{
	public class UpdateLayerCommandInvokeable : AbstractUnityCommandInvokeable
	{
		public const string TYPE = "UPD_LYR";
		const string NAME_KEY = "N";
		const string VALUE_KEY = "V";
	


		public UpdateLayerCommandInvokeable() : base(TYPE)
		{

		}

		public override void invoke(MessageData args, MessageDataBuilder returned)
		{
			string layerName = args.getString(NAME_KEY);
			float value = args.getFloat(VALUE_KEY);

			Execute(new UpdateLayerTask(layerName,value));
		}

	}

	public class UpdateLayerTask : AbstractUnityTask
	{
		string layerName;
		float transparencyValue;
		public UpdateLayerTask(string layerName, float transparencyValue)
		{
			this.layerName = layerName;
			this.transparencyValue = transparencyValue;
		}


		public override void Execute()
		{
			EntityManager.Instance.updateLayerInfo(layerName, transparencyValue);
		}
	}

}
