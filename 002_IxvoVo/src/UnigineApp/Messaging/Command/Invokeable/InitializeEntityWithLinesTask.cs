/*
 * Carries an entity id and its decoded line primitives, and when executed passes both to
 * EntityManager.Instance.UpdateEntityLines; the parameterless constructor leaves the id 0 and the
 * list null.
 */
using System.Collections.Generic;
using IxvoVo;

namespace UnigineApp.Messaging.Command.Invokeable {

    public class InitializeEntityWithLinesTask : AbstractUnityTask {

        public long idParam;
        private List<Primitive> primitives;

        public InitializeEntityWithLinesTask() { }
        public InitializeEntityWithLinesTask(long idParam, List<Primitive> primitives) {
            this.idParam = idParam;
            this.primitives = primitives;
        }

        public override void Execute() {
            EntityManager.Instance.UpdateEntityLines(idParam, primitives);
        }
    }
}
