/*
 * Registry of parsed ComplexType entries and of failed ones with their exceptions; storage comes
 * from AbstractForgedRegistry, and this class only supplies the description "complex type".
 */
using net.zalvevex.wellania.namedpipe.messaging.command.forged.exception;
using net.zalvevex.wellania.namedpipe.messaging.command.forged.param;

namespace net.zalvevex.wellania.namedpipe.messaging.command.forged
{
    public class ForgedComplexTypeRegistry : AbstractForgedRegistry
        <param.ComplexType, ForgedCommandInvalidComplexTypeException>
    {
        protected override string getForgedObjectDescription()
        {
            return "complex type";
        }
    }
}
