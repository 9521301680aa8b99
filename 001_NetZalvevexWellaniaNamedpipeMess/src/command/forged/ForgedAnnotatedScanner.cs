/*
 * Yields types for a ForgedTypeAnnotationParser, which takes a scanner in parse.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged
{
    using System;
    using System.Collections.Generic;

    internal interface ForgedAnnotatedScanner
    {
        System.Collections.Generic.IEnumerable<Type> scan();
    }
}
