/*
 * Abstract base for tweaker data, holding one long unique ID behind a getter and setter; the
 * private field carries the ForgedComplexElement attribute.
 */
using net.zalvevex.wellania.namedpipe.messaging.command.forged.attribute;

namespace IxvoVo.Tweakers {

    public abstract class TweakerData {

        [ForgedComplexElement]
        private long uniqueId;

        public long getUniqueId() {
            return uniqueId;
        }

        public void setUniqueId(long uniqueId) {
            this.uniqueId = uniqueId;
        }
    }
}
