/*
 * Receives GRP_TWK forged commands and turns create and update requests into tasks handed to
 * SceneManager.ScheduleTask, without touching tweaker state directly. Both handlers act only when
 * Settings.connectDirectlyToICE is set and the client type is STEAMVR. Otherwise they return
 * silently.
 */
using System;
using System.Collections.Generic;
using IxvoVo;
using IxvoVo.Tweakers;
using net.zalvevex.wellania.namedpipe.messaging.command.forged.attribute;
using UnityEngine;

namespace Assets.IxvoVo.Scripts.Messaging.ForgedCommand.Invokeable {
    [ForgedCommandInvokeable("GRP_TWK")]
    public class GripTweakerCommandInvocable {
        
        [ForgedCommandMethod]
        public void create(long receiverId, long senderId, List<GripTweakerData> data) {
            // Either guard failing drops the command without any log entry.
            if(!Settings.connectDirectlyToICE) {
                return;
            }

            if(ClientChooser.GetClientType() != ClientChooser.ClientType.STEAMVR) {
                return;
            }

            try {
                Debug.Log("Invoking create action " + receiverId + ", " + senderId);
                // The task carries the ids and the data list exactly as received. The catch logs
                // any exception raised while logging or scheduling.
                SceneManager.ScheduleTask(new CreateGripTweakerTask(receiverId, senderId, data));
                Debug.Log("Invoked create action");
            } catch (Exception e) {
                Debug.LogError("Error invoking create action " + e);
            }
        }

        [ForgedCommandMethod]
        public void update(long receiverId, long senderId, List<GripTweakerData> data) {
            if(!Settings.connectDirectlyToICE) {
                return;
            }

            if(ClientChooser.GetClientType() != ClientChooser.ClientType.STEAMVR) {
                return;
            }

            try {
                // data.Count is read inside the try, so a null list ends up as a logged error and
                // is not thrown to the caller.
                Debug.Log("Invoking update action " + receiverId + ", " + senderId + ", " + data.Count);
                SceneManager.ScheduleTask(new UpdateGripTweakerTask(receiverId, senderId, data));
                Debug.Log("Invoked update action");
            } catch (Exception e) {
                Debug.LogError("Error invoking update action " + e);
            }
        }

        [ForgedCommandMethod]
        public void delete(long receiverId, long senderId, List<GripTweakerData> data) {
        }

    }
}
