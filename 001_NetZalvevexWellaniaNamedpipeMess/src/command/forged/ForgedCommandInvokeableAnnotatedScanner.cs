/*
 * Tells the base scanner which attribute marks invokeable types: ForgedCommandInvokeable.
 * ForgedCommandInvokeableAnnotationParser then reads those types.
 */
using net.zalvevex.wellania.namedpipe.messaging.command.forged.attribute;
using System;

namespace net.zalvevex.wellania.namedpipe.messaging.command.forged
{
    internal class ForgedCommandInvokeableAnnotatedScanner : AbstractForgedAnnotatedScanner
    {
        protected override Type getForgedAnnotationClass()
        {
            return typeof(attribute.ForgedCommandInvokeable);
        }
    }

}
